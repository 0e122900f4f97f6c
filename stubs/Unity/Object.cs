// Plain stand-in of UnityEngine's object model (not the real engine): objects, game objects, components,
// transforms, behaviours, coroutine yields and Resources. No scene or prefab files exist: what the code looks
// up by name is present and blank. The frames, scenes and the host's calls are in PlayerLoop.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game.Tests")]

namespace UnityEngine {
	public class Object {
		private string objectName;
		internal bool destroyed;

		public string name { get => GetName(); set => SetName(value); }
		internal virtual string GetName() => objectName;
		internal virtual void SetName(string value) => objectName = value;

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object x, Object y) {
			if (x is null) return y is null || y.destroyed;
			if (y is null) return x.destroyed;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
		public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
		public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			// Only a GameObject can be copied here, as the cast throws for a component, and the
			// rotation is ignored; Unity also accepts a component, copying its whole object and
			// returning the copied component, and applies the rotation.
			GameObject copy = PlayerLoop.Clone((GameObject)original);
			copy.transform.position = position;
			return copy;
		}
		public static void Destroy(Object obj) => PlayerLoop.Destroy(obj);
		public static void DontDestroyOnLoad(Object target) {
			if (target is Component c) c.gameObject.keep = true;
			else if (target is GameObject go) go.keep = true;
		}
		public static T FindObjectOfType<T>() where T : Object {
			foreach (GameObject go in PlayerLoop.Live())
				if (go.activeInHierarchy)
					foreach (Component c in go.components)
						if (c is T t && !c.destroyed) return t;
			return null;
		}
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;
		internal bool asset;
		internal bool keep;
		internal string scene;

		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool asset) {
			this.name = name;
			this.asset = asset;
			scene = PlayerLoop.currentScene;
			components.Add(new RectTransform { owner = this });
			if (!asset) PlayerLoop.roots.Add(this);
		}

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		public bool activeSelf => active;
		public bool activeInHierarchy => active && !destroyed && (transform.parent is null ? !asset : transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value) {
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy) PlayerLoop.ActivationChanged(this, !was);
		}

		public T AddComponent<T>() where T : Component => (T)PlayerLoop.Add(this, typeof(T));

		// An engine component that is missing is added blank; a game script that is missing is null.
		public T GetComponent<T>() {
			// Unity returns null for any missing component; here only types other than a concrete
			// engine component come back null.
			foreach (Component c in components)
				if (c is T t && !c.destroyed) return t;
			Type type = typeof(T);
			if (type.Assembly == typeof(GameObject).Assembly && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
				return (T)(object)PlayerLoop.Add(this, type);
			return default;
		}

		public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

		public T[] GetComponentsInChildren<T>() {
			var found = new List<T>();
			void walk(GameObject go) {
				if (!go.active) return;
				found.AddRange(go.GetComponents<T>());
				foreach (Transform child in go.transform.children) walk(child.gameObject);
			}
			walk(this);
			return found.ToArray();
		}

		/// <summary>
		/// Unity returns null when no active object matches; this stub falls back to an inactive
		/// match and else creates a blank object.
		/// </summary>
		public static GameObject Find(string name) => PlayerLoop.Find(name);
	}

	public class Component : Object {
		internal GameObject owner;

		public GameObject gameObject => owner;
		public Transform transform => owner.transform;
		public T GetComponent<T>() => owner.GetComponent<T>();
		internal override string GetName() => owner.name;
		internal override void SetName(string value) => owner.name = value;
		internal Component ShallowCopy() => (Component)MemberwiseClone();
	}

	public class Transform : Component, IEnumerable {
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 rotation;

		public Transform parent { get => parentTransform; set => SetParent(value); }
		public void SetParent(Transform parent) => PlayerLoop.SetParent(this, parent);
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
		// The child at that name or "A/B" path; made blank when missing.
		public Transform Find(string n) => PlayerLoop.FindUnder(this, n);
		public Vector3 localScale { get; set; } = Vector3.one;
		public Vector3 position { get; set; }
		public void Rotate(float xAngle, float yAngle, float zAngle) => rotation = new Vector3(rotation.x + xAngle, rotation.y + yAngle, rotation.z + zAngle);
	}

	// Plain values: nothing is laid out, a blank rect is 100 × 100.
	public sealed class RectTransform : Transform {
		public enum Axis { Horizontal, Vertical }

		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 offsetMin { get; set; }
		public Vector2 offsetMax { get; set; }
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Vector3 anchoredPosition3D { get; set; }
		/// <summary>
		/// The rect ignores anchors, offsets and pivot and is centred on zero: sizeDelta (200, 50)
		/// gives x -100, y -25, width 200, height 50, where Unity would also widen it by the anchor
		/// span.
		/// </summary>
		public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);

		public void SetSizeWithCurrentAnchors(Axis axis, float size) =>
			sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
	}

	public class Behaviour : Component {
		private bool isEnabled = true;

		public bool enabled {
			get => isEnabled;
			set {
				if (isEnabled == value) return;
				isEnabled = value;
				if (this is MonoBehaviour b && gameObject.activeInHierarchy) PlayerLoop.Call(b, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		internal readonly Type type;
		public RequireComponent(Type requiredComponent) => type = requiredComponent;
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction {
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	public class AsyncOperation : YieldInstruction {
		// Blocks in real time until the operation is done.
		internal virtual void Wait() { }
	}

	public sealed class Sprite : Object { internal Sprite() { } }
	public sealed class AudioClip : Object { internal AudioClip() { } }
	public sealed class Font : Object { internal Font() { } }

	public sealed class TextAsset : Object {
		internal TextAsset(string text) => this.text = text;
		public string text { get; }
	}

	// Prefabs, sprites, clips and fonts are blank; text assets are the real files of Resources/ beside the build.
	public static class Resources {
		private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		private static readonly Font builtinFont = new Font { name = "Arial" };
		private static string folder => Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path) => Load<GameObject>(path);

		public static T Load<T>(string path) where T : Object {
			Type type = typeof(T);
			// Any path gives a prefab, made blank once and then cached, where Unity's Load returns
			// null for a path with no asset; other types below get a new blank object on each
			// call.
			if (type == typeof(GameObject) || type == typeof(Object)) {
				if (!prefabs.TryGetValue(path, out GameObject prefab))
					prefabs[path] = prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1), true);
				return (T)(Object)prefab;
			}
			if (type == typeof(TextAsset)) {
				foreach (string ext in new[] { ".xml", ".txt", ".json", ".bytes" }) {
					string file = Path.Combine(folder, path + ext);
					if (File.Exists(file)) return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = path.Substring(path.LastIndexOf('/') + 1) };
				}
				return null;
			}
			var blank = (T)Activator.CreateInstance(type, true);
			blank.name = path;
			return blank;
		}

		// The sprites of a sliced sheet, by the names its .meta lists; none without a .meta.
		public static T[] LoadAll<T>(string path) where T : Object {
			string meta = Path.Combine(folder, path + ".png.meta");
			if (typeof(T) != typeof(Sprite) || !File.Exists(meta)) return new T[0];
			var names = new List<string>();
			int indent = -1;
			foreach (string line in File.ReadLines(meta)) {
				if (line.Trim().Length == 0) continue;
				int lead = line.Length - line.TrimStart().Length;
				if (indent < 0) {
					if (line.Trim() == "sprites:") indent = lead;
					continue;
				}
				if (lead < indent || lead == indent && !line.TrimStart().StartsWith("-")) break;
				Match m = Regex.Match(line, @"^\s*(- )?name: *(.+?)\s*$");
				if (m.Success && lead + m.Groups[1].Length == indent + 2) names.Add(m.Groups[2].Value);
			}
			return names.Select(n => (T)(Object)new Sprite { name = n }).ToArray();
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object {
			var found = new List<T>();
			if (builtinFont is T font) found.Add(font);
			foreach (GameObject go in PlayerLoop.Live()) {
				if (go is T t) found.Add(t);
				found.AddRange(go.GetComponents<T>());
			}
			return found.ToArray();
		}
	}
}
