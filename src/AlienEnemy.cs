/*
 * Runs one alien enemy each frame. It rates its suspicion of the player, turns its head in a
 * search sweep or toward the last seen position, aims and fires two spawned cannons, and adds up
 * core damage to decide when it dies. Update calls TargetsUpdate first, then the head look, then
 * recomputes the head forward vector and places the cannons, so each step uses this frame's
 * suspicion. Below suspicion 1 the enemy searches, from 1 it tracks the target and from 2 it
 * fires. Static flags shared by all instances record kills, which raise every enemy's minimum
 * suspicion.
 */
using UnityEngine;
using System.Collections.Generic;

public class AlienEnemy : MonoBehaviour {
	/// <summary>
	/// Memory for one target. Suspicion is clamped to at most 4, and the last seen position and
	/// velocity change only on frames the target is seen.
	/// </summary>
	private struct thinkTarget_t{
		public Transform target;
		public float suspicion;
		public Vector3 lastSeenPosition;
		public Vector3 lastSeenVelocity;
	};

	private const int NO_TARGET = -1;

	public bool m_canBeCommander = true;
	public bool m_borderPatrol = false;
	public float m_minSearchAngle = -20.0f;
	public float m_maxSearchAngle = 20.0f;
	public float m_maxSearchPitch = 0.0f;
	private Vector3 m_searchAngle = Vector3.zero;
	private float m_searchRange = 65.0f;
	private float m_searchRangeAngle = 45.0f;
	private int m_searchState = 0;
	public GameObject m_cannonType;
	public AudioClip m_alertSound;
	public GameObject m_destroyEffect;

	private Transform m_headTransform = null;
	private Quaternion m_headTransformReference = Quaternion.identity;
	private Vector3 m_headForward = Vector3.forward;

	private float m_thinkSuspicion = 0.0f;
	public float ThinkSuspicion{
		get{
			return m_thinkSuspicion;
		}
	}
	/// <summary>
	/// Index into m_targets, or NO_TARGET. m_thinkSuspicion copies that target's suspicion and
	/// keeps its old value while no target is chosen.
	/// </summary>
	private int m_thinkTarget = NO_TARGET;
	private List< thinkTarget_t > m_targets = null;

	private List< GameObject > m_cannons = null;

	private float m_health = 0.0f;
	private List< AlienCore > m_cores = null;
	private List< Transform > m_coreLights = null;
	private bool m_isCommander = false;
	private static List< AlienEnemy > st_enemyList = new List< AlienEnemy >();
	private bool m_coresHurt = false;
	private static bool st_enemyKilled = false;
	private static bool st_commanderKilled = false;
	private bool m_performedDeath = false;

	public static List< AlienEnemy > EnemyList{
		get{
			return st_enemyList;
		}
	}

	/// <summary>
	/// Static fields outlive any one level, so stale list entries and kill flags stay until this
	/// clears them.
	/// </summary>
	public static void ResetState(){
		st_enemyList.Clear();
		st_enemyKilled = false;
		st_commanderKilled = false;
	}

	/// <summary>
	/// If the head bone path is missing, Find returns null and the chained call throws. The rest
	/// rotation is stored so look rotations are applied on top of it.
	/// </summary>
	private void Start(){
		m_headTransform =
			transform.Find( "boneRoot" ).Find( "boneNeck" ).Find( "boneHead" );
		m_headTransformReference = m_headTransform.localRotation;
		st_enemyList.Add( this );
		TargetsGenerate();
		WeaponsGenerate();
		CoreInfoGenerate();
	}

	private void OnDestroy(){
		st_enemyList.Remove( this );
	}

	private void Update(){
		//Updating information about the environment, and set up things.
		TargetsUpdate();
		if( m_thinkSuspicion < 1.0f ){
			LookAtSearch();
		}else{
			LookAtTarget();
		}
		// The head bone's local up axis serves as its facing, which the sight cone test and the
		// LookAt ray use.
		m_headForward = m_headTransform.rotation * Vector3.up;
		WeaponsUpdate();

		//After information is gathered, act.
		if( m_thinkTarget != NO_TARGET && m_thinkSuspicion >= 2.0f ){
			for( int i = 0; i < m_cannons.Count; ++i ){
				if( Random.value > 0.8f ){
					m_cannons[ i ].GetComponent< enemyCannon >( ).Fire();
				}
			}
		}
		// Border patrol enemies never recompute health, so they cannot die from shot cores and
		// never set m_coresHurt.
		if( !m_borderPatrol ){
			CoreInfoUpdate();
		}
	}

