// Stand-in of the Unity engine (namespace UnityEngine), not Unity itself: the members that the
// scripts call, and PlayerLoop.Frame, the frame that the host (example/) runs. Its world only
// moves things: rotations are kept but turn nothing, colliders are boxes centred on their objects,
// cameras are orthographic and look along +z.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}
	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
	}
	// Holds the Euler angles as they are set.
	public struct Quaternion { public Vector3 eulerAngles; }
	public struct Color { public float a; }
	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}
	// A ray runs along +z from its origin.
	public struct Ray { public Vector3 origin; }
	public struct RaycastHit { public Collider collider; }
	public class Collision { }
	public enum KeyCode { Escape }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch {
		public int fingerId;
		public TouchPhase phase;
		public Vector2 position;
	}

	public class Object {
		public string name;
		// Takes effect at the end of the frame.
		public static void Destroy(Object obj) { PlayerLoop.destroyed.Add((GameObject)obj); }
		public static void DestroyObject(Object obj) { Destroy(obj); }
		public static Object Instantiate(Object original) { return ((GameObject)original).Clone(null); }
		internal Object Copy() { return (Object)MemberwiseClone(); }
	}

	public class GameObject : Object {
		// Every object there is: the scene's, and the prefabs', which lie outside it.
		public static List<GameObject> all = new List<GameObject>();
		public string tag = "Untagged";
		public int layer;
		public bool activeSelf = true, prefab;
		public Transform transform;
		List<Component> components = new List<Component>();

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			all.Add(this);
		}
		public bool activeInHierarchy {
			get { return activeSelf && (transform.parent == null ? !prefab : transform.parent.gameObject.activeInHierarchy); }
		}
		public Camera camera { get { return GetComponent<Camera>(); } }
		public void SetActive(bool value) { activeSelf = value; }
		public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			return c;
		}
		// Calls the named method, with the value if it takes one, on each component that has it.
		public void SendMessage(string methodName, object value = null) {
			// A component without the method is skipped silently, unlike Unity, whose SendMessage
			// by default logs an error when nothing receives it.
			foreach (Component c in components.ToArray()) PlayerLoop.Call(c, methodName, value);
		}
		public static GameObject Find(string name) { return Active().FirstOrDefault(g => g.name == name); }
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Active().Where(g => g.tag == tag).ToArray(); }
		public static IEnumerable<GameObject> Active() { return all.Where(g => g.activeInHierarchy).ToArray(); }
		public static T[] ActiveComponents<T>() where T : Component { return Active().SelectMany(g => g.components.OfType<T>()).ToArray(); }

		// Copies this object, its components with their field values and its children into the scene.
		internal GameObject Clone(Transform parent) {
			GameObject g = (GameObject)Copy();
			g.prefab = false;
			// Components are copied field by field, so an array or list field still refers to the
			// prefab's own, unlike Unity, which copies serialized arrays and lists.
			g.components = components.Select(c => c.Copy()).Cast<Component>().ToList();
			foreach (Component c in g.components) {
				c.gameObject = g;
				if (c is MonoBehaviour b) b.started = false;
			}
			g.transform = g.GetComponent<Transform>();
			g.transform.children = new List<Transform>();
			g.transform.parent = null;
			if (parent != null) g.transform.SetParent(parent);
			all.Add(g);
			foreach (Transform child in transform.children) child.gameObject.Clone(g.transform);
			return g;
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public Renderer renderer { get { return gameObject.GetComponent<Renderer>(); } }
		public AudioSource audio { get { return gameObject.GetComponent<AudioSource>(); } }
		public Camera camera { get { return gameObject.camera; } }
	}
	public class Transform : Component {
		public Vector3 localPosition;
		public Quaternion localRotation;
		public Transform parent;
		public List<Transform> children = new List<Transform>();
		public Vector3 position { get { return parent == null ? localPosition : parent.position + localPosition; } }
		// Keeps the local position.
		public void SetParent(Transform p) {
			parent = p;
			p.children.Add(this);
		}
	}
	public class MonoBehaviour : Component {
		internal bool started;
		// Runs the coroutine through at once; a WWW that it yields has finished already.
		public void StartCoroutine(IEnumerator routine) {
			// Unity would instead resume the routine after each yield, in later frames.
			while (routine.MoveNext()) { }
		}
	}
	public class Camera : Component {
		public float orthographicSize = 5;
		public Ray ScreenPointToRay(Vector3 p) {
			float k = 2 * orthographicSize / Screen.height;
			return new Ray { origin = transform.position + new Vector3((p.x - Screen.width / 2f) * k, (p.y - Screen.height / 2f) * k, 0) };
		}
	}
	public class Collider : Component {
		public Vector3 size = new Vector3(1, 1, 1);
		internal bool Touches(Collider o) {
			Vector3 p = transform.position, q = o.transform.position;
			return Math.Abs(p.x - q.x) * 2 < size.x + o.size.x && Math.Abs(p.y - q.y) * 2 < size.y + o.size.y && Math.Abs(p.z - q.z) * 2 < size.z + o.size.z;
		}
	}
	public class Physics {
		// The nearest active collider on the mask's layers whose box the ray passes through.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask) {
			hitInfo = new RaycastHit();
			foreach (Collider c in GameObject.ActiveComponents<Collider>()) {
				Vector3 p = c.transform.position;
				float d = p.z - ray.origin.z;
				if ((layerMask >> c.gameObject.layer & 1) == 1 && Math.Abs(p.x - ray.origin.x) * 2 <= c.size.x && Math.Abs(p.y - ray.origin.y) * 2 <= c.size.y && d >= 0 && d < distance) {
					distance = d;
					hitInfo.collider = c;
				}
			}
			return hitInfo.collider != null;
		}
	}
	public class Texture : Object { }
	public class AudioClip : Object { }
	public class Material { public Texture mainTexture; }
	public class Renderer : Component { public Material material = new Material(); }
	public class AudioSource : Component {
		public AudioClip clip;
		public bool isPlaying;
		/// <summary>
		/// isPlaying stays true until Stop, unlike Unity, where it turns false once the clip has
		/// played through.
		/// </summary>
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class Time { public static float deltaTime; }
	public class Random {
		static System.Random random = new System.Random();
		public static float RandomRange(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
	}
	public class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
	}
	public class Application {
		public static int targetFrameRate;
		public static bool isPlaying = true;
		public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
		public static void Quit() { isPlaying = false; }
	}
	// A landscape phone.
	public class Screen { public static int width = 800, height = 480, sleepTimeout; }
	public class SleepTimeout { public const int NeverSleep = -1; }
	// The host sets the touches and the key of the frame.
	public class Input {
		public static Touch[] touches = new Touch[0];
		public static KeyCode? keyDown;
		public static int touchCount { get { return touches.Length; } }
		public static bool GetKeyDown(KeyCode key) { return keyDown == key; }
	}

	public class GUIStyle { }
	// What is drawn in a frame is listed in drawn; a Button reads the touches that begin in the frame.
	public class GUI {
		public delegate void WindowFunction(int id);
		public static List<string> drawn = new List<string>();
		// What the phone's keyboard hands to the next TextField.
		public static string keyboard;
		static float left, top;

		public static void Label(Rect position, string text, GUIStyle style) { drawn.Add("label \"" + text + "\""); }
		public static string TextField(Rect position, string text, GUIStyle style) {
			if (keyboard != null) {
				text = keyboard;
				keyboard = null;
			}
			drawn.Add("field \"" + text + "\"");
			return text;
		}
		public static bool Button(Rect position, string text, GUIStyle style) {
			float x = left + position.x, y = top + position.y;
			drawn.Add("button \"" + text + "\" at " + (x + position.width / 2) + " " + (Screen.height - y - position.height / 2));
			return Input.touches.Any(t => t.phase == TouchPhase.Began && t.position.x >= x && t.position.x < x + position.width
				&& Screen.height - t.position.y >= y && Screen.height - t.position.y < y + position.height);
		}
		/// <summary>
		/// Does nothing here; in Unity it lets the user drag the window.
		/// </summary>
		public static void DragWindow(Rect position) { }
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) {
			left = clientRect.x;
			top = clientRect.y;
			func(id);
			left = top = 0;
			return clientRect;
		}
	}

	public class WWWForm {
		List<string> fields = new List<string>();
		public void AddField(string fieldName, string value) { fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value)); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); } }
	}
	// Posts the form and waits for the answer.
	public class WWW {
		static HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		public string error, text;
		public WWW(string url, byte[] postData) {
			ByteArrayContent content = new ByteArrayContent(postData);
			content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
			try {
				// Blocks until the answer or the ten-second timeout, unlike Unity's WWW, which
				// loads in the background and reports isDone.
				HttpResponseMessage answer = client.PostAsync(url, content).Result;
				text = answer.Content.ReadAsStringAsync().Result;
				if (!answer.IsSuccessStatusCode) error = (int)answer.StatusCode + " " + answer.ReasonPhrase;
			} catch (Exception e) {
				error = e.GetBaseException().Message;
			}
		}
	}

	// The engine's frame: Start once before a behaviour's first Update, Update, OnCollisionEnter
	// for colliders that begin to touch, OnGUI, then the frame's Destroy calls.
	public class PlayerLoop {
		internal static List<GameObject> destroyed = new List<GameObject>();
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		public static void Frame(float deltaTime) {
			Time.deltaTime = deltaTime;
			foreach (MonoBehaviour b in GameObject.ActiveComponents<MonoBehaviour>()) {
				if (!b.started) {
					b.started = true;
					Call(b, "Start");
				}
			}
			foreach (MonoBehaviour b in GameObject.ActiveComponents<MonoBehaviour>()) {
				if (b.started) Call(b, "Update");
			}
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			Collider[] cs = GameObject.ActiveComponents<Collider>();
			for (int i = 0; i < cs.Length; i++) {
				for (int j = i + 1; j < cs.Length; j++) {
					if (!cs[i].Touches(cs[j])) continue;
					now.Add((cs[i], cs[j]));
					if (touching.Contains((cs[i], cs[j]))) continue;
					// Sent to both objects for any two overlapping boxes, with no Rigidbody
					// needed, unlike Unity, which needs a Rigidbody on one of them.
					cs[i].gameObject.SendMessage("OnCollisionEnter", new Collision());
					cs[j].gameObject.SendMessage("OnCollisionEnter", new Collision());
				}
			}
			touching = now;
			GUI.drawn.Clear();
			foreach (MonoBehaviour b in GameObject.ActiveComponents<MonoBehaviour>()) Call(b, "OnGUI");
			foreach (GameObject g in destroyed) Remove(g);
			destroyed.Clear();
		}
		internal static void Call(Component c, string method, object value = null) {
			MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m != null) m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { value }, null);
		}
		static void Remove(GameObject g) {
			GameObject.all.Remove(g);
			if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
			foreach (Transform child in g.transform.children.ToArray()) Remove(child.gameObject);
		}
	}
}
