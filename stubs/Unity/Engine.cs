// Plain stand-in of UnityEngine's values, services and non-UI components (not the real engine): vectors,
// colours and rects are plain values; the console, player prefs, application, input and time; cameras,
// canvases, animators, audio and particles hold their values, nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero => new Vector2(0, 0);
		public static Vector2 one => new Vector2(1, 1);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y) : this(x, y, 0) { }
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
	}

	public struct Vector4 {
		public float x, y, z, w;
		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static implicit operator Color(Vector4 v) => new Color(v.x, v.y, v.z, v.w);
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b) : this(r, g, b, 1) { }
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white => new Color(1, 1, 1);
		public static Color black => new Color(0, 0, 0);
		public static Color green => new Color(0, 1, 0);
		public static Color Lerp(Color a, Color b, float t) {
			t = Math.Clamp(t, 0, 1);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}
	}

	public struct Color32 {
		public byte r, g, b, a;
		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
	}

	public struct Quaternion {
		public float x, y, z, w;
		public static Quaternion identity => new Quaternion { w = 1 };
	}

	public struct Rect {
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public float x { get; set; }
		public float y { get; set; }
		public float width { get; set; }
		public float height { get; set; }
	}

	public class RectOffset {
		public int left { get; set; }
		public int right { get; set; }
	}

	public static class Mathf {
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
	}

	public static class Random { }

	public struct LayerMask {
		private static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

		// Unity's built-in layers, then each other name asked for gets the next user layer.
		public static int NameToLayer(string layerName) {
			// A name not yet listed is appended and gets the next index, so an unknown name never
			// gives -1 here, unlike Unity, where NameToLayer returns -1 for a layer that is not
			// defined.
			if (!layers.Contains(layerName)) layers.Add(layerName);
			return layers.IndexOf(layerName);
		}
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	// The console is standard error; standard output is left to the host.
	public static class Debug {
		public static void Log(object message) => Console.Error.WriteLine(message ?? "Null");
		public static void LogError(object message) => Console.Error.WriteLine(message ?? "Null");
		public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
	}

	public static class Application {
		private static string bundleVersion;

		public static int targetFrameRate { get; set; } = -1;

		// The folder named by QUEST_DATA_DIR, by default ~/.local/share/quest-game.
		public static string persistentDataPath {
			get {
				string path = Environment.GetEnvironmentVariable("QUEST_DATA_DIR");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "quest-game");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		// The project setting bundleVersion shipped beside the build.
		public static string version => bundleVersion ??= File.ReadLines(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "ProjectSettings.asset"))
			.Select(line => line.Trim()).First(line => line.StartsWith("bundleVersion:")).Substring("bundleVersion:".Length).Trim();

		/// <summary>
		/// Writes the URL to standard output and opens nothing, unlike Unity, which opens it in the
		/// system browser.
		/// </summary>
		public static void OpenURL(string url) => Console.Out.WriteLine("OpenURL: " + url);
		public static void Quit() => PlayerLoop.Quit();
	}

	// Kept in PlayerPrefs.json of the data folder, written through on each Set.
	public static class PlayerPrefs {
		private static Dictionary<string, string> values;
		private static string loadedFrom;

		private static string file => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		private static Dictionary<string, string> prefs {
			get {
				if (loadedFrom != file) {
					loadedFrom = file;
					values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
				}
				return values;
			}
		}

		private static string get(string key, char type) => prefs.TryGetValue(key, out string v) && v[0] == type ? v.Substring(2) : null;

		private static void set(string key, char type, string value) {
			prefs[key] = type + ":" + value;
			File.WriteAllText(file, JsonSerializer.Serialize(values));
		}

		public static float GetFloat(string key, float defaultValue) => get(key, 'f') is string v ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
		public static int GetInt(string key, int defaultValue) => get(key, 'i') is string v ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
		public static string GetString(string key, string defaultValue) => get(key, 's') ?? defaultValue;
		public static void SetFloat(string key, float value) => set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture));
		public static void SetString(string key, string value) => set(key, 's', value);
	}

	public static class SystemInfo {
		// A stable id kept in the data folder.
		public static string deviceUniqueIdentifier {
			get {
				string file = Path.Combine(Application.persistentDataPath, "device_id");
				if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
				return File.ReadAllText(file).Trim();
			}
		}
	}

	public static class Screen {
		/// <summary>
		/// The size is fixed at 1080 × 1920 pixels, where Unity reports the current screen or
		/// window size.
		/// </summary>
		public static int width => 1080;
		public static int height => 1920;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public sealed class SleepTimeout {
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Time {
		public static float deltaTime => PlayerLoop.deltaTime;
		public static float fixedDeltaTime { get => PlayerLoop.fixedDeltaTime; set => PlayerLoop.fixedDeltaTime = value; }
	}

	public enum KeyCode { Escape = 27 }

	// Fed by the host (PlayerLoop.HoldKey, Click); no mouse button is held between taps.
	public static class Input {
		public static bool GetKey(KeyCode key) => PlayerLoop.keys.Contains(key);
		public static bool GetKeyDown(KeyCode key) => PlayerLoop.keys.Contains(key) && !PlayerLoop.lastKeys.Contains(key);
		public static bool GetMouseButton(int button) => false;
		public static bool anyKey => PlayerLoop.keys.Count > 0;
		public static Vector3 mousePosition => PlayerLoop.mousePosition;
	}

	/// <summary>
	/// Camera.main below picks by object name, where Unity takes the first enabled camera tagged
	/// MainCamera.
	/// </summary>
	public sealed class Camera : Behaviour {
		public int cullingMask { get; set; } = -1;

		// The camera of the active object named "Main Camera".
		public static Camera main =>
			PlayerLoop.Live().Where(go => go.name == "Main Camera" && go.activeInHierarchy).SelectMany(go => go.GetComponents<Camera>()).FirstOrDefault(c => c.enabled);
	}

	public sealed class Canvas : Behaviour {
		public Camera worldCamera { get; set; }
	}

	public sealed class CanvasGroup : Behaviour {
		public bool interactable { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	public sealed class Animator : Behaviour {
		private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;
		public void SetBool(string name, bool value) => bools[name] = value;
	}

	public sealed class AudioSource : Behaviour {
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float volume { get; set; } = 1;
		public void Play() { }
		public void Stop() { }
	}

	public sealed class ParticleSystem : Component {
		public void Play() { }
		public void Stop() { }
		public void Clear() { }
	}

	public enum FontStyle { Normal, Bold }
	public enum TextAnchor { UpperLeft }

	public class GUIStyleState {
		public Color textColor { get; set; }
	}

	public class GUIStyle {
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public TextAnchor alignment { get; set; }
		public int fontSize { get; set; }
	}

	public static class GUI {
		public static void Label(Rect position, string text, GUIStyle style) { }
	}

	public static class RectTransformUtility {
		/// <summary>
		/// Returns the rect unchanged, where Unity snaps it to the canvas's pixel grid.
		/// </summary>
		public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) => rectTransform.rect;

		/// <summary>
		/// The camera is ignored and the point is compared with position plus rect only, with no
		/// rotation or scale, unlike Unity, which maps it through the camera and the full
		/// transform; for position (500, 800) and a 100 × 100 rect, x from 450 to 550 and y from
		/// 750 to 850 count as inside.
		/// </summary>
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) {
			Vector3 p = rect.position;
			Rect r = rect.rect;
			return screenPoint.x >= p.x + r.x && screenPoint.x <= p.x + r.x + r.width && screenPoint.y >= p.y + r.y && screenPoint.y <= p.y + r.y + r.height;
		}
	}
}
