using UnityEngine;

/// <summary>
/// Moves by raycast each frame so fast shots cannot tunnel through thin colliders.
/// </summary>
public class enemyProjectile : MonoBehaviour {
	public float m_Speed = 20.0f;
	public float m_damage = 40.0f;
	public GameObject m_impactEffect;
	public GameObject m_impactEffectBlood;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		RaycastHit hit;
		// Checks exactly this frame's travel distance ahead, then snaps to the hit point.
		if( Physics.Raycast(
			transform.position,
			transform.forward,
			out hit,
			m_Speed*Time.deltaTime,
			layerMask: ( 1 << 8 | 1 << 9 | 1 << 13 )
		)){
			transform.position = hit.point;

			bool hitFriendly = false;
			PlayerSniper_Movement player =
				hit.transform.GetComponent< PlayerSniper_Movement >();
			if( player ){
				player.Health -= m_damage;
				hitFriendly = true;
			}else if( hit.transform.parent ){
				// Walkers are hit on a part whose grandparent holds walkerActors, and the parent
				// is the walker passed to KillWalker.
				Transform walker = hit.transform.parent.parent;
				if( walker ){
					walkerActors walkerAct =
						walker.GetComponent< walkerActors >();
					if( walkerAct ){
						walkerAct.KillWalker( hit.transform.parent.gameObject );
						hitFriendly = true;

					}
				}
			}

			if( hitFriendly ){
				if( m_impactEffectBlood ){
					GameObject visual = (GameObject)Object.Instantiate(
						m_impactEffectBlood,
						transform.position,
						Quaternion.FromToRotation( Vector3.forward, hit.normal )
					);
					visual.name = "impactEffect";
					Object.Destroy( visual, 5.0f );
				}
			}else if( m_impactEffect ){
				GameObject visual = (GameObject)Object.Instantiate(
					m_impactEffect,
					transform.position,
					Quaternion.FromToRotation( Vector3.forward, hit.normal )
				);
				visual.name = "impactEffect";
				Object.Destroy( visual, 4.0f );
			}

			// Particle children are detached and left to fade out, and trails self-destruct, so
			// effects outlive the projectile instead of vanishing with it.
			// Gone over from the last child, so detaching one does not skip the next.
			for( int i = transform.childCount - 1; i >= 0; i-- ){
				Transform child = transform.GetChild( i );
				if( child.particleSystem ){
					child.particleSystem.enableEmission = false;
					Object.Destroy( child.gameObject, 3.0f );
					child.parent = null;
				}else if( child.GetComponent< TrailRenderer >() ){
					child.GetComponent< TrailRenderer >().autodestruct = true;
				}else{
					Destroy( child.gameObject );
				}
			}
			Destroy( gameObject );
		}else{
			transform.position += transform.forward*m_Speed*Time.deltaTime;
		}
	}
}
