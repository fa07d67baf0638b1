// Plain stand-in of the Unity engine: game objects, their components, colliders, textures and sounds.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using StbImageWriteSharp;

namespace UnityEngine {
	public class Object {
		public string name;
		static MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance);

		// Puts a copy of a prefab in the scene: components, fields and children; serializable plain classes copied, not shared
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation){
			GameObject go = copy(((Component)original).gameObject);
			go.name += "(Clone)";
			// The rotation argument is ignored, as a Transform here has no rotation.
			go.transform.position = position;
			PlayerLoop.activate(go, true, true);
			// The clone's Transform is returned whatever component was passed, while Unity returns
			// the clone as the same type as the original.
			return go.transform;
		}

		static GameObject copy(GameObject src){
			GameObject go = new GameObject(src.name);
			go.tag = src.tag;
			go.active = src.active;
			go.transform.localScale = src.transform.localScale;
			foreach(Component c in src.components){
				if(c is Transform)
					continue;
				Component n = (Component)memberwiseClone.Invoke(c, null);
				foreach(FieldInfo f in n.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)){
					System.Type t = f.FieldType;
					if(t.IsClass && !t.IsArray && !t.IsGenericType && t != typeof(string) && t.IsDefined(typeof(System.SerializableAttribute), false) && f.GetValue(n) != null)
						f.SetValue(n, memberwiseClone.Invoke(f.GetValue(n), null));
				}
				n.gameObject = go;
				go.components.Add(n);
			}
			foreach(Transform child in src.transform.children)
				copy(child.gameObject).transform.parent = go.transform;
			return go;
		}
	}

	public class GameObject : Object {
		public string tag = "Untagged";
		public bool active = true;
		public Transform transform;
		public List<Component> components = new List<Component>();

		public GameObject(string name){
			this.name = name;
			transform = AddComponent<Transform>();
			PlayerLoop.scene.Add(this);
		}

		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public T AddComponent<T>() where T : Component, new(){
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			if(c is MonoBehaviour && PlayerLoop.running && activeInHierarchy)
				PlayerLoop.enable(c as MonoBehaviour);
			return c;
		}

		public T GetComponent<T>() where T : class {
			foreach(Component c in components)
				if(c is T)
					return c as T;
			return null;
		}

		public void SetActiveRecursively(bool state){
			PlayerLoop.activate(this, state);
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public new string name { get { return gameObject.name; } }
		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		public bool CompareTag(string tag){ return gameObject.tag == tag; }

		/// <summary>
		/// Inactive children are searched too, unlike Unity's default, which skips inactive
		/// objects.
		/// </summary>
		public T GetComponentInChildren<T>() where T : class {
			T found = GetComponent<T>();
			foreach(Transform child in transform.children)
				if(found == null)
					found = child.GetComponentInChildren<T>();
			return found;
		}
	}

	public class Transform : Component {
		public Vector3 position;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public List<Transform> children = new List<Transform>();
		Transform _parent;

		public Transform parent {
			get { return _parent; }
			set {
				if(_parent != null) _parent.children.Remove(this);
				_parent = value;
				if(value != null) value.children.Add(this);
			}
		}
	}

	public class MonoBehaviour : Component {
		internal bool awake, started;

		public void StartCoroutine(IEnumerator routine){ PlayerLoop.startCoroutine(this, routine); }
		public void StopCoroutine(string methodName){ PlayerLoop.stopCoroutines(this, "<" + methodName + ">"); }
		public void Invoke(string methodName, float time){ PlayerLoop.invoke(this, methodName, Time.time + time); }
	}

	// Moved by its forces and velocity at each physics step (mass 1, no gravity)
	public class Rigidbody : Component {
		public Vector3 velocity;
		internal Vector3 force;
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public void AddForce(Vector3 f){ force = force + f; }
	}

	// Tested by its axis-aligned box
	public class Collider : Component {
		public bool isTrigger;
		internal List<Collider> inside = new List<Collider>();
		internal virtual Vector3 half(){ return Vector3.zero; }
		internal virtual float reach(){ return half().magnitude; }

		internal bool overlaps(Collider c){
			for(int i = 0; i < 3; i++)
				if(System.Math.Abs(transform.position[i] - c.transform.position[i]) > half()[i] + c.half()[i])
					return false;
			return true;
		}

		public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance){
			hit = new RaycastHit();
			float near = 0, far = maxDistance;
			for(int i = 0; i < 3; i++){
				float o = ray.origin[i], d = ray.direction[i], lo = transform.position[i] - half()[i], hi = transform.position[i] + half()[i];
				if(d == 0){
					if(o < lo || o > hi) return false;
					continue;
				}
				float a = (lo - o) / d, b = (hi - o) / d;
				near = System.Math.Max(near, System.Math.Min(a, b));
				far = System.Math.Min(far, System.Math.Max(a, b));
			}
			if(near > far)
				return false;
			hit.collider = this;
			hit.distance = near;
			hit.point = ray.origin + ray.direction * near;
			return true;
		}
	}

	public class SphereCollider : Collider {
		public float radius = 0.5f;
		internal override float reach(){
			Vector3 s = transform.localScale;
			return radius * System.Math.Max(s.x, System.Math.Max(s.y, s.z));
		}
		/// <summary>
		/// A sphere is tested as the cube around it, so rays and overlaps near the corners hit
		/// where Unity's sphere would miss.
		/// </summary>
		internal override Vector3 half(){ return new Vector3(reach(), reach(), reach()); }
	}

	public class BoxCollider : Collider {
		public Vector3 size = new Vector3(1, 1, 1);
		internal override Vector3 half(){
			Vector3 s = transform.localScale;
			return new Vector3(size.x * s.x / 2, size.y * s.y / 2, size.z * s.z / 2);
		}
	}

	public static class Physics {
		public static int solverIterationCount = 6;

		// Sweeps a sphere from origin along direction without end; colliders it overlaps at the start have distance 0
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction){
			List<RaycastHit> hits = new List<RaycastHit>();
			direction.Normalize();
			foreach(Collider c in PlayerLoop.all<Collider>()){
				Vector3 d = c.transform.position - origin;
				float t = Vector3.Dot(d, direction), r = radius + c.reach();
				float side = (d - direction * t).sqrMagnitude;
				if((t < 0 ? d.sqrMagnitude : side) > r * r)
					continue;
				RaycastHit hit = new RaycastHit();
				hit.collider = c;
				hit.distance = System.Math.Max(0, t - Mathf.Sqrt(r * r - side));
				hits.Add(hit);
			}
			return hits.ToArray();
		}
	}

	// An orthographic camera that looks straight down (-y), the screen's up along +z
	public class Camera : Component {
		public float orthographicSize = 5;
		/// <summary>
		/// The first active camera is taken, and an empty list throws, while Unity picks the camera
		/// tagged MainCamera and gives null if there is none.
		/// </summary>
		public static Camera main { get { return PlayerLoop.all<Camera>()[0]; } }

		public Ray ScreenPointToRay(Vector3 p){
			float unit = 2 * orthographicSize / Screen.height;
			Vector3 o = transform.position;
			return new Ray(new Vector3(o.x + (p.x - Screen.width / 2f) * unit, o.y, o.z + (p.y - Screen.height / 2f) * unit), Vector3.down);
		}
	}

	public class Mesh : Object {
		public Color[] colors = new Color[0];
	}

	public class MeshFilter : Component {
		public Mesh mesh = new Mesh();
	}

	// Nothing is heard: a blank clip ends at once
	public class AudioClip : Object {}

	public class AudioSource : Component {
		public AudioClip clip;
		public float pitch = 1, volume = 1;
		public bool isPlaying;
		/// <summary>
		/// Plays nothing and leaves isPlaying as it was, unlike Unity, which starts the clip.
		/// </summary>
		public void Play(){}
	}

	public class Texture : Object {
		public int width, height;
	}

	// RGBA32 pixels, row 0 at the bottom; coordinates outside repeat
	public class Texture2D : Texture {
		byte[] pixels;

		public Texture2D(int width, int height){
			this.width = width;
			this.height = height;
			pixels = new byte[width * height * 4];
		}

		int at(int x, int y){ return (((y % height + height) % height) * width + (x % width + width) % width) * 4; }
		static byte level(float v){ return (byte)(Mathf.Clamp(v, 0, 1) * 255 + 0.5f); }

		public Color GetPixel(int x, int y){
			int i = at(x, y);
			return new Color(pixels[i] / 255f, pixels[i + 1] / 255f, pixels[i + 2] / 255f, pixels[i + 3] / 255f);
		}

		public void SetPixel(int x, int y, Color c){
			int i = at(x, y);
			pixels[i] = level(c.r);
			pixels[i + 1] = level(c.g);
			pixels[i + 2] = level(c.b);
			pixels[i + 3] = level(c.a);
		}

		/// <summary>
		/// Does nothing here, as pixels are read straight from the array, while Unity uploads them
		/// to the graphics card.
		/// </summary>
		public void Apply(){}

		public byte[] EncodeToPNG(){
			byte[] rows = new byte[pixels.Length];
			for(int y = 0; y < height; y++)
				System.Array.Copy(pixels, y * width * 4, rows, (height - 1 - y) * width * 4, width * 4);
			MemoryStream png = new MemoryStream();
			new ImageWriter().WritePng(rows, width, height, ColorComponents.RedGreenBlueAlpha, png);
			return png.ToArray();
		}
	}
}
