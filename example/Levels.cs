/*
 * Builds the scene objects of two levels in code for Host. Register hands BuildCity and
 * BuildSimple to Host under the indices CITY and SIMPLE, and Host runs the matching builder each
 * time that level loads. The builders make every object through the helpers Make, Box, Clip, Text
 * and Indicator, and keep the objects that Program reads back in the static fields. Templates that
 * scripts are given, such as the cannon, walker and indicators, go through Host.MakePrefab so they
 * stay out of the scene. Box makes parentless layer-8 colliders, the layer that the ledge search's
 * raycasts hit.
 */
using UnityEngine;

/// <summary>
/// The host's part of loading a level: builds each level's objects in code, as a scene file would
/// hold them. Art is left out: plain objects, blank materials and clips that only have a length.
/// </summary>
public static class Levels
{
	/// <summary>
	/// Program also compares Application.loadedLevel against these indices to choose what to print.
	/// </summary>
	public const int CITY = 0;
	public const int SIMPLE = 1;

	// What the last built city holds, for the example's screen and the tests.
	public static GameObject Player;
	/// <summary>
	/// Only BuildCity sets these, so after the simple level loads they still point at the city
	/// objects that Host's load destroyed; likewise the two simple-level fields after a city load.
	/// </summary>
	public static GameObject LedgeBuilding;
	public static GameObject Crate;
	public static GameObject Tower;
	public static GameObject Ladder;
	public static GameObject Nodesys;
	public static GameObject Citysys;
	public static GameObject Lightsys;
	public static GameObject Hunter;
	public static GameObject Sniper;
	public static GameObject[] Ships;
	// The two bodies of the simple level.
	public static GameObject SimplePlayer;
	public static GameObject SniperCameraBody;

	/// <summary>
	/// Must run before Host.StartLevel, because Host's load looks the builder up by index and an
	/// unregistered index is not in its dictionary. Calling this again only replaces the same two
	/// entries.
	/// </summary>
	public static void Register()
	{
		Host.RegisterLevel(CITY, BuildCity);
		Host.RegisterLevel(SIMPLE, BuildSimple);
	}

