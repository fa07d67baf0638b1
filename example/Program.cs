// The host's part: builds each scene in code, as a Unity scene file and its prefabs would hold it (art and sound are blank placeholders), and runs the player loop on typed commands.
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

public static class Scenes {
	/// <summary>
	/// Only type, color, maxEnergy 10 and movSpeed 4 are set here, so the three sample genomes
	/// differ only in type and color, and every other field keeps the value a new Genome starts
	/// with.
	/// </summary>
	static Genome genome(int type, Color color){
		Genome g = new Genome();
		g.type = type;
		g.color = color;
		g.maxEnergy = 10;
		g.movSpeed = 4;
		return g;
	}

	/// <summary>
	/// The Food object and its tree leave the scene through PlayerLoop.asset, so it runs no
	/// messages and is only a template whose transform the Sim gets as a prefab.
	/// </summary>
	static Transform food(int type){
		GameObject go = new GameObject("Food " + type);
		go.AddComponent<Food>().type = type;
		return PlayerLoop.asset(go).transform;
	}

	// The evolution game on a 1024x720 screen: the 64x64 floor seen from above right of the 260-pixel sidebar
	public static Sim sim(string talkbackServer){
		// Reset has to come first: it sends OnDisable to a running scene and clears the scene
		// list, coroutines and pending invokes, so nothing from a previous run mixes with the
		// objects built below.
		PlayerLoop.reset();
		GameObject item = new GameObject("Item");
		item.tag = "I";
		item.AddComponent<Rigidbody>();
		item.AddComponent<SphereCollider>();
		item.AddComponent<SimItem>().genome = new Genome();
		// The Mesh child is parented before asset is called, because asset walks the whole tree
		// and takes the child out of the scene together with the item.
		new GameObject("Mesh").AddComponent<MeshFilter>().transform.parent = item.transform;
		PlayerLoop.asset(item);

		GameObject camera = new GameObject("Main Camera");
		camera.AddComponent<Camera>().orthographicSize = 32;
		// With orthographicSize 32, the 720-pixel height shows 64 units, 11.25 pixels per unit.
		// Half the sidebar is 130 pixels, or 130 * 64 / 720 ≈ 11.56 units, so the camera x is 32 -
		// 11.56 ≈ 20.44. That puts the floor's middle 130 pixels right of the screen centre, at
		// pixel 642, as SimTests' clickFloor assumes.
		camera.transform.position = new Vector3(32 - 130 * 64 / 720f, 20, 32);

		GameObject floor = new GameObject("Floor");
		// A 1-unit-thick box centred at y -0.5 has its top face at y 0, the level that floor
		// clicks hit.
		floor.transform.position = new Vector3(32, -0.5f, 32);
		floor.AddComponent<BoxCollider>().size = new Vector3(64, 1, 64);
		floor.AddComponent<FloorClick>();

		GameObject zone = new GameObject("Zone");
		// The trigger box spans x 40 to 56, y -1 to 3 and z 8 to 24. Because isTrigger is set,
		// PlayerLoop.physics sends OnTriggerEnter and OnTriggerExit to the ProximityTrigger on the
		// same object.
		zone.transform.position = new Vector3(48, 1, 16);
		BoxCollider area = zone.AddComponent<BoxCollider>();
		area.size = new Vector3(16, 4, 16);
		area.isTrigger = true;
		zone.AddComponent<ProximityTrigger>();

		GameObject game = new GameObject("Sim");
		Sim sim = game.AddComponent<Sim>();
		// Every public GUIStyle field gets a style named after the field, and every Texture2D
		// field gets a 1x1 texture. SimTests' click finds controls by names such as
		// "foodB_btnOff".
		foreach(FieldInfo f in typeof(Sim).GetFields()){
			if(f.FieldType == typeof(GUIStyle))
				f.SetValue(sim, new GUIStyle { name = f.Name });
			if(f.FieldType == typeof(Texture2D))
				f.SetValue(sim, new Texture2D(1, 1));
		}
		// This runs after the loop on purpose: it replaces the 1x1 texture the loop gave
		// heatmapTex with the 128x128 map.
		sim.heatmapTex = new Texture2D(128, 128);
		// The pools are fixed: 200 creature slots and 60 food slots, which SimTests count against.
		sim.items = new SimItem[200];
		sim.foodItems = new Food[60];
		sim.itemPrefab = item.transform;
		sim.food_A_prefab = food(0);
		sim.food_B_prefab = food(1);
		sim.food_C_prefab = food(2);
		sim.typeA = genome(0, new Color(1, 0.4f, 0.2f));
		sim.typeB = genome(1, new Color(0.3f, 1, 0.3f));
		sim.typeC = genome(2, new Color(0.3f, 0.5f, 1));
		sim.heatmapStyles = new Color[] { new Color(1, 0.7f, 0.3f), new Color(0.4f, 1, 0.6f), new Color(0.6f, 0.7f, 1) };
		sim.vignetteColor = Color.white;
		sim.blipClip = new AudioClip();
		sim.deathClip = new AudioClip();
		sim.track1Src = game.AddComponent<AudioSource>();
		sim.track1Src.volume = 0.3f;
		// SimTests read audioSrcList[0].clip to tell whether the blip or the death sound played
		// last.
		sim.audioSrcList = new AudioSource[] { game.AddComponent<AudioSource>(), game.AddComponent<AudioSource>(), game.AddComponent<AudioSource>() };

		Talkback talkback = game.AddComponent<Talkback>();
		talkback.appName = "Evolution";
		// All three endpoints are built from one base address, so talkbackServer should carry no
		// trailing slash.
		talkback.talkbackURL = talkbackServer + "/talkback";
		talkback.talkbackRTURL = talkbackServer + "/talkbackRT";
		talkback.talkbackErrURL = talkbackServer + "/talkbackErr/0";
		game.AddComponent<RuntimeStats>()._data = new RuntimeStatsData();
		game.AddComponent<DebugPanel>();
		// Start comes last, after every component and field is set, so Awake and OnEnable see a
		// complete scene. Start itself runs on the first frame.
		PlayerLoop.start();
		return sim;
	}