	private void CoreInfoGenerate(){
		m_health = 0.0f;
		m_cores = new List< AlienCore >();
		m_coreLights = new List< Transform >();
		CoreInfoGenerate_Recursive( transform );
		m_health /= 3.0f;
		m_coresHurt = false;
		m_isCommander = false;
		m_performedDeath = false;
	}

	private void CoreInfoGenerate_Recursive( Transform n_transform ){
		foreach( Transform child in n_transform ){
			if( child.GetComponent< AlienCore >() ){
				m_cores.Add( child.GetComponent< AlienCore >() );
				m_health += child.GetComponent< AlienCore >().m_power;
			}
			if( child.gameObject.name == "lightCore" && child.light ){
				m_coreLights.Add( child );
			}
			CoreInfoGenerate_Recursive(
				child
			);
		}
	}

	private void CoreInfoUpdate(){
		m_health = 0.0f;
		foreach( AlienCore core in m_cores ){
			if( !core.Shot ){
				m_health += core.m_power/3.0f;
			}else{
				// A shot core subtracts two thirds of its power. With three cores of power 10,
				// health starts at 10, and shooting one gives 3.33 + 3.33 - 6.67 = 0, which
				// already triggers death.
				m_health += core.m_power/3.0f - core.m_power;
				m_coresHurt = true;
			}
		}
		// m_performedDeath stops the effect and flags from repeating during the 0.3 second delay.
		// The cannons need their own Destroy because they are not children of this object.
		if( m_health <= 0.0f && !m_performedDeath ){
			GameObject deleff = (GameObject)Object.Instantiate(
				m_destroyEffect,
				m_headTransform.position,
				Quaternion.identity
			);
			Object.Destroy( deleff, 5.0f );
			foreach( GameObject cannon in m_cannons ){
				Object.Destroy( cannon, 0.3f );
			}
			Object.Destroy( gameObject, 0.3f );

			st_enemyKilled = true;
			m_performedDeath = true;
			if( m_isCommander ){
				st_commanderKilled = true;
			}
		}
	}

	/// <summary>
	/// Call this only after Start, since m_cores and m_coreLights are built there. A commander's
	/// death raises every enemy's suspicion floor to 1.75.
	/// </summary>
	public void SetAsCommander(){
		foreach( AlienCore core in m_cores ){
			core.SetColor( new Color( 0.2f, 0.1f, 1.0f ) );
		}

		foreach( Transform light in m_coreLights ){
			light.light.color = new Color( 0.2f, 0.1f, 1.0f );
		}

		m_isCommander = true;

		transform.localScale *= 1.2f;
	}

	private void WeaponsGenerate(){
		m_cannons = new List< GameObject >();
		// The cannons are parented to this object's parent. WeaponsUpdate treats index 0 as the
		// left cannon and index 1 as the right.
		for( int i = 0; i < 2; ++i ){
			GameObject newcannon = (GameObject)Object.Instantiate(
				m_cannonType
			);
			newcannon.transform.parent = transform.parent;
			newcannon.name = "alienCannon";
			m_cannons.Add( newcannon );
		}
	}

