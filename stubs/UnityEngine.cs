// Stand-in for the Unity engine and UnityEngine.UI, which need the engine itself: only the members
// that src/ and the example's scene use, doing their work plainly. Colliders are boxes that do not
// turn, a child does not follow its parent, and nothing is drawn or heard: Engine is the player's
// side, which the host calls once a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object {
		public string name;

		public static Object Instantiate (Object original) {
			return Engine.Copy((GameObject)original);
		}

		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation) {
			GameObject copy = Engine.Copy((GameObject)original);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}

		/// <summary>
		/// Here this only takes the object out of Engine.scene at the end of the frame in which it
		/// falls due; the reference still compares unequal to null, unlike Unity, whose == makes a
		/// destroyed object equal null.
		/// </summary>
		public static void Destroy (Object obj, float t = 0) {
			if (obj != null) {
				Engine.destroys.Add(((GameObject)obj, Time.time + t));
			}
		}
	}

	public class GameObject : Object {
		public string tag = "Untagged";
		internal readonly List<Component> components = new List<Component>();

		public GameObject (string name) {
			this.name = name;
			AddComponent<Transform>();
			Engine.scene.Add(this);
		}

		public Transform transform => (Transform)components[0];
		public bool activeSelf { get; private set; } = true;

		/// <summary>
		/// Only this object's flag changes; a child of an inactive object keeps running here,
		/// unlike Unity, where deactivating a parent stops its whole hierarchy.
		/// </summary>
		public void SetActive (bool value) {
			activeSelf = value;
		}

		public T AddComponent<T> () where T : Component, new() {
			T component = (T)Attach(new T());
			Engine.Call(component, "Awake");
			return component;
		}

		internal Component Attach (Component component) {
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T> () {
			return components.OfType<T>().FirstOrDefault();
		}

		public static GameObject Find (string name) {
			return Engine.scene.Find(g => g.activeSelf && g.name == name);
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public string tag => gameObject.tag;

		public T GetComponent<T> () {
			return gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;
	}

	public class Transform : Component {
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 up => rotation * Vector3.up;

		public Transform GetChild (int index) {
			return children[index];
		}

		/// <summary>
		/// Only adds this to the parent's list: the child neither moves with the parent nor leaves
		/// an old parent's list, unlike Unity's SetParent.
		/// </summary>
		public void SetParent (Transform parent) {
			parent.children.Add(this);
		}

		public void Rotate (Vector3 eulers) {
			rotation = rotation * Quaternion.Euler(eulers);
		}

		public void Translate (Vector3 translation) {
			position += rotation * translation;
		}
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3 (float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 up => new Vector3(0, 1, 0);

		public static Vector3 operator + (Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator - (Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator - (Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator * (Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator * (float d, Vector3 a) => a * d;
		public static Vector3 operator / (Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
	}

	public struct Quaternion {
		public float x, y, z, w;

		public Quaternion (float x, float y, float z, float w) {
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity => new Quaternion(0, 0, 0, 1);

		/// <summary>
		/// Turns about z, then x, then y, as the engine does.
		/// </summary>
		public static Quaternion Euler (Vector3 euler) {
			return Turn(euler.y, new Vector3(0, 1, 0)) * Turn(euler.x, new Vector3(1, 0, 0)) * Turn(euler.z, new Vector3(0, 0, 1));
		}

		static Quaternion Turn (float degrees, Vector3 axis) {
			float sin = (float)Math.Sin(degrees * Math.PI / 360);
			return new Quaternion(axis.x * sin, axis.y * sin, axis.z * sin, (float)Math.Cos(degrees * Math.PI / 360));
		}

		public Vector3 eulerAngles => new Vector3(
			Degrees(Math.Asin(Math.Clamp(2 * (w * x - y * z), -1, 1))),
			Degrees(Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))),
			Degrees(Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));

		static float Degrees (double radians) {
			return (float)((radians * 180 / Math.PI + 360) % 360);
		}

		public static Quaternion operator * (Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
			a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

		public static Vector3 operator * (Quaternion q, Vector3 v) {
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = 2 * Cross(u, v);
			return v + q.w * t + Cross(u, t);
		}

		static Vector3 Cross (Vector3 a, Vector3 b) {
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}
	}

	public struct Color {
		public float r, g, b, a;

		public Color (float r, float g, float b) {
			this.r = r;
			this.g = g;
			this.b = b;
			a = 1;
		}
	}

	public static class Time {
		/// <summary>
		/// Fixed at one sixtieth of a second here, unlike Unity, where it is the measured length of
		/// the last frame.
		/// </summary>
		public static float deltaTime => 1f / 60;
		public static float time { get; internal set; }
	}

	public static class Mathf {
		public static float Abs (float f) {
			return Math.Abs(f);
		}
	}

	public static class Random {
		static readonly System.Random random = new System.Random();

		public static float Range (float min, float max) {
			return min + (float)random.NextDouble() * (max - min);
		}
	}

	public static class Debug {
		public static void Log (object message) {
			Console.WriteLine(message);
		}
	}

	public static class Physics {
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);

		/// <summary>
		/// The nearest collider that the ray enters within maxDistance; one it starts inside is skipped.
		/// </summary>
		public static bool Raycast (Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = default;
			foreach (Collider collider in Engine.Colliders()) {
				Vector3 min = collider.transform.position - collider.size / 2, max = collider.transform.position + collider.size / 2;
				float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
				if (Slab(origin.x, direction.x, min.x, max.x, ref enter, ref exit) && Slab(origin.y, direction.y, min.y, max.y, ref enter, ref exit)
					&& Slab(origin.z, direction.z, min.z, max.z, ref enter, ref exit) && enter >= 0 && enter <= exit && enter <= maxDistance) {
					maxDistance = enter;
					hitInfo.transform = collider.transform;
				}
			}
			return hitInfo.transform != null;
		}

		static bool Slab (float origin, float direction, float min, float max, ref float enter, ref float exit) {
			if (direction == 0) {
				return origin >= min && origin <= max;
			}
			float a = (min - origin) / direction, b = (max - origin) / direction;
			enter = Math.Max(enter, Math.Min(a, b));
			exit = Math.Min(exit, Math.Max(a, b));
			return true;
		}

		/// <summary>
		/// Moves each body with an enabled collider, sets a falling one on top of a still collider that
		/// it came down into, and tells its scripts of each collider that it has newly touched.
		/// </summary>
		internal static void Step () {
			List<Collider> colliders = Engine.Colliders();
			foreach (Rigidbody body in Engine.All<Rigidbody>()) {
				Collider own = body.GetComponent<Collider>();
				if (own == null || !own.enabled) {
					continue;
				}
				Transform transform = body.transform;
				float before = transform.position.y;
				body.velocity += gravity * Time.deltaTime;
				transform.position += body.velocity * Time.deltaTime;
				// Only a body coming down onto the top of a collider without a Rigidbody is
				// stopped; overlaps from the side or from below are not pushed apart, unlike
				// Unity's solver.
				foreach (Collider still in colliders) {
					float top = still.transform.position.y + still.size.y / 2;
					if (still.GetComponent<Rigidbody>() == null && own.Overlaps(still, 0) && before > top && body.velocity.y < 0) {
						transform.position.y = top + own.size.y / 2;
						body.velocity.y = 0;
					}
				}
				List<Collider> touching = colliders.FindAll(c => c != own && own.Overlaps(c, 0.01f));
				foreach (Collider other in touching.Except(body.touching)) {
					foreach (MonoBehaviour script in body.gameObject.components.OfType<MonoBehaviour>()) {
						Engine.Call(script, "OnCollisionEnter", new Collision { transform = other.transform });
					}
				}
				body.touching = touching;
			}
		}
	}

	public struct RaycastHit {
		public Transform transform { get; internal set; }
	}

	public class Collision {
		public Transform transform { get; internal set; }
	}

	public class Rigidbody : Component {
		public Vector3 velocity;
		internal List<Collider> touching = new List<Collider>();
	}

	/// <summary>
	/// A box of the given size, centred on its transform's position.
	/// </summary>
	public class Collider : Behaviour {
		public Vector3 size = new Vector3(1, 1, 1);

		internal bool Overlaps (Collider other, float margin) {
			Vector3 distance = transform.position - other.transform.position, reach = (size + other.size) / 2;
			return Math.Abs(distance.x) < reach.x + margin && Math.Abs(distance.y) < reach.y + margin && Math.Abs(distance.z) < reach.z + margin;
		}
	}

	/// <summary>
	/// A struct here, so that each renderer, copies too, has its own, as renderer.material gives.
	/// </summary>
	public struct Material {
		public Color color;
	}

	public class Renderer : Component {
		public Material material;
	}

	public class LineRenderer : Renderer {
		readonly Vector3[] positions = new Vector3[2];

		public void SetPosition (int index, Vector3 position) {
			positions[index] = position;
		}

		public Vector3 GetPosition (int index) {
			return positions[index];
		}
	}

	/// <summary>
	/// Plays, while a bool parameter of its controller is true, the state that the controller maps
	/// it to; the first such parameter wins, and with none true no state plays.
	/// </summary>
	public class Animator : Behaviour {
		public (string parameter, string state)[] controller = { };
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		int state;

		public void SetBool (string name, bool value) {
			bools[name] = value;
		}

		public bool GetBool (string name) {
			return bools.GetValueOrDefault(name);
		}

		public void SetFloat (string name, float value) {
			floats[name] = value;
		}

		public float GetFloat (string name) {
			return floats.GetValueOrDefault(name);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo (int layerIndex) {
			return new AnimatorStateInfo { shortNameHash = state };
		}

		public static int StringToHash (string name) {
			// Uses .NET's string hash, which differs from Unity's values and can change between
			// runs, so hashes match only within one run.
			return name.GetHashCode();
		}

		internal void Step () {
			state = controller.Where(p => GetBool(p.parameter)).Select(p => StringToHash(p.state)).FirstOrDefault();
		}
	}

	public struct AnimatorStateInfo {
		public int shortNameHash;
	}

	public class Animation : Behaviour {
		public void Play () {
			Console.WriteLine("play " + gameObject.name);
		}
	}

	/// <summary>
	/// A name only, with no sound data.
	/// </summary>
	public class AudioClip : Object {
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;

		public void Play () {
			Console.WriteLine("play " + clip.name);
		}
	}

	public static class Resources {
		public static Object Load (string path) {
			return Engine.prefabs.GetValueOrDefault(path);
		}
	}

	public class CanvasGroup : Component {
		float value = 1;

		public float alpha {
			get { return value; }
			set { this.value = Math.Clamp(value, 0, 1); }
		}
	}

	/// <summary>
	/// The player's side: the scene, the prefabs that Resources serves, and the frame.
	/// </summary>
	public static class Engine {
		public static readonly List<GameObject> scene = new List<GameObject>();
		public static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		internal static readonly List<(GameObject target, float time)> destroys = new List<(GameObject, float)>();
		static int frames;

		public static void Clear () {
			scene.Clear();
			prefabs.Clear();
			destroys.Clear();
			frames = 0;
			Time.time = 0;
		}

		/// <summary>
		/// Takes the object and its children out of the scene, to be copied only; kept under the path
		/// for Resources.Load when one is given.
		/// </summary>
		public static GameObject Prefab (GameObject original, string path = null) {
			scene.RemoveAll(Tree(original).Contains);
			if (path != null) {
				prefabs[path] = original;
			}
			return original;
		}

		public static void Frame () {
			foreach (MonoBehaviour script in All<MonoBehaviour>()) {
				if (script.enabled && !script.started) {
					script.started = true;
					Call(script, "Start");
				}
			}
			Physics.Step();
			foreach (MonoBehaviour script in All<MonoBehaviour>()) {
				if (script.enabled && script.gameObject.activeSelf) {
					Call(script, "Update");
				}
			}
			foreach (Animator animator in All<Animator>()) {
				animator.Step();
			}
			foreach (var due in destroys.FindAll(d => d.time < Time.time + Time.deltaTime / 2)) {
				destroys.Remove(due);
				scene.RemoveAll(Tree(due.target).Contains);
			}
			Time.time = ++frames * Time.deltaTime;
		}

		internal static List<T> All<T> () {
			return scene.Where(g => g.activeSelf).SelectMany(g => g.components.OfType<T>()).ToList();
		}

		internal static List<Collider> Colliders () {
			return All<Collider>().FindAll(c => c.enabled);
		}

		internal static void Call (Component target, string method, params object[] args) {
			target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
				?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
		}

		static List<GameObject> Tree (GameObject root) {
			List<GameObject> tree = new List<GameObject> { root };
			for (int i = 0; i < tree.Count; i++) {
				tree.AddRange(tree[i].transform.children.Select(c => c.gameObject));
			}
			return tree;
		}

		/// <summary>
		/// Copies the object and its children into the scene: each component anew with the original's
		/// public fields, a field that points inside the original pointing at its copy; then Awake.
		/// </summary>
		internal static GameObject Copy (GameObject original) {
			Dictionary<object, object> copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<GameObject> tree = Tree(original);
			foreach (GameObject g in tree) {
				GameObject copy = new GameObject(g.name) { tag = g.tag };
				copy.SetActive(g.activeSelf);
				copies[g] = copy;
				copies[g.transform] = copy.transform;
				foreach (Component c in g.components.Skip(1)) {
					copies[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType()));
				}
			}
			List<Component> components = tree.SelectMany(g => g.components).ToList();
			foreach (Component c in components) {
				// Only public fields are copied, and a list or array that does not point inside
				// the original is shared with the copy, unlike Unity, which also copies serialized
				// private fields and gives the copy its own lists.
				foreach (FieldInfo field in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
					object value = field.GetValue(c);
					field.SetValue(copies[c], value != null && copies.TryGetValue(value, out object copy) ? copy : value);
				}
			}
			foreach (GameObject g in tree) {
				((GameObject)copies[g]).transform.children.AddRange(g.transform.children.Select(t => (Transform)copies[t]));
			}
			foreach (Component c in components) {
				Call((Component)copies[c], "Awake");
			}
			return (GameObject)copies[original];
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : Behaviour {
		public string text;
		public Color color;
	}

	public class Image : Behaviour {
		public Color color;
	}
}
