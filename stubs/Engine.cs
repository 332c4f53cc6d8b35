// Stand-in for the game engine's player loop, scenes, time, input and screen. The host registers
// scenes, loads one and calls Frame(); what a player would see or hear is printed through Log.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		public static float step = 0.02f;
		public static List<string> lines = new List<string>();
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<GameObject> toDestroy = new List<GameObject>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		internal static int activeScene = -1;
		internal static int sceneToLoad = -1;
		static HashSet<Tuple<Collider, Collider>> touching = new HashSet<Tuple<Collider, Collider>>();
		static Dictionary<string, string> shown = new Dictionary<string, string>();
		internal static Dictionary<string, string> drawn = new Dictionary<string, string>();
		internal static MonoBehaviour drawing;

		public static void Reset()
		{
			objects.Clear();
			toDestroy.Clear();
			coroutines.Clear();
			scenes.Clear();
			touching.Clear();
			shown.Clear();
			lines.Clear();
			Input.axes.Clear();
			activeScene = -1;
			sceneToLoad = -1;
			Time.time = 0;
			Time.timeScale = 1;
			Random.source = new System.Random(1);
		}

		public static void AddScene(string name, Action build)
		{
			scenes.Add(new KeyValuePair<string, Action>(name, build));
		}

		public static void Log(string message)
		{
			string line = string.Format("[{0:0.00}] {1}", Time.time, message);
			lines.Add(line);
			Console.WriteLine(line);
		}

		// Takes an object out of the scene, as an asset that Instantiate copies.
		public static GameObject Prefab(GameObject go)
		{
			objects.Remove(go);
			foreach (Transform child in go.transform.children)
			{
				Prefab(child.gameObject);
			}
			return go;
		}

		internal static IEnumerable<GameObject> Active()
		{
			return objects.Where(g => g.activeInHierarchy).ToList();
		}

		static IEnumerable<T> Running<T>() where T : Component
		{
			return Active().SelectMany(g => g.components).OfType<T>().Where(c => (c as Behaviour)?.enabled ?? (c as Collider)?.enabled ?? true).ToList();
		}

		internal static GameObject Copy(GameObject original, Transform parent)
		{
			GameObject copy = new GameObject(original.name);
			copy.tag = original.tag;
			copy.layer = original.layer;
			copy.activeSelf = original.activeSelf;
			copy.transform.parent = parent;
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localRotation = original.transform.localRotation;
			foreach (Component c in original.components.Where(c => !(c is Transform)))
			{
				Component clone = c.Clone();
				clone.gameObject = copy;
				copy.components.Add(clone);
			}
			foreach (Transform child in original.transform.children)
			{
				Copy(child.gameObject, copy.transform);
			}
			return copy;
		}

		public static void Wake()
		{
			foreach (MonoBehaviour b in Active().SelectMany(g => g.components).OfType<MonoBehaviour>().ToList())
			{
				if (!b.awoken)
				{
					b.awoken = true;
					Send(b, "Awake");
				}
			}
		}

		static void Send(Component target, string message, params object[] args)
		{
			MethodInfo m = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m == null)
			{
				return;
			}
			try
			{
				m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				Error(e.InnerException, target, message);
			}
		}

		static void Error(Exception e, Component target, string where)
		{
			Log("error: " + e.GetType().Name + ": " + e.Message + " (" + target.name + "." + where + ")");
		}

		internal static void Step(Coroutine co)
		{
			try
			{
				if (!co.routine.MoveNext())
				{
					coroutines.Remove(co);
					return;
				}
			}
			catch (Exception e)
			{
				coroutines.Remove(co);
				Error(e, co.owner, "coroutine");
				return;
			}
			// Any yield other than WaitForSeconds resumes on the next frame; Unity also waits
			// until a yielded Coroutine finishes.
			WaitForSeconds wait = co.routine.Current as WaitForSeconds;
			co.resumeAt = Time.time + (wait == null ? 0 : wait.seconds);
			if (!coroutines.Contains(co))
			{
				coroutines.Add(co);
			}
		}

		/// <summary>
		/// Each call is one frame of a fixed step seconds, scaled by timeScale, not measured time.
		/// Only Awake, Start, Update, OnGUI, OnTriggerEnter and OnTriggerExit are sent; Unity also
		/// sends FixedUpdate, LateUpdate, OnTriggerStay, OnEnable, OnDisable and OnDestroy.
		/// </summary>
		public static void Frame()
		{
			Time.deltaTime = step * Time.timeScale;
			Time.time += Time.deltaTime;
			Wake();
			foreach (MonoBehaviour b in Running<MonoBehaviour>().Where(b => !b.started))
			{
				b.started = true;
				Send(b, "Start");
			}
			foreach (MonoBehaviour b in Running<MonoBehaviour>().Where(b => b.started))
			{
				Send(b, "Update");
			}
			foreach (Component c in Running<Component>())
			{
				c.Tick();
			}
			// Triggers are checked after Update here; Unity handles them in its physics step,
			// before Update.
			Triggers();
			foreach (Coroutine co in coroutines.ToList())
			{
				if (co.owner.gameObject.destroyed || !co.owner.gameObject.activeInHierarchy)
				{
					coroutines.Remove(co);
				}
				else if (Time.time >= co.resumeAt)
				{
					Step(co);
				}
			}
			drawn.Clear();
			// OnGUI is sent once per frame here; Unity sends it once per GUI event, several times
			// a frame.
			foreach (MonoBehaviour b in Running<MonoBehaviour>())
			{
				drawing = b;
				Send(b, "OnGUI");
			}
			Show(drawn, "shows");
			Show(Running<UI.Text>().ToDictionary(t => t.name, t => t.text), "text");
			EndFrame();
		}

		// Prints what became visible or changed since the last frame.
		static void Show(Dictionary<string, string> now, string what)
		{
			foreach (KeyValuePair<string, string> item in now)
			{
				string before;
				if (!shown.TryGetValue(what + item.Key, out before) || before != item.Value)
				{
					Log(item.Key.Split('#')[0] + " " + what + " \"" + item.Value + "\"");
				}
				shown[what + item.Key] = item.Value;
			}
			foreach (string key in shown.Keys.Where(k => k.StartsWith(what) && !now.ContainsKey(k.Substring(what.Length))).ToList())
			{
				if (what == "text")
				{
					Log(key.Substring(what.Length) + " hidden");
				}
				shown.Remove(key);
			}
		}

		/// <summary>
		/// No Rigidbody is needed for trigger messages here, unlike Unity.
		/// </summary>
		static void Triggers()
		{
			List<Collider> colliders = Running<Collider>().ToList();
			HashSet<Tuple<Collider, Collider>> now = new HashSet<Tuple<Collider, Collider>>();
			foreach (Collider a in colliders.Where(c => c.isTrigger))
			{
				foreach (Collider b in colliders.Where(c => c.gameObject != a.gameObject && a.Overlaps(c)))
				{
					now.Add(Tuple.Create(a, b));
				}
			}
			foreach (Tuple<Collider, Collider> pair in now.Where(p => !touching.Contains(p)))
			{
				Tell(pair, "OnTriggerEnter");
			}
			foreach (Tuple<Collider, Collider> pair in touching.Where(p => !now.Contains(p)))
			{
				Tell(pair, "OnTriggerExit");
			}
			touching = now;
		}

		static void Tell(Tuple<Collider, Collider> pair, string message)
		{
			// Disabled behaviours get no trigger message here; Unity sends trigger messages to
			// disabled MonoBehaviours as well.
			foreach (MonoBehaviour b in pair.Item1.gameObject.components.OfType<MonoBehaviour>().Where(b => b.enabled).ToList())
			{
				Send(b, message, pair.Item2);
			}
			foreach (MonoBehaviour b in pair.Item2.gameObject.components.OfType<MonoBehaviour>().Where(b => b.enabled).ToList())
			{
				Send(b, message, pair.Item1);
			}
		}

		static void EndFrame()
		{
			foreach (GameObject go in toDestroy)
			{
				Remove(go);
			}
			toDestroy.Clear();
			if (sceneToLoad >= 0)
			{
				foreach (GameObject go in objects.Where(g => g.transform.parent == null && !g.keep).ToList())
				{
					Remove(go);
				}
				activeScene = sceneToLoad;
				sceneToLoad = -1;
				touching.Clear();
				Log("scene \"" + scenes[activeScene].Key + "\" loaded");
				scenes[activeScene].Value();
				Wake();
			}
		}

		static void Remove(GameObject go)
		{
			go.destroyed = true;
			objects.Remove(go);
			foreach (Transform child in go.transform.children.ToList())
			{
				Remove(child.gameObject);
			}
			if (go.transform.parent != null)
			{
				go.transform.parent.children.Remove(go.transform);
			}
		}
	}

	public static class Time
	{
		public static float deltaTime;
		public static float timeScale = 1;
		public static float time;
	}

	public static class Input
	{
		public static Dictionary<string, float> axes = new Dictionary<string, float>();
		public static Vector3 mousePosition;

		/// <summary>
		/// An axis that was never set gives 0 here; Unity throws ArgumentException for an axis that
		/// is not set up.
		/// </summary>
		public static float GetAxisRaw(string axisName)
		{
			float value;
			return axes.TryGetValue(axisName, out value) ? value : 0;
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 800 by 600; Unity reports the real screen size.
		/// </summary>
		public static int width = 800;
		public static int height = 600;
	}

	public static class QualitySettings
	{
		public static int level;

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			level = index;
			Engine.Log("quality level " + index);
		}
	}

	public static class Resources
	{
		// Missing art: a blank placeholder named by its path.
		public static Object Load(string path)
		{
			return new Shader { name = path };
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;
		public int buildIndex;
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene()
		{
			return new Scene { name = Engine.scenes[Engine.activeScene].Key, buildIndex = Engine.activeScene };
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.scenes.Count)
			{
				throw new ArgumentException("Scene with build index " + sceneBuildIndex + " couldn't be loaded");
			}
			Engine.sceneToLoad = sceneBuildIndex;
		}

		public static void LoadScene(string sceneName)
		{
			int index = Engine.scenes.FindIndex(s => s.Key == sceneName);
			if (index < 0)
			{
				throw new ArgumentException("Scene '" + sceneName + "' couldn't be loaded");
			}
			Engine.sceneToLoad = index;
		}
	}
}
