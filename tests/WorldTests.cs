/*
 * Exercises the world systems through the same Harness calls: alien ships and cores, cannons and
 * projectiles, the mission flow, city walkers and their node graph, day and night lighting, the
 * sniper glint, the simple player and gizmo drawing. Tests find objects through Levels, step
 * frames with Run, teleport with PlacePlayer and list live objects with Host.ActiveComponents.
 * Each assertion is therefore about what the scene holds after a counted number of frames. Helpers
 * such as ShootCores and Cannon change or spawn scene objects directly, bypassing the player's
 * rifle.
 */
using UnityEngine;
using Xunit;
using static Harness;

public class AlienTests
{
	/// <summary>
	/// Only direct children of the ship are checked, so a core nested deeper would not be marked.
	/// </summary>
	private static void ShootCores(GameObject ship)
	{
		foreach (Transform child in ship.transform)
		{
			if (child.GetComponent<AlienCore>())
			{
				child.GetComponent<AlienCore>().Shot = true;
			}
		}
	}

	[Fact]
	public void ASeenScopingPlayerRaisesSuspicionUntilTheCannonsFire()
	{
		Start();
		Run(5);
		Assert.Empty(Host.ActiveComponents<enemyProjectile>());
		// After 30 scoped frames suspicion sits between 1 and 2 with no projectiles. After 60 it
		// passes 2 and projectiles exist.
		Run(30, "Aim", 1f);
		Assert.InRange(AlienEnemy.EnemyList[0].ThinkSuspicion, 1f, 2f);
		Assert.Empty(Host.ActiveComponents<enemyProjectile>());
		Run(30, "Aim", 1f);
		Assert.True(AlienEnemy.EnemyList[0].ThinkSuspicion >= 2f);
		Assert.NotEmpty(Host.ActiveComponents<enemyProjectile>());
	}

	[Fact]
	public void TheCommanderIsTintedAndScaledAndShotCoresKillAShipButNotABorderPatrol()
	{
		Start();
		// Asking for more commanders than ships that can be one marks each of those once.
		Levels.Hunter.GetComponent<GameplayHunter>().m_commanderCount = 2;
		Transform tentacles = Levels.Ships[0].transform.Find("tentacles");
		// A stray child added under tentacles is gone after start, and exactly 10 children remain.
		new GameObject("old").transform.parent = tentacles;
		Run(2);
		Assert.True(Shows("FIND THE TARGET"));
		Assert.Equal(10, tentacles.childCount);
		Assert.Null(tentacles.Find("old"));
		// Ship 0 is scaled to 1.2 and its core is tinted with red 0.2 and blue 1, while ship 2
		// keeps scale 1.
		Assert.Equal(1.2f, Levels.Ships[0].transform.localScale.x, 3);
		Color tint = Levels.Ships[0].transform.Find("core").renderer.material.GetColor("_TintColor");
		Assert.Equal(0.2f, tint.r, 3);
		Assert.Equal(1f, tint.b, 3);
		Assert.Equal(1f, Levels.Ships[2].transform.localScale.x, 3);

		// With every core shot, ship 1 is still alive but ship 2 is destroyed. That leaves 2
		// entries in EnemyList and lifts ship 0's suspicion above 1.
		ShootCores(Levels.Ships[1]);
		ShootCores(Levels.Ships[2]);
		Run(20);
		Assert.True(Levels.Ships[1]);
		Assert.False(Levels.Ships[2]);
		Assert.Equal(2, AlienEnemy.EnemyList.Count);
		Assert.True(AlienEnemy.EnemyList[0].ThinkSuspicion > 1f);
	}
}

public class CannonTests
{
	/// <summary>
	/// Spawns the cannon prefab at the given position with identity rotation and runs one frame
	/// before returning, so callers fire a cannon that has already been through a frame.
	/// </summary>
	private static GameObject Cannon(Vector3 position)
	{
		GameObject prefab = Levels.Ships[0].GetComponent<AlienEnemy>().m_cannonType;
		GameObject cannon = (GameObject)Object.Instantiate(prefab, position, Quaternion.identity);
		Run(1);
		return cannon;
	}

