/*
 * Counts the colliders tagged "I" that are currently inside this trigger.
 */
using UnityEngine;

public class ProximityTrigger : MonoBehaviour
{
	public int near = 0;

	void OnTriggerEnter(Collider c)
	{
		if (c.CompareTag("I"))
			near ++;
	}

	void OnTriggerExit(Collider c)
	{
		if (c.CompareTag("I"))
			near --;
	}
}
