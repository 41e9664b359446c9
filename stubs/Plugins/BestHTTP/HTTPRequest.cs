// Stands in for the BestHTTP client library: the members NetworkManager calls, over System.Net.Http.HttpClient; callbacks run on the frame loop's thread.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
	public enum HTTPMethods { Get, Post }

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPRequest
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		readonly Uri uri;
		readonly HTTPMethods method;
		readonly OnRequestFinishedDelegate callback;

		/// <summary>The request body, sent as application/json.</summary>
		public byte[] RawData { get; set; }

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
		{
			this.uri = uri;
			method = methodType;
			this.callback = callback;
		}

		/// <summary>Sends on a worker thread; the callback is queued to the frame loop, with a null response when no HTTP answer came.</summary>
		public HTTPRequest Send()
		{
			Task.Run(async () =>
			{
				HTTPResponse response = null;
				try
				{
					var msg = new HttpRequestMessage(method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, uri);
					if (RawData != null)
					{
						msg.Content = new ByteArrayContent(RawData);
						msg.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
					}
					using (HttpResponseMessage answer = await client.SendAsync(msg))
						response = new HTTPResponse((int)answer.StatusCode, await answer.Content.ReadAsByteArrayAsync());
				}
				catch (Exception e)
				{
					Debug.Log("HTTP " + method + " " + uri + " failed: " + e.Message);
				}
				EngineHost.Post(() => { if (callback != null) callback(this, response); });
			});
			return this;
		}
	}

	public class HTTPResponse
	{
		public int StatusCode { get; }
		public byte[] Data { get; }
		public bool IsSuccess { get { return StatusCode >= 200 && StatusCode < 300; } }
		public string DataAsText { get { return Encoding.UTF8.GetString(Data); } }

		public HTTPResponse(int statusCode, byte[] data)
		{
			StatusCode = statusCode;
			Data = data;
		}
	}
}

namespace BestHTTP.SocketIO
{
	// Game.cs names this namespace with a using directive and uses nothing from it.
	static class NamespaceOnly { }
}
