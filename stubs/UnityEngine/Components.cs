// Stand-in for the game engine (which can't be had here): the components the scripts in src/ set.
// Nothing is drawn or heard; what the scripts set is kept so the host can read it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public Color backgroundColor = Color.black;
		public float farClipPlane = 1000f;
	}

	public class Light : Behaviour
	{
		public float intensity = 1f;
		public Color color = Color.white;
		public float shadowStrength = 1f;
	}

	/// <summary>Colours by property name; "color" is "_Color". A colour never set reads white.</summary>
	public class Material : Object
	{
		private readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();

		public Material()
		{
		}

		public Material(Material source)
		{
			name = source.name;
			m_colors = new Dictionary<string, Color>(source.m_colors);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Color GetColor(string propertyName)
		{
			Color c;
			return m_colors.TryGetValue(propertyName, out c) ? c : Color.white;
		}

		public void SetColor(string propertyName, Color color)
		{
			m_colors[propertyName] = color;
		}
	}

	public class Renderer : Component
	{
		private Material m_material;

		/// <summary>This renderer's own material, made on first use; copies of the object get copies of it.</summary>
		public Material material
		{
			get
			{
				if (m_material == null)
				{
					m_material = new Material();
				}
				return m_material;
			}
			set { m_material = value; }
		}
	}

	public class LineRenderer : Renderer
	{
		private Vector3[] m_positions = new Vector3[0];
		public bool useWorldSpace = true;
		public Color startColor = Color.white;
		public Color endColor = Color.white;
		public float startWidth = 1f;
		public float endWidth = 1f;

		public int positionCount { get { return m_positions.Length; } }

		public void SetVertexCount(int count)
		{
			System.Array.Resize(ref m_positions, count);
		}

		public void SetPosition(int index, Vector3 position)
		{
			m_positions[index] = position;
		}

		public Vector3 GetPosition(int index)
		{
			return m_positions[index];
		}

		public void SetColors(Color start, Color end)
		{
			startColor = start;
			endColor = end;
		}

		public void SetWidth(float start, float end)
		{
			startWidth = start;
			endWidth = end;
		}
	}

	public class TrailRenderer : Renderer
	{
		public bool autodestruct;
	}

	public class ParticleSystem : Component
	{
		public bool enableEmission = true;
	}

	public class TextMesh : Component
	{
		public string text = string.Empty;
	}

	/// <summary>A sound of a length in seconds, which the host sets; nothing is heard.</summary>
	public class AudioClip : Object
	{
		public float length;
	}

	public enum AudioRolloffMode
	{
		Logarithmic
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public float spread;
		public float dopplerLevel = 1f;
		public AudioRolloffMode rolloffMode;

		private double m_endTime = double.MinValue;

		public void Play()
		{
			m_endTime = clip != null ? Time.st_time + clip.length : double.MinValue;
		}

		/// <summary>True from Play until the clip's length has passed; never for no clip.</summary>
		public bool isPlaying
		{
			get { return clip != null && Time.st_time < m_endTime; }
		}
	}
}