	private void WeaponsUpdate(){
		Quaternion rotationBone = m_headTransform.rotation;
		rotationBone *= Quaternion.Euler( -90.0f, 0.0f, 90.0f );
		Vector3 targetPos = Vector3.zero;
		if( m_thinkTarget != NO_TARGET ){
			targetPos = m_targets[ m_thinkTarget ].lastSeenPosition;
			// Leads the shot by moving the aim point by velocity times distance/100. At 50 units
			// with velocity (10,0,0), the aim point moves 5 units along x.
			float tarNum = (
				m_targets[ m_thinkTarget ].lastSeenPosition - transform.position
			).magnitude/100.0f;
			targetPos += m_targets[ m_thinkTarget ].lastSeenVelocity*tarNum;
		}

		if( m_cannons.Count >= 1 ){
			m_cannons[ 0 ].transform.position =
				m_headTransform.position + rotationBone*Vector3.left*3.3f;
			if( m_thinkTarget != NO_TARGET && m_thinkSuspicion >= 1.0f ){
				m_cannons[ 0 ].transform.rotation = Quaternion.FromToRotation(
					Vector3.forward,
					targetPos - m_cannons[ 0 ].transform.position
				);
			}else{
				m_cannons[ 0 ].transform.rotation = rotationBone;
			}
		}
		if( m_cannons.Count >= 2 ){
			m_cannons[ 1 ].transform.position =
				m_headTransform.position + rotationBone*Vector3.right*3.3f;
			if( m_thinkTarget != NO_TARGET && m_thinkSuspicion >= 1.0f ){
				m_cannons[ 1 ].transform.rotation = Quaternion.FromToRotation(
					Vector3.forward,
					targetPos - m_cannons[ 1 ].transform.position
				);
			}else{
				m_cannons[ 1 ].transform.rotation = rotationBone;
			}
		}
	}

	private void TargetsGenerate(){
		m_targets = new List< thinkTarget_t >();
		thinkTarget_t newtarget = new thinkTarget_t();
		// The only target is the parent of the object tagged MainCamera.
		newtarget.target = GameObject.FindWithTag( "MainCamera" ).transform.parent;
		newtarget.suspicion = 0.0f;
		newtarget.lastSeenPosition = newtarget.target.position;
		newtarget.lastSeenVelocity = Vector3.zero;
		m_targets.Add( newtarget );
		m_thinkTarget = NO_TARGET;
	}

