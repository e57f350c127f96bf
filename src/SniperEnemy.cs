/*
 * Flashes a scope light now and then. The timer runs at 0.5 to 1.5 times real time, so a glint
 * starts about every 10 seconds on average. Each glint ramps to full in 0.2 seconds and fades over
 * 0.2 seconds, with light intensity between 0 and 2.
 */
using UnityEngine;

public class SniperEnemy : MonoBehaviour {
	private Transform m_lightGlint = null;
	private float m_glintAmount = 0.0f;
	private bool m_glintScope = false;
	private float m_glintTimer = 0.0f;

	// Use this for initialization
	void Start () {
		m_lightGlint = transform.Find( "ScopeLight" );
		m_lightGlint.light.intensity = 0.0f;
		m_glintTimer = 0.0f;
	}
	
	// Update is called once per frame
	void Update () {
		m_glintTimer += Time.deltaTime * (Random.value+0.5f);
		if( m_glintTimer > 10.0f ){
			m_glintScope = true;
			m_glintTimer = 0.0f;
		}
		if( m_glintScope ){
			m_glintAmount += 5.0f * Time.deltaTime;
			if( m_glintAmount > 1.0f ){
				m_glintAmount = 1.0f;
				m_glintScope = false;
			}
		}else{
			m_glintAmount -= 5.0f * Time.deltaTime;
			if( m_glintAmount < 0.0f ){
				m_glintAmount = 0.0f;
			}
		}
		m_lightGlint.light.intensity = m_glintAmount*2.0f;
	}
}
