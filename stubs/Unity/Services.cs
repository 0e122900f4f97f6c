// Plain stand-in of the services the game calls (not the real SDKs): Unity Ads (a shown ad is reported
// Finished), UnityEngine.Purchasing's product data, UnityEngine.SocialPlatforms' user, and EasyMobile: the
// runtime, in-app purchasing over a fixed catalog (every purchase answers unpaid, nothing is owned; only a test's
// own call completes one), game services with a local player and saves as files under
// <persistentDataPath>/SavedGames/, and local notifications kept until the host opens one. Answers come at the
// next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.Advertisements {
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions {
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement {
		/// <summary>
		/// Initialize has an empty body in this stub and ignores both arguments, whereas Unity Ads
		/// starts its SDK with the given game id.
		/// </summary>
		public static void Initialize(string gameId, bool testMode) { }

		public static void Show(string placementId, ShowOptions showOptions) {
			Action<ShowResult> callback = showOptions?.resultCallback;
			if (callback is object) PlayerLoop.NextFrame(() => callback(ShowResult.Finished));
		}
	}
}

namespace UnityEngine.Purchasing {
	public class ProductMetadata {
		public ProductMetadata(string title, string description, string currencyCode, decimal localizedPrice) {
			localizedTitle = title;
			localizedDescription = description;
			isoCurrencyCode = currencyCode;
			this.localizedPrice = localizedPrice;
		}

		public string localizedTitle { get; }
		public string localizedDescription { get; }
		public string isoCurrencyCode { get; }
		public decimal localizedPrice { get; }
	}
}

namespace UnityEngine.SocialPlatforms {
	public interface IUserProfile {
		string userName { get; }
	}

	public interface ILocalUser : IUserProfile { }
}

namespace EasyMobile {
	public static class RuntimeManager {
		private static bool initialized;
		public static void Init() => initialized = true;
		public static bool IsInitialized() => initialized;
	}

	public class IAPProduct {
		internal IAPProduct(string name, ProductMetadata metadata) {
			Name = name;
			this.metadata = metadata;
		}

		internal readonly ProductMetadata metadata;
		public string Name { get; }
	}

	public static class InAppPurchasing {
		private static readonly IAPProduct[] catalog = {
			product("money1", "100 эссенций", "Немного эссенции для начала", 75),
			product("money2", "300 эссенций", "Эссенция для покупок в магазине", 179),
			product("money3", "550 эссенций", "Запас эссенции", 299),
			product("money4", "1200 эссенций", "Большой запас эссенции", 599),
			product("money5", "2500 эссенций", "Сундук эссенции", 1090),
			product("money6", "5000 эссенций", "Сокровищница эссенции", 1990),
			product("code_award_1", "25 эссенций", "Награда за промокод", 15),
			product("code_award_2", "50 эссенций", "Награда за промокод", 29)
		};

		private static IAPProduct product(string name, string title, string description, decimal price) =>
			new IAPProduct(name, new ProductMetadata(title, description, "RUB", price));

		private static IAPProduct find(string name) => catalog.FirstOrDefault(p => p.Name == name);

		public static event Action<IAPProduct> PurchaseCompleted;
		public static event Action<IAPProduct> PurchaseFailed;

		public static bool IsInitialized() => true;
		public static IAPProduct[] GetAllIAPProducts() => catalog.ToArray();
		public static ProductMetadata GetProductLocalizedData(string productName) => find(productName)?.metadata;
		public static bool IsProductOwned(string productName) => false;

		// Every purchase answers unpaid.
		public static void Purchase(string productName) {
			IAPProduct p = find(productName);
			PlayerLoop.NextFrame(() => PurchaseFailed?.Invoke(p));
		}

		// Only a test's own call may make a purchase complete.
		internal static void CompletePurchaseForTest(string productName) => PurchaseCompleted?.Invoke(find(productName));
	}

	public static class GameServices {
		private sealed class LocalPlayer : ILocalUser {
			/// <summary>
			/// The local player's name here is the operating system account name, not the name from
			/// a platform player profile as in EasyMobile.
			/// </summary>
			public string userName => Environment.UserName;
		}

