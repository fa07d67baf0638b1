/*
 * Debug panel that spawns test spheres, steps PhysicsManager by hand and shows its counters from
 * the last step.
 */
using UnityEngine;

public class PhysicsTest : MonoBehaviour
{
	public Transform baseEntity = null;

	private Rect r = new Rect(0f, 0f, 150f, 300f);

	private void spawnEntities()
	{
		Vector3 pos = Vector3.zero;

		for (int i = 0; i < 100; i ++)
		{
			// Positions keep at least 10 units from the edge of the 64-unit world, so every new
			// Sphere registers into a valid cell.
			pos.x = Random.Range(10f, 54f);
			pos.z = Random.Range(10f, 54f);

			Instantiate(baseEntity, pos, Quaternion.identity);
		}
	}

	void OnGUI()
	{
		GUILayout.BeginArea(r);
		GUILayout.BeginVertical();

		if (GUILayout.Button("Reset"))
			spawnEntities();

		if (GUILayout.Button("Step"))
			PhysicsManager.instance.step(0.02f, 1);

		GUILayout.Label("Entities: " + PhysicsManager.numEntities);
		GUILayout.Label("Collisions: " + PhysicsManager.instance.nCollisions);
		GUILayout.Label("Collisions checks: " + PhysicsManager.instance.nCollisionChecks);
		GUILayout.Label("Step time: " + PhysicsManager.instance.stepTime.ToString("f3") + "ms");
		// stepTime is in seconds, from realtimeSinceStartup, so its reciprocal is steps per
		// second.
		GUILayout.Label("Physics UPS: " + (1f / PhysicsManager.instance.stepTime).ToString("f1"));

		GUILayout.EndVertical();
		GUILayout.EndArea();
	}
}
