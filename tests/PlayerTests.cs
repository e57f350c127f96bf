/*
 * Drives the player scene through the static Harness helpers, with no assets of its own. Each test
 * calls Start or StartWithoutShips before reading any Levels, Movement, Rifle or Stealth state,
 * then steps frames with Run, optionally holding named inputs, and teleports with PlacePlayer. It
 * then checks health, the rifle hold state, stealth weights and HUD text. Shoot and the rifle
 * sound lookup reach prefabs and child objects through Levels and Player.
 */
using UnityEngine;
using Xunit;
using static Harness;

public class HurtTests
{
	/// <summary>
	/// Reaches the projectile prefab through the first ship's cannon prefab. FromToRotation turns
	/// the prefab's forward (+z) onto at - from, so a shot from (0, 2, 6) toward (0, 2, 0) heads
	/// along -z.
	/// </summary>
	private static void Shoot(Vector3 from, Vector3 at)
	{
		GameObject projectile = Levels.Ships[0].GetComponent<AlienEnemy>().m_cannonType.GetComponent<enemyCannon>().m_projectileType;
		Object.Instantiate(projectile, from, Quaternion.FromToRotation(Vector3.forward, at - from));
	}

	[Fact]
	public void ProjectileHitsTakeHealthUntilThePlayerIsDead()
	{
		StartWithoutShips();
		Run(5);
		Shoot(new Vector3(0f, 2f, 6f), new Vector3(0f, 2f, 0f));
		Run(20);
		// The hits take health from 100 to 60 to 20 and then to -20, so each one costs 40.
		Assert.Equal(60f, Movement.Health);
		// At 60 health the dead-color overlay already has alpha 0.4, but the dead text stays empty
		// until the second hit.
		Assert.Equal(0.4f, Canvas.Find("deadColorEffect").renderer.material.color.a, 3);
		Assert.Equal(string.Empty, HudText("textDead"));

		Shoot(new Vector3(0f, 2f, 6f), new Vector3(0f, 2f, 0f));
		Run(20);
		Assert.Equal(20f, Movement.Health);
		Assert.Equal("ALSO HURT", HudText("textDead"));
		Assert.False(Movement.isDead);

		Shoot(new Vector3(0f, 2f, 6f), new Vector3(0f, 2f, 0f));
		// Steps one frame at a time so the checks below run on the first frame isDead is set.
		while (!Movement.isDead)
		{
			Run(1);
		}
		Assert.Equal(-20f, Movement.Health);
		Assert.Equal("ALSO DEAD", HudText("textDead"));
		Run(30);
		// Precision 0 rounds to whole units, so this only checks that the camera sits about 1 unit
		// above the player root once death has played out.
		Assert.Equal(1f, Player.Find("Camera").position.y - Player.position.y, 0);
		Assert.Equal(-1f, Stealth.NoticeValue);
		Assert.Equal(0f, Stealth.ActivityValue);
	}

	[Fact]
	public void HealthOnlyGoesDownAndZeroIsStillAlive()
	{
		StartWithoutShips();
		Run(5);
		// Setting 150 from full health leaves it at 100, and setting exactly 0 keeps the player
		// alive, unlike the -20 above.
		Movement.Health = 150f;
		Assert.Equal(100f, Movement.Health);
		Movement.Health = 0f;
		Run(5);
		Assert.False(Movement.isDead);
		Assert.Equal(0f, Movement.Health);
	}
}

public class RifleTests
{
	/// <summary>
	/// Returns the first child AudioSource under the rifle whose clip is the gunfire sound, or
	/// null. The rifle test expects one right after a shot and none once the bolt cycle ends.
	/// </summary>
	private static AudioSource GunshotSound()
	{
		foreach (Transform child in Player.Find("Rifle"))
		{
			if (child.audio && child.audio.clip == Rifle.m_sndGunFire)
			{
				return child.audio;
			}
		}
		return null;
	}

	[Fact]
	public void AimScopeFireAtACoreAndWorkTheBolt()
	{
		Start();
		Run(40);
		// Two frames of TurnY bring the view onto the first ship's core, and 60 frames holding Aim
		// reach SCOPE with a 10 degree field of view.
		Run(2, "TurnY", 1f);
		Run(60, "Aim", 1f);
		Assert.Equal(PlayerSniper_Rifle.HoldState.SCOPE, Rifle.GetHoldState());
		Assert.Equal(10f, Player.Find("Camera").camera.fieldOfView, 0);

		AlienCore core = Levels.Ships[0].transform.Find("core").GetComponent<AlienCore>();
		// One frame of Fire while scoped marks the core as shot and sets its tint alpha to 0.5.
		Run(1, "Aim", 1f, "Fire", 1f);
		Assert.True(core.Shot);
		Assert.Equal(0.5f, core.renderer.material.GetColor("_TintColor").a, 3);
		Assert.NotNull(GunshotSound());
		Assert.Equal(PlayerSniper_Rifle.HoldState.FIRE, Rifle.GetHoldState());

		// A wall within reach while the recoil settles still leaves the bolt to be worked.
		Transform camera = Player.Find("Camera");
		// A box collider on layer 8, placed 1.5 units along the camera's forward, is removed after
		// 20 frames.
		GameObject wall = new GameObject("wall");
		wall.layer = 8;
		wall.AddComponent<BoxCollider>();
		wall.transform.position = camera.position + camera.forward * 1.5f;
		Run(20);
		Object.Destroy(wall);
		Run(20);
		Assert.Equal(PlayerSniper_Rifle.HoldState.BOLT, Rifle.GetHoldState());
		// Turning one way keeps the rifle in BOLT, and turning back for the same 30 frames
		// finishes the cycle into AIM.
		Run(30, "TurnX", 1f);
		Assert.Equal(PlayerSniper_Rifle.HoldState.BOLT, Rifle.GetHoldState());
		Run(30, "TurnX", -1f);
		Assert.Equal(PlayerSniper_Rifle.HoldState.AIM, Rifle.GetHoldState());
		Assert.Null(GunshotSound());
	}

