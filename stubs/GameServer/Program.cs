// A plain stand-in of the game's analytics server (not the real one).
// It answers what the game's client (AnalyticsClient) asks under ServerSettings.SERVER_URL:
//   GET  /api/v1/register/{guid}?app_version=X  -> user id (1, 2, 3... in order of first registration) as plain text
//   GET  /api/v1/id/{guid}                      -> user id of a registered guid, 404 for an unknown one
//   POST /api/v1/event/{guid}/batch             -> form-encoded {"events":[{...},...]}; kept in memory and printed
// Usage: GameServer [PORT]  (default 8080). Listens on http://127.0.0.1:PORT/ until stopped.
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

		public static void Main(string[] args) {
			int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("listening on http://127.0.0.1:" + port);
			while (true) {
				HttpListenerContext context = listener.GetContext();
				try {
					handle(context);
				} catch (Exception e) {
					Console.WriteLine("error: " + e.Message);
					context.Response.Abort();
				}
			}
		}

		private static void handle(HttpListenerContext context) {
			HttpListenerRequest request = context.Request;
			string[] parts = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
			int status = 404;
			string body = "not found";
			bool api = parts.Length >= 4 && parts[0] == "api" && parts[1] == "v1";
			if (api && request.HttpMethod == "GET" && parts.Length == 4 && parts[2] == "register") {
				if (!userIds.TryGetValue(parts[3], out int id)) {
					userIds[parts[3]] = id = userIds.Count + 1;
				}
				status = 200;
				body = id.ToString();
			} else if (api && request.HttpMethod == "GET" && parts.Length == 4 && parts[2] == "id") {
				if (userIds.TryGetValue(parts[3], out int id)) {
					status = 200;
					body = id.ToString();
				}
			} else if (api && request.HttpMethod == "POST" && parts.Length == 5 && parts[2] == "event" && parts[4] == "batch") {
				string raw = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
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
						ev.TryGetValue("event_name", out string name);
						Console.WriteLine("event " + guid + " " + name + " " + string.Join(" ", ev.Where(p => p.Key != "event_name").Select(p => p.Key + "=" + p.Value)));
					}
					status = 200;
					body = "ok";
				}
			}
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			context.Response.StatusCode = status;
			context.Response.ContentType = "text/plain; charset=utf-8";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
			Console.WriteLine(request.HttpMethod + " " + request.RawUrl + " -> " + status);
		}

		// {"events":[{"k":"v",...},...]} -> the events (field name -> value as text); null when it is not that.
		private static List<Dictionary<string, string>> parseBatch(string json) {
			try {
				using JsonDocument doc = JsonDocument.Parse(json);
				return doc.RootElement.GetProperty("events").EnumerateArray()
					.Select(item => item.EnumerateObject().ToDictionary(p => p.Name,
						p => p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText()))
					.ToList();
			} catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is KeyNotFoundException) {
				return null;
			}
		}
	}
}
