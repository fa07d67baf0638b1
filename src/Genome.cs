/*
 * Holds one creature type's inheritable settings in a serializable class so Unity can show and
 * save them. cloneTo copies every field into another genome.
 */
using UnityEngine;

[System.Serializable]
public class Genome{
	public int type;
	public float maxEnergy = 100.0f;
	public float maxSize = 1.0f;
	public float movSpeed = 1.0f; // speed factor
	public float growthFactor = 0.1f; // growth factor
	public Color color = Color.blue;
	public float minCloneTime = 1.0f;
	
	//---------------------------------------------------------
	
	public Genome(){
		
	}

	//---------------------------------------------------------
	
	public void cloneTo(ref Genome other){
		// other must already exist, because its fields are overwritten in place, so a null other
		// throws.
		other.type = type;
		other.maxEnergy = maxEnergy;
		other.maxSize = maxSize;
		other.movSpeed = movSpeed;
		other.growthFactor = growthFactor;
		other.minCloneTime = minCloneTime;
		other.color = color;
	}
	
	//---------------------------------------------------------
}
