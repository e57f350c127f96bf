/*
 * Grows 10 child LineRenderers and draws each as a 10-point tentacle every frame. The points live
 * in one shared array, with tentacle i at indices i*10 to i*10+9. Each point chases a wave-shaped
 * target placed relative to the point before it, so motion ripples outward from the root.
 */
using UnityEngine;

public class tentacularEffect : MonoBehaviour
{
	private const int m_tentacleCount = 10;
	private const int m_tentacleLength = 10;
	public Material m_tentacleMaterial;
	private Vector3[] tentacle_shape;
	
	// Use this for initialization
	void Start() 
	{
		// Children already there are removed, so only the tentacles made below remain.
		while (this.transform.childCount > 0)
		{
			DestroyImmediate(this.transform.GetChild(0).gameObject);
		}
		
		TentacleInit();
	}
	
	private void TentacleInit()
	{
		if (m_tentacleCount > this.transform.childCount)
		{
			for (int i = 0; i < m_tentacleCount; ++i)
			{
				GameObject p = new GameObject();
				p.name = "Tentacle!";
				p.transform.position = this.transform.position + Random.onUnitSphere * 0.07f;
				p.transform.parent = this.transform;
				p.AddComponent<LineRenderer>();
			}
		}
		
		if (this.tentacle_shape == null)
		{
			// The array starts zeroed, so the points start at the world origin. The step rule in
			// Update pulls each point to within 4 units of its target on the first frame.
			this.tentacle_shape = new Vector3[m_tentacleCount * m_tentacleLength];
		}
	}
	
	// Draw tentacles!
	void Update()
	{
		for (int i = 0; i < m_tentacleCount; ++i)
		{
			int o = i * m_tentacleLength;
			// The root of every tentacle is pinned to this object.
			tentacle_shape[o] = this.transform.position;
			for (int j = 1; j < m_tentacleLength; ++j)
			{
				Vector3 v = new Vector3(3.5f, 2.0f * j / m_tentacleLength, 0.0f);
				v.y = Mathf.Sin(Time.time * 2.3f + (j + o) * 0.43f) + Mathf.Abs(Mathf.Sin(o * 0.1571f)) * 2.0f;
				v.z = Mathf.Sin(Time.time * 2.12f + (j + o) * 0.45f) + Mathf.Cos(o * 0.1571f)  * 2.0f;
				
				Vector3 target = tentacle_shape[o + j - 1] + this.transform.rotation * v * 0.5f;
				Vector3 delta = target - tentacle_shape[o + j];
                if (delta.magnitude > 0.0f)
                {
                    // The move is at most 12 units per second. When the target is far away, the
                    // move is the full distance minus 4. For example, at distance 10 and dt 0.02
                    // the point moves 6 units, ending 4 short of the target.
                    delta = delta.normalized * Mathf.Max(Mathf.Min(delta.magnitude, Time.deltaTime * 12.0f), delta.magnitude - 4.0f);
                }
                tentacle_shape[o + j] = tentacle_shape[o + j] + delta;
			}
		}
		
		int n = 0;
		foreach (Transform child in this.transform)
		{
			int o = n * m_tentacleLength;
			LineRenderer l = child.GetComponent<LineRenderer>();
			l.useWorldSpace = true;
			l.material = this.m_tentacleMaterial;
			l.SetWidth(0.6f, 0.0f);
			l.SetColors(new Color(0.5f, 0.25f, 0.0f), Color.black);
			l.SetVertexCount(m_tentacleLength);
			for (int j = 0; j < m_tentacleLength; ++j)
			{
				// The n-th child draws the n-th slice, shifted by its own random offset turned
				// with this object.
				l.SetPosition(j, tentacle_shape[o + j] + this.transform.rotation * l.transform.localPosition);
			}
			
			n++;
		}
		
	}
}
