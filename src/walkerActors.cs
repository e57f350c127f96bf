/*
 * Simulates a crowd of pedestrians walking a weighted node graph, and shows the ones near the
 * camera as pooled prefab instances. Start gathers the cityWalkerNode children of the Nodesys
 * object and sums their weights. The first LateUpdate creates 1000 walker_t entries and one
 * inactive GameObject for each entry but the last. After that, Update steers the walkers and then
 * syncs the objects. The last entry follows the main camera and has no object, so walker i and
 * object i share an index.
 */
using UnityEngine;
using System.Collections.Generic;

public class walkerActors : MonoBehaviour
{
	
	/// <summary>
	/// Stored by value in m_walkers, so every change is made on a copy and must be written back to
	/// its list slot.
	/// </summary>
	struct walker_t
	{
		public Vector3 position;
		public Vector3 velocity;
		
		/// <summary>
		/// start is the node being walked from and target the next node; goal is a point scattered
		/// around target's position within its path width.
		/// </summary>
		public cityWalkerNode start;
		public cityWalkerNode target;
		public Vector3 goal;
		
		public float walking_speed;
		
		/// <summary>
		/// active means the pooled object is enabled (within 200 units of the camera); visible
		/// means within 50 units, and only visible walkers run collision avoidance.
		/// </summary>
		public bool active;
		public bool visible;
		
		/// <summary>
		/// Set by KillWalker; a dead walker is skipped and hidden until the camera is more than 200
		/// units away, when it is revived.
		/// </summary>
		public bool dead;
		
	};

	public GameObject m_walkerPrefab;
	
	bool m_ready;
	
	List<walker_t> m_walkers;
	
	List<GameObject> m_walkerObjects;
	
	//Nodesys
	GameObject m_nodemaster;
	List<cityWalkerNode> m_nodes;
	/// <summary>
	/// Upper bound of the random draw used to pick a start node by weight.
	/// </summary>
	float m_nodes_totalweight;

	GameObject m_camera;
	
	// Use this for initialization
	void Start ()
	{
		GameObject go_nodemaster = GameObject.FindGameObjectWithTag("Nodesys");
		m_nodes_totalweight = 0;
		m_nodes = new List<cityWalkerNode>();
		foreach(Transform _child in go_nodemaster.transform)
		{
			cityWalkerNode _node = _child.GetComponent<cityWalkerNode>();
			if(_node)
			{
				m_nodes.Add(_node);
				m_nodes_totalweight += _node.GetWeight();
			}
		}		
		
		m_camera = GameObject.FindGameObjectWithTag("MainCamera");
		
		m_ready = false;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(!m_ready)
			return;
		UpdateWalkers();
	}
	
	void LateUpdate ()
	{
		if(!m_ready)
		{
			// Walker creation waits for the first LateUpdate, after that frame's Update calls;
			// Update does nothing until m_ready is set here.
			m_ready = true;
			CreateWalkers();
			
			return;
		}
	}
	
	void OnDrawGizmos()
	{		
		if(m_walkers != null)
		{
			Gizmos.color = Color.white;
			// A 1x6x1 box raised by 3 so that its bottom sits at the walker's position.
			Vector3 _scale = new Vector3(1.0f, 6.0f, 1.0f);
			Vector3 _offset = new Vector3(0, 3, 0);
			for(int i = 0; i < m_walkers.Count; i++)
			{
				Gizmos.DrawCube(m_walkers[i].position + _offset, _scale);
			}
		}
	}
	
	/// <summary>
	/// Counts living walkers whose squared distance to the camera walker (the last entry) is below
	/// n_range squared; returns 0 before the walkers exist.
	/// </summary>
	public int GetWalkerCountNearCamera(float n_range)
	{
		if(m_walkers != null)
		{
			float _nsqr = n_range * n_range;
			int _num = 0;
			for(int i = 0; i < m_walkers.Count - 1; i++)
			{
				if(m_walkers[i].dead)
					continue;
				
				Vector3 _delta = m_walkers[i].position - m_walkers[m_walkers.Count - 1].position;
				if(_delta.sqrMagnitude < _nsqr)
					_num++;
			}
		
			return _num;
		}
		
		return 0;
	}
	
