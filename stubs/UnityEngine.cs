// Stand-in for the Unity engine core (UnityEngine, UnityEngine.Events). Unity itself is not rebuilt: this is a
// plain engine for these scripts alone: an object tree, messages called by name, coroutines, Invoke, simulated
// time, scene loading through the host, PlayerPrefs kept in a file and Resources read from a folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public class UnityEvent
	{
		internal List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { listeners.Add(call); }

		public void Invoke()
		{
			foreach (UnityAction call in listeners.ToList())
				call();
		}
	}
}

namespace UnityEngine
{
	public class HideInInspector : Attribute { }

	public class SpaceAttribute : Attribute
	{
		public SpaceAttribute(float height) { }
	}

	public class Object
	{
		string objectName;
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		internal virtual bool IsGone { get { return destroyed; } }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.IsGone;
			bool bNull = (object)b == null || b.IsGone;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !(o == null); }

		/// <summary>
		/// Equals compares references only, while Unity's Equals, like ==, counts a destroyed
		/// object as null.
		/// </summary>
		public override bool Equals(object other) { return ReferenceEquals(this, other); }

		public override int GetHashCode() { return base.GetHashCode(); }

		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static Object Instantiate(Object original)
		{
			return Instantiate(original, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			// Only GameObjects and components can be copied here; Unity also clones other objects,
			// such as a ScriptableObject.
			GameObject source = original as GameObject ?? (original as Component).gameObject;
			GameObject copy = EngineLoop.Clone(source, parent);
			if (original is GameObject)
				return copy as T;
			return copy.components[source.components.IndexOf(original as Component)] as T;
		}

		public static void Destroy(Object obj)
		{
			if (obj != null)
				EngineLoop.toDestroy.Add(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component).gameObject;
			// Marks the root of whatever tree the object is in; Unity acts only on root objects
			// and gives a warning for a child.
			go.transform.root.gameObject.keepOnLoad = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in EngineLoop.AllObjects())
				if (go.activeInHierarchy)
					foreach (Component c in go.components)
						if (type.IsInstanceOfType(c) && !c.destroyed)
							return c;
			return null;
		}

