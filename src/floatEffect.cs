/*
 * Bobs an object around its starting local position, with a sine wave on each axis. Start varies
 * each speed and amplitude by up to 10%, so copies drift out of step. At the default speed one
 * period is about 2.7 seconds.
 */
using UnityEngine;

public class floatEffect : MonoBehaviour {
	public float m_approximateSpeed = 2.3f;
	public float m_approximateFloatX = 1.0f;
	public float m_approximateFloatY = 1.0f;
	public float m_approximateFloatZ = 1.0f;

	private Vector3 m_startPosition = Vector3.zero;
	private float m_speedx = 0.0f;
	private float m_speedy = 0.0f;
	private float m_speedz = 0.0f;
	private float m_floatx = 0.0f;
	private float m_floaty = 0.0f;
	private float m_floatz = 0.0f;

	// Use this for initialization
	void Start () {
		m_startPosition = transform.localPosition;
		m_speedx = m_approximateSpeed * Random.Range( 0.9f, 1.1f );
		m_speedy = m_approximateSpeed * Random.Range( 0.9f, 1.1f );
		m_speedz = m_approximateSpeed * Random.Range( 0.9f, 1.1f );
		m_floatx = m_approximateFloatX * Random.Range( 0.9f, 1.1f );
		m_floaty = m_approximateFloatY * Random.Range( 0.9f, 1.1f );
		m_floatz = m_approximateFloatZ * Random.Range( 0.9f, 1.1f );
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 pos = m_startPosition;
		pos.x += Mathf.Sin(
			Time.time*m_speedx
		) * m_floatx;
		pos.y += Mathf.Sin(
			Time.time*m_speedy
		) * m_floaty;
		pos.z += Mathf.Sin(
			Time.time*m_speedz
		) * m_floatz;
		transform.localPosition = pos;
	}
}