	[Fact]
	public void FireSpawnsOneProjectilePerCooldownThatFliesIntoAWallAndLeavesItsEffects()
	{
		StartWithoutShips();
		GameObject cannon = Cannon(new Vector3(14f, 2f, -5f));
		cannon.GetComponent<enemyCannon>().Fire();
		// A second Fire in the same frame spawns nothing, which leaves a single projectile.
		cannon.GetComponent<enemyCannon>().Fire();
		enemyProjectile shot = Assert.Single(Host.ActiveComponents<enemyProjectile>());
		Vector3 start = shot.transform.position;
		Run(10);
		// The shot covers 20 units per second: 20 * 10 * FRAME over these 10 frames.
		Assert.Equal(20f * 10 * FRAME, (shot.transform.position - start).magnitude, 2);
		// Ten frames later Fire works again, which makes two live projectiles.
		cannon.GetComponent<enemyCannon>().Fire();
		Assert.Equal(2, Host.ActiveComponents<enemyProjectile>().Count);

		// Within 50 more frames the first shot is destroyed. It leaves an impactEffect and a
		// particle system with emission off, and the player's health stays at 100.
		Run(50);
		Assert.False(shot);
		Assert.Contains(Host.ActiveComponents<Transform>(), t => t.name == "impactEffect");
		Assert.Contains(Host.ActiveComponents<ParticleSystem>(), p => !p.enableEmission);
		Assert.Equal(100f, Movement.Health);
	}

	[Fact]
	public void AProjectileHidesTheWalkerItHits()
	{
		StartWithoutShips();
		PlacePlayer(new Vector3(-100f, 0f, 0f));
		int shown = Host.ActiveComponents<CapsuleCollider>().Count;
		// Walkers are the capsule colliders on layer 13, as ShownWalkers also assumes.
		Transform walker = Host.ActiveComponents<CapsuleCollider>().Find(c => c.gameObject.layer == 13).transform;
		GameObject projectile = Levels.Ships[0].GetComponent<AlienEnemy>().m_cannonType.GetComponent<enemyCannon>().m_projectileType;
		// The shot starts 2 up and 1.5 along +z from the walker. Rotating 180 degrees about y
		// turns forward to -z, back toward the walker.
		Object.Instantiate(projectile, walker.position + new Vector3(0f, 2f, 1.5f), Quaternion.Euler(0f, 180f, 0f));
		Run(10);
		Assert.Equal(shown - 1, Host.ActiveComponents<CapsuleCollider>().Count);
	}
}

public class MissionTests
{
	[Fact]
	public void FindKillEscapeCompleteAndReload()
	{
		Start();
		AudioSource music = Levels.Hunter.audio;
		GameplayHunter hunter = Levels.Hunter.GetComponent<GameplayHunter>();
		// Two frames in, the HUD shows FIND THE TARGET. Two more show TARGET and TIME TO KILL,
		// with the level 0 music playing.
		Run(2);
		Assert.True(Shows("FIND THE TARGET"));
		Run(2);
		Assert.True(Shows("TARGET"));
		Assert.True(Shows("TIME TO KILL"));
		Assert.Same(hunter.m_musicLevel0, music.clip);
		Assert.True(music.isPlaying);

		Levels.Ships[0].transform.Find("core").GetComponent<AlienCore>().Shot = true;
		Run(30);
		Assert.True(Shows("ESCAPE"));
		Assert.False(Shows("TARGET"));
		Assert.NotSame(hunter.m_musicLevel0, music.clip);

		// Keeps the old player object. After 300 frames it is destroyed and Levels.Player refers
		// to a fresh one.
		GameObject player = Levels.Player;
		PlacePlayer(Levels.Hunter.transform.Find("Escape").position);
		Assert.True(Shows("MISSION COMPLETE"));
		// Completion slows timeScale below 1.
		Assert.True(Time.timeScale < 1f);
		Run(300);
		Assert.False(player);
		Assert.True(Levels.Player);
		Assert.False(Shows("MISSION COMPLETE"));
	}

	[Fact]
	public void MissionFailsWhenThePlayerDiesWhileSeekingOrEscaping()
	{
		StartWithoutShips();
		Run(5);
		// Unlike 0, a health of -1 kills the player.
		Movement.Health = -1f;
		Run(5);
		Assert.True(Shows("MISSION FAILURE"));

		// Restarts with ships in the same test. Four frames reach the killing phase, as in the
		// test above.
		Start();
		Run(4);
		Levels.Ships[0].transform.Find("core").GetComponent<AlienCore>().Shot = true;
		Run(30);
		Assert.True(Shows("ESCAPE"));
		Movement.Health = -1f;
		Run(5);
		Assert.True(Shows("MISSION FAILURE"));
		Assert.False(Shows("MISSION COMPLETE"));
	}
}

