/*
 * A first-person player controller that turns mouse, joystick and button axes into queued turn and
 * move inputs each frame, then runs a state machine in FixedUpdate that acts on those inputs. The
 * states are walking, falling, ledge hanging, ledge climbing, ladder climbing and dead. Each state
 * method steers the rigidbody, sets targets for crouch, lean, field of view and head bob, and
 * names the state for the next physics step. Update and SubUpdate ease the camera toward those
 * targets every frame and place the Camera child. Start must find the Camera and Rifle children
 * before any other method runs, because every path uses them.
 */
using UnityEngine;

public partial class PlayerSniper_Movement : MonoBehaviour
{
	/// <summary>
	/// A state writes the state for the next physics step into nextState, and FixedUpdate stores
	/// it. A state stays active by returning its own method.
	/// </summary>
	public delegate void StateDelegate(out StateDelegate nextState);
	
	/// <summary>
	/// One clip is picked at random from each array, and an empty array plays nothing.
	/// </summary>
	public AudioClip[] m_sndCharacterJump;
	public AudioClip[] m_sndCharacterLand;
	public AudioClip[] m_sndCharacterHurt;
	
	protected Transform m_camera;
	/// <summary>
	/// Euler offset of the camera from the body. x is pitch and is clamped to ±100 by every state
	/// that turns the view. The walk state bleeds y into the body yaw.
	/// </summary>
	protected Vector3 m_head_angle;
	protected Vector3 m_head_offset;
	protected Vector3 m_body_angle;
	protected float m_body_lean;
	/// <summary>
	/// m_head_punch is a recoil impulse that decays to zero, and m_head_punch_actual chases it. The
	/// camera uses m_head_punch_actual.
	/// </summary>
	protected Vector3 m_head_punch;
	protected Vector3 m_head_punch_actual;
	/// <summary>
	/// Grows at 180°/s and spins half of the punch about the view axis, so recoil wobbles instead
	/// of pushing in a straight line.
	/// </summary>
	protected float m_head_punch_angle;
	/// <summary>
	/// m_head_fov is the target set by states, and m_head_fov_offset is the zoom from
	/// SetZoomOffset. m_head_fov_actual is the eased sum, added to a base of 80.
	/// </summary>
	protected float m_head_fov;
	protected float m_head_fov_actual;
	protected float m_head_fov_offset;
	protected float m_head_bob;
	protected float m_head_bob_actual;
	protected float m_head_bob_counter;
	protected float m_head_bob_speed;
	/// <summary>
	/// m_nextUpdateReady is set after each physics step, so the previous-input snapshot happens
	/// only once per physics step.
	/// </summary>
	private StateDelegate m_state;
	private bool m_nextUpdateReady;
	
	/// <summary>
	/// Pending turn in degrees, with x as pitch and y as yaw. States use it up at no more than
	/// 360°/s.
	/// </summary>
	protected Vector3 m_turnInput;
	protected Vector3 m_moveInput;
	protected Vector3 m_moveInput_Previous;
	/// <summary>
	/// Only x is used, and it holds the sprint axis. m_buttonInput_Toggle.x is the latched sprint
	/// state.
	/// </summary>
	protected Vector3 m_buttonInput;
	protected Vector3 m_buttonInput_Previous;
	protected Vector3 m_buttonInput_Toggle;
	protected Vector3 m_angleInput;

	protected float m_currentHeight;
	protected bool m_grounded;
	protected float m_groundDistance;
	protected Vector3 m_groundNormal;
	/// <summary>
	/// The largest downward speed seen while falling. It drives the landing punch and the landing
	/// sound.
	/// </summary>
	protected float m_groundHitSpeed;
	protected Vector3 m_ledgePosition;
	protected Vector3 m_ledgeNormal;
	protected bool m_ledgeClimbable;
	protected float m_ledgeClimbtime;
	protected float m_ledgeClimbfailtime;
	
	protected ladderBehavior m_ladderCurrent;
	protected float m_ladderTime;
	
	protected bool m_plCrouching;
	protected bool m_plSprinting;
	protected float m_plLeaning;
	protected bool m_plDead;

	protected float m_turnSpeed;
	protected bool m_turnPersist;
	protected Vector3 m_turnPersistence;
	
	private PlayerSniper_Rifle m_rifle;
	protected float m_health;
	
	public float Health
	{
		get
		{
			return m_health;
		}
		
		set
		{
			// Only decreases are applied, so setting a higher value leaves health unchanged.
			if (value < m_health) // Hurt
			{
				if (!m_plDead)
				{ // Only alive-states have an audible hurt sound
					if (m_sndCharacterHurt.Length > 0)
					{
						SoundPlayer.playOneShot(m_sndCharacterHurt[Random.Range(0,m_sndCharacterHurt.Length)], m_camera.position, m_camera);
					}
					// Punch size equals the damage taken. For example, a drop from 100 to 80
					// punches a random unit direction times 20.
					PunchView(Random.onUnitSphere*(m_health-value));
				}
				else
				{
					PunchView(Random.onUnitSphere*(m_health-value)*0.5f);
				}
				m_health = value;
				// Only values strictly below zero kill, so health of exactly 0 stays alive.
				if (m_health < 0.0f)
				{
					m_state = new StateDelegate(Movestate_Dead);
					m_plDead = true;
				}
			}
		}
	}
	