	public void KillWalker(GameObject n_go)
	{
		for(int i = 0; i < m_walkers.Count - 1; i++)
		{
			// Object i belongs to walker i, so a matching instance ID picks the walker to mark
			// dead.
			if(m_walkerObjects[i].GetInstanceID() == n_go.GetInstanceID())
			{
				walker_t _w = m_walkers[i];
				_w.dead = true;
				m_walkers[i] = _w;
				
				break;
			}
		}
	}
	

	
	private void CreateWalkers()
	{
		m_walkers = new List<walker_t>();
		
		//the last walker is used as camera walker
		for(int i = 0; i < 1000; i++)
		{
			//choose weighted random node
			float _rwn = Random.Range(0, m_nodes_totalweight);
			// Weighted pick: subtract node weights until the remainder fits, falling back to the
			// last node; e.g. weights 2, 3, 5 and a draw of 4 give 4-2=2, then 2 is not above 3,
			// so node 1 is chosen.
			int _rn = 0;
			while(_rn < (m_nodes.Count - 1) && _rwn > m_nodes[_rn].GetWeight())
			{
				_rwn -= m_nodes[_rn].GetWeight();
				_rn++;
			}
			
			//choose weighted random link
			float _rwl = Random.Range(0, m_nodes[_rn].GetMaxWeight());
			// Same subtraction pick over the node's links, drawing from 0 to the node's
			// GetMaxWeight.
			int _rl = 0;
			while(_rl < (m_nodes[_rn].GetLinks().Count - 1) && _rwl > m_nodes[_rn].GetLinks()[_rl].GetWeight())
			{
				_rwl -= m_nodes[_rn].GetLinks()[_rl].GetWeight();
				_rl++;
			}
			
			//choose r_value for lerp
			float _r_value = Random.value;
			
			//choose position position on link (with lerped pathRadius)
			Vector3 _position = Vector3.Lerp(m_nodes[_rn].transform.position, m_nodes[_rn].GetLinks()[_rl].transform.position, _r_value);
			// Scatters sideways by up to the path width, interpolated between both nodes at the
			// same lerp point.
			_position += new Vector3(Random.Range(-1.0f, 1.0f), 0, Random.Range(-1.0f, 1.0f)) * Mathf.Lerp(m_nodes[_rn].m_pathWidth, m_nodes[_rn].GetLinks()[_rl].m_pathWidth, _r_value);
			
			walker_t _w = new walker_t();
			_w.start = m_nodes[_rn];
			_w.target = m_nodes[_rn].GetLinks()[_rl];
			_w.goal = m_nodes[_rn].GetLinks()[_rl].transform.position + new Vector3(Random.Range(-1.0f, 1.0f), 0, Random.Range(-1.0f, 1.0f)) * m_nodes[_rn].GetLinks()[_rl].m_pathWidth;
			_w.position = _position;
			_w.active = false;
			_w.visible = false;
			_w.walking_speed = Random.Range(3.0f, 6.0f);
			_w.dead = false;
			
			m_walkers.Add(_w);
		}
		
		SetupWalkerVisual();
	}
	
	private void SetupWalkerVisual()
	{
		m_walkerObjects = new List<GameObject>();
	    
		// Stops before the last walker, which is the camera walker and gets no object.
		for(int i = 0; i < m_walkers.Count - 1; i++)
		{
			GameObject _go = (GameObject)Instantiate(m_walkerPrefab);
			_go.SetActive(false);
			_go.transform.parent = transform;
			_go.transform.localScale = new Vector3(1.0f, Random.Range(0.77f, 1.03f), 1.0f);
			
			_go.layer = 13;
			
			m_walkerObjects.Add(_go);
		}
	}
	
