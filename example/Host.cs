// The start: the host's part of what Unity does for the game, and no more. It makes the start scene's objects
// and scripts (in an order where those that InterfaceControl.Start relies on start first), registers the other
// scenes' loaders, runs the player loop and takes a user's commands, one a line:
//   screen                    every visible object that shows text or is a button, with its path from the root:
//                             "PATH: TEXT", "[button] PATH" or "[button] PATH: TEXT" ("[button off]" when it is
//                             not interactable), "[slider] PATH: VALUE", "[toggle] PATH: on|off". Same-named
//                             siblings are told apart as NAME#1, NAME#2...; new lines in a text are written as \n.
//                             Only what is on a canvas is seen, and not a canvas whose camera is off.
//   click NAME [n]            taps the visible object with a click handler (a Button) at that path or path end;
//                             with n the pointer is on link n of a rich text
//   type NAME TEXT            types the text into the field (a Text) at that path or path end, as the keyboard would
//   drag NAME VALUE           drags the slider at that path or path end to the value (0 to 1)
//   call Script.method [args] calls a public method of a live script, as a button wired in the scene would;
//                             args are read by the parameters' types (int, float, bool, enum, string, which may be
//                             quoted; for a GameObject or component, the name of the object)
//   wait SECONDS              runs the player loop for that much game time
//   key KEY                   holds the key (e.g. Escape, the Back key) for one frame, and lets it go the next
//   focus true|false          the app gains or loses focus (OnApplicationFocus, OnApplicationPause)
//   notify                    the player opens the first pending local notification
//   quit                      OnApplicationQuit, then the end (also at the end of input)
// After each command but screen, wait and quit one frame runs so that its effects settle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects;
using Assets.Resources.Scripts.GameObjects.InterfaceObjects;
using Assets.Resources.Scripts.GameObjects.InterfaceShortScripts;
using Assets.Resources.Scripts.GameObjects.Shop;
using Assets.Resources.Scripts.MiniQuest;
using CompleteProject;
using Resources.Scripts.Controls;
using Resources.Scripts.Controls.GoogleServices;
using Resources.Scripts.Controls.PushNotifications;
using Resources.Scripts.GameObjects.InterfaceShortScripts;
using Resources.Scripts.QuestSettings;
using Resources.Scripts.SaveLoad;
using Resources.Scripts.Server.Analytics;
using Resources.Scripts.StartQuest;
using Resources.Scripts.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example {
	public class Host {
		private readonly TextWriter output;

		public Host(TextWriter output) {
			this.output = output;
			PlayerLoop.RegisterScene("QuestScene", QuestScene);
			PlayerLoop.RegisterScene("ShopScene", ShopScene);
			PlayerLoop.RegisterScene("StartQuestScene", StartQuestScene);
			Prefabs();
			ScenarioScene();
			PlayerLoop.RunFrame();
		}

		// ---- the scenes

		private static void ScenarioScene() {
			Canvas("CanvasMain", "Main Camera");
			Add<CanvasGroup>("CanvasMain");
			Add<EventSystem>("EventSystem");
			foreach (string path in new[] {
				"BackgroundImage", "PanelChoose/ScenarioName", "PanelChoose/AutorName", "PanelChoose/TextComingSoon", "PanelChoose/ImageRight",
				"ButtonInfo", "ButtonScenarioPicker", "ImageScenarioScore/ScenarioScore", "PanelQuest/ScrollQuest",
				"PlayerIcon", "PlayerNickText", "UserIdText", "ScoreText", "MoneyText", "IncImage", "IncText", "TimerText",
				"BookmarksImage", "BookmarksText", "EyeImage", "EyesText", "ShopButton", "RecordsImage", "BackButton", "Settings",
				"PanelSettings/SliderMusicVolume", "PanelSettings/SliderSoundsVolume", "PanelSettings/ToggleShowRatingChanges",
				"PanelSettings/PanelAccount/Text", "PanelSettings/PanelAccount/Image", "ScenarioPickerPlaceholder", "ScenarioLockPanel/Panel/Text"
			})
				GameObject.Find("CanvasMain/" + path);
			Canvas("CanvasInfo", "Main Camera");

			Add<MusicControl>("MusicObjectContainer");
			const string box = "ScriptsContainer";
			Add<EasyMobileInitializer>(box);
			Add<BetaTestSettings>(box);
			Add<AnalyticsClient>(box);
			Add<MessageControl>(box);
			Add<PlayerLearning>(box);
			AnimStarter animStarter = Add<AnimStarter>(box);
			Add<FPSDisplay>(box);
			Add<GlobalLoggerControl>(box);
			Add<SleepSettingControl>(box);
			Add<GameSession>(box);
			Add<EMPurchaser>(box);
			Add<UnityAdControl>(box);
			Add<AdsControl>(box);
			Add<LocalPushNotifOpenedControl>(box);
			Add<AuthenticationControl>(box);
			Add<PanelInfo>("CanvasInfo");
			Add<ScenarioLockPanel>("CanvasMain/ScenarioLockPanel");
			Add<Timer>("CanvasMain/TimerText");
			// Loads the game in its Start; the scripts below read the loaded prefs in theirs.
			InterfaceControl ui = Add<InterfaceControl>(box);
			Wire(Add<ScriptContainerChecker>(box), "scriptContainer", box);
			Add<NewYearBonusAttacher>("CanvasMain/ButtonNewYearBonus");
			// The listeners the scene gives the buttons that the game's code or its tutorial clicks itself.
			Listen("CanvasMain/ButtonInfo", () => animStarter.showScenarioInfo(GameObject.Find("CanvasInfo").GetComponent<Animator>()));
			Listen("CanvasMain/Settings", () => animStarter.settingsClick(GameObject.Find("CanvasMain/PanelSettings").GetComponent<Animator>()));
			Listen("CanvasMain/ButtonScenarioPicker", () => animStarter.openScenarioPickerClick(GameObject.Find("CanvasMain/ScenarioPickerPlaceholder").GetComponent<Animator>()));
			Listen("CanvasMain/BackButton", ui.buttonBackClick);
			Listen("CanvasMain/BackgroundImage", ui.scenarioClick);
			Listen("CanvasMain/PanelChoose/ImageRight", () => ui.switchScenario(1));
			GameObject.Find("CanvasMain/PanelSettings/SliderMusicVolume").GetComponent<Slider>().onValueChanged.AddListener(v => ui.musicVolumeUpdated());
			GameObject.Find("CanvasMain/PanelSettings/SliderSoundsVolume").GetComponent<Slider>().onValueChanged.AddListener(v => ui.soundVolumeUpdated());
			GameObject.Find("CanvasMain/PanelSettings/ToggleShowRatingChanges").GetComponent<Toggle>().onValueChanged.AddListener(on => ui.onPlayerSwitchShowRatingUpdatesFlag());
		}

		// What the prefabs carry besides blank objects.
		private static void Prefabs() {
			// The dialog's text opens the links of its rich text.
			UnityEngine.Resources.Load<GameObject>("Prefabs/CanvasDialogBox").transform.Find("Panel/Panel/PanelText/Text").gameObject.AddComponent<TextMeshLinkHandler>();
			// The nickname panel's button saves the nick typed into its field.
			Transform nickPanel = UnityEngine.Resources.Load<GameObject>("Prefabs/PanelEnterNickName").transform;
			nickPanel.Find("Panel/Button").gameObject.AddComponent<PlayerNickSaver>().gameObj = nickPanel.Find("Panel/InputField/TextPlayerName").gameObject;
			// The toast's panel and text are the toast canvas's own, hidden with it.
			UnityEngine.Resources.Load<GameObject>("Prefabs/CanvasMessage").transform.Find("MessagePanel/MessageText");
			// The first-purchase and rate-us offers take clicks while the canvas under them is blocked.
			foreach (string offer in new[] { "Prefabs/FirstPurchaseOffer", "Prefabs/RateUs" })
				UnityEngine.Resources.Load<GameObject>(offer).AddComponent<CanvasGroup>().ignoreParentGroups = true;
		}

		private static void Listen(string path, UnityEngine.Events.UnityAction action) => GameObject.Find(path).GetComponent<Button>().onClick.AddListener(action);

		private static void QuestScene() {
			Canvas("CanvasMiniQuest", "Quest Camera");
			foreach (string path in new[] { "TextWindow/Description Text", "PrevPage", "NextPage", "ButtonsParent", "PanelItems", "ScrollbarButtons/Sliding Area/Handle", "ChangeStyleBut" })
				GameObject.Find("CanvasMiniQuest/" + path);
			Canvas("CanvasSettings", "Quest Camera");
			Add<QuestTextSizeSetting>("CanvasMiniQuest");
			MQR mqr = Add<MQR>("CanvasMiniQuest");
			Wire(mqr, "questPanel", "CanvasMiniQuest/TextWindow");
			Wire(mqr, "descriptionText", "CanvasMiniQuest/TextWindow/Description Text");
			Wire(mqr, "buttonsParent", "CanvasMiniQuest/ButtonsParent");
			Wire(mqr, "panelItems", "CanvasMiniQuest/PanelItems");
			Wire(mqr, "prevPageButton", "CanvasMiniQuest/PrevPage");
			Wire(mqr, "nextPageButton", "CanvasMiniQuest/NextPage");
			Add<QuestStyleSetting>("CanvasMiniQuest");
			Add<BackButtonClickedInQuestAttacher>("CanvasMiniQuest/ButtonBack");
			// The page buttons' listeners from the scene.
			Listen("CanvasMiniQuest/NextPage", () => mqr.switchTextPage(true));
			Listen("CanvasMiniQuest/PrevPage", () => mqr.switchTextPage(false));
		}

		private static void ShopScene() {
			Canvas("Shop", "ShopCamera");
			foreach (string path in new[] {
				"AdControl/Tab", "AdControl/Text", "AdControl/Panel/AdPanel", "InkControl/Tab", "InkControl/Text", "InkControl/Panel/InkPanel",
				"MoneyControl/Tab", "MoneyControl/Text", "MoneyControl/Panel/MoneyPanel", "ShopMoneyImage", "ShopMoneyText", "BottleProgress", "TimeProgress"
			})
				GameObject.Find("Shop/" + path);
			const string box = "ShopScriptsContainer";
			PageControl pages = Add<PageControl>(box);
			Wire(pages, "adPage", "Shop/AdControl");
			Wire(pages, "inkPage", "Shop/InkControl");
			Wire(pages, "moneyPage", "Shop/MoneyControl");
			Add<PlayerShopLearning>(box);
			Add<ShopControl>(box);
		}

		private static void StartQuestScene() {
			Canvas("StartQuestCanvas", "StartQuestCamera");
			GameObject.Find("StartQuestCanvas/TextPanel/StartingText");
			GameObject.Find("StartQuestCanvas/ButtonsParent");
			Wire(Add<StartQuestMQR>("StartQuestCanvas"), "buttonsParent", "StartQuestCanvas/ButtonsParent");
			Add<TextAnimationControl>("StartQuestCanvas/TextPanel");
		}

		private static T Add<T>(string path) where T : Component => GameObject.Find(path).AddComponent<T>();

		// A canvas drawn by the named camera.
		private static void Canvas(string name, string camera) => Add<Canvas>(name).worldCamera = GameObject.Find(camera).GetComponent<Camera>();

		// Points an Inspector field at a scene object, in place of the blank child made for it.
		private static void Wire(Component script, string field, string path) {
			FieldInfo f = script.GetType().GetField(field);
			Object.Destroy((Object)f.GetValue(script));
			f.SetValue(script, GameObject.Find(path));
		}

		// ---- the commands

		public void Run(TextReader input) {
			string line;
			while ((line = input.ReadLine()) != null)
				if (!Execute(line)) return;
			PlayerLoop.Quit();
		}

		// False once the game has ended.
		public bool Execute(string line) {
			string[] words = Words(line);
			if (words.Length == 0) return !PlayerLoop.Ended;
			string command = words[0];
			string[] args = words.Skip(1).ToArray();
			switch (command) {
				case "screen":
					foreach ((string path, GameObject go) in Visible()) {
						Button button = go.GetComponents<Button>().FirstOrDefault(b => b.enabled);
						Slider slider = go.GetComponents<Slider>().FirstOrDefault(b => b.enabled);
						Toggle toggle = go.GetComponents<Toggle>().FirstOrDefault(b => b.enabled);
						string text = Shown(go);
						if (slider is object) output.WriteLine("[slider] " + path + ": " + slider.value.ToString("0.00", CultureInfo.InvariantCulture));
						else if (toggle is object) output.WriteLine("[toggle] " + path + ": " + (toggle.isOn ? "on" : "off"));
						else if (button is object) output.WriteLine((button.IsInteractable() ? "[button] " : "[button off] ") + path + (text is null ? "" : ": " + text));
						else if (text is object) output.WriteLine(path + ": " + text);
					}
					return true;
				case "click" when args.Length == 1 || args.Length == 2 && int.TryParse(args[1], out _):
					Click(args[0], args.Length == 2 ? int.Parse(args[1]) : -1);
					break;
				case "type" when args.Length == 2:
					TypeInto(args[0], args[1]);
					break;
				case "drag" when args.Length == 2 && float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float to):
					Drag(args[0], to);
					break;
				case "call" when args.Length >= 1 && args[0].Contains('.'):
					Call(args[0], args.Skip(1).ToArray());
					break;
				case "wait" when args.Length == 1 && float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
					PlayerLoop.Run(seconds);
					return !PlayerLoop.Ended;
				case "key" when args.Length == 1 && Enum.TryParse(args[0], out KeyCode key):
					PlayerLoop.HoldKey(key);
					PlayerLoop.RunFrame();
					break;
				case "focus" when args.Length == 1 && bool.TryParse(args[0], out bool focus):
					if (focus) PlayerLoop.ApplicationPause(false);
					PlayerLoop.ApplicationFocus(focus);
					if (!focus) PlayerLoop.ApplicationPause(true);
					break;
				case "notify" when args.Length == 0:
					if (!PlayerLoop.OpenNotification()) output.WriteLine("notify: no pending notification");
					break;
				case "quit" when args.Length == 0:
					PlayerLoop.Quit();
					return false;
				default:
					output.WriteLine("unknown command: " + line.Trim());
					return true;
			}
			PlayerLoop.RunFrame();
			return !PlayerLoop.Ended;
		}

		private void Click(string name, int link) {
			GameObject go = One("click", "button", name, v => v.GetComponents<IPointerClickHandler>().Length > 0 ? new[] { v } : new GameObject[0]);
			if (go is object) PlayerLoop.Click(go, new Vector3(link, 0, 0));
		}

		private void TypeInto(string name, string text) {
			Text field = One("type", "text field", name, v => v.GetComponents<Text>());
			if (field is object) field.text = text;
		}

		private void Drag(string name, float value) {
			Slider slider = One("drag", "slider", name, v => v.GetComponents<Slider>().Where(s => s.IsInteractable()));
			if (slider is object) slider.value = value;
		}

		// The one thing of the kind at the visible path or path end; else null, and the command says why.
		private T One<T>(string command, string kind, string name, Func<GameObject, IEnumerable<T>> pick) where T : class {
			T[] found = Visible().Where(v => v.path == name || v.path.EndsWith("/" + name)).SelectMany(v => pick(v.go)).ToArray();
			if (found.Length != 1) output.WriteLine(found.Length == 0 ? command + ": no " + kind + " " + name + " on screen" : command + ": " + name + " is ambiguous");
			return found.Length == 1 ? found[0] : null;
		}

		private void Call(string target, string[] args) {
			string typeName = target.Substring(0, target.LastIndexOf('.'));
			string methodName = target.Substring(target.LastIndexOf('.') + 1);
			MonoBehaviour script = UnityEngine.Resources.FindObjectsOfTypeAll<MonoBehaviour>()
				.Where(s => s.GetType().Name == typeName || s.GetType().FullName == typeName)
				.OrderBy(s => s.gameObject.activeInHierarchy ? 0 : 1).FirstOrDefault();
			if (script is null) {
				output.WriteLine("call: no live script " + typeName);
				return;
			}
			foreach (MethodInfo method in script.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == methodName && m.GetParameters().Length == args.Length)) {
				object[] values = method.GetParameters().Select((p, i) => Read(args[i], p.ParameterType)).ToArray();
				if (values.Contains(Unreadable)) continue;
				object result = null;
				PlayerLoop.Invoke(script, () => result = method.Invoke(script, BindingFlags.DoNotWrapExceptions, null, values, null));
				if (method.ReturnType != typeof(void)) output.WriteLine(result);
				return;
			}
			output.WriteLine("call: no public method " + typeName + "." + methodName + " taking " + args.Length + " such argument(s)");
		}

		private static readonly object Unreadable = new object();

		private static object Read(string text, Type type) {
			if (type == typeof(string)) return text;
			if (type == typeof(int)) return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : Unreadable;
			if (type == typeof(float)) return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : Unreadable;
			if (type == typeof(bool)) return bool.TryParse(text, out bool b) ? b : Unreadable;
			if (type.IsEnum) return Enum.TryParse(type, text, true, out object e) ? e : Unreadable;
			if (type == typeof(GameObject)) return GameObject.Find(text);
			if (typeof(Component).IsAssignableFrom(type))
				return typeof(GameObject).GetMethod("GetComponent", Type.EmptyTypes).MakeGenericMethod(type).Invoke(GameObject.Find(text), null);
			return Unreadable;
		}

		// ---- what the screen shows

		// The active objects in order with their paths, but not those of a canvas whose camera is off.
		private static List<(string path, GameObject go)> Visible() {
			var list = new List<(string, GameObject)>();
			void walk(GameObject go, string path, bool onCanvas) {
				if (!go.activeInHierarchy || go.GetComponents<Canvas>().Any(c => c.worldCamera is object && !(c.worldCamera && c.worldCamera.enabled && c.worldCamera.gameObject.activeInHierarchy))
				    || AnimatedOff(go))
					return;
				// As in Unity, UI shows only on a canvas.
				onCanvas |= go.GetComponents<Canvas>().Length > 0;
				if (onCanvas) list.Add((path, go));
				List<GameObject> children = Children(go);
				foreach (GameObject child in children) walk(child, path + "/" + Segment(child, children), onCanvas);
			}
			List<GameObject> roots = PlayerLoop.Roots.ToList();
			foreach (GameObject root in roots) walk(root, Segment(root, roots), false);
			return list;
		}

		// Panels that the scene's animations move onto the screen while a bool is set ("!" while it is not).
		private static readonly Dictionary<string, string> animatedPanels = new Dictionary<string, string> {
			{ "CanvasInfo", "show" }, { "PanelSettings", "isOpen" }, { "ScenarioPickerPlaceholder", "isOpen" },
			{ "CanvasSettings", "isShowing" }, { "TextPanel", "!hide" }
		};

		private static bool AnimatedOff(GameObject go) {
			if (!animatedPanels.TryGetValue(go.name, out string shownBy)) return false;
			Animator animator = go.GetComponents<Animator>().FirstOrDefault();
			bool set = animator is object && animator.GetBool(shownBy.TrimStart('!'));
			return shownBy.StartsWith("!") ? set : !set;
		}

		private static List<GameObject> Children(GameObject go) => go.transform.Cast<Transform>().Select(t => t.gameObject).ToList();

		private static string Segment(GameObject go, List<GameObject> siblings) {
			List<GameObject> same = siblings.Where(s => s.name == go.name).ToList();
			return same.Count > 1 ? go.name + "#" + (same.FindIndex(s => ReferenceEquals(s, go)) + 1) : go.name;
		}

		// The text an object shows: that of an enabled, not fully transparent Text or TextMeshPro.
		private static string Shown(GameObject go) {
			foreach (Graphic g in go.GetComponents<Graphic>()) {
				string text = g is Text t ? t.text : g is TMP_Text m ? m.text : null;
				if (g.enabled && g.color.a > 0 && !string.IsNullOrEmpty(text)) return text.Replace("\r", "").Replace("\n", "\\n");
			}
			return null;
		}

		private static string[] Words(string line) =>
			Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
	}

	public static class Program {
		public static void Main() => new Host(Console.Out).Run(Console.In);
	}
}
