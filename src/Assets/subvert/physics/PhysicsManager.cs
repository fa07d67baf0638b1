/*
 * Simulates circles on a 64x64 plane. Each Sphere's 2D pos maps to world x and z, and a uniform
 * grid of 1-unit cells limits collision tests to neighbouring cells. Spheres add themselves
 * through the static registerEntity and remove themselves through instance.unregisterEntity.
 * OnEnable rebuilds the grid and clears the lists, so registrations made before it are lost. step
 * integrates all entities, resolves overlaps, then copies positions into transforms and calls
 * exec.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class PhysicsManager : MonoBehaviour
{
	public static PhysicsManager instance = null;

    public const float worldSize = 64f;
    public const int worldSubdivisions = 64;
	public const float cellSize = 1f;

    public bool autoUpdate;
    public float stepTime;
    public int nCollisions;
    public int nCollisionChecks;

    public float velocityDamping = 0.9f;
    public float separationForce = 10f;

	public static int numEntities = 0;
	public static List<Sphere> entities = new List<Sphere>();

	/// <summary>
	/// Indexed [x, y] by cell. Each cell lists the spheres whose truncated position falls inside
	/// it.
	/// </summary>
	private static Cell[,] cells = new Cell[worldSubdivisions, worldSubdivisions];

	void Awake()
	{
		Debug.Log("Awake Physics");
		instance = this;
	}

	void OnEnable()
	{
		Debug.Log("Enable Physics");
		instance = this;

		for (int x = 0; x < worldSubdivisions; x++)
			for (int y = 0; y < worldSubdivisions; y++)
				cells[x, y] = new Cell();

		numEntities = 0;
		entities.Clear();
	}


    void Start()
    {
    }

	void Update()
	{
		if (autoUpdate)
			step(Time.deltaTime, 1);
	}

	public static void registerEntity(Sphere s)
	{
		numEntities ++;

		// Truncation picks the cell, so pos.x 10.7 lands in column 10. pos must lie in [0, 64) or
		// the index is out of range.
		s.cellX = (int)(s.pos.x / cellSize);
		s.cellY = (int)(s.pos.y / cellSize);

		cells[s.cellX, s.cellY].entities.Add(s);
		entities.Add(s);
	}

	public void unregisterEntity(Sphere s)
	{
		numEntities --;
		entities.Remove(s);
		cells[s.cellX, s.cellY].entities.Remove(s);
	}

	public void step(float dt, int times)
	{
		float initTime = Time.realtimeSinceStartup;
		nCollisions = 0;
		nCollisionChecks = 0;

		// The frame time is split into equal substeps. With dt 0.02 and times 4, each substep
		// integrates 0.005.
		dt /= times;

		Vector3 pos = Vector3.zero;
		float fieldLimit = worldSize - 1f;

		for (int i = 0; i < times; i ++)
		{
			for (int e = 0; e < numEntities; e ++)
			{
				Sphere s = entities[e];

				s.vel *= velocityDamping;
				s.pos += s.vel * dt;
				// Clamping to [1, 63] keeps the cell indices computed in updateSector inside the
				// grid.
				s.pos.x = Mathf.Clamp(s.pos.x, 1f, fieldLimit);
				s.pos.y = Mathf.Clamp(s.pos.y, 1f, fieldLimit);

				_collisionCheck(s, e);
			}
		}

		// Transforms are written only once, after all substeps. y stays 0 because pos starts at
		// Vector3.zero.
		for (int i = 0; i < numEntities; i ++)
		{
			Sphere s = entities[i];
			pos.x = s.pos.x;
			pos.z = s.pos.y;

			s.transform.position = pos;

			s.exec();
		}

		stepTime = Time.realtimeSinceStartup - initTime;
		// Counters become averages per substep, so the values are comparable whatever times is.
		nCollisions /= times;
		nCollisionChecks /= times;
	}

	private void updateSector(Sphere s)
	{
		int pX = s.cellX;
		int pY = s.cellY;

		s.cellX = (int)(s.pos.x / cellSize);
		s.cellY = (int)(s.pos.y / cellSize);

		if (pX != s.cellX || pY != s.cellY)
		{
			cells[pX, pY].entities.Remove(s);
			cells[s.cellX, s.cellY].entities.Add(s);
		}
	}

	private void _collisionCheck(Sphere s, int entityIndex)
	{
		updateSector(s);

		float sRadius = s.radius;
		Vector2 sPos = s.pos;

		// Searches the 3x3 block around the sphere's cell, clipped at the grid edges.
		int minX = Mathf.Max(0, s.cellX - 1);
		int minY = Mathf.Max(0, s.cellY - 1);
		int maxX = Mathf.Min(s.cellX + 1, worldSubdivisions - 1);
		int maxY = Mathf.Min(s.cellY + 1, worldSubdivisions - 1);

		for (int cx = minX; cx <= maxX; cx ++)
			for (int cy = minY; cy <= maxY; cy ++)
			{
				Cell cell = cells[cx, cy];

				for (int i = 0; i < cell.entities.Count; i ++)
				{
					Sphere s2 = cell.entities[i];

					if (s2 == s)
						continue;

					//-- check collision
					nCollisionChecks ++;

					// Every sphere runs this check, so each overlapping pair is handled twice,
					// once from each side.
					Vector2 delta = s2.pos - sPos;
					float tRadius = s2.radius + sRadius;
					// d is squared distance over squared contact distance, and values below 1 mean
					// overlap. Two radius-1 spheres 1 apart give 1/4 = 0.25, and the code then
					// uses 1 - 0.25 = 0.75 as the overlap strength.
					float d = delta.sqrMagnitude / (tRadius * tRadius);

					if (d < 1)
					{
						nCollisions ++;
						s.OnCollision(s2);
						d = 1 - d;

						s.vel += delta * separationForce * d;
						s2.vel -= delta * separationForce * d;

						delta.Normalize();
						float i1 = Vector2.Dot(s.vel, delta);
						float i2 = Vector2.Dot(s2.vel, delta);

						// Along the contact normal, 75% of the velocity difference is exchanged
						// between the two spheres.
						delta = delta * (i2 - i1) * 0.75f;

						s.vel += delta;
						s2.vel -= delta;
					}
				}
			}
	}
}
