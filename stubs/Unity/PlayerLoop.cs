// Plain stand-in of Unity's player loop and scene manager (not the real engine). The host drives it through
// the public members of PlayerLoop:
//   RegisterScene(name, loader)        the loader creates that scene's objects and scripts; it runs at the start of the
//                                      frame after SceneManager.LoadScene(name). Objects made before any load, and by
//                                      lookups of scripts of the start scene, belong to "ScenarioScene".
//   RunFrame(), Run(seconds)           frames of 1/30 s of game time: scene loads, answers of services, (at launch,
//                                      OnApplicationFocus(true)), Start,
//                                      FixedUpdate (Time.fixedDeltaTime steps), Update, coroutines, text layout, and
//                                      at the end the objects given to Destroy go. Game time is simulated; only while
//                                      a coroutine waits for a web request does the loop wait for it in real time.
//   ApplicationFocus(bool), ApplicationPause(bool), Quit()
//                                      OnApplicationFocus / OnApplicationPause / OnApplicationQuit on every live script;
//                                      Quit (also Application.Quit) ends the loop: Ended is then true, once the web
//                                      requests already started have finished (5 s at most).
//   HoldKey(key)                       held during the next frame (Input.GetKey, anyKey; GetKeyDown when it was not held
//                                      the frame before)
//   Click(target, pointer)             a tap: Input.mousePosition = pointer, then every IPointerClickHandler on target
//                                      (a Button invokes onClick when active and interactable)
//   Invoke(owner, action)              runs action as owner's scene would (objects it makes belong there; an exception
//                                      is written like Unity's console does)
//   OpenNotification()                 the player opens the first pending local notification; false when none
//   Roots                              the live root objects, in order
// An exception thrown by a callback, coroutine step or listener is written to standard error and the loop goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine {
	public static class PlayerLoop {
		internal const float FrameTime = 1f / 30;
		private const string StartScene = "ScenarioScene";
		private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static string currentScene = StartScene;
		internal static double time, fixedTime;
		internal static float deltaTime = FrameTime, fixedDeltaTime = 0.02f;
		internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), lastKeys = new HashSet<KeyCode>();
		internal static Vector3 mousePosition;

		private static long frame;
		private static readonly Dictionary<string, Action> loaders = new Dictionary<string, Action>();
		private static readonly HashSet<string> loadedScenes = new HashSet<string> { StartScene };
		private static readonly List<string> pendingLoads = new List<string>();
		private static readonly List<(Action action, string scene)> nextFrame = new List<(Action, string)>();
		private static readonly List<Object> doomed = new List<Object>();
		private static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
		private static readonly List<Routine> routines = new List<Routine>();
		private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		private static readonly HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();

		public static bool Ended { get; private set; }
		public static IReadOnlyList<GameObject> Roots => roots.ToList();

		public static void RegisterScene(string name, Action loader) => loaders[name] = loader;

		public static void Run(float seconds) {
			double end = time + seconds - 1e-6;
			while (time < end && !Ended) RunFrame();
		}

		public static void RunFrame() {
			if (Ended) return;
			frame++;
			time += FrameTime;
			keys.Clear();
			keys.UnionWith(nextKeys);
			nextKeys.Clear();
			foreach (string scene in Take(pendingLoads)) LoadNow(scene);
			foreach ((Action action, string scene) in Take(nextFrame)) InScene(scene, action);
			// At launch the application gains focus before the first Start.
			if (frame == 1) ApplicationFocus(true);
			StartScripts();
			deltaTime = fixedDeltaTime;
			while (fixedTime + fixedDeltaTime <= time + 1e-6) {
				fixedTime += fixedDeltaTime;
				foreach (MonoBehaviour b in Running()) Call(b, "FixedUpdate");
			}
			deltaTime = FrameTime;
			StartScripts();
			foreach (MonoBehaviour b in Running()) Call(b, "Update");
			foreach (Routine r in routines.ToList()) {
				if (!routines.Contains(r)) continue;
				if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy) End(r);
				else if (Ready(r)) Step(r);
			}
			foreach (MonoBehaviour b in scripts.ToList())
				if (b is TMPro.TMP_Text text && !text.destroyed) text.Layout(false);
			while (doomed.Count > 0)
				foreach (Object o in Take(doomed)) DestroyNow(o);
			lastKeys.Clear();
			lastKeys.UnionWith(keys);
			keys.Clear();
		}

		public static void ApplicationFocus(bool hasFocus) => Broadcast("OnApplicationFocus", hasFocus);
		public static void ApplicationPause(bool pauseStatus) => Broadcast("OnApplicationPause", pauseStatus);

		public static void Quit() {
			if (Ended) return;
			Broadcast("OnApplicationQuit");
			// As on a device, the web requests already started finish, and the coroutines waiting for them go on.
			DateTime limit = DateTime.UtcNow.AddSeconds(5);
			for (Routine r; DateTime.UtcNow < limit && (r = routines.FirstOrDefault(w => w.wait is AsyncOperation)) is object; Step(r))
				((AsyncOperation)r.wait).Wait();
			System.Threading.Tasks.Task.WaitAll(Networking.UnityWebRequest.started.ToArray(), Math.Max(0, (int)(limit - DateTime.UtcNow).TotalMilliseconds));
			Ended = true;
		}

		public static void HoldKey(KeyCode key) => nextKeys.Add(key);

		public static void Click(GameObject target, Vector3 pointer) {
			mousePosition = pointer;
			var data = new PointerEventData(Object.FindObjectOfType<EventSystem>());
			foreach (IPointerClickHandler handler in target.GetComponents<IPointerClickHandler>())
				Invoke(target.transform, () => handler.OnPointerClick(data));
		}

		public static void Invoke(Component owner, Action action) => InScene(owner is null ? currentScene : owner.gameObject.scene, action);

		public static bool OpenNotification() {
			bool opened = false;
			InScene(currentScene, () => opened = EasyMobile.Notifications.OpenFirst());
			return opened;
		}

		// ---- scenes and answers of services

		internal static void LoadScene(string name) => pendingLoads.Add(name);

		private static void LoadNow(string name) {
			if (!loaders.TryGetValue(name, out Action loader)) {
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return;
			}
			loadedScenes.Add(name);
			InScene(name, loader);
		}

		internal static bool UnloadScene(string name) {
			if (!loadedScenes.Remove(name)) return false;
			foreach (GameObject root in roots.ToList())
				if (root.scene == name && !root.keep) DestroyNow(root);
			return true;
		}

		internal static void NextFrame(Action action) => nextFrame.Add((action, currentScene));

		// ---- hierarchy

		internal static List<GameObject> Live() {
			var list = new List<GameObject>();
			void walk(Transform t) {
				list.Add(t.gameObject);
				foreach (Transform child in t.children) walk(child);
			}
			foreach (GameObject root in roots) walk(root.transform);
			return list;
		}

		// An active object at that name or path, else an inactive one, else a new blank one; of several, one of the
		// current scene first.
		internal static GameObject Find(string path) {
			string[] names = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
			GameObject found = Live().Where(go => Matches(go, names))
				.OrderBy(go => (go.activeInHierarchy ? 0 : 2) + (go.scene == currentScene ? 0 : 1)).FirstOrDefault();
			if (found is object) return found;
			if (names.Length == 1) return new GameObject(names[0]);
			return FindUnder(Find(names[0]).transform, string.Join("/", names.Skip(1))).gameObject;
		}

		private static bool Matches(GameObject go, string[] names) {
			Transform t = go.transform;
			for (int i = names.Length - 1; i >= 0; i--, t = t.parentTransform)
				if (t is null || t.gameObject.name != names[i]) return false;
			return true;
		}

		internal static Transform FindUnder(Transform t, string path) {
			foreach (string n in path.Split('/', StringSplitOptions.RemoveEmptyEntries)) {
				Transform next = t.children.FirstOrDefault(c => c.gameObject.name == n);
				if (next is null) {
					next = new GameObject(n).transform;
					SetParent(next, t);
				}
				t = next;
			}
			return t;
		}

		internal static void SetParent(Transform t, Transform parent) {
			if (t.parentTransform is null) roots.Remove(t.gameObject);
			else t.parentTransform.children.Remove(t);
			t.parentTransform = parent;
			if (parent is null) {
				if (!t.gameObject.asset) roots.Add(t.gameObject);
				return;
			}
			parent.children.Add(t);
			void setScene(Transform x) {
				x.gameObject.scene = parent.gameObject.scene;
				foreach (Transform child in x.children) setScene(child);
			}
			setScene(t);
		}

		// ---- components and their callbacks

		internal static Component Add(GameObject go, Type type) {
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (!go.components.Any(c => required.type.IsInstanceOfType(c) && !c.destroyed)) Add(go, required.type);
			var component = (Component)Activator.CreateInstance(type, true);
			component.owner = go;
			go.components.Add(component);
			if (type.Assembly != typeof(PlayerLoop).Assembly) FillFields(component);
			if (component is MonoBehaviour b && !InAsset(go)) {
				scripts.Add(b);
				Awake(b);
			}
			return component;
		}

		// A script of a prefab asset runs only in the copies made of it.
		private static bool InAsset(GameObject go) {
			Transform t = go.transform;
			while (t.parentTransform is object) t = t.parentTransform;
			return t.gameObject.asset;
		}

		// Inspector-wired fields of a game script: a null GameObject or engine Component field gets a blank child
		// named after the field (carrying that component).
		private static void FillFields(Component script) {
			for (Type t = script.GetType(); t.Assembly != typeof(PlayerLoop).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Declared)) {
					Type type = f.FieldType;
					bool wired = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
					bool engine = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(PlayerLoop).Assembly;
					if (!wired || !engine || f.IsNotSerialized || f.IsInitOnly || f.GetValue(script) is Object o && o) continue;
					var child = new GameObject(f.Name);
					SetParent(child.transform, script.transform);
					if (type == typeof(GameObject)) f.SetValue(script, child);
					else if (typeof(Transform).IsAssignableFrom(type)) f.SetValue(script, child.transform);
					else if (!type.IsAbstract) f.SetValue(script, Add(child, type));
				}
		}

		private static void Awake(MonoBehaviour b) {
			Call(b, "Awake");
			if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
		}

		// Unity's messages are methods of any access found by name.
		internal static void Call(MonoBehaviour b, string message, params object[] args) {
			Type type = b.GetType();
			if (!messages.TryGetValue((type, message), out MethodInfo method)) {
				for (Type t = type; method is null && t != typeof(MonoBehaviour); t = t.BaseType)
					method = t.GetMethods(Declared).FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
				messages[(type, message)] = method;
			}
			if (method is object) InScene(b.gameObject.scene, () => method.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null));
		}

		private static void InScene(string scene, Action action) {
			string saved = currentScene;
			currentScene = scene;
			try {
				action();
			} catch (Exception e) {
				Debug.LogException(e);
			} finally {
				currentScene = saved;
			}
		}

		private static void Broadcast(string message, params object[] args) {
			foreach (MonoBehaviour b in scripts.ToList())
				if (!b.destroyed && b.gameObject.activeInHierarchy) Call(b, message, args);
		}

		private static IEnumerable<MonoBehaviour> Running() =>
			scripts.ToList().Where(b => !b.destroyed && b.started && b.enabled && b.gameObject.activeInHierarchy);

		private static void StartScripts() {
			for (bool again = true; again;) {
				again = false;
				foreach (MonoBehaviour b in scripts.ToList())
					if (!b.started && !b.destroyed && b.enabled && b.gameObject.activeInHierarchy) {
						b.started = true;
						again = true;
						Call(b, "Start");
					}
			}
		}

		internal static void ActivationChanged(GameObject go, bool nowActive) {
			void walk(GameObject g) {
				if (!ReferenceEquals(g, go) && !g.active) return;
				foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList())
					if (b.enabled && !b.destroyed) Call(b, nowActive ? "OnEnable" : "OnDisable");
				foreach (Transform child in g.transform.children.ToList()) walk(child.gameObject);
			}
			walk(go);
		}

		// A deep copy named "<name>(Clone)": children, and components with their fields copied shallowly; references
		// into the copied tree point into the copy, runtime listeners are not copied.
		internal static GameObject Clone(GameObject original) {
			var map = new Dictionary<Object, Object>();
			var copied = new List<MonoBehaviour>();
			GameObject copy(GameObject source, Transform parent) {
				var go = new GameObject(parent is null ? source.name + "(Clone)" : source.name) { active = source.active };
				map[source] = go;
				map[source.transform] = go.transform;
				var from = (RectTransform)source.transform;
				var to = (RectTransform)go.transform;
				to.localScale = from.localScale;
				to.position = from.position;
				to.rotation = from.rotation;
				to.anchorMin = from.anchorMin;
				to.anchorMax = from.anchorMax;
				to.offsetMin = from.offsetMin;
				to.offsetMax = from.offsetMax;
				to.sizeDelta = from.sizeDelta;
				to.anchoredPosition3D = from.anchoredPosition3D;
				if (parent is object) SetParent(go.transform, parent);
				foreach (Component c in source.components.Skip(1).Where(c => !c.destroyed)) {
					Component d = c.ShallowCopy();
					d.owner = go;
					go.components.Add(d);
					map[c] = d;
					if (d is MonoBehaviour b) {
						b.started = false;
						scripts.Add(b);
						copied.Add(b);
					}
				}
				foreach (Transform child in source.transform.children.ToList()) copy(child.gameObject, go.transform);
				return go;
			}
			GameObject result = copy(original, null);
			foreach (Component d in map.Values.OfType<Component>().Where(v => !(v is Transform)))
				for (Type t = d.GetType(); t != typeof(Component); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(Declared)) {
						object value = f.GetValue(d);
						if (value is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(d, mapped);
						else if (value is UnityEventBase) f.SetValue(d, Activator.CreateInstance(value.GetType(), true));
					}
			foreach (MonoBehaviour b in copied) Awake(b);
			return result;
		}

		internal static void Destroy(Object obj) {
			if (obj is null || obj.destroyed || doomed.Contains(obj)) return;
			doomed.Add(obj);
		}

		private static void DestroyNow(Object obj) {
			if (obj is null || obj.destroyed) return;
			if (obj is GameObject go) {
				foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.Skip(1).ToList()) DestroyNow(c);
				go.destroyed = true;
				go.transform.destroyed = true;
				if (go.transform.parentTransform is null) roots.Remove(go);
				else go.transform.parentTransform.children.Remove(go.transform);
			} else if (obj is Component c) {
				if (c is Transform) return;
				if (c is MonoBehaviour b) {
					if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnDisable");
					Call(b, "OnDestroy");
					scripts.Remove(b);
				}
				c.destroyed = true;
				c.owner.components.Remove(c);
			} else {
				obj.destroyed = true;
			}
		}

		// ---- coroutines

		private sealed class Routine {
			internal MonoBehaviour owner;
			internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
			internal readonly Coroutine handle = new Coroutine();
			internal object wait;
			internal double until;
			internal long frame;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			var r = new Routine { owner = owner };
			r.stack.Push(routine);
			routines.Add(r);
			Step(r);
			return r.handle;
		}

		private static bool Ready(Routine r) {
			if (r.frame == frame) return false;
			switch (r.wait) {
				case WaitForSeconds _: return time >= r.until - 1e-6;
				case AsyncOperation operation:
					operation.Wait();
					return true;
				case Coroutine other: return other.done;
				default: return true;
			}
		}

		private static void Step(Routine r) {
			string saved = currentScene;
			currentScene = r.owner.gameObject.scene;
			r.frame = frame;
			try {
				while (r.stack.Count > 0) {
					IEnumerator top = r.stack.Peek();
					if (!top.MoveNext()) {
						r.stack.Pop();
						continue;
					}
					if (top.Current is IEnumerator nested) {
						r.stack.Push(nested);
						continue;
					}
					r.wait = top.Current;
					if (r.wait is WaitForSeconds w) r.until = time + w.seconds;
					return;
				}
			} catch (Exception e) {
				Debug.LogException(e);
			} finally {
				currentScene = saved;
			}
			End(r);
		}

		private static void End(Routine r) {
			r.handle.done = true;
			routines.Remove(r);
		}

		private static List<T> Take<T>(List<T> list) {
			List<T> taken = list.ToList();
			list.Clear();
			return taken;
		}
	}
}

namespace UnityEngine.SceneManagement {
	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager {
		public static void LoadScene(string sceneName, LoadSceneMode mode) => PlayerLoop.LoadScene(sceneName);
		public static bool UnloadScene(string sceneName) => PlayerLoop.UnloadScene(sceneName);
	}
}