	private void UpdateWalkers()
	{
		walker_t _camera_walker = m_walkers[m_walkers.Count - 1];
		
		Vector3 _pos1 = _camera_walker.position;
		Vector3 _pos2 = m_camera.transform.position;	
		// Keeps the camera walker no lower than walker 0's height.
		_pos2.y = Mathf.Max(m_walkers[0].position.y, _pos2.y);
		
		_camera_walker.position = _pos2;
		_pos2 = m_camera.transform.forward * 10.0f;	
		_pos2.y = 0;
		_pos2 += _camera_walker.position;
		
		_camera_walker.goal = _pos2;
		// Per-frame displacement, not per-second speed like the other walkers.
		_camera_walker.velocity = _camera_walker.position - _pos1;
		_camera_walker.start = null;
		_camera_walker.target = null;
		
		m_walkers[m_walkers.Count - 1] = _camera_walker;
		
		for(int i = 0; i < m_walkers.Count - 1; i++)
		{	
			if(m_walkers[i].dead)
				continue;
			
			walker_t _walker = m_walkers[i];
			
			Vector3 _goal = _walker.goal - _walker.position;
			// Arrival is within one eighth of the target's path width (width 4 gives 0.5); the
			// walker then moves on from target along a new weighted link.
			if(_goal.magnitude < _walker.target.m_pathWidth * 0.125f)
			{
				_walker.start = _walker.target;
				
				//choose weighted random link
				float _rwl = Random.Range(0, _walker.start.GetMaxWeight());
				int _rl = 0;
				while(_rl < (_walker.start.GetLinks().Count - 1) && _rwl > _walker.start.GetLinks()[_rl].GetWeight())
				{
					_rwl -= _walker.start.GetLinks()[_rl].GetWeight();
					_rl++;
				}
				_walker.target = _walker.start.GetLinks()[_rl];
				_walker.goal = _walker.target.transform.position + new Vector3(Random.Range(-1.0f, 1.0f), 0, Random.Range(-1.0f, 1.0f)) * _walker.target.m_pathWidth;
			}
		
			// _goal was measured before any retarget, so this frame still heads for the previous
			// goal.
			_walker.velocity = _goal.normalized;
			
			// Fraction of the way from start to goal; e.g. 20 units apart with 5 left gives 0.75,
			// and the path centre is taken at that fraction.
			float _progress = 1.0f - _goal.magnitude / (_walker.start.transform.position - _walker.goal).magnitude;
			Vector3 _path_center = Vector3.Lerp(_walker.start.transform.position, _walker.goal, _progress);
			Vector3 _path_walker_delta = _path_center - _walker.position;
			// If the walker drifts farther from the path centre than the interpolated width, half
			// the offset is added to pull it back.
			if(Mathf.Lerp(_walker.start.m_pathWidth, _walker.target.m_pathWidth, _progress) < _path_walker_delta.magnitude)
				_walker.velocity += _path_walker_delta * 0.5f;
			
			_walker.velocity = _walker.velocity.normalized * _walker.walking_speed;
			
			//only check when visible
			if(_walker.visible)
			{
				//try to avoid collisions
				for(int j = 0; j < m_walkers.Count; j++)	//use Count - 1 to exclude local player, but he does so in his own way
				{
					if(j == i)
						continue;
						
					Vector3 _delta = m_walkers[j].position - _walker.position;
					// Only neighbours closer than 6 units are considered; strength falls from 1 at
					// contact to 0 at 6, e.g. 0.5 at 3 units.
					if(_delta.sqrMagnitude < (3.0f * 2) * (3.0f * 2))
					{
						Vector3 _goal_delta = m_walkers[j].goal - m_walkers[j].position;
						float _strength = (6.0f - _delta.magnitude) / 6.0f;
						
						// Both heading the same way: if the neighbour is ahead, steer away from
						// it; if it is behind, speed up by half the strength.
						if(Vector3.Dot(_goal, _goal_delta) > 0)
						{
							if(Vector3.Dot(_goal, _delta) > 0)
							{
								_walker.velocity -= _delta.normalized * _strength;
							}
							else
							{
								_walker.velocity += _walker.velocity * _strength * 0.5f;
							}
						}
						else
						{
							// Oncoming neighbour: blend toward the sideways vector (z, 0, -x), so
							// a +z heading turns toward +x.
							_walker.velocity = Vector3.Lerp(_walker.velocity, new Vector3(_walker.velocity.z, 0, -_walker.velocity.x), _strength);
						}
						
						
						if(_delta.sqrMagnitude < 4.0f)
						{
							// Closer than 2 units, each walker is pushed apart by half the
							// overlap; at 1 unit each moves 0.5, leaving them 2 apart.
							float _strength1 = (2.0f - _delta.magnitude) * 0.5f;
							Vector3 _offset = _delta.normalized * _strength1;
							
							_walker.position -= _offset;
							
							walker_t _w = m_walkers[j];
							_w.position += _offset;
							
							m_walkers[j] = _w;
						}
					}
				}
			}
			
			// Movement stays on the horizontal plane; height comes from the ground raycast in
			// UpdateWalkerVisual.
			_walker.velocity.y = 0;
			// Integrates with the velocity stored before this frame's steering, so new steering
			// takes effect a frame later; the position keeps this frame's separation push.
			Vector3 _next_pos2 = _walker.position;
			_next_pos2 += m_walkers[i].velocity * Time.deltaTime;
			
			_walker.position = _next_pos2;

			m_walkers[i] = _walker;
		}
		
		UpdateWalkerVisual();
		
	}
	
	private void UpdateWalkerVisual()
	{
		for(int i = 0; i < m_walkers.Count - 1; i++)
		{
			walker_t _walker = m_walkers[i];
			
			Vector3 _cam_delta = m_camera.transform.position - m_walkers[i].position;
			_cam_delta.y = 0;
			float _dist = _cam_delta.magnitude;
			// Horizontal distance only. Within 200 a living walker's object is enabled and placed;
			// otherwise it is disabled.
			if(_dist < 200.0f && !_walker.dead)
			{
			    if(!_walker.active)
			    {
					_walker.active = true;
					m_walkers[i] = _walker;
					m_walkerObjects[i].SetActive(true);
				}
				
			    Vector3 _next_pos2 = m_walkers[i].position;
				RaycastHit _hit;
				// Snaps the object to the ground found within 200 units below, using layer mask
				// 256; with no hit, the simulated height is kept.
				if(Physics.Raycast(_next_pos2, Vector3.down, out _hit, 200.0f, 256))
				{
					_next_pos2.y = _hit.point.y;
				}
				
				m_walkerObjects[i].transform.position = _next_pos2;
			    
			    if(_dist < 50.0f)
			    {
					_walker.visible = true;
				}
			    else
			    {
					_walker.visible = false;
			    }
			    
				m_walkers[i] = _walker;
			}
			else
			{
			    // A dead walker is revived only after leaving the 200-unit range, so it never
			    // reappears in view.
			    if(_walker.dead && _dist > 200.0f)
			    {
					_walker.dead = false;
					m_walkers[i] = _walker;
				}
			    
			    if(_walker.active)
			    {
					_walker.active = false;
					_walker.visible = false;
					m_walkers[i] = _walker;
					m_walkerObjects[i].SetActive(false);
				}
			}
		}
	}
}
