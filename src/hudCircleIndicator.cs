/*
 * Draws an arc of radius 0.5 with a LineRenderer every frame. The arc covers m_fillPercentage of a
 * circle, starts at m_startOffset turns and uses 36 segments.
 */
using UnityEngine;

public class hudCircleIndicator : MonoBehaviour 
{
	private LineRenderer m_lineRenderer;
	public float m_fillPercentage = 1.0f;
	public float m_startOffset = 0.25f;
	public bool m_center = true;
	
	private const int m_vertexCount = 36;
	
	// Use this for initialization
	void Start () 
	{
		m_lineRenderer = this.GetComponent<LineRenderer>();
		if (m_lineRenderer)
		{
			// The extra vertex closes the circle when fill is 1.
			m_lineRenderer.SetVertexCount(m_vertexCount + 1);
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (m_lineRenderer)
		{
			float startOffset = m_startOffset;
			if (m_center)
			{
				// Centres the arc on m_startOffset plus half a turn. For example, fill 0.5 and
				// offset 0.25 give an arc from 0.5 to 1.0 turns, with its midpoint at 0.75.
				startOffset += (1.0f - m_fillPercentage) * 0.5f;
			}
			
			float incTime;
			Vector3 pos = Vector3.zero;
			
			for (int i = 0; i <= m_vertexCount; ++i)
			{
				incTime = (float)i / (float)m_vertexCount * m_fillPercentage;
				pos.x = Mathf.Cos(Mathf.PI * 2.0f * (incTime + startOffset));
				pos.y = Mathf.Sin(Mathf.PI * 2.0f * (incTime + startOffset));
				pos *= 0.5f;
				m_lineRenderer.SetPosition(i, pos);
			}
		}
	}
}
