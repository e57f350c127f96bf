/*
 * Runs one hunt mission as a state machine, one state per frame. Start picks commanders among the
 * registered AlienEnemy instances. Seek waits until a player sees one, and Kill waits until every
 * commander is destroyed. EscapeStart and Escape then wait until the living players stand inside
 * the Escape zones, which leads to Gameend; Seek, Kill and Escape go to Gamefail once every player
 * is dead. CheckNotification is shared by Seek and Kill and keeps m_commanderNotifications
 * index-aligned with m_commanders. Both end states show a banner, reset AlienEnemy state and
 * reload the current scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameplayHunter : MonoBehaviour
{
	/// <summary>
	/// A state runs for one frame and must set nextState; returning itself keeps the machine in
	/// that state.
	/// </summary>
	public delegate void StateDelegate(out StateDelegate nextState);
	private StateDelegate m_state;
	
	// Hunt!
	private List<AlienEnemy> m_commanders;
	/// <summary>
	/// Parallel to m_commanders: slot i holds the marker over commander i, or null before it is
	/// spotted and after it dies.
	/// </summary>
	private List<GameObject> m_commanderNotifications;
	public int m_commanderCount = 1;
	private Transform m_cameraCanvas;
	/// <summary>
	/// Negative until an end state first runs; after that it counts the time spent in that end
	/// state.
	/// </summary>
	private float m_EndTime = -1;
	
	public GameObject m_indicator3D;
	public GameObject m_indicatorScreenPop;
	
	public AudioClip m_musicLevel0;
	public AudioClip m_musicLevel1;
	public AudioClip m_musicLevel2;
	
	// Scene management
	private List<PlayerSniper_Movement> m_players;

	// Use this for initialization
	void Start()
	{
		m_state = State_Start;
		m_commanders = new List<AlienEnemy>();
		m_commanderNotifications = new List<GameObject>();
		// Banners go under the child named Canvas of the main camera. The player is taken from the
		// camera's parent, so the camera must sit under the player object.
		m_cameraCanvas = GameObject.FindWithTag("MainCamera").transform.Find("Canvas");
		
		m_players = new List<PlayerSniper_Movement>();
		m_players.Add(GameObject.FindWithTag("MainCamera").transform.parent.GetComponent<PlayerSniper_Movement>());
	}
	
	// Update is called once per frame
	void Update () 
	{
		StateDelegate next;
		// The new state is stored only after this call, so a state chosen now first runs on the
		// next frame.
		m_state(out next);
		m_state = next;
	}
	
	private void State_Start(out StateDelegate o_state)
	{
		// Waits at half speed until enemies have registered; the picking loop below needs at least
		// one.
		if (AlienEnemy.EnemyList.Count == 0)
		{
			AlienEnemy.ResetState();
			Time.timeScale = 0.5f;
			o_state = State_Start;
			return;
		}
	
		int i = 0;
		int j = 0;
		// Picks random enemies, each once, until m_commanderCount are marked or no other one can be
		// a commander.
		System.Predicate<AlienEnemy> eligible = e => e.m_canBeCommander && !e.m_borderPatrol && !m_commanders.Contains(e);
		// The Exists check is what ends the loop when candidates run out. A random index that
		// lands on an ineligible enemy just tries again.
		while (i < m_commanderCount && AlienEnemy.EnemyList.Exists(eligible))
		{
			j = Random.Range(0, AlienEnemy.EnemyList.Count);
			if (eligible(AlienEnemy.EnemyList[j]))
			{
				AlienEnemy.EnemyList[j].SetAsCommander();
				m_commanders.Add(AlienEnemy.EnemyList[j]);
				// Keeps the marker list the same length as m_commanders.
				m_commanderNotifications.Add(null);
				i++;
			}
		}
		
		Time.timeScale = 1.0f;
		
		GameObject obj = (GameObject)(GameObject.Instantiate(m_indicatorScreenPop));
		obj.transform.parent = m_cameraCanvas;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.Find("textFront").GetComponent<TextMesh>().text = "FIND THE TARGET";
		obj.transform.Find("textShadow").GetComponent<TextMesh>().text = "FIND THE TARGET";
		
		o_state = State_Seek;
	}
	/// <summary>
	/// Returns true only when some commander gets its marker during this call. Commanders that
	/// already have a marker never count again, so each sighting triggers once.
	/// </summary>
	private bool CheckNotification()
	{
		bool flag = false;
		for (int i = 0; i < m_commanders.Count; ++i)
		{
			if (m_commanderNotifications[i] == null)
			{
				if (m_commanders[i] != null)
				{
					bool f2 = false;
					foreach(PlayerSniper_Movement snip in this.m_players)
					{
						Vector3 dirToEnemy = (m_commanders[i].transform.position + Vector3.up * 3.0f) - snip.EyeRay.origin;
						// The aim point is 3 units above the commander, and a dot product over 0.9
						// means it lies within about 26 degrees of the eye ray.
						if (Vector3.Dot(dirToEnemy.normalized, snip.EyeRay.direction) > 0.9f)
						{
							Ray r = new Ray(snip.EyeRay.origin, dirToEnemy.normalized);
							// Any collider on layer 8 between the eye and the aim point hides the
							// commander.
							if (!Physics.Raycast(r, dirToEnemy.magnitude, 1 << 8))
							{
								flag = true;
								f2 = true;
								break;
							}
						}
					}
					
					if (f2)
					{
						GameObject obj = (GameObject)(GameObject.Instantiate(m_indicator3D));
						obj.transform.position = m_commanders[i].transform.position - Vector3.up * 2.0f;
						obj.transform.Find("textFront").GetComponent<TextMesh>().text = "TARGET";
						obj.transform.Find("textShadow").GetComponent<TextMesh>().text = "TARGET";
						m_commanderNotifications[i] = obj;
					}
				}
			}
			else
			{
				// Existing markers only follow their commander, 2 units below it. They are removed
				// once the commander is destroyed and compares equal to null.
				if (m_commanders[i] != null)
				{
					m_commanderNotifications[i].transform.position = m_commanders[i].transform.position - Vector3.up * 2.0f;
				}
				else
				{
					Destroy(m_commanderNotifications[i]);
					m_commanderNotifications[i] = null;
				}
			}
		}
		
		return flag;
	}
	private void State_Seek(out StateDelegate o_state)
	{
		// With zero commanders this never fires, so Seek can then only end in failure.
		if (CheckNotification())
		{
			GameObject obj = (GameObject)(GameObject.Instantiate(m_indicatorScreenPop));
			obj.transform.parent = m_cameraCanvas;
			obj.transform.localPosition = Vector3.down * 0.12f;
			obj.transform.Find("textFront").GetComponent<TextMesh>().text = "TIME TO KILL";
			obj.transform.Find("textShadow").GetComponent<TextMesh>().text = "TIME TO KILL";
			
			o_state = State_Kill;
			return;
		}
		
		bool allDead = true;
		foreach(PlayerSniper_Movement snip in this.m_players)
		{
			if (!snip.isDead)
			{
				allDead = false;
			}
		}
		
		if (allDead)
		{
			o_state = State_Gamefail;
		}
		else
		{
			o_state = State_Seek;
		}
	}
	private void State_Kill(out StateDelegate o_state)
	{
		// f1 means some commander is dead; f2 means none is alive, which also holds for an empty
		// list.
		bool f1 = false;
		bool f2 = true;
		for (int i = 0; i < m_commanders.Count; ++i)
		{
			if (m_commanders[i] == null)
			{
				f1 = true;
			}
			else
			{
				f2 = false;
			}
		}
		
		if (!f1)
		{
			// The music rises one level once the first commander falls.
			audio.clip = m_musicLevel0;
		}
		else
		{
			audio.clip = m_musicLevel1;
		}
		
		if (!audio.isPlaying)
		{
			this.audio.Play();
		}
		
		// Volume climbs 0.05 per second and is capped at 0.3, so from silence it reaches the cap
		// after 6 seconds.
		audio.volume = Mathf.Max(0.0f, Mathf.Min(0.3f, audio.volume + Time.deltaTime * 0.05f));
		
		// Moves markers with live commanders and clears the markers of dead ones.
		CheckNotification();
		
		if (f2)
		{
			o_state = State_EscapeStart;
		}
		else
		{
			bool f3 = true;
			foreach(PlayerSniper_Movement snip in this.m_players)
			{
				if (!snip.isDead)
				{
					f3 = false;
				}
			}
			
			if (f3)
			{
				o_state = State_Gamefail;
			}
			else
			{
				o_state = State_Kill;
			}
		}
	}
	
	/// <summary>
	/// Runs for a single frame. It shows the banner and places a marker, 1.2 times larger, 1 unit
	/// below each direct child named Escape.
	/// </summary>
	private void State_EscapeStart(out StateDelegate o_state)
	{
		GameObject obj = (GameObject)(GameObject.Instantiate(m_indicatorScreenPop));
		obj.transform.parent = m_cameraCanvas;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.Find("textFront").GetComponent<TextMesh>().text = "ESCAPE";
		obj.transform.Find("textShadow").GetComponent<TextMesh>().text = "ESCAPE";
		
		foreach (Transform child in this.transform)
		{
			if (child.gameObject.name == "Escape")
			{
				GameObject o = (GameObject)(GameObject.Instantiate(m_indicator3D));
				o.transform.position = child.transform.position - Vector3.up * 1.0f;
				o.transform.localScale = o.transform.localScale * 1.2f;
				o.transform.Find("textFront").GetComponent<TextMesh>().text = "ESCAPE";
				o.transform.Find("textShadow").GetComponent<TextMesh>().text = "ESCAPE";
			}
		}
		
		o_state = State_Escape;
	}
	private void State_Escape(out StateDelegate o_state)
	{
		bool suspicion = false;
		for (int i = 0; i < AlienEnemy.EnemyList.Count; ++i)
		{
			// Any enemy at ThinkSuspicion 2 or more raises the music to the top level.
			if (AlienEnemy.EnemyList[i].ThinkSuspicion >= 2)
			{
				suspicion = true;
				break;
			}
		}
		
		if (!suspicion)
		{
			// Once the top level plays it stays, even after suspicion drops.
			if (audio.clip != m_musicLevel2)
			{
				audio.clip = m_musicLevel1;
			}
		}
		else
		{
			audio.clip = m_musicLevel2;
		}
		
		if (!audio.isPlaying)
		{
			this.audio.Play();
		}
		audio.volume = Mathf.Max(0.0f, Mathf.Min(0.3f, audio.volume + Time.deltaTime * 0.05f));
		
		bool f1 = true;
		foreach(PlayerSniper_Movement snip in this.m_players)
		{
			if (!snip.isDead)
			{
				foreach (Transform child in this.transform)
				{
					if (child.gameObject.name == "Escape")
					{
						// Compares squared lengths to avoid a square root. A living player outside
						// any Escape sphere keeps the escape going, and with no Escape children f1
						// stays true.
						if ((child.position - snip.transform.position).sqrMagnitude >
							Mathf.Pow(child.GetComponent<SphereCollider>().radius, 2))
						{
							// Failed!
							f1 = false;
						}
					}
				}
			}
		}
		
		// A dead player completes nothing: with every player dead the mission fails below.
		if (f1 && m_players.Exists(snip => !snip.isDead))
		{
			o_state = State_Gameend;
		}
		else
		{
			bool f3 = true;
			foreach(PlayerSniper_Movement snip in this.m_players)
			{
				if (!snip.isDead)
				{
					f3 = false;
				}
			}
			
			if (f3)
			{
				o_state = State_Gamefail;
			}
			else
			{
				o_state = State_Escape;
			}
		}
	}
	
	/// <summary>
	/// The m_EndTime sentinel makes the banner appear once. Time.deltaTime shrinks with timeScale,
	/// so the 2 seconds pass in slowed time.
	/// </summary>
	private void State_Gameend(out StateDelegate o_state)
	{
		if (m_EndTime < 0.0f)
		{
			m_EndTime = 0.0f;
			
			GameObject obj = (GameObject)(GameObject.Instantiate(m_indicatorScreenPop));
			obj.transform.parent = m_cameraCanvas;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.Find("textFront").GetComponent<TextMesh>().text = "MISSION COMPLETE";
			obj.transform.Find("textShadow").GetComponent<TextMesh>().text = "MISSION COMPLETE";
		}
		
		m_EndTime += Time.deltaTime;
		// At m_EndTime 1 the scale is 0.5, and from 1.5 on it stays at 0.25.
		Time.timeScale = 1.0f - Mathf.Min(m_EndTime * 0.5f, 0.75f);
		if (m_EndTime > 2.0f)
		{
			AlienEnemy.ResetState();
			// Reloads the current scene; until the load takes over, the state keeps returning
			// itself.
			Application.LoadLevel(Application.loadedLevel);
		}
		o_state = State_Gameend;
	}
	/// <summary>
	/// Works like Gameend but keeps normal speed and waits 4 seconds before the reload.
	/// </summary>
	private void State_Gamefail(out StateDelegate o_state)
	{
		if (m_EndTime < 0.0f)
		{
			m_EndTime = 0.0f;
			
			GameObject obj = (GameObject)(GameObject.Instantiate(m_indicatorScreenPop));
			obj.transform.parent = m_cameraCanvas;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.Find("textFront").GetComponent<TextMesh>().text = "MISSION FAILURE";
			obj.transform.Find("textShadow").GetComponent<TextMesh>().text = "MISSION FAILURE";
		}
		
		m_EndTime += Time.deltaTime;
		if (m_EndTime > 4.0f)
		{
			AlienEnemy.ResetState();
			Application.LoadLevel(Application.loadedLevel);
		}
		o_state = State_Gamefail;
	}
	private void State_Spin(out StateDelegate o_state)
	{
		o_state = State_Spin;
	}
}