	// The physics test screen: Reset spawns the sphere prefab, Step moves them
	public static void physics(){
		PlayerLoop.reset();
		GameObject sphere = new GameObject("Sphere");
		sphere.AddComponent<Sphere>();
		PlayerLoop.asset(sphere);
		GameObject manager = new GameObject("Physics");
		manager.AddComponent<PhysicsManager>();
		// baseEntity is the sphere template's transform, already out of the scene because of the
		// asset call above.
		manager.AddComponent<PhysicsTest>().baseEntity = sphere.transform;
		PlayerLoop.start();
	}
}

public static class Program {
	public static void Main(string[] args){
		if(args.Length > 0 && args[0] == "physics")
			Scenes.physics();
		else // The talkback server's address is a setting: TALKBACK_SERVER, else this machine
			Scenes.sim(Environment.GetEnvironmentVariable("TALKBACK_SERVER") ?? "http://localhost:8090");
		string line;
		// The loop ends on end of input or a "quit" line, after which quit sends OnApplicationQuit
		// to the scene.
		while((line = Console.ReadLine()) != null && line.Trim() != "quit"){
			// RemoveEmptyEntries keeps repeated spaces from making empty words, and a blank line
			// yields no words and is skipped.
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if(words.Length == 0)
				continue;
			// X and Y are pixels from the top left, and frame turns Y into Screen.height - Y. The
			// invariant culture means "0.5" parses the same in every locale.
			if(words[0] == "click")
				PlayerLoop.frame(true, float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
			else if(words[0] == "wait")
				PlayerLoop.wait(float.Parse(words[1], CultureInfo.InvariantCulture));
			else if(words[0] == "screen"){
				// GUI.drawn is cleared and refilled by each frame's OnGUI, so this prints the
				// controls of the last frame only.
				foreach(var control in GUI.drawn)
					Console.WriteLine(control.line);
				foreach(ProximityTrigger zone in PlayerLoop.all<ProximityTrigger>())
					Console.WriteLine("ProximityTrigger near: " + zone.near);
			}
			else
				Console.WriteLine("Commands: click X Y, wait S, screen, quit");
		}
		PlayerLoop.quit();
	}
}
