/*
 * Drives a level from standard input until input ends. Register and StartLevel set up the level
 * first. After that, each command either prints the gizmo shapes grouped by behaviour, or sets the
 * axes and steps Host.Frame the given number of times before printing the screen. The axes are
 * cleared for every step command, so an axis not named on a line reads 0 for its frames. A line
 * that cannot be read is reported on standard error and runs no frames.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Does the host's part: builds a level, runs frames of 0.02 s with the typed input held, and
/// prints what the screen would show. Each input line is "N [Axis=value ...]" or "gizmos".
/// </summary>
public static class Program
{
	private const float FRAME = 0.02f;

	public static int Main(string[] args)
	{
		Levels.Register();
		// With no argument the city loads. An argument that is not an integer makes int.Parse
		// throw before any frame runs.
		Host.StartLevel(args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : Levels.CITY);
		string line;
		while ((line = System.Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0)
			{
				continue;
			}
			if (line == "gizmos")
			{
				PrintGizmos();
				continue;
			}
			string[] words = line.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
			int frames;
			// A count of 0 prints the screen without stepping. "50 Vertical=1" holds Vertical at 1
			// through 50 frames, which is one second of game time at time scale 1. SetAxes runs
			// only once the count is valid.
			if (!int.TryParse(words[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out frames) || frames < 0 || !SetAxes(words))
			{
				System.Console.Error.WriteLine("cannot read: " + line);
				continue;
			}
			for (int i = 0; i < frames; i++)
			{
				Host.Frame(FRAME);
			}
			PrintScreen();
		}
		return 0;
	}

	private static bool SetAxes(string[] words)
	{
		// Clearing first drops the previous command's axes. A bad pair such as "Horizontal" or
		// "a=1=2" clears them again, so no axis from the rejected line stays set.
		Host.ClearAxes();
		for (int i = 1; i < words.Length; i++)
		{
			string[] pair = words[i].Split('=');
			float value;
			if (pair.Length != 2 || pair[0].Length == 0 || !float.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				Host.ClearAxes();
				return false;
			}
			Host.SetAxis(pair[0], value);
		}
		return true;
	}

	private static string F(float value)
	{
		return value.ToString("F2", CultureInfo.InvariantCulture);
	}

	private static void PrintScreen()
	{
		System.Console.WriteLine("time " + F(Time.time));
		if (Application.loadedLevel == Levels.SIMPLE)
		{
			foreach (GameObject body in new[] { Levels.SimplePlayer, Levels.SniperCameraBody })
			{
				Transform camera = body.transform.Find("Camera");
				System.Console.WriteLine(body.name + " at " + body.transform.position + " turned " + body.transform.rotation.eulerAngles
					+ ", camera turned " + camera.rotation.eulerAngles);
			}
			return;
		}
		GameObject player = Levels.Player;
		PlayerSniper_Movement movement = player.GetComponent<PlayerSniper_Movement>();
		System.Console.WriteLine("player at " + player.transform.position + " health " + F(movement.Health)
			+ " fov " + F(player.transform.Find("Camera").camera.fieldOfView)
			+ " rifle " + player.transform.Find("Rifle").GetComponent<PlayerSniper_Rifle>().GetHoldState());
		foreach (AlienEnemy ship in AlienEnemy.EnemyList)
		{
			System.Console.WriteLine("ship at " + ship.transform.position + " suspicion " + F(ship.ThinkSuspicion));
		}
		foreach (TextMesh text in Host.ActiveComponents<TextMesh>())
		{
			if (text.text.Length > 0)
			{
				System.Console.WriteLine("text " + text.name + ": " + text.text);
			}
		}
	}

	private static void PrintGizmos()
	{
		Dictionary<MonoBehaviour, int> counts = new Dictionary<MonoBehaviour, int>();
		foreach (Gizmos.Shape shape in Host.DrawGizmos())
		{
			int count;
			// TryGetValue leaves count at 0 for an owner not seen yet, so that owner's first shape
			// stores 1.
			counts.TryGetValue(shape.owner, out count);
			counts[shape.owner] = count + 1;
		}
		foreach (KeyValuePair<MonoBehaviour, int> pair in counts)
		{
			System.Console.WriteLine("gizmos " + pair.Key.name + " (" + pair.Key.GetType().Name + ") at " + pair.Key.transform.position + ": " + pair.Value + " shapes");
		}
	}
}
