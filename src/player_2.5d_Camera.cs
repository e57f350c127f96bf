/*
 * Mouse-look: the TurnX axis yaws this object and TurnY pitches the child named Camera. The camera
 * sits 4.4 units above the object.
 */
using UnityEngine;

public class PlayerSimple_Camera : MonoBehaviour 
{
	/////// VARIABLES ///////
	protected Transform m_camera; // Muh camwyra!
	
	/////// CAMERA STATE ///////
	public delegate void StateDelegate(out StateDelegate nextState);
	private StateDelegate m_state;
	
	// Camera
	protected Vector3 m_camera_angle;
	protected Vector3 m_camera_offset;
	protected Vector3 m_person_angle;
	private void Lookstate_Normal(out StateDelegate nextState)
	{
		// The cursor lock is applied again every frame.
		Screen.lockCursor = true;
		m_person_angle.y += Input.GetAxis("TurnX");
		m_camera_angle.x -= Input.GetAxis("TurnY");
		// Pitch stops at straight up and straight down, so the view never turns upside down.
		m_camera_angle.x = Mathf.Min(90.0f, Mathf.Max(-90.0f, m_camera_angle.x));
		
		this.transform.rotation = Quaternion.Euler(m_person_angle);
		// Pitch is applied after yaw, in this object's frame, so looking up or down turns only the
		// camera and never the body.
		m_camera.rotation = this.transform.rotation * Quaternion.Euler(m_camera_angle);
		// The offset is rotated by yaw only, and yaw turns around the vertical axis, so the camera
		// stays straight above the object.
		m_camera.position = this.transform.position + this.transform.rotation * m_camera_offset;
		
		nextState = Lookstate_Normal;
		return;
	}
	
	/////// INITIALIZE AND UPDATE ///////
	
	void Start () 
	{
		m_camera = this.transform.Find("Camera");
		m_camera_angle = new Vector3(0, 0, 0);
		m_person_angle = new Vector3(0, 0, 0);
		
		m_camera_offset = new Vector3(0.0f, 4.4f, 0.0f);
		
		// States
		m_state = Lookstate_Normal;
	}
	
	void Update () 
	{
		StateDelegate next;
		m_state(out next);
		m_state = next;
	}
}