	private void TargetsUpdate(){
		// Between 0.5 and 2 the current target is kept. Otherwise the target with the highest
		// (1/(distance+1) + 1) * suspicion is picked, so suspicion outweighs distance.
		if( m_thinkSuspicion > 0.5f && m_thinkSuspicion < 2.0f ){

		}else{
			float maxpowr = -1.0f;
			m_thinkTarget = NO_TARGET;
			for( int i = 0; i < m_targets.Count; ++i ){
				float tpwr = 1.0f / (
					( m_headTransform.transform.position
						- m_targets[ i ].target.position ).magnitude + 1.0f
				);
				tpwr = ( tpwr + 1.0f ) * m_targets[ i ].suspicion;
				if( tpwr > maxpowr ){
					m_thinkTarget = i;
					maxpowr = tpwr;
				}
			}
		}

		for( int i = 0; i < m_targets.Count; ++i ){
			thinkTarget_t tt = m_targets[ i ];

			var player = tt.target.GetComponent< PlayerSniper_Stealth >();
			var playerMovement = tt.target.GetComponent< PlayerSniper_Movement >();
			if( player && playerMovement ){
				float notva = player.NoticeValue;
				float actva = player.ActivityValue;
				float thwa = 0.0f;
				float cvkr = 0.0f;

				// Aims at the top of the player, or at the eye ray origin once suspicion is above
				// 1.
				Vector3 diff =
					playerMovement.transform.position - m_headTransform.position;
				diff.y += playerMovement.GetPlayerHeight();
				if( tt.suspicion > 1.0f ){
					Ray playerEye = playerMovement.EyeRay;
					diff = playerEye.origin - m_headTransform.position;
				}

				const int NUM_RAYCAST_CHECKS = 2;
				bool noticed = false;
				// Casts three rays from the head to points lowered by 0, 0.45 and 0.9 of the
				// player's height. The player counts as seen if any ray gets within 0.25 of its
				// end without hitting layers 8 or 13.
				for( int ii = 0; ii <= NUM_RAYCAST_CHECKS; ++ii ){
					Vector3 diffOffset = diff;
					const float HEIGHT_MAX = 0.9f;
					diffOffset.y -= playerMovement.GetPlayerHeight() *
							ii/(float)NUM_RAYCAST_CHECKS *
							HEIGHT_MAX;
					if( Physics.Raycast(
						m_headTransform.position, diffOffset.normalized,
						diffOffset.magnitude - 0.25f,
						layerMask: ( 1 << 8 | 1 << 13 )
					) == false ){
						noticed = true;
						break;
					}
				}

				Vector3 look = diff.normalized;
				Vector3 playerlook = player.GetLookRay().direction;

				// At distance 9, playerCol is 0.2, so the player's look must have a dot product
				// below -0.8 with the head-to-player direction.
				float playerCol = 2.0f/(diff.magnitude + 1.0f);

				// The gaze bonus applies only when the player looks back and stands within 45
				// degrees of the head's forward. Past 65 units it shrinks as 1/(1 + excess).
				if( Vector3.Dot( look, playerlook ) < -1.0f + playerCol &&
					Vector3.Dot( look, m_headForward ) > Mathf.Cos(
						m_searchRangeAngle*Mathf.Deg2Rad
					)
				){
					thwa = 1.0f/( 1.0f + Mathf.Max( 0.0f, diff.magnitude - m_searchRange ) );
				}
				// The proximity bonus is 1 within 6 units and falls to 0 at 18 units.
				cvkr = Mathf.Clamp( ( 1.0f - diff.magnitude/18.0f )*1.5f, 0.0f, 1.0f );
				thwa += cvkr;
				actva += thwa;
				notva = Mathf.Clamp( notva + thwa * 1.1f, -1.0f, 1.0f );
				float targetAggressiveness = 0.5f;
				if( tt.suspicion > 1.0f ){
					targetAggressiveness = 1.0f;
				}
				float dmk = 1.0f;
				if( diff.magnitude > m_searchRange ){
					dmk = 1.0f/( 1.0f + Mathf.Max( 0.0f, ( diff.magnitude - m_searchRange )*0.25f ) );
				}
				// Seen with positive notice, suspicion rises by notice*activity*range factor per
				// second, at half rate while suspicion is 1 or less. Negative notice lowers it, at
				// quarter rate when seen. Unseen with non-negative notice, it decays only beyond
				// the search range.
				if( noticed ){
					if( notva > 0.0f ){
						tt.suspicion += notva*actva*dmk*Time.deltaTime*targetAggressiveness;
					}else{
						tt.suspicion += notva*0.25f*Time.deltaTime*targetAggressiveness;
					}
				}else{
					if( notva < 0.0f ){
						tt.suspicion += notva*Time.deltaTime*targetAggressiveness;
					}else{
						tt.suspicion -= 0.1f * (1.0f-dmk) * Time.deltaTime * targetAggressiveness;
					}
				}
				// After a commander's death suspicion stays at least 1.75. After any kill or a
				// shot core it stays at least 1.01, which keeps the enemy tracking.
				if( st_commanderKilled ){
					tt.suspicion = Mathf.Clamp( tt.suspicion, 1.75f, 4.0f );
				}else if( m_coresHurt || st_enemyKilled ){
					tt.suspicion = Mathf.Clamp( tt.suspicion, 1.01f, 4.0f );
				}else{
					tt.suspicion = Mathf.Clamp( tt.suspicion, 0.0f, 4.0f );
				}

				if( noticed ){
					Vector3 pos = tt.target.position;
					pos.y += playerMovement.GetPlayerHeight()*0.5f;
					tt.lastSeenPosition = pos;
					tt.lastSeenVelocity = tt.target.rigidbody.velocity;
				}
			}

			m_targets[ i ] = tt;
		}

		if( m_thinkTarget != NO_TARGET ){
			float lastSuspicion = m_thinkSuspicion;
			m_thinkSuspicion = m_targets[ m_thinkTarget ].suspicion;
			// The alert plays when suspicion crosses 1 or 2. If both are crossed in one frame, it
			// plays once.
			if( m_thinkSuspicion > 1.0f && lastSuspicion <= 1.0f ){
				GameObject audSourceObj = SoundPlayer.playOneShot(
					m_alertSound,
					m_headTransform.position,
					m_headTransform
				);
				audSourceObj.audio.minDistance = 80.0f;
				audSourceObj.audio.maxDistance = 120.0f;
				audSourceObj.audio.spread = 10.0f;
			}else if( m_thinkSuspicion > 2.0f && lastSuspicion <= 2.0f ){
				GameObject audSourceObj = SoundPlayer.playOneShot(
					m_alertSound,
					m_headTransform.position,
					m_headTransform
				);
				audSourceObj.audio.minDistance = 80.0f;
				audSourceObj.audio.maxDistance = 120.0f;
				audSourceObj.audio.spread = 10.0f;
			}
		}
	}

