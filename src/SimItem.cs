/*
 * Reuses a creature object. init reactivates it at a position, sets energy and size from its
 * Genome, stops its motion and paints the genome colour into its mesh vertex colours. setDead
 * deactivates it again. Steering goes through AddForce and clampVelocity.
 */
using UnityEngine;

public class SimItem : MonoBehaviour {
	public bool alive = false;
	public Genome genome;

	public float energy;
	public float size;
	
	public float cloneTime = 0.0f;
	public Food foodTarget; // food target
	public SimItem enemy; // enemy for enemies/predators
	public Vector3 wanderDir = Vector3.zero;
	
	//---------------------------------------------------------

	public void updateSize(){
		transform.localScale = new Vector3(size, size, size);
	}
	
	public void init(Vector3 pos){
		gameObject.SetActiveRecursively(true);
		
		alive = true;
		// With maxEnergy 100, starting energy lies between 70 and 140, so it can exceed maxEnergy.
		energy = genome.maxEnergy*Random.Range(0.7f, 1.4f); // don't make them all die unison!
		size = genome.maxSize*0.2f;
		transform.localScale = new Vector3(size, size, size);
		
		transform.position = pos;
		rigidbody.velocity = Vector3.zero;
		rigidbody.position = pos;
		
		// set color
		MeshFilter m = GetComponentInChildren<MeshFilter>();
		// The colour only shows if the mesh has vertex colours. With none, n is 0 and nothing
		// changes.
		int n = m.mesh.colors.Length;
		Color[] c = m.mesh.colors;
		for(int i=0; i<n; i++){
			c[i] = genome.color;	
		}	
		m.mesh.colors = c;
	}
	
	//---------------------------------------------------------

	public void setDead(){
		alive = false;
		gameObject.SetActiveRecursively(false);
	}
	
	//---------------------------------------------------------

	public void OnDrawGizmos(){
		if(foodTarget != null)
			Debug.DrawLine(transform.position, foodTarget.transform.position, Color.blue);
		if(enemy != null)
			Debug.DrawLine(transform.position, enemy.transform.position, Color.red);
	}
	
	//---------------------------------------------------------

	public void clampVelocity(){
		// Only x and z are capped, each on its own, so vertical speed is untouched. With a cap of
		// 5 per axis, diagonal speed can reach about 7.07.
		float maxVel = genome.movSpeed*Sim.instance.maxVelFactor;
		Vector3 vel = rigidbody.velocity;
		vel.x = Mathf.Clamp(vel.x, -maxVel, maxVel);
		vel.z = Mathf.Clamp(vel.z, -maxVel, maxVel);
		rigidbody.velocity = vel;
	}
	
	//---------------------------------------------------------

	public void AddForce(Vector3 force){
		rigidbody.AddForce(force);
	}
}
