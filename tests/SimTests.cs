/*
 * Exercises the evolution game through the scene that Scenes.sim builds. Clicks are placed at a
 * drawn control's rectangle or at a floor point. Helpers pick living creatures and food by type,
 * put a genome into a dead pool slot, and empty the world. The asserts cover the sample start,
 * feeding, starvation, cloning, attacks, food spawning, the sidebar tabs, heat-map trails and PNG
 * export, and the corner buttons.
 */
using System;
using System.IO;
using System.Linq;
using StbImageSharp;
using UnityEngine;
using Xunit;

// The evolution game, through the example's sim scene
public class SimTests {
	/// <summary>
	/// The field initializer runs before the constructor body, and xUnit makes a new instance for
	/// each test, so every test gets its own freshly built scene.
	/// </summary>
	Sim sim = Scenes.sim("http://localhost:9"); // no talkback server there: Talkback only warns

	public SimTests(){
		Application.dataPath = Path.Combine(Path.GetTempPath(), "sim-tests-" + Guid.NewGuid());
		// One frame runs Start, which places the sample creatures and food.
		PlayerLoop.frame();
	}

	// Clicks the middle of the control that the last frame drew with this text
	static void click(string text){
		// First throws when the last frame drew no control with this text.
		Rect r = GUI.drawn.First(c => c.line.Contains(" " + text)).rect;
		PlayerLoop.frame(true, r.x + r.width / 2, r.y + r.height / 2);
	}

	// Clicks the floor at a world point: 720 pixels show its 64 units, its middle at 642,360
	static void clickFloor(float x, float z){
		// For x 10 and z 50, this gives 642 + (-22) * 11.25 = 394.5 and 360 - 18 * 11.25 = 157.5.
		// Larger z sits higher on the screen.
		PlayerLoop.frame(true, 642 + (x - 32) * 720 / 64, 360 - (z - 32) * 720 / 64);
	}

	SimItem[] alive(int type){ return sim.items.Where(si => si.alive && si.genome.type == type).ToArray(); }
	Food[] food(int type){ return sim.foodItems.Where(f => f.alive && f.type == type).ToArray(); }

	SimItem spawn(Genome genome, float x, float z){
		// The first dead slot is reused, and First throws if all 200 are alive.
		SimItem si = sim.items.First(i => !i.alive);
		genome.cloneTo(ref si.genome);
		si.init(new Vector3(x, 1, z));
		return si;
	}

	void clear(){
		// Automatic spawning is switched off first, so no food comes back while the test runs.
		sim.autoSpawnFood = false;
		foreach(SimItem si in sim.items) si.setDead();
		foreach(Food f in sim.foodItems) f.setDead();
	}

	[Fact]
	public void startSpawnsSampleCreaturesNearTheirFood(){
		Assert.Equal(200, sim.items.Length);
		Assert.All(alive(2), si => Assert.True((si.transform.position - new Vector3(23.8f, 1, 26.7f)).magnitude < 0.5f));
		Assert.All(alive(0), si => Assert.True((si.transform.position - new Vector3(39.8f, 1, 32.7f)).magnitude < 0.5f));
		// The sample start has three creatures each of types 0 and 2, two food each of those
		// types, and none of type 1.
		Assert.Equal((3, 3, 0), (alive(0).Length, alive(2).Length, alive(1).Length));
		Assert.Equal((2, 2, 0), (food(0).Length, food(2).Length, food(1).Length));
	}

	[Fact]
	public void hungryCreatureReachesAndEatsItsFood(){
		SimItem si = alive(2)[0];
		si.energy = 2;
		PlayerLoop.wait(3);
		Assert.True(si.energy > 3);
		Assert.Contains(food(2), f => f.energy < f.maxEnergy);
	}

	[Fact]
	public void creatureWithoutFoodDies(){
		SimItem si = alive(0)[0];
		foreach(Food f in sim.foodItems) f.setDead();
		sim.autoSpawnFood = false;
		// With all food gone and 0.05 energy left, the creature must die within one second.
		si.energy = 0.05f;
		PlayerLoop.wait(1);
		Assert.False(si.alive);
		Assert.False(si.gameObject.active);
		Assert.Equal(sim.deathClip, sim.audioSrcList[0].clip);
	}

	[Fact]
	public void grownFedCreatureClones(){
		SimItem si = alive(2)[0];
		si.size = si.genome.maxSize;
		si.energy = 9;
		si.cloneTime = 1;
		PlayerLoop.wait(0.5f);
		// Four living type-2 creatures means the three samples plus one clone.
		Assert.Equal(4, alive(2).Length);
		SimItem child = alive(2).First(c => c.energy < 2);
		Assert.True(si.energy < 7.3f);
		Assert.True((child.transform.position - si.transform.position).magnitude < 1);
		Assert.Equal(sim.blipClip, sim.audioSrcList[0].clip);
	}

	[Fact]
	public void creatureOfAnotherTypeInReachIsAttacked(){
		clear();
		SimItem victim = spawn(sim.typeC, 10, 10);
		// Speed 0 keeps the victim where it is, half a unit from the attacker.
		victim.genome.movSpeed = 0;
		victim.energy = 3;
		Food f = sim.foodItems.First(x => x.type == 2);
		f.transform.position = new Vector3(10, 0, 20);
		f.init();
		SimItem attacker = spawn(sim.typeA, 10.5f, 10);
		attacker.energy = 9;
		PlayerLoop.wait(0.5f);
		Assert.Equal(victim, attacker.enemy);
		Assert.Equal(sim.typeA.movSpeed, attacker.genome.movSpeed);
		Assert.True(victim.energy < 2);
		Assert.True(attacker.energy > 9);
	}