	private void LookAtSearch(){
		if( Mathf.Abs( m_maxSearchPitch ) < 0.1f ){
			m_maxSearchPitch = 0.1f;
		}
		// State 0 yaws down to the minimum at 20 degrees per second, state 1 pitches out to the
		// limit at 10 degrees per second, state 2 yaws up to the maximum, and state 3 pitches back
		// until the sign flips, then the cycle repeats.
		if( m_searchState == 0 ){
			m_searchAngle.y -= 20.0f*Time.deltaTime;
			if( m_searchAngle.y < m_minSearchAngle ){
				m_searchAngle.y = m_minSearchAngle;
				m_searchState = 1;
			}
		}else if( m_searchState == 1 ){
			m_searchAngle.x += 10.0f*Time.deltaTime*Mathf.Sign( m_maxSearchPitch );
			if( Mathf.Abs( m_searchAngle.x ) > Mathf.Abs( m_maxSearchPitch ) ){
				m_searchAngle.x = m_maxSearchPitch;
				m_searchState = 2;
			}
		}else if( m_searchState == 2 ){
			m_searchAngle.y += 20.0f*Time.deltaTime;
			if( m_searchAngle.y > m_maxSearchAngle ){
				m_searchAngle.y = m_maxSearchAngle;
				m_searchState = 3;
			}
		}else if( m_searchState == 3 ){
			m_searchAngle.x -= 10.0f*Time.deltaTime*Mathf.Sign( m_maxSearchPitch );
			if( Mathf.Sign( m_searchAngle.x ) * Mathf.Sign( m_maxSearchPitch ) < 0.0f ){
				m_searchAngle.x = 0.0f;
				m_searchState = 0;
			}
		}
		// Yaw goes on the bone's local x axis and pitch on its z axis, both negated.
		m_headTransform.localRotation = m_headTransformReference * Quaternion.Euler(
			-m_searchAngle.y,
			0.0f,
			-m_searchAngle.x
		);
	}

	private void LookAtTarget(){
		if( m_thinkTarget != NO_TARGET ){
			Quaternion targetRot = Quaternion.FromToRotation(
				Vector3.forward,
				m_targets[ m_thinkTarget ].lastSeenPosition - m_headTransform.position
			);
			Vector3 targetPitchYaw = targetRot.eulerAngles;
			//fix for yaw is difference of the transform and targetyaw
			float camYaw = transform.rotation.eulerAngles.y;
			m_headTransform.localRotation = m_headTransformReference *
				Quaternion.Euler( camYaw - targetPitchYaw.y, 0.0f, -targetPitchYaw.x );
		}
	}

	public Ray LookAt{
		get{
			return new Ray( m_headTransform.position, m_headForward );
		}
	}

	private void OnDrawGizmosSelected(){
		// Draws the search wedge 3 units up to the 65 unit range, once level and once at the pitch
		// limit.
		Vector3 origin = transform.position + new Vector3( 0.0f, 3.0f, 0.0f );
		Vector3 min1 = origin + transform.rotation *
			Quaternion.Euler( 0.0f, m_minSearchAngle, 0.0f ) *
			Vector3.forward*m_searchRange;
		Vector3 max1 = origin + transform.rotation *
			Quaternion.Euler( 0.0f, m_maxSearchAngle, 0.0f ) *
			Vector3.forward*m_searchRange;
		Vector3 min2 = origin + transform.rotation *
			Quaternion.Euler( m_maxSearchPitch, m_minSearchAngle, 0.0f ) *
			Vector3.forward*m_searchRange;
		Vector3 max2 = origin + transform.rotation*
			Quaternion.Euler( m_maxSearchPitch, m_maxSearchAngle, 0.0f ) *
			Vector3.forward*m_searchRange;
		Gizmos.color = Color.white;
		Gizmos.DrawLine( origin, min1 );
		Gizmos.DrawLine( origin, max1 );
		Gizmos.DrawLine( min1, max1 );
		Gizmos.DrawLine( origin, min2 );
		Gizmos.DrawLine( origin, max2 );
		Gizmos.DrawLine( min2, max2 );
		Gizmos.DrawLine( min1, min2 );
		Gizmos.DrawLine( max1, max2 );
	}
}
