/*
 * Each physics step sets the rigidbody velocity from the MoveX and MoveY axes, turned into this
 * object's facing.
 */
using UnityEngine;

public class PlayerSimple_Movement : MonoBehaviour 
{
	/////// MOVEMENT STATE ///////
	public delegate void StateDelegate(out StateDelegate nextState);
	private StateDelegate m_state;
	
	/////// INITIALIZE AND UPDATE ///////
	
	void Start () 
	{
		m_state = Movestate_Walk;
	}
	
	void FixedUpdate () 
	{
		StateDelegate next;
		m_state(out next);
		m_state = next;
	}
	
	/////// MOVEMENT STUFF ///////
	
	private void Movestate_Walk(out StateDelegate nextState)
	{
		Vector3 delta = new Vector3(Input.GetAxis("MoveY"), 0.0f, -Input.GetAxis("MoveX"));
		// Input under 0.3 is a dead zone; anything above it moves at full speed.
		if (delta.magnitude > 0.3f)
		{
			delta = delta.normalized;
		}
		else
		{
			delta = Vector3.zero;
		}
		
		// Inside FixedUpdate, Time.deltaTime is the physics step, so a 0.02 s step gives 12 units
		// per second.
		this.rigidbody.velocity = this.transform.rotation * delta * Time.deltaTime * 600.0f;

		nextState = Movestate_Walk;
	}
}
