/*
 * One HTTP request to a game server: the method, the address and the body are given at creation;
 * Send starts it and State turns Finished once a response or an error came, so a caller can poll
 * State from its own thread. The name (the command sent) is only for messages.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace QuateVia.http
{
	public class HTTPRequest
	{
		private static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };

		private readonly HttpMethod method;
		private readonly string url;
		private readonly byte[] data;
		private readonly string name;
		private volatile HTTPRequestState state = HTTPRequestState.None;

		public HTTPResponse response { get; private set; }
		public Exception exception { get; private set; }
		public HTTPRequestState State { get { return state; } }

		public HTTPRequest(string method, string url, byte[] data, string name)
		{
			this.method = new HttpMethod(method.ToUpperInvariant());
			this.url = url;
			this.data = data;
			this.name = name;
		}

		/// <summary>
		/// Sends on a worker thread; when inBackground is false, returns only once it is done. A
		/// request taking longer than timeOutSeconds ends with a TimeoutException.
		/// </summary>
		public void Send(float timeOutSeconds, bool inBackground)
		{
			state = HTTPRequestState.StartSend;
			Task task = Task.Run(() => Run(timeOutSeconds));
			if (!inBackground)
			{
				task.Wait();
			}
		}

		private async Task Run(float timeOutSeconds)
		{
			try
			{
				using (var message = new HttpRequestMessage(method, url))
				using (var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(timeOutSeconds)))
				{
					if (data != null)
					{
						message.Content = new ByteArrayContent(data);
					}
					state = HTTPRequestState.Writing;
					try
					{
						using (HttpResponseMessage reply = await client.SendAsync(message, cancel.Token))
						{
							state = HTTPRequestState.Reading;
							response = new HTTPResponse((int)reply.StatusCode, await reply.Content.ReadAsByteArrayAsync(cancel.Token));
						}
					}
					catch (OperationCanceledException) when (cancel.IsCancellationRequested)
					{
						throw new TimeoutException(name + " to " + url + " took over " + timeOutSeconds + " s");
					}
				}
			}
			catch (Exception e)
			{
				exception = e;
			}
			state = HTTPRequestState.Finished;
		}
	}

	public class HTTPResponse
	{
		public readonly int status;
		public readonly byte[] bytes;

		public HTTPResponse(int status, byte[] bytes)
		{
			this.status = status;
			this.bytes = bytes;
		}

		public string Text { get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); } }
	}
}
