// Stand-in for the game engine (which can't be had here): the host's side, what the engine's player
// and editor do. Runs frames, holds prefabs out of the scene, sets the input axes, builds levels and
// draws the editor's gizmos.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Host
	{
		private static readonly Dictionary<int, System.Action> st_levels = new Dictionary<int, System.Action>();
		private static double st_fixedTime;

		/// <summary>The builder that makes level index's objects, run whenever the level loads.</summary>
		public static void RegisterLevel(int index, System.Action build)
		{
			st_levels[index] = build;
		}

		/// <summary>A fresh start of level index: the clock, time scale and axes start anew.</summary>
		public static void StartLevel(int index)
		{
			Time.st_time = 0.0;
			st_fixedTime = 0.0;
			Time.timeScale = 1f;
			Input.st_axes.Clear();
			Load(index);
		}

		/// <summary>Takes go and its children out of the scene: no messages, not found, not hit.</summary>
		public static GameObject MakePrefab(GameObject go)
		{
			go.m_inScene = false;
			foreach (Transform child in go.transform)
			{
				MakePrefab(child.gameObject);
			}
			return go;
		}

		public static void SetAxis(string axisName, float value)
		{
			Input.st_axes[axisName] = value;
		}

		public static void ClearAxes()
		{
			Input.st_axes.Clear();
		}

		/// <summary>
		/// One frame of dt seconds of real time: Start for behaviours that have not had it, the fixed
		/// steps that are due (FixedUpdate, then the bodies move), Update, LateUpdate, then the
		/// destroys and level load that are due.
		/// </summary>
		public static void Frame(float dt)
		{
			foreach (MonoBehaviour b in Scene.st_behaviours.ToArray())
			{
				if (!b.m_started && b.isActiveAndEnabled)
				{
					b.m_started = true;
					b.SendMessage("Start");
				}
			}
			MonoBehaviour[] running = Scene.st_behaviours.Where(b => b.m_started).ToArray();

			float scaled = dt * Time.timeScale;
			double frameTime = Time.st_time + scaled;
			while (st_fixedTime + Time.FIXED_STEP <= frameTime + 1e-7)
			{
				st_fixedTime += Time.FIXED_STEP;
				Time.st_time = st_fixedTime;
				Time.deltaTime = Time.FIXED_STEP;
				Send(running, "FixedUpdate");
				foreach (Rigidbody body in Scene.st_bodies.ToArray())
				{
					if (!body.m_destroyed && body.gameObject.activeInScene)
					{
						body.Step(Time.FIXED_STEP);
					}
				}
			}
			Time.st_time = frameTime;
			Time.deltaTime = scaled;
			Send(running, "Update");
			Send(running, "LateUpdate");

			System.Predicate<KeyValuePair<Object, double>> isDue = p => p.Value <= Time.st_time + 1e-7;
			List<KeyValuePair<Object, double>> due = Scene.st_pendingDestroys.FindAll(isDue);
			Scene.st_pendingDestroys.RemoveAll(isDue);
			foreach (KeyValuePair<Object, double> pair in due)
			{
				Scene.DestroyNow(pair.Key);
			}
			Scene.st_objects.RemoveAll(o => o.m_destroyed);
			Scene.st_behaviours.RemoveAll(o => o.m_destroyed);
			Scene.st_layersDirty |= Scene.st_colliders.RemoveAll(o => o.m_destroyed) > 0;
			Scene.st_bodies.RemoveAll(o => o.m_destroyed);

			if (Application.st_pendingLevel >= 0)
			{
				Load(Application.st_pendingLevel);
			}
		}

		private static void Send(MonoBehaviour[] behaviours, string message)
		{
			foreach (MonoBehaviour b in behaviours)
			{
				if (b.isActiveAndEnabled)
				{
					b.SendMessage(message);
				}
			}
		}

		private static void Load(int index)
		{
			foreach (GameObject go in Scene.st_objects.ToArray())
			{
				if (go.m_inScene && go.transform.parent == null)
				{
					Scene.DestroyNow(go);
				}
			}
			Scene.st_objects.Clear();
			Scene.st_behaviours.Clear();
			Scene.st_colliders.Clear();
			Scene.st_layersDirty = true;
			Scene.st_bodies.Clear();
			Scene.st_pendingDestroys.Clear();
			Application.st_pendingLevel = -1;
			Application.loadedLevel = index;
			st_levels[index]();
		}

		/// <summary>The components of type T on active scene objects, as the screen would show them.</summary>
		public static List<T> ActiveComponents<T>() where T : Component
		{
			List<T> found = new List<T>();
			foreach (GameObject go in Scene.st_objects)
			{
				T c = go.GetComponent<T>();
				if (c != null && go.activeInScene)
				{
					found.Add(c);
				}
			}
			return found;
		}

		/// <summary>As the editor does: OnDrawGizmos and OnDrawGizmosSelected of every active behaviour.</summary>
		public static List<Gizmos.Shape> DrawGizmos()
		{
			Gizmos.st_drawn.Clear();
			foreach (MonoBehaviour b in Scene.st_behaviours.ToArray())
			{
				if (b.isActiveAndEnabled)
				{
					Gizmos.st_owner = b;
					b.SendMessage("OnDrawGizmos");
					b.SendMessage("OnDrawGizmosSelected");
				}
			}
			Gizmos.st_owner = null;
			return new List<Gizmos.Shape>(Gizmos.st_drawn);
		}
	}
}