	[Fact]
	public void floorClickSpawnsTheChosenFood(){
		click("foodB_btnOff");
		clickFloor(10, 50);
		Food f = Assert.Single(food(1));
		Assert.True((f.transform.position - new Vector3(10, 0, 50)).magnitude < 0.1f);
		Assert.Equal(sim.blipClip, sim.audioSrcList[0].clip);
	}

	[Fact]
	public void clearAllKillsEverything(){
		PlayerLoop.wait(0.5f);
		click("clearAllBtn");
		Assert.DoesNotContain(sim.items, si => si.alive);
		Assert.DoesNotContain(sim.foodItems, f => f.alive);
		Assert.Equal(Color.black, sim.heatmapTex.GetPixel(40, 65));
	}

	[Fact]
	public void randomSeedFillsHalfThePoolAndAllFood(){
		click("randomSeedBtn");
		Assert.Equal(100, sim.items.Count(si => si.alive));
		Assert.True(alive(0).Length > 10 && alive(1).Length > 10 && alive(2).Length > 10);
		Assert.All(sim.foodItems, f => Assert.True(f.alive));
	}

	[Fact]
	public void infoTabCountsEachType(){
		click("infoBtnOff");
		PlayerLoop.wait(1.1f);
		string[] lines = GUI.drawn.Select(c => c.line).ToArray();
		// Six creatures out of 200 slots, three of which are type 0, so 3 of 6 is 50.0%.
		Assert.Contains("Label 5,5,260,720 Population: 6/200", lines);
		Assert.Contains("Label 10,382,240,30 Elapsed: 00:01", lines);
		Assert.Contains("Label 10,472,240,30 Type 0: 3 50.0%", lines);
		Assert.Contains("Label 10,502,240,30 Type 1: 0 0.0%", lines);
		Assert.Contains("Label 10,442,240,30 Food energy: 600", lines);
	}

	[Fact]
	public void foodSpawnsEachSecondUntilTurnedOff(){
		foreach(SimItem si in sim.items) si.setDead();
		PlayerLoop.wait(2.1f);
		// Four sample food plus one per second over 2.1 seconds makes six.
		Assert.Equal(6, sim.foodItems.Count(f => f.alive));
		click("settingsBtnOff");
		click("Automatic food spawn");
		Assert.False(sim.autoSpawnFood);
		PlayerLoop.wait(2);
		Assert.Equal(6, sim.foodItems.Count(f => f.alive));
	}

	[Fact]
	public void trailsAreLeftAndFade(){
		// Only type-2 creatures remain. Their heat-map color (0.6, 0.7, 1) has blue at least as
		// high as red, unlike type 0's orange.
		foreach(SimItem si in alive(0)) si.setDead();
		for(int i = 0; i < 128 * 128; i++) sim.heatmapTex.SetPixel(i % 128, i / 128, Color.black);
		sim.coloredTrails = true;
		PlayerLoop.wait(1);
		Color[] pixels = Enumerable.Range(0, 128 * 128).Select(i => sim.heatmapTex.GetPixel(i % 128, i / 128)).ToArray();
		Assert.Contains(pixels, c => c.b > 0);
		Assert.All(pixels, c => Assert.True(c.b >= c.r));
		foreach(SimItem si in sim.items) si.setDead();
		// A fade of 0.1 must bring every pixel back to black within four seconds once no creature
		// is alive.
		sim.heatmap_trailFade = 0.1f;
		PlayerLoop.wait(4);
		Assert.All(Enumerable.Range(0, 128 * 128), i => Assert.Equal(Color.black, sim.heatmapTex.GetPixel(i % 128, i / 128)));
	}

	[Fact]
	public void saveMapWritesTheHeatMapAsPNG(){
		PlayerLoop.wait(1);
		click("saveImgBtn");
		string file = Assert.Single(Directory.GetFiles(Application.dataPath + "/screenshots", "*_MAP.png"));
		ImageResult png = ImageResult.FromMemory(File.ReadAllBytes(file), ColorComponents.RedGreenBlueAlpha);
		Assert.Equal((128, 128), (png.Width, png.Height));
		// The 128-pixel map covers 64 units, two pixels per unit, so the type-0 sample point gives
		// x 79 and y 127 - 65 = 62. The row is flipped because PNG rows run from the top.
		int x = (int)(39.8f * 2), y = 127 - (int)(32.7f * 2);
		Assert.True(png.Data[(y * 128 + x) * 4] > 0);
	}

	[Fact]
	public void cornerButtonsSwitchFullscreenAndOpenTheWebPage(){
		StringWriter output = new StringWriter();
		// Console output is captured because OpenURL prints its address there.
		Console.SetOut(output);
		click("Fullscreen");
		Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
		PlayerLoop.frame();
		click("Exit fullscreen");
		// Leaving fullscreen gives 1680x945, the windowed size ScriptsTests expects for a
		// 1920x1080 desktop.
		Assert.Equal((1680, 945, false), (Screen.width, Screen.height, Screen.fullScreen));
		PlayerLoop.frame();
		click("www.studio.example");
		Assert.Contains("OpenURL: http://www.studio.example/ld24", output.ToString());
	}
}