	public bool isDead
	{
		get
		{
			return m_plDead;
		}
	}
	
	public Ray EyeRay
	{
		get
		{
			return new Ray(m_camera.position,m_camera.forward);
		}
	}
	
	void Start ()
	{
		m_camera = transform.Find("Camera");
		m_rifle = transform.Find("Rifle").GetComponent<PlayerSniper_Rifle>();
		m_state = new StateDelegate(Movestate_Walk);
		m_head_angle = new Vector3(0.0f,0.0f,0.0f);
		m_body_angle = new Vector3(0.0f,0.0f,0.0f);
		m_head_offset = new Vector3(0.0f,4.4f,0.0f);
		m_currentHeight = 4.4f;
		m_nextUpdateReady = false;
		m_turnSpeed = 1.0f;
		m_turnPersist = false;
		m_health = 100.0f;
		m_plDead = false;
	}
	
	void Update ()
	{
		// The cursor lock is requested again every frame.
		UnityEngine.Screen.lockCursor = true;
		
		// Slowly remove inputs that cause turning over time (controller)
		if (!m_turnPersist)
		{
			// Pending turn decays toward zero without overshooting, by at most 360°/s on pitch and
			// 720°/s on yaw. For example, x = 3 with dt = 0.01 gives min(3, 3.6) = 3, so x becomes
			// 0.
			m_turnInput.x -= Mathf.Min(Mathf.Abs(m_turnInput.x),Time.deltaTime*360.0f)*Mathf.Sign(m_turnInput.x);
			m_turnInput.y -= Mathf.Min(Mathf.Abs(m_turnInput.y),Time.deltaTime*720.0f)*Mathf.Sign(m_turnInput.y);
		}

		// Use the inputs (mouse)
		m_turnInput.x -= (Input.GetAxis("TurnY")+Input.GetAxis("TurnY_JS")*Time.deltaTime*50.0f)*5.0f*m_turnSpeed;
		// Mouse deltas are added as they come. Joystick axes are scaled by deltaTime times 50 for
		// pitch and 100 for yaw, and both are then scaled by 5 and the turn speed.
		m_turnInput.y += (Input.GetAxis("TurnX")+Input.GetAxis("TurnX_JS")*Time.deltaTime*100.0f)*5.0f*m_turnSpeed;
		
		// Handle persistence from elements pushing on the camera (rotational momentum)
		if (m_turnPersist)
		{
			// Each frame the persistence adds itself times 4dt to the turn. If the pending turn
			// exceeds 90% of the stored persistence, the turn becomes the new persistence.
			// Otherwise the persistence shrinks by 0.5 per second.
			Vector3 prevInput = m_turnInput;
			m_turnInput += m_turnPersistence*Time.deltaTime*4.0f;
			if (prevInput.magnitude > m_turnPersistence.magnitude*0.9f)
			{
				m_turnPersistence = prevInput;
			}
			else
			{
				m_turnPersistence -= m_turnPersistence.normalized*Mathf.Min(m_turnPersistence.magnitude,Time.deltaTime*0.5f);
			}
		}
		else
		{
			m_turnPersistence = Vector3.zero;
		}
		
		// Snapshots are taken only when a physics step has run since the last one. This lets
		// rising-edge checks such as the jump compare input across physics steps, even when
		// several frames fall between them.
		if (m_nextUpdateReady)
		{
			m_moveInput_Previous = m_moveInput;
			m_buttonInput_Previous = m_buttonInput;
		}
		m_moveInput = new Vector3(Input.GetAxis("MoveY"),0.0f,-Input.GetAxis("MoveX"));
		// The clamp runs before y is filled, so the Vertical axis does not count toward the
		// horizontal length. y above 0.5 means jump or climb, and y below -0.5 means crouch or
		// drop.
		if (m_moveInput.magnitude > 1.0f) m_moveInput = m_moveInput.normalized;
		m_moveInput.y = Input.GetAxis("Vertical");
		float newButton_Sprint = Input.GetAxis("Speed");
		// Sprint flips only when the axis crosses above 0.5 from below, so holding the button does
		// not keep toggling it.
		if (newButton_Sprint > 0.5f && m_buttonInput.x < 0.5f)
		{
			if (m_buttonInput_Toggle.x < 0.5f)
			{
				m_buttonInput_Toggle.x = 1.0f;
			}
			else
			{
				m_buttonInput_Toggle.x = 0.0f;
			}
		}
		m_buttonInput.x = newButton_Sprint;
		// Sprint is cancelled when move input is nearly zero, the body is kinematic, or speed is
		// below 1.
		if (m_moveInput.magnitude < 0.1f || rigidbody.isKinematic || rigidbody.velocity.magnitude < 1.0f)
		{
			m_buttonInput_Toggle.x = 0.0f;
		}
		
		m_angleInput.x = Input.GetAxis("Lean");
		
		m_nextUpdateReady = false;
		
		// Ground is sampled per frame, and the states read the result during physics steps.
		m_grounded = OnGround(out m_groundDistance, out m_groundNormal);
		SubUpdate();
	}
	
