// Stand-in for UnityEngine (Unity engine, run headless): the real HTTP request behind WWW and UnityWebRequest, run on a worker task.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	internal sealed class HttpJob
	{
		static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };

		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;

		// Results: written by the worker before `done` is set, read by the game thread after.
		public long status;
		public byte[] bytes = new byte[0];
		public Dictionary<string, string> headers = new Dictionary<string, string>();
		public string error;
		public bool networkError;

		public bool isDone => done;

		// Called on the worker once the results are in.
		public Action completed;

		public HttpJob(string method, string url, byte[] body, Dictionary<string, string> requestHeaders, int timeoutSeconds)
		{
			if (timeoutSeconds > 0)
				cancel.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
			Task.Run(() => Run(method, url, body, requestHeaders));
		}

		public void Abort() => cancel.Cancel();

		async Task Run(string method, string url, byte[] body, Dictionary<string, string> requestHeaders)
		{
			try
			{
				using var request = new HttpRequestMessage(new HttpMethod(method), url);
				if (body != null)
					request.Content = new ByteArrayContent(body);
				if (requestHeaders != null)
					foreach (var h in requestHeaders)
						if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
						{
							request.Content.Headers.Remove(h.Key);
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
				using var response = await client.SendAsync(request, cancel.Token);
				bytes = await response.Content.ReadAsByteArrayAsync(cancel.Token);
				status = (long)response.StatusCode;
				headers["STATUS"] = "HTTP/" + response.Version + " " + status + " " + response.ReasonPhrase;
				foreach (var h in response.Headers)
					headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
				foreach (var h in response.Content.Headers)
					headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
				if (status >= 400)
					error = status + " " + response.ReasonPhrase;
			}
			catch (OperationCanceledException)
			{
				// An Abort cancels the same token, so it also lands here and reports "Request
				// timeout". In Unity, an aborted request's error reads "Request aborted".
				networkError = true;
				error = "Request timeout";
			}
			catch (HttpRequestException e)
			{
				networkError = true;
				var socket = e.InnerException as SocketException;
				error = socket?.SocketErrorCode == SocketError.ConnectionRefused ? "Cannot connect to destination host"
					: socket?.SocketErrorCode == SocketError.HostNotFound ? "Cannot resolve destination host"
					: e.Message;
			}
			catch (Exception e)
			{
				networkError = true;
				error = e.Message;
			}
			done = true;
			completed?.Invoke();
		}
	}
}
