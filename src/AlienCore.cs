/*
 * Holds one damageable core whose tint color and alpha can be set separately.
 */
using UnityEngine;

public class AlienCore : MonoBehaviour {
	private bool m_shot = false;
	public float m_power = 10.0f;
	public bool Shot{
		get{
			return m_shot;
		}set{
			// The first change from not shot to shot halves the tint alpha and the scale; setting
			// it again does nothing more.
			if( value && !m_shot ){
				Color shotlight = renderer.material.GetColor(
					"_TintColor"
				);
				shotlight.a *= 0.5f;
				renderer.material.SetColor( "_TintColor", shotlight );

				transform.localScale *= 0.5f;
			}
			m_shot = value;
		}
	}

	public void SetColor( Color n_color ){
		Color color = n_color;
		// Keeps the current alpha, so a shot core stays dimmed after recoloring.
		color.a = renderer.material.GetColor( "_TintColor" ).a;
		renderer.material.SetColor( "_TintColor", color );
	}
}