	private void SubUpdate()
	{
		// Target heights are 4.4 standing and 2 crouching. The dead height of 1 overrides both.
		if (m_plCrouching)
		{
			m_currentHeight = 2.0f;
		}
		else
		{
			m_currentHeight = 4.4f;
		}
		if (m_plDead)
		{
			m_currentHeight = 1.0f;
		}
		
		// The eye eases at 10 units/s. Going from standing to crouching closes a gap of 2.4 in
		// 0.24 s, while the capsule below resizes at once.
		float heightDiff = m_currentHeight - m_head_offset.y;
		heightDiff = Mathf.Min(Mathf.Abs(heightDiff),10.0f*Time.deltaTime)*Mathf.Sign(heightDiff);
		m_head_offset.y += heightDiff;
		
		GetComponent<CapsuleCollider>().center = new Vector3(0.0f,m_currentHeight*0.5f,0.0f);
		GetComponent<CapsuleCollider>().height = m_currentHeight;
		
		// Lean targets ±1 only when the lean magnitude is above 0.5, otherwise 0, and moves toward
		// it at 4 units/s.
		if (Mathf.Abs(m_plLeaning) > 0.5f)
		{
			heightDiff = Mathf.Sign(m_plLeaning) - m_body_lean;
		}
		else
		{
			heightDiff = 0.0f - m_body_lean;
		}
		heightDiff = Mathf.Min(Mathf.Abs(heightDiff),4.0f*Time.deltaTime)*Mathf.Sign(heightDiff);
		m_body_lean += heightDiff;
		
		m_head_punch_angle += 180.0f*Time.deltaTime;
		Vector3 punchdiff = m_head_punch - m_head_punch_actual;
		// Each frame closes at least half of the remaining gap, or 25 per second if that is
		// larger. For example, a gap of 10 with dt = 0.02 gives max(5, 0.5) = 5.
		float puncheDiff = Mathf.Max(punchdiff.magnitude/2.0f,Mathf.Min(punchdiff.magnitude,25.0f*Time.deltaTime));
		if (puncheDiff > 0.0f)
		{
			m_head_punch_actual += punchdiff.normalized*puncheDiff;
		}
		punchdiff = m_head_punch;
		// The target itself decays to zero at 25 units/s, so a punch rises quickly and then fades.
		puncheDiff = Mathf.Min(punchdiff.magnitude,25.0f*Time.deltaTime);
		if (puncheDiff > 0.0f)
		{
			m_head_punch -= punchdiff.normalized*puncheDiff;
		}
		
		// While zoomed (a negative zoom offset) the lower of the movement FOV offset and the zoom
		// offset wins, so zooming in overrides sprint widening; unzoomed, the movement offset applies.
		heightDiff = (m_head_fov_offset < 0.0f ? Mathf.Min(m_head_fov,m_head_fov_offset) : m_head_fov) - m_head_fov_actual;
		// Closes a fifth of the gap or 30°/s, whichever is larger. For example, going from 0 to a
		// sprint target of 10 with dt = 0.02 moves by max(2, 0.6) = 2.
		heightDiff = Mathf.Max(Mathf.Abs(heightDiff)/5.0f,Mathf.Min(Mathf.Abs(heightDiff),30.0f*Time.deltaTime))*Mathf.Sign(heightDiff);
		m_head_fov_actual +=  heightDiff;
		
		// Bob amplitude eases at 10 units/s, and the phase advances by bob speed times π times dt.
		heightDiff = m_head_bob-m_head_bob_actual;
		heightDiff = Mathf.Min(Mathf.Abs(heightDiff),10.0f*Time.deltaTime)*Mathf.Sign(heightDiff);
		m_head_bob_actual += heightDiff;
		m_head_bob_counter += m_head_bob_speed*Time.deltaTime*3.14f;
		// Make head bob (headcam) oval for more realistic results
		Vector3 caBob = new Vector3(Mathf.Sin(m_head_bob_counter*0.5f)*0.1f,Mathf.Cos(m_head_bob_counter)*0.1f, 0.0f);
		// Sway runs at half the vertical frequency with an amplitude of 0.1, scaled by the eased
		// bob.
		caBob *= m_head_bob_actual;
		
		// Body rotation is written from m_body_angle every frame, which replaces any rotation
		// physics applied.
		transform.rotation = Quaternion.Euler(m_body_angle);
		Vector3 cameraAngle = m_head_angle;
		// Half of the punch is applied directly and half is rotated by the spinning angle.
		cameraAngle += Quaternion.Euler(0.0f,0.0f,m_head_punch_angle)*m_head_punch_actual*0.5f + m_head_punch_actual*0.5f;
		// A full lean rolls the camera 30°. It also shifts the camera sideways by 0.35 × height
		// and down by 0.2 × height, which is 1.54 and 0.88 when standing at 4.4.
		cameraAngle.z += m_body_lean*30.0f;
		m_camera.rotation = transform.rotation*Quaternion.Euler(cameraAngle);
		
		Vector3 cameraOffset = m_head_offset + caBob;
		cameraOffset.x -= m_body_lean*m_currentHeight*0.35f;
		cameraOffset.y -= Mathf.Abs(m_body_lean)*m_currentHeight*0.2f;
		m_camera.position = transform.position + transform.rotation*cameraOffset;
		// Base field of view is 80, plus the eased offset.
		m_camera.camera.fieldOfView = 80.0f+m_head_fov_actual;
	}
	
