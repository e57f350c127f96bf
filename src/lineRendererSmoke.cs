/*
 * Draws a rising smoke trail with a LineRenderer. While m_burn is set, a point is recorded every
 * 0.1 seconds at the emitter and put at the front of the list. Each point rises 2 units per second
 * and is dropped from the end once older than m_lifetime, so a 2 second lifetime keeps about 20
 * points. When burning stops, the head alpha fades with the age of the newest point.
 */
using UnityEngine;
using System.Collections.Generic;

public class lineRendererSmoke : MonoBehaviour {
	private LineRenderer m_renderer = null;
	private List< smokePoint_t > m_verts = null;
	private float m_set = 0.0f;

	public bool m_burn = true;
	public float m_lifetime = 2.0f;

	private struct smokePoint_t{
		public Vector3 m_point;
		public float m_age;
	};

	// Use this for initialization
	private void Start() {
		m_verts = new List< smokePoint_t >();
	}

	// Update is called once per frame
	private void Update() {
		if( !m_renderer ){
			m_renderer = (LineRenderer)renderer;
		}
		m_renderer.useWorldSpace = true;
		if( m_burn ){
			m_renderer.SetColors( Color.white, new Color( 1.0f, 1.0f, 1.0f, 0.0f ) );
		}else if( m_verts.Count > 0 ){
			m_renderer.SetColors(
				new Color(
					1.0f, 1.0f, 1.0f,
					( m_lifetime - m_verts[ 0 ].m_age )/m_lifetime
				),
				new Color( 1.0f, 1.0f, 1.0f, 0.0f )
			);
		}

		if( m_burn ){
			m_set += Time.deltaTime;
			if( m_set > 0.1f ){
				// Carries over leftover time but caps it at 0.1, so a long frame adds at most one
				// point.
				m_set = Mathf.Min( 0.1f, m_set - 0.1f );

				smokePoint_t newpoint = new smokePoint_t();
				newpoint.m_point = transform.position;
				newpoint.m_age = 0.0f;
				m_verts.Insert( 0, newpoint );
			}
		}

		for( int i = 0; i < m_verts.Count; ++i ){
			smokePoint_t lo = m_verts[ i ];
			lo.m_age += Time.deltaTime;
			lo.m_point.y += 2.0f * Time.deltaTime;
			m_verts[ i ] = lo;
		}

		while( m_verts.Count != 0
			&& m_verts[ m_verts.Count - 1 ].m_age > m_lifetime ){
			m_verts.RemoveAt( m_verts.Count - 1 );
		}

		if( m_burn ){
			// While burning, vertex 0 follows the live emitter position, so the trail stays
			// attached.
			m_renderer.SetVertexCount( m_verts.Count + 1 );
			m_renderer.SetPosition( 0, transform.position );
			for( int i = 0; i < m_verts.Count; ++i ){
				m_renderer.SetPosition( i + 1, m_verts[ i ].m_point );
			}
		}else{
			m_renderer.SetVertexCount( m_verts.Count );
			for( int i = 0; i < m_verts.Count; ++i ){
				m_renderer.SetPosition(
					i + 0,
					m_verts[ i ].m_point
				);
			}
		}
	}
}
