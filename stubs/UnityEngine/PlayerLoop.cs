// Plain stand-in of the Unity engine: the scene and the player loop that calls the scripts' messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public static class PlayerLoop {
		public static List<GameObject> scene = new List<GameObject>();
		internal static bool running;
		static int frameCount, firstFrame;
		class Routine {
			public MonoBehaviour owner;
			public IEnumerator routine;
			public float resumeAt;
			public int frame;
		}
		static List<Routine> routines = new List<Routine>();
		static List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		// A new run: the old scene is disabled and dropped, time, screen and log callback start anew
		public static void reset(){
			if(running)
				each("OnDisable");
			scene.Clear();
			routines.Clear();
			invokes.Clear();
			running = false;
			Time.time = 0;
			firstFrame = frameCount;
			Screen.SetResolution(1024, 720, false);
			Application.logCallback = null;
		}

		// Takes a prefab out of the scene: it stays an asset until Instantiate copies it
		public static GameObject asset(GameObject prefab){
			foreach(GameObject go in tree(prefab))
				scene.Remove(go);
			return prefab;
		}

		// Loads the scene built so far: Awake and OnEnable to each active script
		public static void start(){
			running = true;
			foreach(GameObject go in scene.ToArray())
				if(go.transform.parent == null)
					activate(go, true, true);
		}

		public static void frame(bool click = false, float x = 0, float y = 0){
			Input.mouseDown = click;
			Input.mousePosition = new Vector3(x, Screen.height - y, 0);
			frameCount++;
			Time.time = (frameCount - firstFrame) * Time.deltaTime;
			foreach(MonoBehaviour b in all<MonoBehaviour>())
				if(!b.started){
					b.started = true;
					send(b, "Start");
				}
			each("FixedUpdate");
			physics();
			each("Update");
			foreach(var call in invokes.ToArray())
				if(call.at <= Time.time){
					invokes.Remove(call);
					send(call.owner, call.method);
				}
			foreach(Routine r in routines.ToArray())
				if(routines.Contains(r) && r.resumeAt <= Time.time && r.frame != frameCount)
					step(r);
			GUI.drawn.Clear();
			each("OnGUI");
			Input.mouseDown = false;
		}

		public static void wait(float seconds){
			for(float t = 0; t < seconds - 0.001f; t += Time.deltaTime)
				frame();
		}

		public static void quit(){
			each("OnApplicationQuit");
		}

		// The active components of a type, in scene order
		public static List<T> all<T>() where T : class {
			List<T> found = new List<T>();
			foreach(GameObject go in scene)
				if(go.activeInHierarchy)
					foreach(Component c in go.components)
						if(c is T)
							found.Add(c as T);
			return found;
		}

		static List<GameObject> tree(GameObject go){
			List<GameObject> list = new List<GameObject> { go };
			foreach(Transform child in go.transform.children)
				list.AddRange(tree(child.gameObject));
			return list;
		}

		// Awake and OnEnable, or OnDisable, to the scripts whose object changed: a new one (fresh) counts as inactive before
		internal static void activate(GameObject root, bool state, bool fresh = false){
			List<GameObject> list = tree(root);
			List<bool> was = list.ConvertAll(go => !fresh && go.activeInHierarchy);
			if(!fresh)
				foreach(GameObject go in list)
					go.active = state;
			for(int i = 0; i < list.Count; i++)
				if(running && list[i].activeInHierarchy != was[i])
					foreach(Component c in list[i].components.ToArray())
						if(c is MonoBehaviour){
							if(!was[i]){
								enable(c as MonoBehaviour);
							} else {
								send(c, "OnDisable");
								routines.RemoveAll(r => r.owner == c);
							}
						}
		}

		internal static void enable(MonoBehaviour b){
			if(!b.awake){
				b.awake = true;
				send(b, "Awake");
			}
			send(b, "OnEnable");
		}

		static void each(string message){
			foreach(MonoBehaviour b in all<MonoBehaviour>())
				if(b.gameObject.activeInHierarchy)
					send(b, message);
		}

		static void send(Component c, string message, params object[] args){
			MethodInfo m;
			if(!methods.TryGetValue((c.GetType(), message), out m))
				methods[(c.GetType(), message)] = m = c.GetType().GetMethod(message, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			try {
				if(m != null)
					m.Invoke(c, args);
			} catch(TargetInvocationException e){
				exception(e.InnerException);
			}
		}

		// An exception in a script is logged, and the loop goes on
		static void exception(Exception e){
			Application.log(e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Exception);
		}

		internal static void invoke(MonoBehaviour owner, string method, float at){
			invokes.Add((owner, method, at));
		}

		internal static void startCoroutine(MonoBehaviour owner, IEnumerator routine){
			Routine r = new Routine { owner = owner, routine = routine };
			routines.Add(r);
			step(r);
		}

		internal static void stopCoroutines(MonoBehaviour owner, string prefix){
			routines.RemoveAll(r => r.owner == owner && r.routine.GetType().Name.StartsWith(prefix));
		}

		// Runs a coroutine to its next yield: null waits a frame, WaitForSeconds its time
		static void step(Routine r){
			try {
				if(!r.routine.MoveNext()){
					routines.Remove(r);
					return;
				}
				WaitForSeconds w = r.routine.Current as WaitForSeconds;
				r.resumeAt = w == null ? 0 : Time.time + w.seconds;
				r.frame = frameCount;
			} catch(Exception e){
				routines.Remove(r);
				exception(e);
			}
		}

		// Rigidbodies moved by their forces and velocity, then the triggers told who came in and who left
		static void physics(){
			float dt = Time.fixedDeltaTime;
			foreach(Rigidbody rb in all<Rigidbody>()){
				rb.velocity = rb.velocity + rb.force * dt;
				rb.force = Vector3.zero;
				rb.position = rb.position + rb.velocity * dt;
			}
			List<Collider> colliders = all<Collider>();
			foreach(Collider trigger in colliders)
				if(trigger.isTrigger){
					List<Collider> now = colliders.FindAll(c => c != trigger && trigger.overlaps(c));
					foreach(Collider c in now)
						if(!trigger.inside.Contains(c))
							foreach(Component s in trigger.gameObject.components.ToArray())
								send(s, "OnTriggerEnter", c);
					foreach(Collider c in trigger.inside)
						if(!now.Contains(c))
							foreach(Component s in trigger.gameObject.components.ToArray())
								send(s, "OnTriggerExit", c);
					trigger.inside = now;
				}
		}
	}
}
