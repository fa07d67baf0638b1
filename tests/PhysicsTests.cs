/*
 * Drives the physics scene frame by frame with clicks and checks that overlapping spheres get
 * pushed apart, counted and shown, stay within 1 to 63 on both axes, and that a disabled sphere
 * leaves the registry. It also checks that the sim scene's proximity trigger counts a creature
 * coming into and leaving its zone.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PhysicsTests {
	// How deep the spheres (radius 1) overlap, all pairs summed
	static float overlap(){
		var all = PhysicsManager.entities;
		float sum = 0;
		for(int i = 0; i < all.Count; i++)
			for(int j = i + 1; j < all.Count; j++)
				sum += System.Math.Max(0, 2 - Mathf.Sqrt((all[i].pos - all[j].pos).sqrMagnitude));
		return sum;
	}

	[Fact]
	public void resetThenStepPushesOverlappingSpheresApart(){
		Scenes.physics();
		PlayerLoop.frame();
		// After the click at 75,10 and one more frame, 100 spheres exist, as the next assert
		// checks.
		PlayerLoop.frame(true, 75, 10);
		PlayerLoop.frame();
		Assert.Equal(100, PhysicsManager.numEntities);
		float before = overlap();
		PlayerLoop.frame(true, 75, 34);
		Assert.True(before > 0 && overlap() < before);
		Assert.True(PhysicsManager.instance.nCollisions > 0);
		Assert.Contains("Label 0,48,150,20 Entities: 100", GUI.drawn.Select(c => c.line));
		Assert.Contains("Label 0,72,150,20 Collisions: " + PhysicsManager.instance.nCollisions, GUI.drawn.Select(c => c.line));
		Assert.All(PhysicsManager.entities, s => Assert.True(s.pos.x >= 1 && s.pos.x <= 63 && s.pos.y >= 1 && s.pos.y <= 63));
	}

	[Fact]
	public void disabledSphereIsUnregistered(){
		Scenes.physics();
		PlayerLoop.frame(true, 75, 10);
		PlayerLoop.frame();
		Sphere s = PhysicsManager.entities[0];
		s.gameObject.SetActiveRecursively(false);
		Assert.Equal(99, PhysicsManager.numEntities);
		Assert.DoesNotContain(s, PhysicsManager.entities);
	}

	[Fact]
	public void proximityTriggerCountsCreaturesComingAndGoing(){
		Sim sim = Scenes.sim("http://localhost:9");
		PlayerLoop.frame();
		// Every creature is killed first, so only the one spawned below can be inside the zone.
		foreach(SimItem si in sim.items) si.setDead();
		ProximityTrigger zone = PlayerLoop.all<ProximityTrigger>()[0];
		// The stone is a collider sitting in the zone but is no creature, and near must still come
		// out as 1.
		GameObject stone = new GameObject("Stone");
		stone.AddComponent<SphereCollider>();
		stone.transform.position = new Vector3(48, 1, 16);
		SimItem creature = sim.items[0];
		sim.typeB.cloneTo(ref creature.genome);
		creature.init(new Vector3(48, 1, 16));
		PlayerLoop.frame();
		Assert.Equal(1, zone.near);
		creature.rigidbody.position = new Vector3(10, 1, 50);
		PlayerLoop.frame();
		Assert.Equal(0, zone.near);
	}
}
