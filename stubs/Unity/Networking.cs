// Plain stand-in of UnityEngine.Networking (not the real engine): UnityWebRequest does real HTTP with HttpClient
// (10 s timeout). Post(url, string) sends the string URL-encoded as application/x-www-form-urlencoded, as Unity
// does. A coroutine that yields the request resumes when it is done; the player loop waits for it in real time.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking {
	public class DownloadHandler {
		internal byte[] data = new byte[0];
		public string text => Encoding.UTF8.GetString(data);
	}

	public class UnityWebRequest : IDisposable {
		/// <summary>
		/// Every request times out after 10 s here, while Unity's timeout defaults to 0, which
		/// waits without limit.
		/// </summary>
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		private readonly HttpMethod method;
		private readonly string url;
		private byte[] body;
		private Task task;
		internal static readonly List<Task> started = new List<Task>();

		private UnityWebRequest(HttpMethod method, string url) {
			this.method = method;
			this.url = url;
		}

		public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError => responseCode >= 400;

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(HttpMethod.Get, uri);
		public static UnityWebRequest Post(string uri, string postData) =>
			new UnityWebRequest(HttpMethod.Post, uri) { body = Encoding.UTF8.GetBytes(WebUtility.UrlEncode(postData)) };

		public void Dispose() { }

		public UnityWebRequestAsyncOperation SendWebRequest() {
			// A second call reuses the first task and sends nothing more, where Unity throws an
			// InvalidOperationException for a request already sent.
			if (task is null) started.Add(task = Task.Run(send));
			return new UnityWebRequestAsyncOperation(task);
		}

		private async Task send() {
			try {
				using var request = new HttpRequestMessage(method, url);
				if (body is object) {
					request.Content = new ByteArrayContent(body);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				using HttpResponseMessage response = await client.SendAsync(request);
				responseCode = (long)response.StatusCode;
				downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
				if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
			} catch (TaskCanceledException) {
				isNetworkError = true;
				error = "Request timeout";
			} catch (Exception) {
				isNetworkError = true;
				error = "Cannot connect to destination host";
			}
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation {
		private readonly Task task;
		internal UnityWebRequestAsyncOperation(Task task) => this.task = task;
		internal override void Wait() => task.Wait();
	}
}