	void FixedUpdate ()
	{
		StateDelegate nextState = null;
		
		// Every state must assign nextState, and the assigned value replaces m_state.
		m_state(out nextState);
		
		m_state = nextState;
		m_nextUpdateReady = true;
	}
	
	public void PunchView(Vector3 n_punchVal)
	{
		// Punches add up and fade out in SubUpdate.
		m_head_punch += n_punchVal;
	}

	public void KickView(Vector3 n_kickVal)
	{
		// A permanent change to the head angle. Later pitch is clamped by the states, and the walk
		// state moves yaw into the body.
		m_head_angle += n_kickVal;
	}

	public void SetTurnSpeed(float n_turnSpeed)
	{
		m_turnSpeed = n_turnSpeed;
	}

	public void SetZoomOffset(float n_fov_offset)
	{
		// A negative value zooms in and overrides the sprint widening in SubUpdate.
		m_head_fov_offset = n_fov_offset;
	}

	public void SetTurnPersist(bool n_persist)
	{
		m_turnPersist = n_persist;
	}
	
	public float GetPlayerHeight()
	{
		return m_currentHeight;
	}

	private bool OnGround(out float o_groundDistance, out Vector3 o_groundNormal)
	{
		// Currently set to only stand flatly on the ground. Wouldn't be hard to add angle, or make the player glue to
		// the ground.
		RaycastHit hitInfo;
		// Samples the centre and four points 0.77 out along the body axes.
		Vector3[] ground_sample = {new Vector3(0.0f,0.0f,0.0f),new Vector3(1.0f,0.0f,0.0f),new Vector3(0.0f,0.0f,1.0f),
								   new Vector3(-1.0f,0.0f,0.0f),new Vector3(0.0f,0.0f,-1.0f)};
		for (int k = 0;k < 5;k++)
		{
			// Rays start 0.77 above the feet and are cast down up to 10.77 against layer 8.
			Vector3 ground_from = transform.position+new Vector3(0.0f,0.77f,0.0f) + ground_sample[k]*0.77f;
			if (Physics.Raycast(ground_from, Vector3.down, out hitInfo, 10.77f, 1 << 8))
			{
				o_groundDistance = hitInfo.distance;
				o_groundNormal = hitInfo.normal;
				// A hit counts only within 0.80849993, which is about 0.04 below the feet. A
				// farther hit moves on to the next sample.
				if (hitInfo.distance > 0.80849993f) continue;
				return true;
			}
		}
		// If no sample is close enough, the result is 10 with an upward normal.
		o_groundDistance = 10.0f;
		o_groundNormal = Vector3.up;
		return false;
	}
	
	private bool FindLadder(out ladderBehavior o_hitLadder)
	{
		o_hitLadder = null;
		float maxDistance = 1.4f;
		
		Vector3 ray_from = m_camera.position;
		
		RaycastHit hitInfo;
		// The ray starts at the eye and runs along body forward, ignoring pitch, for up to 1.4
		// against layer 11. The ladder component is looked up on the parent of the hit collider.
		if (Physics.Raycast(ray_from, transform.rotation*Vector3.forward, out hitInfo, maxDistance, 1 << 11))
		{
			ladderBehavior hit = null;
			hit = hitInfo.collider.gameObject.transform.parent.gameObject.GetComponent<ladderBehavior>();
			if (hit)
			{
				o_hitLadder = hit;
				return true;
			}
		}
		return false;
	}
	
