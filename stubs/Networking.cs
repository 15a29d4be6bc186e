// Stand-in for the Unity engine (UnityEngine.Networking) UnityWebRequest: real HTTP through HttpClient, only to loopback after the URL map.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking {
	public class DownloadHandler {
		public byte[] data = new byte[0];
		public string text { get { return Encoding.UTF8.GetString(data); } }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation {
		internal Task task;
		public UnityWebRequest webRequest;
		public override bool isDone { get { return task.IsCompleted; } }
	}

	public class UnityWebRequest : IDisposable {
		// Prefix rewrites from UNITY_URL_MAP ("https://a.b=http://127.0.0.1:5000;...").
		public static Dictionary<string, string> UrlMap = ParseMap(Environment.GetEnvironmentVariable("UNITY_URL_MAP"));
		static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		public string url, error;
		public int timeout;
		public long responseCode;
		public bool isNetworkError, isHttpError;
		public DownloadHandler downloadHandler = new DownloadHandler();

		static Dictionary<string, string> ParseMap(string s) {
			var map = new Dictionary<string, string>();
			foreach (string pair in (s ?? "").Split(';')) {
				int eq = pair.IndexOf('=');
				if (eq > 0) map[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
			}
			return map;
		}

		public static UnityWebRequest Get(string url) {
			return new UnityWebRequest { url = url };
		}

		public UnityWebRequestAsyncOperation SendWebRequest() {
			string target = url;
			foreach (var m in UrlMap) {
				if (target.StartsWith(m.Key, StringComparison.OrdinalIgnoreCase)) {
					target = m.Value + target.Substring(m.Key.Length);
					break;
				}
			}
			Uri uri;
			Task task;
			if (!Uri.TryCreate(target, UriKind.Absolute, out uri) || !uri.IsLoopback) {
				isNetworkError = true;
				error = "Cannot resolve destination host";
				task = Task.CompletedTask;
			} else {
				task = Fetch(uri);
			}
			return new UnityWebRequestAsyncOperation { task = task, webRequest = this };
		}

		async Task Fetch(Uri uri) {
			var cts = new CancellationTokenSource();
			if (timeout > 0) cts.CancelAfter(timeout * 1000);
			try {
				using (HttpResponseMessage r = await client.GetAsync(uri, cts.Token)) {
					downloadHandler.data = await r.Content.ReadAsByteArrayAsync(cts.Token);
					responseCode = (long)r.StatusCode;
					if (responseCode >= 400) {
						isHttpError = true;
						error = "HTTP/1.1 " + responseCode + " " + r.ReasonPhrase;
					}
				}
			} catch (OperationCanceledException) {
				isNetworkError = true;
				error = "Request timeout";
			} catch (Exception e) {
				isNetworkError = true;
				error = e.Message;
			}
		}

		/// <summary>
		/// Dispose does nothing here, unlike Unity, where it releases the request and its handlers.
		/// </summary>
		public void Dispose() {
		}
	}
}
