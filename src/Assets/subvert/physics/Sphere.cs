/*
 * A circle on the x-z plane whose pos and vel PhysicsManager integrates. It joins the grid when
 * enabled and leaves it when disabled.
 */
using UnityEngine;

public class Sphere : MonoBehaviour
{
	public int cellX, cellY;

	public Vector2 pos = Vector2.zero;
	public Vector2 vel = Vector2.zero;
	public float radius = 1f;


	void OnEnable()
	{
		pos.x = transform.position.x;
		pos.y = transform.position.z;

		// Invoke with zero delay runs _register later, not inside OnEnable.
		Invoke("_register", 0f);
	}

	void _register()
	{
		PhysicsManager.registerEntity(this);
	}

	void OnDisable()
	{
		PhysicsManager.instance.unregisterEntity(this);
	}

	void Start()
	{
		Vector3 pos = transform.position;
		// PhysicsManager resets y to zero on every step.
		pos.y += Random.Range(-0.2f, 0.2f);
		transform.position = pos;
	}

	public void OnCollision(Sphere other)
	{
		Debug.Log("Collision con " + other.name);
	}

	public void exec()
	{
	}

	public void AddForce(float x, float y)
	{
		vel.x += x;
		vel.y += y;
	}
}
