using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the example's levels and runs the stand-in's frames for the tests.</summary>
public static class Harness
{
	public const float FRAME = 0.02f;

	/// <summary>A fresh city (or the simple level) with a seeded Random; no frame has run yet.</summary>
	public static void Start(int level = Levels.CITY, int seed = 1)
	{
		Random.InitState(seed);
		AlienEnemy.ResetState();
		Levels.Register();
		Host.StartLevel(level);
	}

	/// <summary>A fresh city whose ships float 1000 units away, too far to trouble the player.</summary>
	public static void StartWithoutShips()
	{
		Start();
		foreach (GameObject ship in Levels.Ships)
		{
			ship.transform.position += new Vector3(0f, 0f, 1000f);
		}
	}

	/// <summary>Runs frames with the given axes held ("Axis", value pairs); every other axis is 0.</summary>
	public static void Run(int frames, params object[] axes)
	{
		Host.ClearAxes();
		for (int i = 0; i < axes.Length; i += 2)
		{
			Host.SetAxis((string)axes[i], System.Convert.ToSingle(axes[i + 1]));
		}
		for (int i = 0; i < frames; i++)
		{
			Host.Frame(FRAME);
		}
	}

	public static Transform Player { get { return Levels.Player.transform; } }
	public static PlayerSniper_Movement Movement { get { return Levels.Player.GetComponent<PlayerSniper_Movement>(); } }
	public static PlayerSniper_Stealth Stealth { get { return Levels.Player.GetComponent<PlayerSniper_Stealth>(); } }
	public static PlayerSniper_Rifle Rifle { get { return Player.Find("Rifle").GetComponent<PlayerSniper_Rifle>(); } }
	public static Transform Canvas { get { return Player.Find("Camera").Find("Canvas"); } }

	/// <summary>Moves the player and lets it settle on the ground there.</summary>
	public static void PlacePlayer(Vector3 position)
	{
		Player.position = position;
		Levels.Player.rigidbody.velocity = Vector3.zero;
		Run(5);
	}

	/// <summary>Turns the body right by 5 degrees a frame with the mouse.</summary>
	public static void TurnRight(int degrees)
	{
		Run(degrees / 5, "TurnX", 1f);
		Run(2);
	}

	public static string HudText(string name)
	{
		return Canvas.Find(name).GetComponent<TextMesh>().text;
	}

	/// <summary>Whether an active TextMesh anywhere shows this text.</summary>
	public static bool Shows(string text)
	{
		return Host.ActiveComponents<TextMesh>().Exists(t => t.text == text);
	}
}
