// Stand-in for the game engine (which can't be had here): time, input, screen, level loading,
// render settings, the log and the editor's gizmos, as the scripts in src/ call them.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		internal static double st_time;
		internal const float FIXED_STEP = 0.02f;

		/// <summary>Seconds of game time this frame took; inside FixedUpdate, the fixed step.</summary>
		public static float deltaTime { get; internal set; }
		public static float time { get { return (float)st_time; } }
		public static float timeScale { get; set; } = 1f;
	}

	public static class Input
	{
		internal static readonly Dictionary<string, float> st_axes = new Dictionary<string, float>();

		/// <summary>The value the host set; 0 for an axis never set.</summary>
		public static float GetAxis(string axisName)
		{
			float value;
			return st_axes.TryGetValue(axisName, out value) ? value : 0f;
		}
	}

	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static bool lockCursor { get; set; }
	}

	public static class Application
	{
		internal static int st_pendingLevel = -1;

		public static int loadedLevel { get; internal set; }

		/// <summary>At the end of the frame every scene object goes and the level is built anew.</summary>
		public static void LoadLevel(int index)
		{
			st_pendingLevel = index;
		}
	}

	public enum FogMode
	{
		Linear
	}

	public static class RenderSettings
	{
		public static bool fog;
		public static FogMode fogMode;
		public static float fogStartDistance;
		public static float fogEndDistance;
		public static Color fogColor;
		public static Color ambientLight;
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			System.Console.WriteLine(message);
		}
	}

	/// <summary>Nothing is drawn: each shape is kept, with the behaviour that drew it, for the host.</summary>
	public static class Gizmos
	{
		public class Shape
		{
			public string kind;
			public Color color;
			public Vector3 from;
			public Vector3 to;
			public float radius;
			public MonoBehaviour owner;
		}

		internal static readonly List<Shape> st_drawn = new List<Shape>();
		internal static MonoBehaviour st_owner;

		public static Color color { get; set; } = Color.white;

		private static void Add(string kind, Vector3 from, Vector3 to, float radius)
		{
			st_drawn.Add(new Shape { kind = kind, color = color, from = from, to = to, radius = radius, owner = st_owner });
		}

		public static void DrawLine(Vector3 from, Vector3 to) { Add("line", from, to, 0f); }
		public static void DrawCube(Vector3 center, Vector3 size) { Add("cube", center, size, 0f); }
		public static void DrawWireCube(Vector3 center, Vector3 size) { Add("wirecube", center, size, 0f); }
		public static void DrawWireSphere(Vector3 center, float radius) { Add("wiresphere", center, center, radius); }
	}

	[System.AttributeUsage(System.AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : System.Attribute
	{
	}
}