	private void Movestate_Walk (out StateDelegate nextState) // Most typical state - handle ground movement
	{
		// Yaw input turns the body at up to 360°/s. Yaw left on the head from falling, hanging or
		// kicks is bled into the body at 90°/s, so the view direction holds while the body catches
		// up.
		float xDiff = Mathf.Min(Mathf.Abs(m_turnInput.y),360.0f*Time.deltaTime)*Mathf.Sign(m_turnInput.y);
		m_body_angle.y += xDiff;
		m_turnInput.y -= xDiff;
		xDiff = Mathf.Min(Mathf.Abs(m_head_angle.y),90.0f*Time.deltaTime)*Mathf.Sign(m_head_angle.y);
		m_head_angle.y -= xDiff;
		m_body_angle.y += xDiff;
		
		xDiff = Mathf.Min(Mathf.Abs(m_turnInput.x),360.0f*Time.deltaTime)*Mathf.Sign(m_turnInput.x);
		m_head_angle.x += xDiff;
		m_turnInput.x -= xDiff;
		m_head_angle.x = Mathf.Min(100.0f,Mathf.Max(-100.0f,m_head_angle.x));
		
		m_plCrouching = false;
		m_plSprinting = false;
		
		if (m_buttonInput_Toggle.x > 0.5f)
		{
			m_plSprinting = true;
		}
		// Crouch overrides sprint.
		if (m_moveInput.y < -0.5f)
		{
			m_plCrouching = true;
			m_plSprinting = false;
		}
		
		m_plLeaning = m_angleInput.x;
		// Reset here so that a fall measures its own peak speed.
		m_groundHitSpeed = 0.0f;
		
		m_head_bob_speed = 0.1f;
		m_head_bob = 0.0f;
		
		m_rifle.SetHoldState(PlayerSniper_Rifle.HoldState.RELAX);
		
		// Horizontal velocity is replaced rather than added to, and vertical velocity is kept.
		// Inside FixedUpdate, Time.deltaTime is the fixed step. At 0.02 with full input, the speed
		// is 8 for walking, 4 for crouching and 16 for sprinting.
		if (m_grounded)
		{
			Vector3 moveVelocity = rigidbody.velocity;
			Vector3 horizontalVelocity = new Vector3(moveVelocity.x,0.0f,moveVelocity.z);
			Vector3 desiredVelocity = new Vector3(m_moveInput.x,0.0f,m_moveInput.z);
			m_head_bob = desiredVelocity.magnitude;
			m_head_bob_speed = 4.3f*desiredVelocity.magnitude;
			float moveScale = 400.0f;
			m_head_fov = 0.0f;
			if (m_plCrouching)
			{
				moveScale = 200.0f;
				m_head_fov = -5.0f;
				m_head_bob_speed *= 0.5f;
			}
			else if (m_plSprinting)
			{
				moveScale = 800.0f;
				m_head_fov = 10.0f;
				m_head_bob *= 2.0f;
				m_rifle.SetHoldState(PlayerSniper_Rifle.HoldState.BUSY);
			}
			desiredVelocity = transform.rotation*desiredVelocity*Time.deltaTime*moveScale;
			moveVelocity.x = desiredVelocity.x;
			moveVelocity.z = desiredVelocity.z;
			
			// A ladder ahead takes priority over jumping.
			if (m_moveInput.z > 0.0f && FindLadder(out m_ladderCurrent))
			{
				m_ladderTime = 0.0f;
				rigidbody.isKinematic = true;
				nextState = new StateDelegate(Movestate_LadderClimb);
			}
			else if (m_moveInput.y > 0.5f && m_moveInput_Previous.y < 0.5f)
			{
				moveVelocity.y = 10.0f;
				// Fix for sticking to the ground
				rigidbody.transform.position = new Vector3(rigidbody.transform.position.x,
				                                           rigidbody.transform.position.y+0.1f,
				                                           rigidbody.transform.position.z);
				m_grounded = false;
				if (m_sndCharacterJump.Length > 0)
				{
					SoundPlayer.playOneShot(m_sndCharacterJump[Random.Range(0,m_sndCharacterJump.Length)], m_camera.position, m_camera);
				}
				rigidbody.velocity = moveVelocity;
				// Walk stays the next state, and Fall takes over once OnGround reports no ground.
				nextState = new StateDelegate(Movestate_Walk);
			}
			else
			{
				rigidbody.velocity = moveVelocity;
				nextState = new StateDelegate(Movestate_Walk);
			}
		}
		else
		{
			// Velocity is not touched on this step, and the fall state handles the next one.
			nextState = new StateDelegate(Movestate_Fall);
		}
	}
	
