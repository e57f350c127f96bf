using UnityEngine;

public class faceCameraRotate : MonoBehaviour 
{
	private Transform m_camera;
	
	// Use this for initialization
	void Start () 
	{
		m_camera = GameObject.FindWithTag("MainCamera").transform;
	}
	
	// Update is called once per frame
	void Update () 
	{
		Vector3 myPos = this.transform.position - m_camera.position;
		myPos.y = 0.0f;
		// Yaw only; y is zeroed so the billboard stays upright and does not tilt toward the
		// camera.
		this.transform.rotation = Quaternion.FromToRotation(Vector3.forward, myPos);
	}
}
