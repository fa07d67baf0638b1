/*
 * Runs a creature-and-food simulation on a 64-unit square floor, paints creature trails into a
 * heatmap texture and draws the sidebar GUI. Start fills fixed-size pools of creatures and food,
 * marks them all dead, then revives a few as a sample. After that, slots are only revived or
 * killed. Coroutines started in OnEnable spread creature decisions, trail painting, heatmap fading
 * and once-a-second stats over many frames. FixedUpdate drains energy and pushes each live
 * creature toward its food target, its enemy or its wander direction. Floor clicks, GUI buttons,
 * food respawn and cloning each reuse the first dead slot they find.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;


public class Sim : MonoBehaviour {
	/// <summary>
	/// Side length of the square world in units; heatmap pixel coordinates are world x and z scaled
	/// by texture size over this value.
	/// </summary>
	const float worldSize = 64;
	public GUIStyle smallTextStyle;
	/// <summary>
	/// Creature pool whose inspector-set length is the population cap; Start replaces every entry
	/// with a fresh instance, so slots are recycled rather than created later.
	/// </summary>
	public SimItem[] items;
	/// <summary>
	/// Food pool; Start fixes each slot's food type by its index, and spawning later only reuses
	/// dead slots of the matching type.
	/// </summary>
	public Food[] foodItems;
	/// <summary>
	/// The stat_ fields are rewritten once a second by updateStats and read by OnGUI and by the
	/// sound volume scaling.
	/// </summary>
	int stat_alive = 0;
	float stat_avgItemEnergy = -1;
	float stat_foodEnergy = -1;
	int stat_typeA_count = 0;
	int stat_typeB_count = 0;
	int stat_typeC_count = 0;
	/// <summary>
	/// Scratch vector shared by Start, updateStats, handleItemWander and OnGUI; each user
	/// overwrites it before reading, so it carries nothing between calls.
	/// </summary>
	Vector3 tmpVec3 = Vector3.zero;
	/// <summary>
	/// Set in Start and OnEnable, cleared in OnDisable.
	/// </summary>
	public static Sim instance = null;
	public Transform itemPrefab;
	public Transform food_A_prefab;
	public Transform food_B_prefab;
	public Transform food_C_prefab;
	public Texture2D heatmapTex;
	public Texture2D whiteTex;
	public Genome typeA; 
	public Genome typeB;
	public Genome typeC;
	public Genome typeAB;
	public Genome typeAC;
	public Genome typeBC;
	public AudioSource track1Src;
	public AudioClip blipClip;
	public AudioClip deathClip;
	public AudioSource[] audioSrcList;
	public bool coloredTrails = false;
	/// <summary>
	/// Index into heatmapStyles; the settings slider keeps it between 0 and heatmapStyles.Length-1.
	/// </summary>
	public int heatmapStyleIndex = 0;
	public Color[] heatmapStyles; 
	public Texture2D vignetteTex;
	public Color vignetteColor;
	/// <summary>
	/// Energy each live creature loses per second of fixed time.
	/// </summary>
	public float energyCost = 0.1f;
	/// <summary>
	/// Energy per second moved from food into a creature standing within 1.5 units of it.
	/// </summary>
	public float maxEnergyBite = 7;
	public float itemMovementForce = 1;
	private float elapsedTime = 0;
	public Texture2D guiBGTex;
	public GUIStyle itemA_btnOn;
	public GUIStyle itemA_btnOff;
	public GUIStyle itemB_btnOn;
	public GUIStyle itemB_btnOff;
	public GUIStyle itemC_btnOn;
	public GUIStyle itemC_btnOff;
	public GUIStyle foodA_btnOn;
	public GUIStyle foodA_btnOff;
	public GUIStyle foodB_btnOn;
	public GUIStyle foodB_btnOff;
	public GUIStyle foodC_btnOn;
	public GUIStyle foodC_btnOff;
	public Texture2D sepLineTex;
	/// <summary>
	/// Real seconds taken by the last full simCicle pass; the pass spans several frames, so this
	/// includes the waiting between them.
	/// </summary>
	public float totalAITime = 0;
	public float maxVelFactor = 0.5f;
	/// <summary>
	/// Sphere radius canAttack uses to look for creatures of other types.
	/// </summary>
	public float maxAttackDistance = 5;
	public bool autoSpawnFood = true;
	
	/// <summary>
	/// Blacks out every pixel and uploads the texture; also called by the clear and random-seed
	/// buttons so old trails vanish with the population.
	/// </summary>
	void clearHeatmap(){
		// Clear heatmap pixels
		for(int i=0; i<heatmapTex.width; i++){
			for(int j=0; j<heatmapTex.height; j++){
				heatmapTex.SetPixel(i,j, Color.black);
			}
		}
		heatmapTex.Apply();
	}
	// Use this for initialization
	void Start () {
		// OnEnable runs before Start and starts the coroutines, but each coroutine waits before it
		// first reads the pools, so the pools below are filled before they are used.
		instance = this;
		
		// One solver iteration keeps physics cheap for a large pool of rigidbodies.
		Physics.solverIterationCount = 1;
	
		clearHeatmap();
				
		//
		// Item instances
		//
		GameObject itemContainer = new GameObject("ITEM");
		// Every creature slot starts dead at the origin; init revives it later at a position.
		for(int i=0; i<items.Length; i++){
			Transform tItem = GameObject.Instantiate(itemPrefab, tmpVec3, Quaternion.identity) as Transform;
			tItem.parent = itemContainer.transform;
			SimItem itemRef = tItem.GetComponent<SimItem>();
			items[i] = itemRef;
			items[i].setDead();
		}
		
		// Food instances
		GameObject foodContainer = new GameObject("FOOD");
		// Splits the pool into thirds by index with integer division: for 10 slots, cnt/3 is 3 and
		// cnt/3*2 is 6, so slots 0-2 use prefab A, 3-5 use B and 6-9 use C.
		for(int i=0, cnt=foodItems.Length; i<cnt; i++){
			Transform foodPrefab;
			if(i<cnt/3){
				foodPrefab = food_A_prefab;
			} else if(i<cnt/3*2){
				foodPrefab = food_B_prefab;
			} else {
				foodPrefab = food_C_prefab;
			}
			
			// Random spawn spot inside the 64-unit floor, kept at least 5 units from the low
			// edges.
			tmpVec3.x = UnityEngine.Random.Range(5f,54f);
			tmpVec3.y = 0;
			tmpVec3.z = UnityEngine.Random.Range(5f,54f);
			Transform tfood = GameObject.Instantiate(foodPrefab, tmpVec3, Quaternion.identity) as Transform;
			tfood.parent = foodContainer.transform;
			Food fd = tfood.GetComponent<Food>();
			// init runs before setDead so each food object is set up once and then parked until
			// reused.
			fd.init();
			foodItems[i] = fd;
			fd.setDead();
		}
		
		//
		// Sample creature and food
		//
		
		spawnType = SpawnType.FOOD_3;
		// Each sample spawn goes through the click handler with sound off; spawnType must be set
		// before each batch because the handler reads it.
		_onFloorClicked(new Vector3(22.8f, 0, 28.7f), false);
		_onFloorClicked(new Vector3(21.8f, 0, 29.7f), false);
		
		spawnType = SpawnType.SIM_ITEM_C;
		// Three clicks at the same spot revive three separate dead slots, since each call takes
		// the first dead one.
		_onFloorClicked(new Vector3(23.8f, 0, 26.7f), false);
		_onFloorClicked(new Vector3(23.8f, 0, 26.7f), false);
		_onFloorClicked(new Vector3(23.8f, 0, 26.7f), false);
		
		spawnType = SpawnType.FOOD_1;
		_onFloorClicked(new Vector3(39.8f, 0, 28.7f), false);
		_onFloorClicked(new Vector3(40.8f, 0, 27.7f), false);	
		
		spawnType = SpawnType.SIM_ITEM_A;
		_onFloorClicked(new Vector3(39.8f, 0, 32.7f), false);
		_onFloorClicked(new Vector3(39.8f, 0, 32.7f), false);
		_onFloorClicked(new Vector3(39.8f, 0, 32.7f), false);
	}

	enum SpawnType{
		SIM_ITEM_A,
		SIM_ITEM_B,
		SIM_ITEM_C,
		
		FOOD_1,
		FOOD_2,
		FOOD_3	
	}
	/// <summary>
	/// Current tool from the create tab; decides whether a floor click revives a creature or a food
	/// item, and of which type.
	/// </summary>
	SpawnType spawnType;
	
	void OnEnable(){
		instance = this;
		
		// Four coroutines run side by side; the heatmap one paints trails and the heatmap2 one
		// fades them and uploads the texture.
		StartCoroutine(simCicle());
		StartCoroutine(updateStats());
		StartCoroutine(updateHeatmap());
		StartCoroutine(updateHeatmap2());
		
		// Floor clicks arrive through this message with no sound flag, so they use the
		// one-argument overload, which plays a blip.
		Messenger<Vector3>.AddListener("Click on floor", _onFloorClicked);
	}
	
	
	void OnDisable(){
		instance = null;
		
		StopCoroutine("simCicle");
		StopCoroutine("updateStats");
		StopCoroutine("updateHeatmap");
		StopCoroutine("updateHeatmap2");
		
		Messenger<Vector3>.RemoveListener("Click on floor", _onFloorClicked);
	}
	
	//
	// Horrible, but you can see the trails AND the items pixellated this way.
	//
	IEnumerator updateHeatmap(){
		// Adds each live creature's position to the heatmap as a bright pixel with a dimmer cross
		// around it, 30 creatures per frame. This loop never calls Apply; the changes show up when
		// the fade coroutine uploads the texture.
		while(true){
			yield return null;
			
			int counter = 0;
			for(int i=0; i<items.Length; i++){
				
				counter++;
				if(counter==30){
					counter = 0;
					yield return null; // Wait a frame to avoid lags
				}
				
				SimItem si = items[i];
				if(!si.alive)
					continue;
					
				// Maps world position to a pixel: on a 128-pixel texture, x = 32 gives 32*128/64 =
				// 64.
				int x = (int)(si.transform.position.x*heatmapTex.width/worldSize);
				int y = (int)(si.transform.position.z*heatmapTex.height/worldSize);
				Color col = heatmapTex.GetPixel(x,y);
				
				// Pixel
				if(coloredTrails){
					// Colors add up with no upper clamp here; each pass of the fade coroutine
					// lowers them again.
					col.r += si.genome.color.r * heatmap_trailAmount;
					col.g += si.genome.color.g * heatmap_trailAmount;
					col.b += si.genome.color.b * heatmap_trailAmount;
				} else {
					col.r += heatmapStyles[heatmapStyleIndex].r * heatmap_trailAmount;
					col.g += heatmapStyles[heatmapStyleIndex].g * heatmap_trailAmount;
					col.b += heatmapStyles[heatmapStyleIndex].b * heatmap_trailAmount;
				}
				heatmapTex.SetPixel(x,y, col);
				
				// Cross
				float crossAmount = heatmap_trailAmount * 0.3f;
				// The style color is the default and is replaced by the creature's own genome
				// color when colored trails are on.
				Color crossCol = heatmapStyles[heatmapStyleIndex] * crossAmount;
				if(coloredTrails){
					crossCol = si.genome.color * crossAmount;
				}
				
				col = heatmapTex.GetPixel(x,y-1);
				col.r += crossCol.r;
				col.g += crossCol.g;
				col.b += crossCol.b;
				heatmapTex.SetPixel(x,y-1, col);
				
				col = heatmapTex.GetPixel(x,y+1);
				col.r += crossCol.r;
				col.g += crossCol.g;
				col.b += crossCol.b;
				heatmapTex.SetPixel(x,y+1, col);
				
				col = heatmapTex.GetPixel(x-1,y);
				col.r += crossCol.r;
				col.g += crossCol.g;
				col.b += crossCol.b;
				heatmapTex.SetPixel(x-1,y, col);
				
				col = heatmapTex.GetPixel(x+1,y);
				col.r += crossCol.r;
				col.g += crossCol.g;
				col.b += crossCol.b;
				heatmapTex.SetPixel(x+1,y, col);
			}
		}
	}
	
	/// <summary>
	/// Lowers every pixel channel by heatmap_trailFade, floored at 0, then uploads the texture once
	/// the whole pass is done.
	/// </summary>
	IEnumerator updateHeatmap2(){
		while(true){
			yield return null;
				
			// Fade heatmap
			int maxCicles = heatmapTex.width*heatmapTex.height/16; // Wait a frame every NN pixels to avoid lags
			int cicles = 0;
			for(int x=0; x<heatmapTex.width; x++){
				for(int y=0; y<heatmapTex.height; y++){
					cicles++;
					if(cicles==maxCicles){
						cicles = 0;
						yield return null; // Wait a frame to avoid lags
					}
					
					Color col = heatmapTex.GetPixel(x,y);
					col.r -= heatmap_trailFade;
					col.g -= heatmap_trailFade;
					col.b -= heatmap_trailFade;
					if(col.r<0) col.r = 0;
					if(col.g<0) col.g = 0;
					if(col.b<0) col.b = 0;
					heatmapTex.SetPixel(x,y, col);
				}	
			}
			heatmapTex.Apply();
		}
		
	}
	
	/// <summary>
	/// Picks a creature of a different genome type among colliders tagged "I" inside a sphere of
	/// maxAttackDistance around si, and stores it as si.enemy, or null if none is found. It returns
	/// false.
	/// </summary>
	bool canAttack(SimItem si){
		
		SimItem newEnemy = null;
		float minDist = Mathf.Infinity;
		// A sphere cast straight down from the creature's centre gathers everything overlapping
		// that radius.
		RaycastHit[] hits = Physics.SphereCastAll(si.transform.position, maxAttackDistance, Vector3.down);
		foreach(RaycastHit hit in hits){
			if(!hit.collider.CompareTag("I")){
				continue;
			}
			SimItem hitSi = hit.collider.GetComponent<SimItem>();
			if(hitSi.genome.type != si.genome.type){
				if(newEnemy == null){
					newEnemy = hitSi;
				} else {
					if(hit.distance<minDist){
						newEnemy = hitSi;
						minDist = hit.distance;
					}
				}
			} else {
				continue;
			}
		}
		
		si.enemy = newEnemy;
			
		return false;
	}
	
	public int AIEvalPerCicle = 30;
	/// <summary>
	/// Decision pass over all creatures, checking AIEvalPerCicle creatures per frame. It grows each
	/// creature, clones it when it is ready, and chooses between seeking food and wandering.
	/// </summary>
	IEnumerator simCicle(){
	
		Debug.LogWarning("Starting simulation");
		
		while(true){
			yield return null;
			int counter = 0;
			float startTime = Time.realtimeSinceStartup;
			
			for(int i=0; i<items.Length; i++){
				
				// The yield comes before the counter increment, so exactly AIEvalPerCicle
				// creatures are handled between yields.
				if(counter==AIEvalPerCicle){
					counter = 0;
					yield return null; // Wait a frame to avoid lags
				}
				
				counter++;
				SimItem si = items[i];
				if(!si.alive)
					continue;
				
				// Size
				if(si.size < si.genome.maxSize){
					// Geometric growth capped at maxSize: size 1 with growthFactor 0.1 becomes
					// 1.1, then 1.21.
					si.size += si.size * si.genome.growthFactor;
					si.size = Mathf.Min(si.size, si.genome.maxSize);
					si.updateSize();
				}
				
				// Decide behavior
				if(si.size > si.genome.maxSize*0.9f  &&  si.energy > si.genome.maxEnergy*0.5f  &&  si.cloneTime >= si.genome.minCloneTime){
					// Clone
					si.cloneTime = 0;
					cloneItem(si);
				}
				// Below half energy the creature looks for food within 15 units and otherwise
				// picks an enemy. At or above half it picks an enemy and nudges its wander
				// direction.
				if(si.energy < si.genome.maxEnergy*0.5f){
					// Food
					if(!searchFood(si)){
						if(canAttack(si)){
							si.foodTarget = null;
						}
					}
				} else {
					// Wander
					if(canAttack(si)){
						si.foodTarget = null;
					}
					// Adds up to one unit of random turn on x and z, then renormalizes, so the
					// direction drifts instead of jumping.
					si.wanderDir.x += UnityEngine.Random.Range(-1f,1f);
					si.wanderDir.z += UnityEngine.Random.Range(-1f,1f);
					si.wanderDir.Normalize();
				}
				
			}
			
			totalAITime = Time.realtimeSinceStartup - startTime;
		}
	}
	
	/// <summary>
	/// Once a second it revives at most one dead food item at a random spot, then recounts the live
	/// creatures, their average energy, the count per type and the total food energy.
	/// </summary>
	IEnumerator updateStats(){
	
		WaitForSeconds ciclePause = new WaitForSeconds(1f);
		
		while(true){
			
			yield return ciclePause;
			
			if(autoSpawnFood){
				// Spawn food
				for(int i=0; i<foodItems.Length; i++){
					Food f = foodItems[i];
					if(!f.alive){
						tmpVec3.x = UnityEngine.Random.Range(5f,54f);
						tmpVec3.y = 0;
						tmpVec3.z = UnityEngine.Random.Range(5f,54f);
						f.transform.position = tmpVec3;
						f.init();
						break;
					}
				}
			}
			
			// Creature's stats
			stat_avgItemEnergy = 0;
			stat_alive = 0;
			stat_typeA_count = 0;
			stat_typeB_count = 0;
			stat_typeC_count = 0;
			for(int i=0; i<items.Length; i++){
				if(items[i].alive){
					stat_alive++;
					stat_avgItemEnergy += items[i].energy;
					// Genome types 0, 1 and 2 map to the A, B and C counters; any other value is
					// counted as alive but in no type.
					switch(items[i].genome.type){
					case 0:
						stat_typeA_count++;
						break;
					case 1:
						stat_typeB_count++;
						break;
					case 2:
						stat_typeC_count++;
						break;
					}
				}
			}
			stat_avgItemEnergy = stat_avgItemEnergy / stat_alive;
			
			// Food's stats
			stat_foodEnergy = 0;
			// Sums energy over every food slot, alive or dead.
			for(int i=0; i<foodItems.Length; i++){
				stat_foodEnergy += foodItems[i].energy;
			}
				
		}
		
	}
	
	/// <summary>
	/// Sets si.foodTarget to the nearest live food of the creature's own type that has energy left
	/// and lies within 15 units. Returns whether one was found; otherwise it clears the target.
	/// </summary>
	bool searchFood(SimItem si){
		Vector3 itemPos = si.transform.position;
		
		Food nearestFoodItem = null;
		float minDist = Mathf.Infinity;
		for(int i=0; i<foodItems.Length; i++){
			Food f = foodItems[i];
			if(!f.alive)
				continue;
			if(f.type != si.genome.type)
				continue;
			
			float d = (f.transform.position - itemPos).magnitude;
			if(d<15 && f.energy>0 && d<minDist){
				nearestFoodItem = f;
				minDist = d;
			}
		}
		
		if(nearestFoodItem==null){
			si.foodTarget = null;
			return false;
		} else {
			si.foodTarget = nearestFoodItem;
			return true;
		}
	}
	
	/// <summary>
	/// Physics-rate step for every live creature. It drains energy, kills creatures at zero, and
	/// then either eats toward a food target or wanders and fights. Velocity is clamped after the
	/// forces are added.
	/// </summary>
	void FixedUpdate() {
		elapsedTime += Time.fixedDeltaTime;
		
		
		for(int i=0; i<items.Length; i++){
			SimItem si = items[i];
			if(!si.alive)
				continue;
			
			// Energy
			si.energy -= energyCost * Time.fixedDeltaTime;
			if(si.energy <= 0){
				// The death sound starts after a random delay of up to 0.3 s, which spreads out
				// sounds when several creatures die close together.
				Invoke("playDeath", UnityEngine.Random.Range(0,0.3f));
				si.setDead();
				break;
			}
			
			if(si.foodTarget != null){
				// A creature with a food target drops any enemy, so it does not chase and eat in
				// the same step.
				si.enemy = null;
				handleItemHungry(si);
			} else {
				handleItemWander(si);
				// Clone cooldown only counts down while the creature is not chasing food.
				si.cloneTime += Time.fixedDeltaTime;
			}
			
			si.clampVelocity();
		}
	}
	
	/// <summary>
	/// Drops the target once energy passes 90% of max. Kills and replaces a food item that is used
	/// up. Otherwise it eats within range and keeps pushing toward the food.
	/// </summary>
	void handleItemHungry(SimItem si){
		
		if(si.energy > si.genome.maxEnergy*0.9f){
			si.foodTarget = null;
			return;
		}
		
		if(si.foodTarget.energy <= 0){
			// The creature that finds the food empty is the one that marks it dead, which frees
			// the slot for respawn.
			si.foodTarget.setDead();
			si.foodTarget = null;
			if(!searchFood(si)){
				handleItemWander(si);
			}
			return;
		} 
		
		Vector3 deltaPos = si.foodTarget.transform.position - si.transform.position;
		// A squared distance under 2.25 means within 1.5 units. At a 0.02 s step with the default
		// bite of 7, each step moves 0.14 energy.
		if(deltaPos.sqrMagnitude < 2.25f){
			float eat = maxEnergyBite * Time.fixedDeltaTime;
			si.foodTarget.energy -= eat;
			si.energy += eat;
		} 
		// The push continues even while eating, which holds the creature on the food.
		deltaPos.Normalize();
		si.AddForce(deltaPos * itemMovementForce * si.genome.movSpeed);
	}
	
	/// <summary>
	/// Steers a creature near the world edge back by shrinking the outward part of its wander
	/// direction. Then it either fights its enemy or walks along wanderDir.
	/// </summary>
	void handleItemWander(SimItem si){
		
		// Move somewhere
		tmpVec3 = si.rigidbody.position;
		// Check world borders
		if(tmpVec3.x<2) si.wanderDir.x *= 0.9f;
		// Edges sit 2 units inside the 64-unit floor; scaling by 0.9 each step fades the component
		// without reversing it.
		if(tmpVec3.x>62) si.wanderDir.x *= 0.9f;
		if(tmpVec3.z<2) si.wanderDir.z *= 0.9f;
		if(tmpVec3.z>62) si.wanderDir.z *= 0.9f;
		
		// Move to enemy
		if(si.enemy!=null){
			
			// Still alive?
			if(!si.enemy.alive){
				si.enemy = null;
			} else {
				// Height is ignored so only the floor distance counts.
				tmpVec3 = si.enemy.transform.position - si.transform.position;
				tmpVec3.y = 0;
				// Contact is under 1 unit, and the attacker gains exactly what the enemy loses.
				// Past 10 units (squared 100) the enemy is dropped, but this step still pushes
				// toward it.
				if(tmpVec3.sqrMagnitude < 1){
					// Damage
					float bite = damage * Time.fixedDeltaTime;
					si.enemy.energy -= bite;
					si.energy = si.energy + bite;
				} else if(tmpVec3.sqrMagnitude > 100){
					si.enemy = null;
				}
				tmpVec3.Normalize();
				si.AddForce(tmpVec3 * itemMovementForce * si.genome.movSpeed);
			}
			
			
		} else {
			// Walk
			Debug.DrawLine(si.transform.position, si.transform.position + si.wanderDir);
			si.AddForce(si.wanderDir * itemMovementForce * si.genome.movSpeed);
		}
	}
	
	/// <summary>
	/// Plays a blip on the first idle audio source at one of five random pitches; if every source
	/// is busy, nothing plays.
	/// </summary>
	void playBlip(){
		int[] notes = new int[]{0, 4, 7, 10, 12};
		float semitone = 1/12f;
		int pentaEvalIdx = UnityEngine.Random.Range(0, notes.Length);
		
		foreach(AudioSource asrc in audioSrcList){
			if(asrc.isPlaying)
				continue;
			
			// Pitch rises linearly by 1/12 per step: note 7 gives 1 + 7/12 ≈ 1.58.
			asrc.pitch = 1 + semitone * notes[pentaEvalIdx];
			asrc.clip = blipClip;
			// Quieter as the population grows: with 50 of 100 slots alive the factor is 0.5, and
			// at full population it is 0.
			float    volumeFixFactor   = 1 - (float)stat_alive / items.Length;
			asrc.volume = 0.3f * volumeFixFactor * UnityEngine.Random.Range(0,1f);
			asrc.Play();
			
			return;
		}
	}
	
	/// <summary>
	/// Like playBlip but with the death clip, a low pitch between 0.75 and 0.85, and a louder 0.4
	/// base.
	/// </summary>
	void playDeath(){
		foreach(AudioSource asrc in audioSrcList){
			if(asrc.isPlaying)
				continue;
			
			asrc.pitch = 0.75f + UnityEngine.Random.Range(0,0.1f);
			asrc.clip = deathClip;
			float    volumeFixFactor   = 1 - (float)stat_alive / items.Length;
			asrc.volume = 0.4f * volumeFixFactor * UnityEngine.Random.Range(0,1f);
			asrc.Play();
			
			return;
		}
	}
	
	/// <summary>
	/// Revives the first dead slot as a copy of si at si's position and splits size and energy
	/// 20/80 between child and parent. With energy 10, the child gets 2 and the parent keeps 8. If
	/// no slot is free, only the blip is scheduled.
	/// </summary>
	void cloneItem(SimItem si){
		Invoke("playBlip", UnityEngine.Random.Range(0,0.3f));
		for(int i=0; i<items.Length; i++){
			if(!items[i].alive){
				SimItem newSI = items[i];
				si.genome.cloneTo(ref newSI.genome);
				newSI.init(si.transform.position);
				// Child values are read before the parent is reduced, so the split is taken from
				// the parent's full amount.
				newSI.energy = si.energy * 0.2f;
				newSI.size = si.size * 0.2f;
				newSI.updateSize();
				si.size *= 0.8f;
				si.updateSize();
				
				si.energy *= 0.8f;
				return;
			}
		}
	}
	
	enum GUIMode{
		INFO_MODE, CREATE_MODE, SETTINGS_MODE
	}
	/// <summary>
	/// Selected sidebar tab; the create tab shows first.
	/// </summary>
	GUIMode _guiMode = GUIMode.CREATE_MODE;
	Rect guiRect = new Rect(0, 300, 270, 400);
	GUILayoutOption expandHeight = GUILayout.ExpandHeight(true);
	Rect heatmapBGRect = new Rect(8,8, 260, 260);
	Rect heatmapRect = new Rect(10,10, 256,256);
	Rect tmpRect = new Rect(0,0,0,0);
	/// <summary>
	/// Tint for the frame drawn behind the heatmap.
	/// </summary>
	public Color heatmapGUIBGColor = Color.white;
	
	public GUIStyle createBtnOff;
	public GUIStyle createBtnOn;
	public GUIStyle infoBtnOff;
	public GUIStyle infoBtnOn;
	public GUIStyle settingsBtnOff;
	public GUIStyle settingsBtnOn;
	 
	public GUIStyle clearAllBtn;
	public GUIStyle randomSeedBtn;
	public GUIStyle saveImgBtn;
	public GUIStyle webUrlStyle;
	
	
	//
	// GUI
	//
	
	void OnGUI(){
		
		
		
		//
		// Vignette
		//
		tmpRect.width = Screen.width - 260;
		// Builds the whole screen in immediate mode. One scratch rect is moved down the sidebar,
		// so each control's position depends on the ones drawn before it. A control moved or
		// removed shifts everything after it.
		tmpRect.height = Screen.height;
		tmpRect.x = 260;
		tmpRect.y = 0;
		GUI.color = vignetteColor;
		GUI.DrawTexture(tmpRect, vignetteTex, ScaleMode.StretchToFill);
		
		tmpRect.height = 23;
		tmpRect.width = 220;
		// Centres a 220-wide button in the area right of the 260-pixel sidebar.
		tmpRect.x = 260 + ((Screen.width - 260) - tmpRect.width)/2;
		tmpRect.y = Screen.height - 30;
		GUI.color = Color.gray;
		if(GUI.Button(tmpRect, "www.studio.example", webUrlStyle)){
			Application.OpenURL("http://www.studio.example/ld24");
		}
		
		//
		// Fuulscreen btn
		//
		
		tmpRect.width = 180;
		tmpRect.x = Screen.width - tmpRect.width;
		tmpRect.y = 0;
		if(Screen.fullScreen){
			if(GUI.Button(tmpRect, "Exit fullscreen", webUrlStyle)){
				ScreenUtils.setWindowed();
			}
		} else {
			if(GUI.Button(tmpRect, "Fullscreen", webUrlStyle)){
				ScreenUtils.setFullscreen();
			}
		}
		
		//
		// Sidebar
		//
		tmpRect.y = 0; tmpRect.x = 0;
		tmpRect.width = 260;
		tmpRect.height = Screen.height;
		GUI.color = Color.white;
		GUI.DrawTexture(tmpRect, guiBGTex, ScaleMode.StretchToFill);
		
		tmpRect.y = 5; tmpRect.x = 5;
		GUI.Label(tmpRect, "Population: " + stat_alive + "/" + items.Length, smallTextStyle);
		
		//
		// Map
		//
		tmpRect.width = 258;
		tmpRect.height = 258;
		tmpRect.x = (260 - tmpRect.width) / 2;
		tmpRect.y = 30;
		GUI.color = heatmapGUIBGColor;
		GUI.DrawTexture(tmpRect, whiteTex, ScaleMode.StretchToFill);
		
		tmpRect.width = 256;
		tmpRect.height = 256;
		tmpRect.x = 2;
		tmpRect.y = 31;
		GUI.color = Color.white;
		GUI.DrawTexture(tmpRect, heatmapTex, ScaleMode.StretchToFill);
		
		// Save map img
		tmpRect.x = 5; 
		tmpRect.width = 250; 
		tmpRect.height = 30; 
		// Keeps the y left by the map, 31, and moves below the 256-pixel map with a 5-pixel gap.
		tmpRect.y += 256 + 5;
		if(GUI.Button(tmpRect, "", saveImgBtn)){
			Debug.Log("save img");
			
			// Create dir if doesn't exist
			Directory.CreateDirectory(Application.dataPath + "/screenshots");
			
			// Save map
			byte[] bytes;
			// Both files are named from the current local time to the second, so each save goes to
			// new files.
			string mapfilename = Application.dataPath+"/screenshots/evolution_"+DateTime.Now.ToString("yyyy-MM-dd_H-mm-ss") + "_MAP.png";
			bytes = heatmapTex.EncodeToPNG();
			File.WriteAllBytes(mapfilename, bytes);
			
			// Save screenshot
			string filename = Application.dataPath+"/screenshots/evolution_"+DateTime.Now.ToString("yyyy-MM-dd_H-mm-ss") + "_SCREEN.png";
			// The second argument captures the screen at twice its size.
			Application.CaptureScreenshot(filename, 2);
			
			// Open directory	
			OpenDirectoryHelper.openDirectory(Application.dataPath + "/screenshots");
		}
		
		
		
		tmpRect.y += 40;
		tmpRect.y += 10;
		
		//
		// Tabs
		//
		float tabSpacing = 2.0f;
		// Three tabs with four 2-pixel gaps share 260 pixels, so each tab is (260-8)/3 = 84 pixels
		// wide.
		tmpRect.width = (260-(tabSpacing*4))/3;
		tmpRect.x = tabSpacing;
		
		GUI.color = Color.white;
		if(GUI.Button(tmpRect, "", (_guiMode==GUIMode.CREATE_MODE)?createBtnOn:createBtnOff)){
			_guiMode = GUIMode.CREATE_MODE;
		}
		
		tmpRect.x += tmpRect.width + tabSpacing;
		if(GUI.Button(tmpRect, "", (_guiMode==GUIMode.INFO_MODE)?infoBtnOn:infoBtnOff)){
			_guiMode = GUIMode.INFO_MODE;
		}
		
		tmpRect.x += tmpRect.width + tabSpacing;
		if(GUI.Button(tmpRect, "", (_guiMode==GUIMode.SETTINGS_MODE)?settingsBtnOn:settingsBtnOff)){
			_guiMode = GUIMode.SETTINGS_MODE;
		}
		
		GUI.color = Color.white;
		tmpRect.y += 10;

		
		tmpRect.x = 10;
		tmpRect.width = 240; 
		tmpRect.height = 30;
		tmpRect.y += 30;
		
		// Only the tab chosen by _guiMode is drawn below the tab row.
		if(_guiMode==GUIMode.CREATE_MODE){
			
			tmpRect.height = 7;
			GUI.DrawTexture(tmpRect, sepLineTex, ScaleMode.StretchToFill);
			
			float xOffset = 30;
			tmpRect.y += 20;
			tmpRect.width = (240-(xOffset*2))/3;
			tmpRect.x = 50;
			
			tmpRect.width = 32;
			tmpRect.height = 32;
			if(GUI.Button(tmpRect, "",  (spawnType==SpawnType.SIM_ITEM_A)?itemA_btnOn:itemA_btnOff)){
				spawnType = SpawnType.SIM_ITEM_A;
			}
			tmpRect.x += tmpRect.width + xOffset;
			if(GUI.Button(tmpRect, "",  (spawnType==SpawnType.SIM_ITEM_B)?itemB_btnOn:itemB_btnOff)){
				spawnType = SpawnType.SIM_ITEM_B;
			}
			tmpRect.x += tmpRect.width + xOffset;
			if(GUI.Button(tmpRect, "",  (spawnType==SpawnType.SIM_ITEM_C)?itemC_btnOn:itemC_btnOff)){
				spawnType = SpawnType.SIM_ITEM_C;
			}
				
			tmpRect.y += 50;
			tmpRect.width = (240-(xOffset*2))/3;
			tmpRect.x = 48;
			
			xOffset = 21;
			tmpRect.width = 40;
			tmpRect.height = 70;
			if(GUI.Button(tmpRect, "",  (spawnType==SpawnType.FOOD_1)?foodA_btnOn:foodA_btnOff)){
				spawnType = SpawnType.FOOD_1;
			}
			tmpRect.x += tmpRect.width + xOffset;
			if(GUI.Button(tmpRect, "",  (spawnType==SpawnType.FOOD_2)?foodB_btnOn:foodB_btnOff)){
				spawnType = SpawnType.FOOD_2;
			}
			tmpRect.x += tmpRect.width + xOffset;
			if(GUI.Button(tmpRect, "",  (spawnType==SpawnType.FOOD_3)?foodC_btnOn:foodC_btnOff)){
				spawnType = SpawnType.FOOD_3;
			}
			
			GUI.color = Color.white;
			tmpRect.y += 80;
			tmpRect.x = 10;
			tmpRect.width = 240;
			tmpRect.height = 7;
			GUI.DrawTexture(tmpRect, sepLineTex, ScaleMode.StretchToFill);
			
			tmpRect.y += 30;
			
			tmpRect.height = 30;
			// Kills every creature and food item and clears the heatmap; the pools stay at the
			// same size.
			if(GUI.Button(tmpRect, "", clearAllBtn)){
				clearHeatmap();
				foreach(SimItem si in items){
					si.setDead();
				}
				foreach(Food f in foodItems){
					f.setDead();
				}
			}
			
			tmpRect.y += 30 + 10;
			if(GUI.Button(tmpRect, "", randomSeedBtn)){
				clearHeatmap();
				foreach(SimItem si in items){
					si.setDead();
				}
				foreach(Food f in foodItems){
					f.setDead();
				}
				
				// Fills the first half of the creature slots with types chosen at random. The
				// integer Random.Range(0,3) yields 0, 1 or 2.
				for(int i=0; i<items.Length/2; i++){
					SimItem si = items[i];
					tmpVec3.x = UnityEngine.Random.Range(1,62f);
					tmpVec3.y = 0;
					tmpVec3.z = UnityEngine.Random.Range(1,62f);
					int t = UnityEngine.Random.Range(0,3);
					switch(t){
					case 0:
						typeA.cloneTo(ref si.genome);
						break;
					case 1:
						typeB.cloneTo(ref si.genome);
						break;
					case 2:
						typeC.cloneTo(ref si.genome);
						break;
					default:
						Debug.LogError("Unhandled type: " + t);
						break;
					}
					si.init(tmpVec3);
				}
				
				// Every food slot is placed again at random and revived, keeping the type fixed by
				// its index.
				foreach(Food f in foodItems){
					f.setDead();
					tmpVec3.x = UnityEngine.Random.Range(5f,54f);
					tmpVec3.y = 0;
					tmpVec3.z = UnityEngine.Random.Range(5f,54f);
					f.transform.position = tmpVec3;
					f.init();
				}
			}
			
	
		} else if(_guiMode==GUIMode.INFO_MODE){
			
			// Minutes and seconds of fixed time: 125 s shows as 02:05.
			int elapsedSeconds = (int)elapsedTime % 60;
			int elapsedMinutes = (int)elapsedTime / 60;
			GUI.Label(tmpRect, "Elapsed: " + elapsedMinutes.ToString("d2") + ":" + elapsedSeconds.ToString("d2"), smallTextStyle);
			tmpRect.y += 30;
			
			GUI.Label(tmpRect, "Average creature energy: " + stat_avgItemEnergy.ToString("f1"), smallTextStyle);
			tmpRect.y += 30;
			
			GUI.Label(tmpRect, "Food energy: " + (int)stat_foodEnergy, smallTextStyle);
			tmpRect.y += 30;
			
			// Each type's share of the live population as a percentage.
			float typeAPerc = ((float)stat_typeA_count / (float)stat_alive) * 100;
			GUI.Label(tmpRect, "Type 0: " + stat_typeA_count + " " + typeAPerc.ToString("f1") + "%", smallTextStyle);
			tmpRect.y += 30;
			
			float typeBPerc = ((float)stat_typeB_count / (float)stat_alive) * 100;
			GUI.Label(tmpRect, "Type 1: " + stat_typeB_count + " " + typeBPerc.ToString("f1") + "%", smallTextStyle);
			tmpRect.y += 30;
			
			float typeCPerc = ((float)stat_typeC_count / (float)stat_alive) * 100;
			GUI.Label(tmpRect, "Type 2: " + stat_typeC_count + " " + typeCPerc.ToString("f1") + "%" , smallTextStyle);
			
		} else if(_guiMode==GUIMode.SETTINGS_MODE){
			coloredTrails = GUI.Toggle(tmpRect, coloredTrails, "Use colored trails");
			
			if(!coloredTrails){
				tmpRect.y += 30;
				GUI.Label(tmpRect, "Trail style: " + heatmapStyleIndex, smallTextStyle);
				tmpRect.y += 15;
				// The slider returns a float that the cast truncates, so the index reaches the
				// last style only at the slider's end.
				heatmapStyleIndex = (int)GUI.HorizontalSlider(tmpRect, heatmapStyleIndex, 0, heatmapStyles.Length-1);
			}
			
			tmpRect.y += 30;
			GUI.Label(tmpRect, "Trail amount: " + heatmap_trailAmount.ToString("f1"), smallTextStyle);
			tmpRect.y += 15;
			heatmap_trailAmount = GUI.HorizontalSlider(tmpRect, heatmap_trailAmount, 0, 1);

			tmpRect.y += 30;
			GUI.Label(tmpRect, "Trail fading speed: " + heatmap_trailFade.ToString("f2"), smallTextStyle);
			tmpRect.y += 15;
			// Lower bound keeps fading from stopping completely.
			heatmap_trailFade = GUI.HorizontalSlider(tmpRect, heatmap_trailFade, 0.0001f, 0.1f);

			tmpRect.y += 30;
			GUI.Label(tmpRect, "Music volume: " + track1Src.volume.ToString("f1"), smallTextStyle);
			tmpRect.y += 15;
			track1Src.volume = GUI.HorizontalSlider(tmpRect, track1Src.volume, 0, 0.5f);
			

			tmpRect.y += 30;
			autoSpawnFood = GUI.Toggle(tmpRect, autoSpawnFood, "Automatic food spawn");
		}
		
		
	}
	
	/// <summary>
	/// Energy per second moved from an enemy to its attacker at contact.
	/// </summary>
	public float damage = 5;
	
	/// <summary>
	/// Amount taken off each color channel per full fade pass.
	/// </summary>
	public float heatmap_trailFade = 0.01f;
	/// <summary>
	/// Brightness added to a creature's centre pixel per painting pass; the cross gets 30% of it.
	/// </summary>
	public float heatmap_trailAmount = 0.2f;
	
	/// <summary>
	/// Entry point for the click message; floor clicks always play a sound.
	/// </summary>
	void _onFloorClicked(Vector3 spawnPos){
		_onFloorClicked(spawnPos, true);
	}
	
	/// <summary>
	/// Revives the first dead slot that matches the current spawnType at spawnPos. For creatures,
	/// any dead slot is taken and given the matching template genome. For food, only a dead slot
	/// whose fixed type matches is used. If no slot qualifies, nothing happens.
	/// </summary>
	void _onFloorClicked(Vector3 spawnPos, bool withSound){
		
		// Create items
		if(spawnType==SpawnType.SIM_ITEM_A || spawnType==SpawnType.SIM_ITEM_B || spawnType==SpawnType.SIM_ITEM_C){
			for(int i=0; i<items.Length; i++){
				SimItem si = items[i];
				if(si.alive)
					continue;
				
				switch(spawnType){
				case SpawnType.SIM_ITEM_A:
					typeA.cloneTo(ref si.genome);
					break;
				case SpawnType.SIM_ITEM_B:
					typeB.cloneTo(ref si.genome);
					break;
				case SpawnType.SIM_ITEM_C:
					typeC.cloneTo(ref si.genome);
					break;
				case SpawnType.FOOD_1:
					Debug.Log("Spawn food 1");
					break;
				case SpawnType.FOOD_2:
					Debug.Log("Spawn food 2");
					break;
				case SpawnType.FOOD_3:
					Debug.Log("Spawn food 3");
					break;
				
				default:
					Debug.LogError("WTF");
					break;
				}
				
				// Creatures appear one unit above the clicked point; food is placed at the point
				// itself.
				spawnPos.y++;
				si.init(spawnPos);
				
				if(withSound) playBlip();
				
				return;
			}
		} else if(spawnType==SpawnType.FOOD_1 || spawnType==SpawnType.FOOD_2 || spawnType==SpawnType.FOOD_3){
			for(int i=0; i<foodItems.Length; i++){
				Food f = foodItems[i];
				if(f.alive)
					continue;
				
				switch(spawnType){
				case SpawnType.FOOD_1:
					// This continue moves on to the next food slot, so the search skips dead slots
					// of other types.
					if(f.type != 0)
						continue;
					break;
				case SpawnType.FOOD_2:
					if(f.type != 1)
						continue;
					break;
				case SpawnType.FOOD_3:
					if(f.type != 2)
						continue;
					break;
				default:
					Debug.LogError("WTF");
					break;
				}
				
				f.transform.position = spawnPos;
				f.init();
				
				if(withSound) playBlip();
				
				return;
			}
		}
	}
}