	private void Movestate_Fall (out StateDelegate nextState) // State for falling through the air
	{
		// In the air, only 10% of the yaw turns the body and 40% turns the head. The rest of the
		// yaw used up here is dropped.
		float xDiff = Mathf.Min(Mathf.Abs(m_turnInput.y),360.0f*Time.deltaTime)*Mathf.Sign(m_turnInput.y);
		m_body_angle.y += xDiff*0.1f;
		m_head_angle.y += xDiff*0.4f;
		m_turnInput.y -= xDiff;
		
		xDiff = Mathf.Min(Mathf.Abs(m_turnInput.x),360.0f*Time.deltaTime)*Mathf.Sign(m_turnInput.x);
		m_head_angle.x += xDiff;
		m_turnInput.x -= xDiff;
		m_head_angle.x = Mathf.Min(100.0f,Mathf.Max(-100.0f,m_head_angle.x));
		
		m_plCrouching = false;
		m_plSprinting = false;
		m_plLeaning = 0.0f;
		
		m_groundHitSpeed = Mathf.Max(-rigidbody.velocity.y,m_groundHitSpeed);
		
		m_head_bob_speed = 0.1f;
		m_head_bob = 0.0f;
		
		m_rifle.SetHoldState(PlayerSniper_Rifle.HoldState.BUSY);
		
		// Holding up checks for a ledge to hang from first, then a step to climb.
		if (m_moveInput.y > 0.5f)
		{
			if (FindLedge(out m_ledgePosition, out m_ledgeNormal, out m_ledgeClimbable, 1.5f, -1.0f))
			{
				m_groundHitSpeed = 0.0f;
				nextState = new StateDelegate(Movestate_Ledgehang);
				return;
			}
			if (FindStep(out m_ledgePosition, out m_ledgeNormal, out m_ledgeClimbable, -1.0f, -3.5f))
			{
				m_ledgeClimbtime = 0.0f;
				m_ledgeClimbfailtime = 0.0f;
				m_groundHitSpeed = 0.0f;
				nextState = new StateDelegate(Movestate_Ledgeclimb);
				return;
			}
		}
		if (m_moveInput.z > 0.0f && FindLadder(out m_ladderCurrent))
		{
			m_ladderTime = 0.0f;
			rigidbody.isKinematic = true;
			nextState = new StateDelegate(Movestate_LadderClimb);
			return;
		}
		if (!m_grounded)
		{
			Vector3 moveVelocity = rigidbody.velocity;
			Vector3 horizontalVelocity = new Vector3(moveVelocity.x,0.0f,moveVelocity.z);
			// Air control adds to the velocity instead of setting it. At a 0.02 step, full input
			// adds 0.2 units/s per step.
			Vector3 desiredVelocity = transform.rotation*new Vector3(m_moveInput.x,0.0f,m_moveInput.z)*Time.deltaTime*10.0f;
			moveVelocity.x += desiredVelocity.x;
			moveVelocity.z += desiredVelocity.z;
			rigidbody.velocity = moveVelocity;
			// Field of view widens with fall speed, so a fall at 20 units/s adds 3.6.
			m_head_fov = m_groundHitSpeed*0.18f;
			nextState = new StateDelegate(Movestate_Fall);
		}
		else
		{
			// Punch grows with the square of the speed, so a landing at 10 units/s gives a size of
			// 2. x is made positive plus 0.5, so the view always nods the same way.
			Vector3 headPunch = Random.onUnitSphere*(m_groundHitSpeed*m_groundHitSpeed)*0.02f;
			headPunch.x = Mathf.Abs(headPunch.x) + 0.5f;
			m_head_punch += headPunch;
			if (m_groundHitSpeed > 9.25f && m_sndCharacterLand.Length > 0)
			{
				SoundPlayer.playOneShot(m_sndCharacterLand[Random.Range(0,m_sndCharacterLand.Length)], m_camera.position, m_camera);
			}
			nextState = new StateDelegate(Movestate_Walk);
		}
	}
	
	private void Movestate_Ledgehang(out StateDelegate nextState) // State for hanging off an edge
	{
		// Turning runs at half rate, with yaw clamped to ±60 on the head only, so the body keeps
		// facing the wall.
		float xDiff = Mathf.Min(Mathf.Abs(m_turnInput.y),360.0f*Time.deltaTime)*Mathf.Sign(m_turnInput.y);
		m_head_angle.y += xDiff*0.5f;
		m_turnInput.y -= xDiff;
		m_head_angle.y = Mathf.Min(60.0f,Mathf.Max(-60.0f,m_head_angle.y));
		
		xDiff = Mathf.Min(Mathf.Abs(m_turnInput.x),360.0f*Time.deltaTime)*Mathf.Sign(m_turnInput.x);
		m_head_angle.x += xDiff*0.5f;
		m_turnInput.x -= xDiff;
		m_head_angle.x = Mathf.Min(100.0f,Mathf.Max(-100.0f,m_head_angle.x));
		
		m_plCrouching = false;
		m_plSprinting = false;
		m_head_fov = 0.0f;
		
		m_plLeaning = m_angleInput.x;
		
		m_head_bob_speed = 0.1f;
		m_head_bob = 0.0f;
		
		m_rifle.SetHoldState(PlayerSniper_Rifle.HoldState.BUSY);
		
		// Don't fall while hanging off the given ledge
		if (!rigidbody.isKinematic)
		{
			rigidbody.velocity = Vector3.zero;
			rigidbody.isKinematic = true;
		}
		// The body is pinned every step, 1.2 out from the ledge along its normal and one player
		// height below it, which puts the eye near ledge level.
		transform.position = m_ledgePosition + m_ledgeNormal*1.2f + new Vector3(0.0f,-m_currentHeight,0.0f);
		
		if (m_moveInput.y < -0.5f)
		{
			rigidbody.isKinematic = false;
			nextState = new StateDelegate(Movestate_Fall);
		}
		else if (m_moveInput.y > 0.5f && m_moveInput_Previous.y < 0.5f && m_ledgeClimbable)
		{
			rigidbody.isKinematic = false;
			m_ledgeClimbtime = 0.0f;
			m_ledgeClimbfailtime = 0.0f;
			nextState = new StateDelegate(Movestate_Ledgeclimb);
		}
		else
		{
			nextState = new StateDelegate(Movestate_Ledgehang);
		}
	}
	
