/*
 * Food with a type and energy: init activates the object and its children with energy refilled to
 * maxEnergy, and setDead marks it not alive and deactivates them.
 */
using UnityEngine;

public class Food : MonoBehaviour {
	public int type;
	public bool alive = false;
	public float energy;
	public float maxEnergy = 10.0f;
	
	//---------------------------------------------------------

	public void init(){
		gameObject.SetActiveRecursively(true);
		
		alive = true;
		energy = maxEnergy;
	}
	
	//---------------------------------------------------------

	public void setDead(){
		alive = false;
		gameObject.SetActiveRecursively(false);
	}
}