public class WalkerTests
{
	private static int ShownWalkers()
	{
		return Host.ActiveComponents<CapsuleCollider>().FindAll(c => c.gameObject.layer == 13).Count;
	}

	[Fact]
	public void NodesLinkBySightButNotThroughAWall()
	{
		StartWithoutShips();
		// With the crate at (-80, 1, 0), node 0 does not link to node 1. It keeps 3 links and a
		// max weight of 30.
		Levels.Crate.transform.position = new Vector3(-80f, 1f, 0f);
		Run(2);
		cityWalkerNode first = Levels.Nodesys.transform.GetChild(0).GetComponent<cityWalkerNode>();
		Assert.DoesNotContain(Levels.Nodesys.transform.GetChild(1).GetComponent<cityWalkerNode>(), first.GetLinks());
		Assert.Equal(3, first.GetLinks().Count);
		Assert.Equal(30f, first.GetMaxWeight());
	}

	[Fact]
	public void WalkersSpawnOnLinksWalkAndShowNearTheCamera()
	{
		StartWithoutShips();
		Run(3);
		walkerActors city = Levels.Citysys.GetComponent<walkerActors>();
		// From the start position 999 walkers are shown, none within 9 units of the camera, and
		// all lie within x -131..-69 and z -31..31.
		Assert.Equal(999, ShownWalkers());
		Assert.Equal(0, city.GetWalkerCountNearCamera(9f));
		Transform walker = Levels.Citysys.transform.GetChild(0);
		Vector3 start = walker.position;
		foreach (Transform each in Levels.Citysys.transform)
		{
			Assert.InRange(each.position.x, -131f, -69f);
			Assert.InRange(each.position.z, -31f, 31f);
		}
		Run(10);
		// In 10 frames the first walker moves between 0.5 and 1.3 units.
		Assert.InRange((walker.position - start).magnitude, 0.5f, 1.3f);

		PlacePlayer(new Vector3(-100f, 0f, 0f));
		Assert.True(city.GetWalkerCountNearCamera(9f) > 0);
		// At x = 300 every walker is hidden.
		PlacePlayer(new Vector3(300f, 0f, 0f));
		Assert.Equal(0, ShownWalkers());
	}

	[Fact]
	public void AKilledWalkerHidesAndComesBackWhenFarFromTheCamera()
	{
		StartWithoutShips();
		Run(3);
		GameObject walker = Levels.Citysys.transform.GetChild(0).gameObject;
		// KillWalker deactivates the object and drops the shown count from 999 to 998.
		Levels.Citysys.GetComponent<walkerActors>().KillWalker(walker);
		Run(1);
		Assert.False(walker.activeSelf);
		Assert.Equal(998, ShownWalkers());
		// Going far away and then back reactivates the killed walker.
		PlacePlayer(new Vector3(400f, 0f, 0f));
		PlacePlayer(Vector3.zero);
		Assert.True(walker.activeSelf);
	}
}

public class EnvironmentTests
{
	/// <summary>
	/// Compares only red, green and blue to 3 decimals and ignores alpha.
	/// </summary>
	private static void AssertColor(Color expected, Color actual)
	{
		Assert.Equal(expected.r, actual.r, 3);
		Assert.Equal(expected.g, actual.g, 3);
		Assert.Equal(expected.b, actual.b, 3);
	}

	[Fact]
	public void TimeOfDaySetsTheSunAndTheSky()
	{
		StartWithoutShips();
		worldEnvironmentUpdater environment = Levels.Lightsys.GetComponent<worldEnvironmentUpdater>();
		Camera camera = Player.Find("Camera").camera;
		// At 1200 the sun shines at 0.6 and points steeply down. The camera background matches the
		// sky color, the fog matches the background, and the warm secondary light is at 0.3.
		environment.m_timeOfDay = 1200f;
		Run(1);
		Assert.Equal(0.6f, environment.m_lightSun.intensity, 3);
		Assert.True(environment.m_lightSun.transform.forward.y < -0.5f);
		AssertColor(environment.m_skyColor, camera.backgroundColor);
		AssertColor(camera.backgroundColor, RenderSettings.fogColor);
		Assert.Equal(0.3f, environment.m_lightSecondaryWarm.intensity, 3);

		// At 0 the sun is off, the background takes the night sky color, and the cold secondary
		// light is at 0.3.
		environment.m_timeOfDay = 0f;
		Run(1);
		Assert.Equal(0f, environment.m_lightSun.intensity, 3);
		AssertColor(environment.m_skyColorNight, camera.backgroundColor);
		Assert.Equal(0.3f, environment.m_lightSecondaryCold.intensity, 3);
	}
}