	private void Movestate_Ledgeclimb(out StateDelegate nextState) // State for climbing off a ledge
	{
		float xDiff = Mathf.Min(Mathf.Abs(m_turnInput.y),360.0f*Time.deltaTime)*Mathf.Sign(m_turnInput.y);
		m_head_angle.y += xDiff*0.5f;
		m_turnInput.y -= xDiff;
		m_head_angle.y = Mathf.Min(60.0f,Mathf.Max(-60.0f,m_head_angle.y));
		
		xDiff = Mathf.Min(Mathf.Abs(m_turnInput.x),360.0f*Time.deltaTime)*Mathf.Sign(m_turnInput.x);
		m_head_angle.x += xDiff*0.5f;
		m_turnInput.x -= xDiff;
		m_head_angle.x = Mathf.Min(100.0f,Mathf.Max(-100.0f,m_head_angle.x));
		
		m_plCrouching = false;
		m_plSprinting = false;
		m_head_fov = 0.0f;
		
		m_plLeaning = 0.0f;
		
		m_head_bob_speed = 0.1f;
		m_head_bob = 0.0f;
		
		m_rifle.SetHoldState(PlayerSniper_Rifle.HoldState.BUSY);
		
		Vector3 posCur = transform.position;
		// While below the ledge, the body is pushed up and forward at 1200dt (24 at a 0.02 step),
		// and that time counts as failure. Once above, it is pushed forward with a slight downward
		// tilt.
		if (posCur.y < m_ledgePosition.y)
		{
			m_ledgeClimbfailtime += Time.deltaTime;
			rigidbody.velocity = (Vector3.up + transform.rotation*Vector3.forward)*1200.0f*Time.deltaTime;
		}
		else
		{
			m_ledgeClimbtime += Time.deltaTime;
			rigidbody.velocity = (Vector3.down*0.05f + transform.rotation*Vector3.forward)*400.0f*Time.deltaTime;
		}
		
		// The climb ends on ground, after more than 0.1 s above the ledge, or after 1 s in total.
		// Horizontal speed is then cut to 20% and vertical speed to zero.
		if (m_grounded || m_ledgeClimbtime > 0.1f || m_ledgeClimbfailtime + m_ledgeClimbtime > 1.0f)
		{
			rigidbody.velocity = new Vector3(rigidbody.velocity.x*0.2f,0.0f,rigidbody.velocity.z*0.2f);
			m_ledgeClimbtime = 0.0f;
			nextState = new StateDelegate(Movestate_Walk);
		}
		else
		{
			nextState = new StateDelegate(Movestate_Ledgeclimb);
		}
	}
	
