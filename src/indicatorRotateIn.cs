/*
 * Swings the object in from 90 degrees at 170 degrees per second and holds it near -1 for 4
 * seconds. It then swings on to -90 and destroys the object.
 */
using UnityEngine;

public class indicatorRotateIn : MonoBehaviour
{
	float m_time = 0.0f;
	float m_angle = 90.0f;
	// Use this for initialization
	void Start ()
	{
		this.transform.localRotation = Quaternion.Euler(0, m_angle, 0);
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (m_angle > 0) {
			m_angle -= 170 * Time.deltaTime;
			if (m_angle < 0)
			{
				m_angle = -1;
			}
		} else if (m_time < 4.0f) {
			m_angle = -1;
			m_time += Time.deltaTime;
		} else {
			m_angle -= 170 * Time.deltaTime;
			if (m_angle <= -90)
			{
				Destroy(gameObject);
			}
		}
		
		// Tilts x and z by a fifth of the yaw.
		this.transform.localRotation = Quaternion.Euler(m_angle * 0.2f, m_angle, -m_angle * 0.2f);
	}
}