	/// <summary>
	/// The parent is set before the position so that the position is taken relative to that parent;
	/// with a null parent the local position is the world position.
	/// </summary>
	private static GameObject Make(string name, Transform parent, Vector3 localPosition)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.localPosition = localPosition;
		return go;
	}

	/// <summary>
	/// The object is parentless, so center is a world position and the collider's size is centred
	/// on it. Layer 8 is the mask FindLedge casts against, so every Box is found by the ledge and
	/// step search.
	/// </summary>
	private static GameObject Box(string name, Vector3 center, Vector3 size)
	{
		GameObject go = Make(name, null, center);
		go.layer = 8;
		go.AddComponent<BoxCollider>().size = size;
		return go;
	}

	/// <summary>
	/// Only the name and length are set. The stub AudioSource reports isPlaying for length seconds
	/// after Play, so these lengths decide how long each sound counts as playing.
	/// </summary>
	private static AudioClip Clip(string name, float length)
	{
		AudioClip clip = new AudioClip();
		clip.name = name;
		clip.length = length;
		return clip;
	}

	private static TextMesh Text(string name, Transform parent, Vector3 localPosition)
	{
		return Make(name, parent, localPosition).AddComponent<TextMesh>();
	}

	/// <summary>
	/// Makes a template holding T, a front text, and a shadow text offset 0.01 right, 0.01 down and
	/// 0.01 along z. MakePrefab takes the template and both texts out of the scene, so Host neither
	/// messages them nor lists them in ActiveComponents.
	/// </summary>
	private static GameObject Indicator<T>(string name) where T : MonoBehaviour
	{
		GameObject go = new GameObject(name);
		go.AddComponent<T>();
		Text("textFront", go.transform, Vector3.zero);
		Text("textShadow", go.transform, new Vector3(0.01f, -0.01f, 0.01f));
		return Host.MakePrefab(go);
	}

	/// <summary>
	/// A 500 by 500 slab: its centre at y -1 and its height of 2 put its top at y 0, where
	/// everything else stands. It reaches 250 from the origin on each side.
	/// </summary>
	private static void Ground()
	{
		Box("ground", new Vector3(0f, -1f, 0f), new Vector3(500f, 2f, 500f));
	}

	/// <summary>
	/// The city: the player at the origin facing +z, three alien ships ahead above the roofs (the
	/// middle one the only commander), a building with a ladder, a crate, a tower that gives shade,
	/// walkers on open ground to the west and the escape point behind the start.
	/// </summary>
	public static void BuildCity()
	{
		Ground();
		// The building spans x 8..20, y 0..5 and z 8..20. The crate is 2 high, resting on the
		// ground, and the tower's top is at y 20.
		LedgeBuilding = Box("ledgeBuilding", new Vector3(14f, 2.5f, 14f), new Vector3(12f, 5f, 12f));
		Crate = Box("crate", new Vector3(-10f, 1f, 14f), new Vector3(4f, 2f, 4f));
		Tower = Box("tower", new Vector3(-25f, 10f, 20f), new Vector3(10f, 20f, 10f));

		// The ladder runs up the building's west face; the climber stands 1.2 out from it.
		Ladder = Make("ladder", null, new Vector3(6.8f, 0f, 14f));
		ladderBehavior ladder = Ladder.AddComponent<ladderBehavior>();
		// m_ladderEnd is 5 up, the building's height. m_wallNormal is -x, pointing out of the west
		// face at x 8, away from the building's centre at x 14.
		ladder.m_ladderEnd = new Vector3(0f, 5f, 0f);
		ladder.m_wallNormal = new Vector3(-1f, 0f, 0f);
		// The rungs are centred at world x 6.8 + 1.1 = 7.9 and are 0.2 thick, so they fill x
		// 7.8..8.0 against the face. Their height of 5, centred at 2.5, covers y 0..5.
		GameObject rungs = Make("rungs", Ladder.transform, new Vector3(1.1f, 2.5f, 0f));
		rungs.layer = 11;
		rungs.AddComponent<BoxCollider>().size = new Vector3(0.2f, 5f, 2f);

		Lightsys = new GameObject("Lightsys");
		Lightsys.tag = "Lightsys";
		worldEnvironmentUpdater environment = Lightsys.AddComponent<worldEnvironmentUpdater>();
		environment.m_lightSun = Make("sun", Lightsys.transform, Vector3.zero).AddComponent<Light>();
		environment.m_lightSecondaryWarm = Make("warm", Lightsys.transform, Vector3.zero).AddComponent<Light>();
		environment.m_lightSecondaryCold = Make("cold", Lightsys.transform, Vector3.zero).AddComponent<Light>();

		Nodesys = new GameObject("Nodesys");
		Nodesys.tag = "Nodesys";
		// Five nodes sit 1 above the ground: the corners of a 40 by 40 square spanning x -80..-120
		// and z -20..20, plus its centre at (-100, 1, 0).
		Vector3[] nodes = {
			new Vector3(-80f, 1f, -20f), new Vector3(-80f, 1f, 20f), new Vector3(-100f, 1f, 0f),
			new Vector3(-120f, 1f, -20f), new Vector3(-120f, 1f, 20f)
		};
		foreach (Vector3 node in nodes)
		{
			Make("node", Nodesys.transform, node).AddComponent<cityWalkerNode>();
		}

		// The body's capsule is centred 3 up with a height of 6, so it runs from the root's feet
		// at y 0 to y 6, with radius 0.8.
		GameObject walker = new GameObject("walker");
		GameObject walkerBody = Make("body", walker.transform, Vector3.zero);
		walkerBody.layer = 13;
		CapsuleCollider walkerCapsule = walkerBody.AddComponent<CapsuleCollider>();
		walkerCapsule.center = new Vector3(0f, 3f, 0f);
		walkerCapsule.height = 6f;
		walkerCapsule.radius = 0.8f;
		Citysys = new GameObject("Citysys");
		Citysys.tag = "Citysys";
		// MakePrefab takes the walker and its body out of the scene before walkerActors receives
		// it, so the template itself is never messaged or hit.
		Citysys.AddComponent<walkerActors>().m_walkerPrefab = Host.MakePrefab(walker);

		BuildPlayer();

		// All three ships share the one cannon prefab, so any change in BuildCannon applies to
		// every ship's gun.
		GameObject cannon = BuildCannon();
		Ships = new GameObject[] {
			BuildShip(new Vector3(0f, 13.5f, 46.5f), cannon, true, false),
			BuildShip(new Vector3(-30f, 15f, 50f), cannon, true, true),
			BuildShip(new Vector3(30f, 15f, 50f), cannon, false, false)
		};

		// The sniper stands on the tower's roof: the tower's centre at y 10 plus half its height
		// of 20 gives 20, at the same x and z.
		Sniper = Make("sniper", null, new Vector3(-25f, 20f, 20f));
		Sniper.AddComponent<SniperEnemy>();
		Make("ScopeLight", Sniper.transform, new Vector3(0f, 1f, -1f)).AddComponent<Light>();

		Hunter = new GameObject("GameplayHunter");
		Hunter.AddComponent<AudioSource>();
		GameplayHunter hunter = Hunter.AddComponent<GameplayHunter>();
		hunter.m_musicLevel0 = Clip("musicSeek", 60f);
		hunter.m_musicLevel1 = Clip("musicEscape", 60f);
		hunter.m_musicLevel2 = Clip("musicAlert", 60f);
		hunter.m_indicator3D = Indicator<faceCameraRotate>("indicator3D");
		hunter.m_indicatorScreenPop = Indicator<indicatorRotateIn>("indicatorScreenPop");
		// Escape is a child of the hunter, which stands at the origin, so it sits at world (0, 0,
		// -30), 30 behind the player's start. As a trigger of radius 8 it covers z -38..-22 along
		// that line.
		SphereCollider escape = Make("Escape", Hunter.transform, new Vector3(0f, 0f, -30f)).AddComponent<SphereCollider>();
		escape.radius = 8f;
		escape.isTrigger = true;
	}

	/// <summary>
	/// Makes the player at the origin with its camera, HUD and rifle as children. Program finds the
	/// children named Camera and Rifle by name, so renaming them breaks its printout.
	/// </summary>
	private static void BuildPlayer()
	{
		Player = new GameObject("Player");
		Player.layer = 9;
		Player.AddComponent<Rigidbody>();
		CapsuleCollider capsule = Player.AddComponent<CapsuleCollider>();
		capsule.radius = 0.8f;
		PlayerSniper_Movement movement = Player.AddComponent<PlayerSniper_Movement>();
		movement.m_sndCharacterJump = new AudioClip[] { Clip("jump", 0.3f) };
		movement.m_sndCharacterLand = new AudioClip[] { Clip("land", 0.4f) };
		movement.m_sndCharacterHurt = new AudioClip[] { Clip("hurt", 0.5f) };
		Player.AddComponent<PlayerSniper_Stealth>();

		// The camera sits 4.4 up, the same distance FindLedge checks for room above a ledge top.
		GameObject camera = Make("Camera", Player.transform, new Vector3(0f, 4.4f, 0f));
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		// The canvas sits 1 in front of the camera. Three texts are stacked at x -0.6, 0.05 apart
		// (y 0.35, 0.3, 0.25), and textDead is centred at y 0.1. Program prints each non-empty
		// text under these names.
		GameObject canvas = Make("Canvas", camera.transform, new Vector3(0f, 0f, 1f));
		PlayerSniper_2D hud = canvas.AddComponent<PlayerSniper_2D>();
		GameObject circle = new GameObject("hudCircle");
		circle.AddComponent<LineRenderer>();
		circle.AddComponent<hudCircleIndicator>();
		hud.m_hudCircleNotifyPrefab = Host.MakePrefab(circle);
		GameObject mark = new GameObject("hudText");
		mark.AddComponent<TextMesh>();
		hud.m_hudTextNotifyPrefab = Host.MakePrefab(mark);
		Text("textShadow", canvas.transform, new Vector3(-0.6f, 0.35f, 0f));
		Text("textCrowd", canvas.transform, new Vector3(-0.6f, 0.3f, 0f));
		Text("textNotice", canvas.transform, new Vector3(-0.6f, 0.25f, 0f));
		Text("textDead", canvas.transform, new Vector3(0f, 0.1f, 0f));
		// The red overlay starts at alpha 0, fully clear. The renderer makes its own material on
		// first access, so the colour goes to that material alone.
		Make("deadColorEffect", canvas.transform, Vector3.zero).AddComponent<Renderer>().material.color = new Color(1f, 0f, 0f, 0f);

		// The rifle sits 0.7 left, 0.7 ahead and 0.5 below the camera's height of 4.4.
		GameObject rifle = Make("Rifle", Player.transform, new Vector3(-0.7f, 3.9f, 0.7f));
		PlayerSniper_Rifle rifleScript = rifle.AddComponent<PlayerSniper_Rifle>();
		rifleScript.m_sndGunFire = Clip("gunFire", 1.5f);
		rifleScript.m_sndBoltOpen = Clip("boltOpen", 0.4f);
		rifleScript.m_sndBoltClose = Clip("boltClose", 0.4f);
		rifleScript.m_fxBloodEffect = Host.MakePrefab(new GameObject("bloodEffect"));
		GameObject model = Make("model", rifle.transform, Vector3.zero);
		Make("bolt", model.transform, new Vector3(0f, 0.1f, 0.249f));
		Make("bullet", model.transform, new Vector3(0f, 0.1f, 0.4f));
		Make("scope", rifle.transform, Vector3.zero);
		GameObject smoke = Make("particleSmoke", rifle.transform, new Vector3(0f, 0.1f, 1.5f));
		smoke.AddComponent<LineRenderer>();
		smoke.AddComponent<lineRendererSmoke>();
	}

	/// <summary>
	/// Builds the projectile template first, because the cannon keeps a reference to it. Both end
	/// as prefabs, so neither is in the scene. The output point is 2 ahead of the cannon along its
	/// z.
	/// </summary>
	private static GameObject BuildCannon()
	{
		GameObject projectile = new GameObject("projectile");
		enemyProjectile shot = projectile.AddComponent<enemyProjectile>();
		shot.m_impactEffect = Host.MakePrefab(new GameObject("impact"));
		shot.m_impactEffectBlood = Host.MakePrefab(new GameObject("impactBlood"));
		Make("trail", projectile.transform, Vector3.zero).AddComponent<TrailRenderer>();
		Make("particles", projectile.transform, Vector3.zero).AddComponent<ParticleSystem>();

		GameObject cannon = new GameObject("cannon");
		enemyCannon gun = cannon.AddComponent<enemyCannon>();
		gun.m_projectileType = Host.MakePrefab(projectile);
		gun.m_shootSound = Clip("cannonShot", 0.5f);
		Make("output", cannon.transform, new Vector3(0f, 0f, 2f));
		return Host.MakePrefab(cannon);
	}

	/// <summary>A ship facing -z, towards the start; its head looks along its local up axis.</summary>
	private static GameObject BuildShip(Vector3 position, GameObject cannon, bool canBeCommander, bool borderPatrol)
	{
		GameObject ship = Make("alienShip", null, position);
		AlienEnemy enemy = ship.AddComponent<AlienEnemy>();
		enemy.m_canBeCommander = canBeCommander;
		enemy.m_borderPatrol = borderPatrol;
		enemy.m_maxSearchPitch = 10f;
		enemy.m_cannonType = cannon;
		enemy.m_alertSound = Clip("alert", 1f);
		enemy.m_destroyEffect = Host.MakePrefab(new GameObject("shipExplosion"));
		floatEffect bob = ship.AddComponent<floatEffect>();
		bob.m_approximateFloatX = 0.3f;
		bob.m_approximateFloatY = 0.3f;
		bob.m_approximateFloatZ = 0.3f;

		// The bone chain runs root, then neck 0.5 up, then head a further 0.5 up and 1 towards -z,
		// so the head sits at ship-local (0, 1, -1).
		GameObject bone = Make("boneRoot", ship.transform, Vector3.zero);
		bone = Make("boneNeck", bone.transform, new Vector3(0f, 0.5f, 0f));
		bone = Make("boneHead", bone.transform, new Vector3(0f, 0.5f, -1f));
		// Euler(-90, 0, 0) turns the head's local up (0, 1, 0) into (0, 0, -1), the direction the
		// ship faces.
		bone.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);

		// There are three cores: one under the front and one 2.5 to each side. Each gets its own
		// layer-10 sphere of radius 1.2, an orange tint and a light of the same orange.
		Vector3[] cores = { new Vector3(0f, -1.2f, -1.5f), new Vector3(-2.5f, 0f, 0f), new Vector3(2.5f, 0f, 0f) };
		foreach (Vector3 at in cores)
		{
			GameObject core = Make("core", ship.transform, at);
			core.layer = 10;
			core.AddComponent<AlienCore>();
			core.AddComponent<SphereCollider>().radius = 1.2f;
			// The tint is stored under _TintColor on this renderer's own material. Reading color
			// would still give white, because _Color is never set.
			core.AddComponent<Renderer>().material.SetColor("_TintColor", new Color(1f, 0.4f, 0.1f, 1f));
			Make("lightCore", core.transform, Vector3.zero).AddComponent<Light>().color = new Color(1f, 0.4f, 0.1f);
		}
		// The tentacles hang 2 below the ship's centre and get a blank material.
		Make("tentacles", ship.transform, new Vector3(0f, -2f, 0f)).AddComponent<tentacularEffect>().m_tentacleMaterial = new Material();
		return ship;
	}

	/// <summary>The simple player beside a body with the sniper camera, on plain ground.</summary>
	public static void BuildSimple()
	{
		Ground();
		SimplePlayer = new GameObject("SimplePlayer");
		SimplePlayer.AddComponent<Rigidbody>();
		SimplePlayer.AddComponent<CapsuleCollider>();
		SimplePlayer.AddComponent<PlayerSimple_Movement>();
		SimplePlayer.AddComponent<PlayerSimple_Camera>();
		Make("Camera", SimplePlayer.transform, new Vector3(0f, 4.4f, 0f)).AddComponent<Camera>();

		// The second body stands 10 along x from the first. Both cameras are named Camera and sit
		// 4.4 up, because Program's simple-level printout finds each camera by that name. Only the
		// city's camera is tagged MainCamera.
		SniperCameraBody = Make("SniperCameraBody", null, new Vector3(10f, 0f, 0f));
		SniperCameraBody.AddComponent<PlayerSniper_Camera>();
		Make("Camera", SniperCameraBody.transform, new Vector3(0f, 4.4f, 0f)).AddComponent<Camera>();
	}
}