		private static readonly LocalPlayer player = new LocalPlayer();
		private static bool signedIn;

		public static event Action UserLoginSucceeded;
#pragma warning disable CS0067 // a local player always signs in
		public static event Action UserLoginFailed;
#pragma warning restore CS0067

		public static ILocalUser LocalUser => player;
		public static bool IsInitialized() => signedIn;

		public static void Init() => PlayerLoop.NextFrame(() => {
			signedIn = true;
			UserLoginSucceeded?.Invoke();
		});

		public static void SignOut() => signedIn = false;

		public static class SavedGames {
			private static string path(SavedGame savedGame) => Path.Combine(Application.persistentDataPath, "SavedGames", savedGame.name);

			public static void OpenWithAutomaticConflictResolution(string name, Action<SavedGame, string> callback) {
				bool open = signedIn;
				PlayerLoop.NextFrame(() => {
					if (open) callback(new SavedGame(name), null);
					else callback(null, "AuthenticationError: the user is not signed in");
				});
			}

			public static void ReadSavedGameData(SavedGame savedGame, Action<SavedGame, byte[], string> callback) {
				byte[] data = File.Exists(path(savedGame)) ? File.ReadAllBytes(path(savedGame)) : new byte[0];
				PlayerLoop.NextFrame(() => callback(savedGame, data, null));
			}

			public static void WriteSavedGameData(SavedGame savedGame, byte[] data, Action<SavedGame, string> callback) {
				Directory.CreateDirectory(Path.GetDirectoryName(path(savedGame)));
				File.WriteAllBytes(path(savedGame), data);
				PlayerLoop.NextFrame(() => callback(savedGame, null));
			}

			public static void DeleteSavedGame(SavedGame savedGame) => File.Delete(path(savedGame));
		}
	}

	public class SavedGame {
		internal readonly string name;
		internal SavedGame(string name) => this.name = name;
		/// <summary>
		/// IsOpen is fixed at true here, even for a saved game that was never opened, whereas
		/// EasyMobile reports whether the saved game is actually open.
		/// </summary>
		public bool IsOpen => true;
	}

	public class NotificationContent {
		public string title;
		public string subtitle;
		public string body;
		public string largeIcon;
		public Dictionary<string, object> userInfo;
	}

	public class LocalNotification {
		internal LocalNotification(NotificationContent content) => this.content = content;
		public NotificationContent content { get; }
		/// <summary>
		/// actionId is always empty and isAppInForeground always true in this stub, whereas
		/// EasyMobile reports the action the user chose and whether the app was in the foreground.
		/// </summary>
		public string actionId => string.Empty;
		public bool isAppInForeground => true;
	}

	public static class Notifications {
		private static readonly List<(TimeSpan delay, NotificationContent content)> pending = new List<(TimeSpan, NotificationContent)>();
		private static int lastId;

		public static event Action<LocalNotification> LocalNotificationOpened;

		public static string ScheduleLocalNotification(TimeSpan delay, NotificationContent content) {
			pending.Add((delay, content));
			return (++lastId).ToString();
		}

		public static void CancelAllPendingLocalNotifications() => pending.Clear();

		// The pending notification due first (of equal ones the first scheduled) is delivered and opened.
		internal static bool OpenFirst() {
			if (pending.Count == 0) return false;
			var first = pending.OrderBy(p => p.delay).First();
			pending.Remove(first);
			LocalNotificationOpened?.Invoke(new LocalNotification(first.content));
			return true;
		}
	}
}

namespace EasyMobile.Internal {
	public static class ColorExt {
		// "RRGGBBAA", upper-case hex.
		public static string ToRGBAHexString(this Color color) {
			static string hex(float v) => ((int)Math.Round(Math.Clamp(v, 0, 1) * 255)).ToString("X2");
			return hex(color.r) + hex(color.g) + hex(color.b) + hex(color.a);
		}
	}
}