	[Fact]
	public void ARifleAgainstAWallCannotBeRaised()
	{
		StartWithoutShips();
		// From (14, 0, 7.2), 100 frames of Aim and Fire leave the rifle in RELAX, and no gunshot
		// sound is made.
		PlacePlayer(new Vector3(14f, 0f, 7.2f));
		Run(100, "Aim", 1f, "Fire", 1f);
		Assert.Equal(PlayerSniper_Rifle.HoldState.RELAX, Rifle.GetHoldState());
		Assert.Null(GunshotSound());
	}

	[Fact]
	public void KillOnSoundEndWithoutASourceRemovesOnlyItself()
	{
		StartWithoutShips();
		GameObject holder = new GameObject("holder");
		// The holder has no AudioSource. After two frames the object survives but the component
		// has gone.
		holder.AddComponent<KillOnSoundEnd>();
		Run(2);
		Assert.True(holder);
		Assert.Null(holder.GetComponent<KillOnSoundEnd>());
	}
}

public class StealthTests
{
	[Fact]
	public void LightWeightDropsInTheShadeAndCrowdWeightAmongWalkers()
	{
		StartWithoutShips();
		Run(5);
		Assert.Equal(1f, Stealth.LightWeight);
		Assert.Equal(1f, Stealth.CrowdWeight);
		Assert.Equal(1f, Stealth.NoticeValue);

		PlacePlayer(new Vector3(-22f, 0f, 12f));
		// Light weight -0.5 with crowd weight 1 gives notice (-0.5 + 1) / 2 = 0.25, the same mean
		// checked below.
		Assert.Equal(-0.5f, Stealth.LightWeight);
		Assert.Equal(0.25f, Stealth.NoticeValue);

		PlacePlayer(new Vector3(-100f, 0f, 0f));
		Assert.True(Stealth.CrowdWeight < 0f);
		Assert.Equal((Stealth.LightWeight + Stealth.CrowdWeight) * 0.5f, Stealth.NoticeValue);
	}

	[Fact]
	public void SprintingOrCrouchingIsNotBeingNormal()
	{
		StartWithoutShips();
		Run(10);
		Run(20, "MoveX", -1f);
		Assert.True(Movement.GetBeingNormal());
		Assert.Equal(0f, Stealth.ActivityValue);

		// One frame with Speed held starts a sprint that lasts through the next 20 frames of plain
		// MoveX.
		Run(1, "MoveX", -1f, "Speed", 1f);
		Run(20, "MoveX", -1f);
		Assert.False(Movement.GetBeingNormal());
		Assert.Equal(1f, Stealth.ActivityValue);

		// Holding Vertical -1 also counts as not normal, and 20 frames with no input bring
		// activity back to 0.
		Run(20, "Vertical", -1f);
		Assert.False(Movement.GetBeingNormal());
		Assert.Equal(1f, Stealth.ActivityValue);

		Run(20);
		Assert.True(Movement.GetBeingNormal());
		Assert.Equal(0f, Stealth.ActivityValue);
	}
}

public class HudTests
{
	/// <summary>
	/// Counts canvas children named hudText(Clone) whose TextMesh shows exactly the given text.
	/// </summary>
	private static int Markers(string text)
	{
		int count = 0;
		foreach (Transform child in Canvas)
		{
			if (child.name == "hudText(Clone)" && child.GetComponent<TextMesh>().text == text)
			{
				count++;
			}
		}
		return count;
	}

	[Fact]
	public void StatusTextsFollowTheStealthValues()
	{
		StartWithoutShips();
		Run(5);
		Assert.Equal("IN LIGHT", HudText("textShadow"));
		Assert.Equal("ALONE", HudText("textCrowd"));
		Assert.Equal("PRACTICALLY NAKED", HudText("textNotice"));

		PlacePlayer(new Vector3(-22f, 0f, 12f));
		Assert.Equal("IN SHADOW", HudText("textShadow"));
		Assert.Equal("NOTICABLE", HudText("textNotice"));
	}

	[Fact]
	public void AShipInViewGetsAQuestionMarkThatTurnsToAnExclamationMark()
	{
		Start();
		Run(5);
		// Three ships carry a ? at the start. After 60 frames scoped, the first ship's suspicion
		// reaches 1 and at least one marker reads !.
		Assert.Equal(3, Markers("?"));
		Run(60, "Aim", 1f);
		Assert.True(AlienEnemy.EnemyList[0].ThinkSuspicion >= 1f);
		Assert.True(Markers("!") >= 1);
	}
}