	private void Movestate_LadderClimb(out StateDelegate nextState) // State for climbing walls that have a ladder on them
	{
		float xDiff = Mathf.Min(Mathf.Abs(m_turnInput.y),360.0f*Time.deltaTime)*Mathf.Sign(m_turnInput.y);
		m_head_angle.y += xDiff*0.5f;
		m_turnInput.y -= xDiff;
		m_head_angle.y = Mathf.Min(60.0f,Mathf.Max(-60.0f,m_head_angle.y));
		
		xDiff = Mathf.Min(Mathf.Abs(m_turnInput.x),360.0f*Time.deltaTime)*Mathf.Sign(m_turnInput.x);
		m_head_angle.x += xDiff*0.5f;
		m_turnInput.x -= xDiff;
		m_head_angle.x = Mathf.Min(100.0f,Mathf.Max(-100.0f,m_head_angle.x));
		
		m_plCrouching = false;
		m_plSprinting = false;
		m_plLeaning = m_angleInput.x;
		
		m_groundHitSpeed = 0.0f;
		
		m_head_bob_speed = 0.1f;
		m_head_bob = 0.0f;
		
		m_rifle.SetHoldState(PlayerSniper_Rifle.HoldState.BUSY);
		
		// Prevent falling while climbing
		rigidbody.isKinematic = true;
		Vector3 lowerPos = m_ladderCurrent.transform.position + m_ladderCurrent.m_ladderStart;
		Vector3 upperPos = m_ladderCurrent.transform.position + m_ladderCurrent.m_ladderEnd;
		Vector3 posCur = transform.position;
		
		// Holding down slides at 15 units/s, and otherwise the body climbs at 5 units/s times the
		// z input.
		if (m_moveInput.y < -0.5f)
		{
			posCur.y += -15.0f*Time.deltaTime;
		}
		else
		{
			posCur.y += m_moveInput.z*5.0f*Time.deltaTime;
		}
		// At the top the feet are clamped so the head sits 0.2 above the ladder end. After 0.1 s
		// there, the state tries a ledge, then a step, and otherwise climbs over using the
		// ladder's wall normal.
		if (posCur.y > upperPos.y-m_currentHeight+0.2f)
		{ // Top of the ladder
			posCur.y = upperPos.y-m_currentHeight+0.2f;
			m_ladderTime += Time.deltaTime;
			if (m_ladderTime > 0.1f)
			{ // Hang or climb from this point
				if (FindLedge(out m_ledgePosition, out m_ledgeNormal, out m_ledgeClimbable, 1.5f, -1.0f))
				{
					rigidbody.isKinematic = false;
					m_groundHitSpeed = 0.0f;
					nextState = new StateDelegate(Movestate_Ledgehang);
					return;
				}
				if (FindStep(out m_ledgePosition, out m_ledgeNormal, out m_ledgeClimbable, -1.0f, -3.5f))
				{
					rigidbody.isKinematic = false;
					m_ledgeClimbtime = 0.0f;
					m_ledgeClimbfailtime = 0.0f;
					m_groundHitSpeed = 0.0f;
					nextState = new StateDelegate(Movestate_Ledgeclimb);
					return;
				}
				m_ledgeNormal = m_ladderCurrent.m_wallNormal;
				m_ledgePosition = upperPos - m_ledgeNormal*1.1f;
				m_ledgeClimbable = true;
				
				rigidbody.isKinematic = false;
				m_ledgeClimbtime = 0.0f;
				m_ledgeClimbfailtime = 0.0f;
				m_groundHitSpeed = 0.0f;
				nextState = new StateDelegate(Movestate_Ledgeclimb);
				return;
			}
		}
		else if (posCur.y < lowerPos.y)
		{ // Bottom of the ladder
			posCur.y = lowerPos.y;
			m_ladderTime += Time.deltaTime;
			if (m_ladderTime > 0.1f)
			{ // Go back to falling
				m_ladderTime = 0.0f;
				rigidbody.isKinematic = false;
				rigidbody.velocity = Vector3.zero;
				nextState = new StateDelegate(Movestate_Fall);
				return;
			}
		}
		else
		{
			// The top and bottom timers drain while the body is mid-ladder, so each 0.1 s hold has
			// to be continuous.
			m_ladderTime = Mathf.Max(0.0f,m_ladderTime - Time.deltaTime);
		}
		// x and z follow the ladder by height fraction, so slanted ladders are tracked. For
		// example, ends at y 0 and 10 with the body at 5 give the midpoint of the ladder.
		float posCurT = (posCur.y-lowerPos.y)/(upperPos.y-lowerPos.y);
		posCur.x = Mathf.Lerp(lowerPos.x,upperPos.x,posCurT);
		posCur.z = Mathf.Lerp(lowerPos.z,upperPos.z,posCurT);
		transform.position = posCur;
		
		if (m_moveInput.y > 0.5f)
		{
			rigidbody.isKinematic = false;
			// Jumping off pushes 10 along the wall normal and 10 up.
			rigidbody.velocity = m_ladderCurrent.m_wallNormal*10.0f + new Vector3(0.0f,10.0f,0.0f);
			nextState = new StateDelegate(Movestate_Fall);
		}
		else
		{
			nextState = new StateDelegate(Movestate_LadderClimb);
		}
	}
	
	private void Movestate_Dead(out StateDelegate nextState) // Dead state
	{
		m_plCrouching = false;
		m_plSprinting = false;
		// 0.6 is above the 0.5 threshold in SubUpdate, so the dead camera rolls fully to one side.
		m_plLeaning = 0.6f;
		
		m_groundHitSpeed = Mathf.Max(-rigidbody.velocity.y,m_groundHitSpeed);
		
		m_head_bob_speed = 0.1f;
		m_head_bob = 0.0f;
		
		m_rifle.SetHoldState(PlayerSniper_Rifle.HoldState.BUSY);
		
		rigidbody.isKinematic = false;
		
		// Health is held at -100 or below, so later damage applies only if it goes even lower.
		m_health = Mathf.Min(-100.0f,m_health);
		
		// No state is ever chosen after this one, so death is permanent.
		nextState = new StateDelegate(Movestate_Dead);
	}
}
