/*
 * Mouse-look for the sniper player, driven by a state delegate that Update calls once per frame.
 * The one state sets itself as the next state. Yaw turns this body and pitch turns only the child
 * named "Camera".
 */
using UnityEngine;

public class PlayerSniper_Camera : MonoBehaviour {
	
	protected Transform m_camera;

	protected Vector3 m_camera_angle;
	protected Vector3 m_camera_offset;

	protected Vector3 m_person_angle;

	public delegate void StateDelegate(out StateDelegate nextState);

	private StateDelegate m_state;

	private void Lookstate_Normal(out StateDelegate nextState)
	{
		Screen.lockCursor = true;

		m_person_angle.y += (Input.GetAxis("TurnX"));
		m_camera_angle.x -= (Input.GetAxis("TurnY"));
		// Pitch is kept between -90 and 90 degrees so the view cannot flip over the vertical.
		m_camera_angle.x = Mathf.Min(90f, Mathf.Max(-90f, m_camera_angle.x));

		transform.rotation = Quaternion.Euler(m_person_angle);
		m_camera.rotation  = transform.rotation * Quaternion.Euler(m_camera_angle);
		// Places the camera 4.4 units up along the body's rotated up axis.
		m_camera.position  = transform.position + transform.rotation * m_camera_offset;

		nextState = Lookstate_Normal;
	}

	void Start () {
		m_camera = transform.Find("Camera");

		m_camera_angle  = new Vector3(0f, 0f, 0f);
		m_person_angle  = new Vector3(0f, 0f, 0f);

		m_camera_offset = new Vector3(0f, 4.4f, 0f);

		m_state = Lookstate_Normal;
	}
	
	// Update is called once per frame
	void Update () {
		StateDelegate next;

		// The current state picks its successor through the out parameter, and the next frame runs
		// that state.
		m_state(out next);

		m_state = next;
	}
}