public class SniperTests
{
	[Fact]
	public void TheScopeGlintFlashesToTwoAndFades()
	{
		StartWithoutShips();
		Light glint = Levels.Sniper.transform.Find("ScopeLight").light;
		float peak = 0f;
		int frames = 0;
		// Stops once the glint has peaked at 2 and faded back to 0, or after 2000 frames. The
		// elapsed frames times FRAME must fall between 6 and 21 seconds.
		while (frames < 2000 && (peak < 2f || glint.intensity > 0f))
		{
			Run(1);
			frames++;
			peak = Mathf.Max(peak, glint.intensity);
		}
		Assert.Equal(2f, peak, 3);
		Assert.Equal(0f, glint.intensity);
		Assert.InRange(frames * FRAME, 6f, 21f);
	}
}

public class SimplePlayerTests
{
	[Fact]
	public void MouseTurnsBodyAndCameraAndMovesPastTheDeadZone()
	{
		Start(Levels.SIMPLE);
		Run(2);
		// One frame yaws both bodies to 30 degrees. It pitches both cameras to 350, which is -10
		// wrapped into 0..360. The cameras stay 4.4 above their bodies.
		Run(1, "TurnX", 30f, "TurnY", 10f);
		foreach (GameObject body in new[] { Levels.SimplePlayer, Levels.SniperCameraBody })
		{
			Assert.Equal(30f, body.transform.rotation.eulerAngles.y, 2);
			Assert.Equal(350f, body.transform.Find("Camera").rotation.eulerAngles.x, 2);
			Assert.Equal(4.4f, body.transform.Find("Camera").position.y - body.transform.position.y, 3);
		}

		Transform player = Levels.SimplePlayer.transform;
		Vector3 start = player.position;
		// Inputs of 0.2 on both axes move nothing for 10 frames. MoveY 0.5 for 50 frames moves 12
		// units, with x equal to 12 * cos 30 degrees, about 10.39.
		Run(10, "MoveY", 0.2f, "MoveX", 0.2f);
		Assert.Equal(0f, (player.position - start).magnitude, 3);
		Run(50, "MoveY", 0.5f);
		Vector3 moved = player.position - start;
		Assert.Equal(12f, moved.magnitude, 0);
		Assert.Equal(12f * Mathf.Cos(30f * Mathf.Deg2Rad), moved.x, 0);

		// Pitch stops at straight up and straight down.
		foreach (float turn in new[] { 10f, -10f })
		{
			// After 24 frames of ±10 each frame, forward.y must be exactly 1 or -1 on both
			// cameras.
			Run(24, "TurnY", turn);
			Assert.Equal(turn / 10f, Levels.SimplePlayer.transform.Find("Camera").forward.y, 3);
			Assert.Equal(turn / 10f, Levels.SniperCameraBody.transform.Find("Camera").forward.y, 3);
		}
	}
}

public class GizmoTests
{
	/// <summary>
	/// Counts the shapes whose owner is the given object.
	/// </summary>
	private static int Drawn(System.Collections.Generic.List<Gizmos.Shape> shapes, Object owner)
	{
		return shapes.FindAll(s => s.owner == owner).Count;
	}

	[Fact]
	public void LadderNodeShipAndWalkersDrawTheirShapes()
	{
		StartWithoutShips();
		Run(3);
		System.Collections.Generic.List<Gizmos.Shape> shapes = Host.DrawGizmos();
		Assert.Equal(12, Drawn(shapes, Levels.Ladder.GetComponent<ladderBehavior>()));
		cityWalkerNode node = Levels.Nodesys.transform.GetChild(0).GetComponent<cityWalkerNode>();
		// A node draws 3 shapes plus one per link, and one of them is a wire sphere with the
		// node's max link distance as its radius.
		Assert.Equal(3 + node.GetLinks().Count, Drawn(shapes, node));
		Assert.Contains(shapes, s => s.owner == node && s.kind == "wiresphere" && s.radius == node.m_maxLinkDistance);
		// Ship 0 draws 8 shapes, the ladder 12 and the walker system 1000.
		Assert.Equal(8, Drawn(shapes, Levels.Ships[0].GetComponent<AlienEnemy>()));
		Assert.Equal(1000, Drawn(shapes, Levels.Citysys.GetComponent<walkerActors>()));
	}
}
