/*
 * Fires projectiles from the "output" child, at most once per cooldown. Without that child, Fire
 * does nothing.
 */
using UnityEngine;

public class enemyCannon : MonoBehaviour {
	public float m_shotSpread = 5.0f;
	public float m_shotCooldown = 0.1f;
	public GameObject m_projectileType;
	public AudioClip m_shootSound;

	private Transform m_output = null;

	private float m_cooldown = 0.0f;

	private GameObject m_sound = null;

	// Use this for initialization
	private void Start () {
		m_output = transform.Find( "output" );
		m_cooldown = 0.0f;
		m_sound = null;
	}
	
	// Update is called once per frame
	private void Update () {
		m_cooldown -= Time.deltaTime;
	}

	public void Fire(){
		if( m_output && m_cooldown <= 0.0f ){
			GameObject newProjectile =
				(GameObject)Object.Instantiate(
					m_projectileType, m_output.position,
					transform.rotation
				);
			newProjectile.name = "projectile";
			// Adds random Euler angles to the heading, each within plus or minus m_shotSpread
			// degrees.
			newProjectile.transform.rotation *=
				Quaternion.Euler(
					Random.insideUnitSphere*m_shotSpread
				);
			if( m_shootSound ){
				// The previous shot sound is removed first, so each cannon plays at most one shot
				// sound at a time.
				if( m_sound ){
					Object.Destroy( m_sound );
				}
				GameObject audSourceObj = SoundPlayer.playOneShot(
					m_shootSound,
					transform.position,
					transform
				);
				audSourceObj.audio.minDistance = 16.0f;
				audSourceObj.audio.maxDistance = 130.0f;
				audSourceObj.audio.spread = 2.0f;
				m_sound = audSourceObj;
			}

			m_cooldown = m_shotCooldown;
		}
	}
}