		internal Object CloneObject() { return (Object)MemberwiseClone(); }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
	}

	public sealed class Sprite : Object { }

	public class Texture2D : Object { }

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; private set; }
	}

	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public override string name { get { return owner.name; } set { owner.name = value; } }

		internal override bool IsGone { get { return destroyed || owner == null || owner.destroyed; } }

		public T GetComponent<T>() { return owner.GetComponent<T>(); }

		internal virtual void OnCloned() { }
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value)
					return;
				isEnabled = value;
				if (owner.activeInHierarchy && this is MonoBehaviour && awoken)
					EngineLoop.Send((MonoBehaviour)this, value ? "OnEnable" : "OnDisable");
			}
		}

		internal bool awoken;
		internal bool started;
	}

	public class MonoBehaviour : Behaviour
	{
		internal List<Routine> routines = new List<Routine>();

		internal override void OnCloned() { routines = new List<Routine>(); awoken = false; started = false; }

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.Log("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Routine r = new Routine { stack = new Stack<IEnumerator>() };
			r.stack.Push(routine);
			routines.Add(r);
			r.Step(this);
			return new Coroutine();
		}

		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = EngineLoop.FindMethod(GetType(), methodName, 0);
			return StartCoroutine((IEnumerator)m.Invoke(this, null));
		}

		public void StopAllCoroutines() { routines.Clear(); }

		public void Invoke(string methodName, float time)
		{
			EngineLoop.invokes.Add(new EngineLoop.PendingInvoke { target = this, method = methodName, due = Time.time + time });
		}

		public void CancelInvoke(string methodName)
		{
			EngineLoop.invokes.RemoveAll(i => i.target == (object)this && i.method == methodName);
		}
	}

	public sealed class Coroutine { }

	internal class Routine
	{
		internal Stack<IEnumerator> stack;
		internal float resumeAt;

		internal void Step(MonoBehaviour owner)
		{
			while (stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				if (!top.MoveNext())
				{
					stack.Pop();
					continue;
				}
				object value = top.Current;
				if (value is IEnumerator nested)
				{
					stack.Push(nested);
					continue;
				}
				if (value is WaitForSeconds wait)
					resumeAt = Time.time + wait.seconds;
				else
					resumeAt = Time.time + 0.0001f;
				return;
			}
			owner.routines.Remove(this);
		}
	}

	public sealed class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool selfActive = true;
		internal bool keepOnLoad;

		public GameObject(string name)
		{
			this.name = name;
			// Every object gets a RectTransform here, where Unity gives a plain Transform to
			// objects outside a UI.
			RectTransform t = new RectTransform();
			t.owner = this;
			components.Add(t);
			EngineLoop.roots.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public bool activeSelf { get { return selfActive; } }
		public bool activeInHierarchy { get { return selfActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T found && !c.destroyed)
					return found;
			return default(T);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			c.owner = this;
			components.Add(c);
			if (activeInHierarchy && !EngineLoop.building)
				EngineLoop.Wake(this, false);
			return c;
		}

		public void SetActive(bool value)
		{
			if (selfActive == value)
				return;
			bool was = activeInHierarchy;
			selfActive = value;
			EngineLoop.ActivationChanged(this, was);
		}

		public static GameObject Find(string name)
		{
			// Matches the name only; Unity's Find also takes a path with slashes.
			return EngineLoop.AllObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
		}

		/// <summary>
		/// A missing receiver is no error here, unlike Unity's default, which logs one; a string
		/// value is also converted to the parameter type by Send, which Unity does not do.
		/// </summary>
		public void SendMessage(string methodName, object value = null)
		{
			foreach (Component c in components.ToList())
				if (c is MonoBehaviour)
					EngineLoop.Send((MonoBehaviour)c, methodName, value == null ? null : new object[] { value });
		}
	}

	public class Transform : Component
	{
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;

		public Vector3 position
		{
			// Positions just add up, without scale or rotation, unlike Unity.
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		public Transform parent { get { return parentTransform; } set { SetParent(value); } }

		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index) { return children[index]; }

		/// <summary>
		/// The local position is kept, so the world position moves, unlike Unity's SetParent, which
		/// by default keeps the world position.
		/// </summary>
		public void SetParent(Transform newParent)
		{
			bool was = gameObject.activeInHierarchy;
			if (parentTransform != null)
				parentTransform.children.Remove(this);
			else
				EngineLoop.roots.Remove(gameObject);
			parentTransform = newParent;
			if (newParent != null)
				newParent.children.Add(this);
			else
				EngineLoop.roots.Add(gameObject);
			EngineLoop.ActivationChanged(gameObject, was);
		}

		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string part in path.Split('/'))
			{
				current = current.children.FirstOrDefault(c => c.name == part);
				if (current == null)
					return null;
			}
			return current;
		}

		public int GetSiblingIndex() { return parentTransform == null ? EngineLoop.roots.IndexOf(gameObject) : parentTransform.children.IndexOf(this); }

		public void SetSiblingIndex(int index)
		{
			// Root objects keep their order here; Unity would reorder them in the scene.
			if (parentTransform == null)
				return;
			parentTransform.children.Remove(this);
			parentTransform.children.Insert(Math.Max(0, Math.Min(index, parentTransform.children.Count)), this);
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }

		internal override void OnCloned() { children = new List<Transform>(); parentTransform = null; }
	}

	public sealed class RectTransform : Transform
	{
		public Vector3 anchoredPosition3D { get; set; }
		public Vector2 anchoredPosition
		{
			get { return new Vector2(anchoredPosition3D.x, anchoredPosition3D.y); }
			set { anchoredPosition3D = new Vector3(value.x, value.y, anchoredPosition3D.z); }
		}
		public Vector2 offsetMin { get; set; }
		public Vector2 offsetMax { get; set; }
	}

	public sealed class Camera : Behaviour
	{
		/// <summary>
		/// Any active camera, where Unity takes the first enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main { get { return Object.FindObjectOfType(typeof(Camera)) as Camera; } }
	}

	public sealed class SpriteRenderer : Component
	{
		public Sprite sprite { get; set; }
	}

	/// <summary>Records the state played on each layer and the parameters; there are no clips here.</summary>
	public class Animator : Behaviour
	{
		Dictionary<int, string> states = new Dictionary<int, string>();
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		Dictionary<int, float> weights = new Dictionary<int, float>();

		internal override void OnCloned()
		{
			states = new Dictionary<int, string>(states);
			parameters = new Dictionary<string, object>(parameters);
			weights = new Dictionary<int, float>(weights);
		}

		/// <summary>
		/// normalizedTime is ignored; only the state name for each layer is kept.
		/// </summary>
		public void Play(string stateName, int layer, float normalizedTime)
		{
			states[layer] = stateName;
			EngineLoop.RaiseStatePlayed(this, stateName, layer);
		}

		/// <summary>
		/// Plays at once on layer 0 and ignores the duration, where Unity blends over it.
		/// </summary>
		public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(stateName, 0, 0); }

		/// <summary>Evaluates the animator at once; with no clips the recorded state already is the result.</summary>
		public void Update(float deltaTime) { }

		public string GetState(int layer) { string s; return states.TryGetValue(layer, out s) ? s : null; }

		public void SetInteger(string name, int value) { parameters[name] = value; EngineLoop.RaiseParameterSet(this, name); }
		public int GetInteger(string name) { object v; return parameters.TryGetValue(name, out v) ? (int)v : 0; }
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && (bool)v; }
		public void SetLayerWeight(int layerIndex, float weight) { weights[layerIndex] = weight; }
		public float GetLayerWeight(int layerIndex) { float w; return weights.TryGetValue(layerIndex, out w) ? w : 0; }
	}

	/// <summary>No sound device here: a source only knows whether it plays.</summary>
	public sealed class AudioSource : Behaviour
	{
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }

		public void Play()
		{
			// A source reports playing only when it loops, as there is no clip length; in Unity a
			// one-shot plays until its clip ends.
			isPlaying = loop;
			EngineLoop.RaiseSoundPlayed(this);
		}

		public void Stop() { isPlaying = false; }
	}

	/// <summary>No renderer here: a particle system only knows whether it plays.</summary>
	public sealed class ParticleSystem : Component
	{
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }

		public void Play()
		{
			// As with AudioSource, only a looping system reports playing.
			isPlaying = loop;
			EngineLoop.RaiseParticlePlayed(this);
		}

		public void Stop() { isPlaying = false; }
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero { get { return new Vector2(0, 0); } }
		public override string ToString() { return "(" + x + ", " + y + ")"; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
	}

	public static class Mathf
	{
		public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }
		public static float Abs(float f) { return Math.Abs(f); }
		public static float Lerp(float a, float b, float t) { t = t < 0 ? 0 : t > 1 ? 1 : t; return a + (b - a) * t; }
	}

	public static class Random
	{
		static System.Random generator = new System.Random();
		public static int Range(int min, int max) { return generator.Next(min, max); }
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
	}

	public static class Debug
	{
		static StreamWriter log;

		public static void Log(object message)
		{
			// Messages go only to Player.log under persistentDataPath.
			if (log == null)
			{
				Directory.CreateDirectory(Application.persistentDataPath);
				log = new StreamWriter(Path.Combine(Application.persistentDataPath, "Player.log"), true) { AutoFlush = true };
			}
			log.WriteLine(message);
		}
	}

	public static class Application
	{
		/// <summary>The folder of saved data: the PERSISTENT_DATA_PATH setting, else "persistent" beside the program.</summary>
		public static string persistentDataPath
		{
			get { return Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Path.Combine(AppContext.BaseDirectory, "persistent"); }
		}

		/// <summary>
		/// Nothing is opened: the address is logged and handed to the host's UrlOpened event.
		/// </summary>
		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
			EngineLoop.RaiseUrlOpened(url);
		}

		public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
	}

	/// <summary>In memory, written to a plain file in persistentDataPath by Save and read back at first use.</summary>
	public static class PlayerPrefs
	{
		/// <summary>
		/// Changes stay in memory until Save; Unity also writes them when the application quits.
		/// </summary>
		static Dictionary<string, string> values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, string>();
					if (File.Exists(FilePath))
						foreach (string line in File.ReadAllLines(FilePath))
						{
							int tab = line.IndexOf('\t');
							values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
						}
				}
				return values;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }

		static string Unescape(string s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					char n = s[++i];
					b.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n);
				}
				else
					b.Append(s[i]);
			}
			return b.ToString();
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		/// <summary>
		/// Values are stored as text, so reading an int from a string that parses gives that
		/// number; Unity returns the default when the key holds another type.
		/// </summary>
		public static int GetInt(string key, int defaultValue) { int v; return Values.ContainsKey(key) && int.TryParse(Values[key], out v) ? v : defaultValue; }
		public static string GetString(string key) { return GetString(key, string.Empty); }
		public static string GetString(string key, string defaultValue) { return Values.ContainsKey(key) ? Values[key] : defaultValue; }
		public static void SetInt(string key, int value) { Values[key] = value.ToString(); }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static void DeleteKey(string key) { Values.Remove(key); }

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(FilePath, Values.Select(p => Escape(p.Key) + "\t" + Escape(p.Value)));
		}
	}

	/// <summary>Reads the Resources folder beside the program (or the RESOURCES_PATH setting): .xml/.txt as TextAsset, .png as a blank Sprite.</summary>
	public static class Resources
	{
		static string Folder { get { return Environment.GetEnvironmentVariable("RESOURCES_PATH") ?? Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path)
		{
			string file = Path.Combine(Folder, path);
			string assetName = Path.GetFileName(path);
			foreach (string ext in new[] { ".xml", ".txt" })
				if (File.Exists(file + ext))
					return new TextAsset(File.ReadAllText(file + ext)) { name = assetName };
			if (File.Exists(file + ".png"))
				return new Sprite { name = assetName };
			return null;
		}
	}

	/// <summary>Fetches a file:// address; other addresses fail, as nothing else is reached here.</summary>
	public sealed class WWW
	{
		public WWW(string url)
		{
			Uri uri;
			if (Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile && File.Exists(uri.LocalPath))
				bytes = File.ReadAllBytes(uri.LocalPath);
			else
				error = "Cannot fetch " + url;
		}

		public byte[] bytes { get; private set; }
		public string error { get; private set; }
	}

	/// <summary>
	/// The host's entry to the engine: runs frames on simulated time, builds scenes through the host's builder,
	/// sends the messages that only an OS or a renderer would, and tells the host what was played.
	/// </summary>
	public static class EngineLoop
	{
		internal class PendingInvoke { internal MonoBehaviour target; internal string method; internal float due; }

		internal static List<GameObject> roots = new List<GameObject>();
		internal static List<Object> toDestroy = new List<Object>();
		internal static List<PendingInvoke> invokes = new List<PendingInvoke>();
		internal static List<KeyValuePair<float, Action>> later = new List<KeyValuePair<float, Action>>();
		internal static bool building;
		static string pendingScene;
		static bool inFrame;
		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		/// <summary>Builds the named scene's objects; returns false for an unknown scene.</summary>
		public static Func<string, bool> SceneBuilder;
		public static event Action<Animator, string, int> StatePlayed;
		public static event Action<Animator, string> ParameterSet;
		public static event Action<AudioSource> SoundPlayed;
		public static event Action<ParticleSystem> ParticlePlayed;
		public static event Action<string> UrlOpened;

		internal static void RaiseStatePlayed(Animator a, string s, int l) { if (StatePlayed != null) StatePlayed(a, s, l); }
		internal static void RaiseParameterSet(Animator a, string p) { if (ParameterSet != null) ParameterSet(a, p); }
		internal static void RaiseSoundPlayed(AudioSource s) { if (SoundPlayed != null) SoundPlayed(s); }
		internal static void RaiseParticlePlayed(ParticleSystem p) { if (ParticlePlayed != null) ParticlePlayed(p); }
		internal static void RaiseUrlOpened(string u) { if (UrlOpened != null) UrlOpened(u); }

		public static IEnumerable<GameObject> Roots { get { return roots.ToList(); } }

		internal static IEnumerable<GameObject> AllObjects()
		{
			foreach (GameObject root in roots.ToList())
				foreach (GameObject go in Subtree(root))
					yield return go;
		}

		static IEnumerable<GameObject> Subtree(GameObject go)
		{
			yield return go;
			foreach (Transform child in go.transform.children.ToList())
				foreach (GameObject g in Subtree(child.gameObject))
					yield return g;
		}

		/// <summary>Runs an action on a later frame (used by the ad service stand-in).</summary>
		internal static void Later(float delay, Action action) { later.Add(new KeyValuePair<float, Action>(Time.time + delay, action)); }

		/// <summary>True while a coroutine runs or an Invoke or a later answer falls due within the given seconds.</summary>
		public static bool Busy(float within)
		{
			return AllObjects().Any(g => g.components.OfType<MonoBehaviour>().Any(m => m.routines.Count > 0))
				|| invokes.Any(i => i.due <= Time.time + within) || later.Count > 0 || pendingScene != null;
		}

		internal static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			string key = type.FullName + "." + name + "/" + argCount;
			MethodInfo m;
			if (!methods.TryGetValue(key, out m))
			{
				for (Type t = type; t != null && m == null; t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount);
				methods[key] = m;
			}
			return m;
		}

		/// <summary>Calls a message by name, private ones too, as the engine does.</summary>
		public static void Send(MonoBehaviour target, string message, object[] args = null)
		{
			MethodInfo m = FindMethod(target.GetType(), message, args == null ? 0 : args.Length);
			if (m == null || target.IsGone)
				return;
			ParameterInfo[] parameters = m.GetParameters();
			for (int i = 0; i < parameters.Length; i++)
				if (args[i] is string text && parameters[i].ParameterType != typeof(string))
					args[i] = Convert.ChangeType(text, parameters[i].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
			try
			{
				m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.Log("Exception in " + target.GetType().Name + "." + message + ": " + e.InnerException);
				throw e.InnerException;
			}
		}

		/// <summary>Sends a message to every active, enabled behaviour (OnApplicationPause, OnGUI).</summary>
		public static void Broadcast(string message, params object[] args)
		{
			foreach (GameObject go in AllObjects().ToList())
				if (go.activeInHierarchy)
					foreach (MonoBehaviour m in go.components.OfType<MonoBehaviour>().ToList())
						if (m.enabled)
							Send(m, message, args.Length == 0 ? null : args);
		}

		internal static void Wake(GameObject go, bool subtree)
		{
			foreach (GameObject g in subtree ? Subtree(go).ToList() : new List<GameObject> { go })
			{
				if (!g.activeInHierarchy)
					continue;
				foreach (MonoBehaviour m in g.components.OfType<MonoBehaviour>().ToList())
				{
					if (!m.awoken)
					{
						m.awoken = true;
						Send(m, "Awake");
					}
					if (m.enabled && g.activeInHierarchy)
						Send(m, "OnEnable");
				}
			}
		}

		internal static void ActivationChanged(GameObject go, bool was)
		{
			bool now = go.activeInHierarchy;
			if (was == now || building)
				return;
			if (now)
				Wake(go, true);
			else
				foreach (GameObject g in Subtree(go).ToList())
					foreach (MonoBehaviour m in g.components.OfType<MonoBehaviour>().ToList())
					{
						m.routines.Clear();
						if (m.enabled && m.awoken && (g == go || g.selfActive))
							Send(m, "OnDisable");
					}
		}

		internal static GameObject Clone(GameObject source, Transform parent)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			bool wasBuilding = building;
			building = true;
			GameObject copy = CopyTree(source, map);
			copy.name = source.name + "(Clone)";
			foreach (Object o in map.Values)
				if (o is Component c)
					for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
						foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						{
							Object value = f.GetValue(c) as Object;
							if (f.Name != "owner" && (object)value != null && map.ContainsKey(value))
								f.SetValue(c, map[value]);
						}
			if (parent != null)
				copy.transform.SetParent(parent);
			building = wasBuilding;
			if (!building && copy.activeInHierarchy)
				Wake(copy, true);
			return copy;
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name);
			copy.selfActive = source.selfActive;
			copy.components.Clear();
			map[source] = copy;
			foreach (Component c in source.components)
			{
				Component cc = (Component)c.CloneObject();
				cc.owner = copy;
				cc.OnCloned();
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject childCopy = CopyTree(child.gameObject, map);
				EngineLoop.roots.Remove(childCopy);
				childCopy.transform.parentTransform = copy.transform;
				copy.transform.children.Add(childCopy.transform);
			}
			return copy;
		}

		/// <summary>Has the host build the scene, destroys the old one but its DontDestroyOnLoad roots, wakes the new one and raises sceneLoaded; an unknown scene is an error in the log.</summary>
		public static void LoadScene(string name)
		{
			if (inFrame)
			{
				pendingScene = name;
				return;
			}
			List<GameObject> before = roots.ToList();
			building = true;
			bool known;
			try
			{
				known = SceneBuilder != null && SceneBuilder(name);
			}
			finally
			{
				building = false;
			}
			if (!known)
			{
				Debug.Log("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			foreach (GameObject root in before)
				if (!root.keepOnLoad)
					DestroyNow(root);
			invokes.RemoveAll(i => i.target.IsGone);
			foreach (GameObject root in roots.ToList())
				if (!before.Contains(root))
					Wake(root, true);
			SceneManagement.SceneManager.RaiseSceneLoaded(name);
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
				return;
			if (obj is GameObject go)
			{
				List<GameObject> tree = Subtree(go).ToList();
				if (go.activeInHierarchy)
					foreach (GameObject g in tree)
						foreach (MonoBehaviour m in g.components.OfType<MonoBehaviour>().ToList())
							if (m.enabled && m.awoken && g.activeInHierarchy)
								Send(m, "OnDisable");
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.components.ToList())
					{
						if (c is MonoBehaviour m)
						{
							if (m.awoken)
								Send(m, "OnDestroy");
							m.routines.Clear();
						}
						c.destroyed = true;
					}
					g.destroyed = true;
				}
				if (go.transform.parentTransform != null)
					go.transform.parentTransform.children.Remove(go.transform);
				roots.Remove(go);
			}
			else if (obj is Component c)
			{
				if (c is MonoBehaviour m && m.awoken)
					Send(m, "OnDestroy");
				c.destroyed = true;
				c.owner.components.Remove(c);
			}
			else
				obj.destroyed = true;
		}

		/// <summary>One frame: Start, Update, due Invokes and coroutines, then end-of-frame destroys and a pending scene load.</summary>
		public static void Frame(float deltaTime)
		{
			inFrame = true;
			try
			{
				Time.deltaTime = deltaTime;
				Time.time += deltaTime;
				List<MonoBehaviour> live = AllObjects().Where(g => g.activeInHierarchy)
					.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
				foreach (MonoBehaviour m in live)
					if (!m.started && m.enabled && m.awoken && !m.IsGone && m.gameObject.activeInHierarchy)
					{
						m.started = true;
						Send(m, "Start");
					}
				foreach (MonoBehaviour m in live)
					if (m.started && m.enabled && !m.IsGone && m.gameObject.activeInHierarchy)
						Send(m, "Update");
				foreach (PendingInvoke i in invokes.Where(i => i.due <= Time.time).OrderBy(i => i.due).ToList())
				{
					invokes.Remove(i);
					Send(i.target, i.method);
				}
				foreach (KeyValuePair<float, Action> l in later.Where(l => l.Key <= Time.time).ToList())
				{
					later.Remove(l);
					l.Value();
				}
				foreach (MonoBehaviour m in AllObjects().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
					foreach (Routine r in m.routines.ToList())
						if (r.resumeAt <= Time.time && !m.IsGone && m.routines.Contains(r))
							r.Step(m);
				foreach (Object o in toDestroy.ToList())
					DestroyNow(o);
				toDestroy.Clear();
			}
			finally
			{
				inFrame = false;
			}
			if (pendingScene != null)
			{
				string scene = pendingScene;
				pendingScene = null;
				LoadScene(scene);
			}
		}
	}
}
