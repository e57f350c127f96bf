// Stand-in for the game engine (which can't be had here): objects, components and the scene that
// holds them. Written from how the scripts in src/ use them.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private static int st_nextId = 1;
		private readonly int m_id = st_nextId++;
		private string m_name = string.Empty;
		internal bool m_destroyed;

		public virtual string name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public int GetInstanceID()
		{
			return m_id;
		}

		/// <summary>A destroyed object compares equal to null and is false in a condition.</summary>
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.m_destroyed;
			bool bNull = ReferenceEquals(b, null) || b.m_destroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null) && !o.m_destroyed;
		}

		public override bool Equals(object other)
		{
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode()
		{
			return m_id;
		}

		/// <summary>Destroyed at the end of the frame, or once t seconds of game time have passed.</summary>
		public static void Destroy(Object obj, float t = 0f)
		{
			if (obj)
			{
				Scene.st_pendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time.st_time + t));
			}
		}

		public static void DestroyImmediate(Object obj)
		{
			Scene.DestroyNow(obj);
		}

		public static Object Instantiate(Object original)
		{
			// Only a GameObject can be cloned in this stub, and a component passed in fails the
			// cast. Unity instead clones that component's whole GameObject and returns the copied
			// component.
			return Scene.Clone((GameObject)original);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject copy = Scene.Clone((GameObject)original);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_inScene = true;
		private bool m_active = true;

		private int m_layer;
		/// <summary>
		/// This is a plain field that takes any string, whereas Unity throws when a tag that is not
		/// defined is set.
		/// </summary>
		public string tag = "Untagged";

		public int layer
		{
			get { return m_layer; }
			set
			{
				// Any int is kept here, whereas Unity refuses layers outside 0 to 31. CollidersOn
				// masks the value with 31.
				m_layer = value;
				Scene.st_layersDirty = true;
			}
		}

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			Scene.st_objects.Add(this);
			AddComponent<Transform>();
		}

		public Transform transform { get { return (Transform)m_components[0]; } }
		public bool activeSelf { get { return m_active; } }

		/// <summary>In the scene, not destroyed, and active together with all its parents.</summary>
		internal bool activeInScene
		{
			get
			{
				if (m_destroyed || !m_inScene)
				{
					return false;
				}
				for (Transform t = transform; t != null; t = t.parent)
				{
					if (!t.gameObject.m_active)
					{
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			// Only the flag changes and no OnEnable or OnDisable is sent, unlike Unity.
			m_active = value;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		internal Component AddComponent(System.Type type)
		{
			Component c = (Component)System.Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			if (c is MonoBehaviour)
			{
				Scene.st_behaviours.Add((MonoBehaviour)c);
			}
			else if (c is Collider)
			{
				Scene.st_colliders.Add((Collider)c);
				Scene.st_layersDirty = true;
			}
			else if (c is Rigidbody)
			{
				Scene.st_bodies.Add((Rigidbody)c);
			}
			return c;
		}

		/// <summary>The first component of type T or derived from it, else null.</summary>
		public T GetComponent<T>() where T : Component
		{
			foreach (Component c in m_components)
			{
				T found = c as T;
				if (found != null && !c.m_destroyed)
				{
					return found;
				}
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			// A tag that no object has gives null here, and so does an undefined tag, for which
			// Unity throws.
			foreach (GameObject go in Scene.st_objects)
			{
				if (go.tag == tag && go.activeInScene)
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return FindWithTag(tag);
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }

		public override string name
		{
			get { return m_gameObject.name; }
			set { m_gameObject.name = value; }
		}

		public T GetComponent<T>() where T : Component
		{
			return m_gameObject.GetComponent<T>();
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// This is a plain field, so changing it sends no OnEnable or OnDisable, unlike Unity's
		/// enabled property.
		/// </summary>
		public bool enabled = true;
	}

	/// <summary>
	/// Scripts get their messages (Start, FixedUpdate, Update, LateUpdate, OnDestroy and the gizmo
	/// ones) by name, private ones included.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool m_started;

		private static readonly Dictionary<KeyValuePair<System.Type, string>, MethodInfo> st_messages =
			new Dictionary<KeyValuePair<System.Type, string>, MethodInfo>();

		internal void SendMessage(string message)
		{
			KeyValuePair<System.Type, string> key = new KeyValuePair<System.Type, string>(GetType(), message);
			MethodInfo method;
			if (!st_messages.TryGetValue(key, out method))
			{
				for (System.Type t = GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
				}
				st_messages[key] = method;
			}
			if (method == null)
			{
				return;
			}
			try
			{
				method.Invoke(this, null);
			}
			catch (TargetInvocationException e)
			{
				// As in the engine, a script's exception is logged and the frame goes on.
				System.Console.Error.WriteLine(GetType().Name + "." + message + ": " + e.InnerException);
			}
		}

		internal bool isActiveAndEnabled
		{
			get { return enabled && !m_destroyed && m_gameObject.activeInScene; }
		}
	}

	public sealed class Transform : Component, IEnumerable
	{
		private Transform m_parent;
		private readonly List<Transform> m_children = new List<Transform>();
		private Vector3 m_localPosition;
		private Quaternion m_localRotation = Quaternion.identity;
		private Vector3 m_localScale = new Vector3(1f, 1f, 1f);

		public Vector3 localPosition
		{
			get { return m_localPosition; }
			set { m_localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set { m_localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set { m_localScale = value; }
		}

		internal Vector3 lossyScale
		{
			get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
		}

		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }

		internal Vector3 TransformPoint(Vector3 local)
		{
			return position + rotation * Vector3.Scale(lossyScale, local);
		}

		internal Vector3 InverseTransformPoint(Vector3 world)
		{
			Vector3 s = lossyScale;
			Vector3 v = Quaternion.Inverse(rotation) * (world - position);
			return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
		}

		/// <summary>Setting the parent keeps the world position and rotation.</summary>
		public Transform parent
		{
			get { return m_parent; }
			set
			{
				Vector3 pos = position;
				Quaternion rot = rotation;
				SetParentLocal(value);
				position = pos;
				rotation = rot;
			}
		}

		internal void SetParentLocal(Transform value)
		{
			if (m_parent != null)
			{
				m_parent.m_children.Remove(this);
			}
			m_parent = value;
			if (value != null)
			{
				value.m_children.Add(this);
			}
		}

		public int childCount { get { return m_children.Count; } }

		public Transform GetChild(int index)
		{
			return m_children[index];
		}

		/// <summary>The first direct child with that name, else null.</summary>
		public Transform Find(string name)
		{
			foreach (Transform child in m_children)
			{
				// Only whole names of direct children match, whereas Unity's Find also takes a
				// path such as a/b down to grandchildren.
				if (child.name == name)
				{
					return child;
				}
			}
			return null;
		}

		/// <summary>Goes over a copy, so children may be moved or destroyed on the way.</summary>
		public IEnumerator GetEnumerator()
		{
			return m_children.ToArray().GetEnumerator();
		}
	}

	/// <summary>Every object and component made so far, and the destroys waiting for their time.</summary>
	internal static class Scene
	{
		internal static List<GameObject> st_objects = new List<GameObject>();
		internal static List<MonoBehaviour> st_behaviours = new List<MonoBehaviour>();
		internal static List<Collider> st_colliders = new List<Collider>();
		internal static List<Rigidbody> st_bodies = new List<Rigidbody>();
		internal static bool st_layersDirty = true;
		private static readonly List<Collider>[] st_layers = new List<Collider>[32];

		/// <summary>The colliders whose object is on a layer in layerMask.</summary>
		internal static IEnumerable<Collider> CollidersOn(int layerMask)
		{
			if (st_layersDirty)
			{
				for (int i = 0; i < 32; i++)
				{
					st_layers[i] = new List<Collider>();
				}
				foreach (Collider c in st_colliders)
				{
					st_layers[c.gameObject.layer & 31].Add(c);
				}
				st_layersDirty = false;
			}
			for (int i = 0; i < 32; i++)
			{
				if ((layerMask & (1 << i)) != 0)
				{
					foreach (Collider c in st_layers[i])
					{
						yield return c;
					}
				}
			}
		}

		internal static List<KeyValuePair<Object, double>> st_pendingDestroys = new List<KeyValuePair<Object, double>>();

		internal static void DestroyNow(Object obj)
		{
			if (!obj)
			{
				return;
			}
			if (obj is Transform)
			{
				System.Console.Error.WriteLine("Destroying Transform component is not allowed: " + obj.name);
				return;
			}
			GameObject go = obj as GameObject;
			if (go != null)
			{
				foreach (Transform child in go.transform)
				{
					DestroyNow(child.gameObject);
				}
				foreach (Component c in go.m_components.ToArray())
				{
					DestroyComponent(c);
				}
				go.transform.SetParentLocal(null);
				go.m_destroyed = true;
				return;
			}
			Component component = (Component)obj;
			DestroyComponent(component);
			component.m_gameObject.m_components.Remove(component);
		}

		private static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !mb.m_destroyed)
			{
				mb.SendMessage("OnDestroy");
			}
			c.m_destroyed = true;
		}

		/// <summary>
		/// Copies a GameObject with its children and components; fields pointing into the copied
		/// hierarchy point at the copies, a Material is copied, anything else is shared.
		/// </summary>
		internal static GameObject Clone(GameObject original)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CloneHierarchy(original, null, map);
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				Component from = pair.Key as Component;
				if (from != null && !(from is Transform))
				{
					CopyFields(from, (Component)pair.Value, map);
					if (from is MonoBehaviour)
					{
						((MonoBehaviour)pair.Value).m_started = false;
					}
				}
			}
			copy.name = original.name + "(Clone)";
			return copy;
		}

		private static GameObject CloneHierarchy(GameObject original, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(original.name);
			copy.tag = original.tag;
			copy.layer = original.layer;
			copy.SetActive(original.activeSelf);
			map[original] = copy;
			map[original.transform] = copy.transform;
			copy.transform.SetParentLocal(parent);
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localRotation = original.transform.localRotation;
			copy.transform.localScale = original.transform.localScale;
			foreach (Component c in original.m_components)
			{
				if (!(c is Transform) && !c.m_destroyed)
				{
					map[c] = copy.AddComponent(c.GetType());
				}
			}
			foreach (Transform child in original.transform)
			{
				CloneHierarchy(child.gameObject, copy.transform, map);
			}
			return copy;
		}

		private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (System.Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Every instance field is copied, private and non-serialized ones included,
					// whereas Unity's Instantiate carries over only serialized fields.
					object value = field.GetValue(from);
					Object unityObject = value as Object;
					Object mapped;
					if (unityObject is Material)
					{
						value = new Material((Material)unityObject);
					}
					else if (unityObject != null && map.TryGetValue(unityObject, out mapped))
					{
						value = mapped;
					}
					field.SetValue(to, value);
				}
			}
		}
	}
}
