// A plain stand-in of the game's analytics server (not the real one).
// It answers what the game's client (AnalyticsClient) asks under ServerSettings.SERVER_URL:
//   GET  /api/v1/register/{guid}?app_version=X  -> user id (1, 2, 3... in order of first registration) as plain text
//   GET  /api/v1/id/{guid}                      -> user id of a registered guid, 404 for an unknown one
//   POST /api/v1/event/{guid}/batch             -> form-encoded {"events":[{...},...]}; kept in memory and printed
// Usage: GameServer [PORT]  (or env GAME_SERVER_PORT; default 8080). Listens on http://127.0.0.1:PORT/ until Ctrl+C.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;

namespace GameServer {
	public static class Program {
		private static readonly Dictionary<string, int> userIds = new Dictionary<string, int>();
		private static readonly Dictionary<string, List<Dictionary<string, string>>> events = new Dictionary<string, List<Dictionary<string, string>>>();

		public static int Main(string[] args) {
			string portText = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
			int port = 8080;
			if (!string.IsNullOrEmpty(portText) && (!int.TryParse(portText, out port) || port < 1 || port > 65535)) {
				Console.Error.WriteLine("bad port: " + portText + " (usage: GameServer [PORT], or env GAME_SERVER_PORT; default 8080)");
				return 2;
			}
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			try {
				listener.Start();
			} catch (HttpListenerException e) {
				Console.Error.WriteLine("cannot listen on 127.0.0.1:" + port + ": " + e.Message);
				return 1;
			}
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; listener.Stop(); };
			Console.WriteLine("listening on http://127.0.0.1:" + port);
			while (listener.IsListening) {
				HttpListenerContext context;
				try {
					context = listener.GetContext();
				} catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) {
					break;
				}
				try {
					handle(context);
				} catch (Exception e) {
					Console.WriteLine("error: " + e.Message);
					try { context.Response.Abort(); } catch (Exception) { }
				}
			}
			listener.Close();
			return 0;
		}

		private static void handle(HttpListenerContext context) {
			HttpListenerRequest request = context.Request;
			string rawUrl = request.RawUrl ?? "/";
			string[] parts = rawUrl.Split('?')[0].Split('/', StringSplitOptions.RemoveEmptyEntries)
				.Select(Uri.UnescapeDataString).ToArray();
			int status = 404;
			string body = "not found";
			bool api = parts.Length >= 3 && parts[0] == "api" && parts[1] == "v1";
			if (api && request.HttpMethod == "GET" && parts.Length == 4 && parts[2] == "register") {
				if (!userIds.TryGetValue(parts[3], out int id)) {
					id = userIds.Count + 1;
					userIds[parts[3]] = id;
				}
				status = 200;
				body = id.ToString();
			} else if (api && request.HttpMethod == "GET" && parts.Length == 4 && parts[2] == "id") {
				if (userIds.TryGetValue(parts[3], out int id)) {
					status = 200;
					body = id.ToString();
				}
			} else if (api && request.HttpMethod == "POST" && parts.Length == 5 && parts[2] == "event" && parts[4] == "batch") {
				string raw;
				using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) {
					raw = reader.ReadToEnd();
				}
				List<Dictionary<string, string>> batch = parseBatch(WebUtility.UrlDecode(raw));
				if (batch == null) {
					status = 400;
					body = "bad events json";
				} else {
					string guid = parts[3];
					if (!events.TryGetValue(guid, out List<Dictionary<string, string>> list)) {
						events[guid] = list = new List<Dictionary<string, string>>();
					}
					list.AddRange(batch);
					foreach (Dictionary<string, string> ev in batch) {
						string name = ev.TryGetValue("event_name", out string n) ? n : "(no event_name)";
						string fields = string.Join(" ", ev.Where(p => p.Key != "event_name").Select(p => p.Key + "=" + p.Value));
						Console.WriteLine("event " + guid + " " + name + (fields.Length > 0 ? " " + fields : ""));
					}
					status = 200;
					body = "ok";
				}
			}
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			context.Response.StatusCode = status;
			context.Response.ContentType = "text/plain; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
			Console.WriteLine(request.HttpMethod + " " + rawUrl + " -> " + status);
		}

		// {"events":[{"k":"v",...},...]} -> list of events (field name -> value as text); null when it is not that.
		private static List<Dictionary<string, string>> parseBatch(string json) {
			try {
				using (JsonDocument doc = JsonDocument.Parse(json)) {
					if (doc.RootElement.ValueKind != JsonValueKind.Object
						|| !doc.RootElement.TryGetProperty("events", out JsonElement array)
						|| array.ValueKind != JsonValueKind.Array) {
						return null;
					}
					var batch = new List<Dictionary<string, string>>();
					foreach (JsonElement item in array.EnumerateArray()) {
						if (item.ValueKind != JsonValueKind.Object) {
							return null;
						}
						var ev = new Dictionary<string, string>();
						foreach (JsonProperty p in item.EnumerateObject()) {
							ev[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
						}
						batch.Add(ev);
					}
					return batch;
				}
			} catch (JsonException) {
				return null;
			}
		}
	}
}
