// Stand-in for UnityEngine's legacy WWW/WWWForm: real HTTP on a background task (GET, or multipart/form-data POST with a form).
// Stand-in member WWW.BaseUrl: when set, replaces every request's scheme, host and port (the path and query are kept).
// As on a fast network, the engine's next frame waits for the requests in flight (WaitForRequests), so their answers are there then.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<(string field, byte[] data, string fileName, string mimeType)> m_parts = new List<(string, byte[], string, string)>();

		public void AddField(string fieldName, string value) => m_parts.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) =>
			m_parts.Add((fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
	}

	public class WWW : CustomYieldInstruction
	{
		static readonly HttpClient s_client = new HttpClient();
		static readonly List<Task> s_inFlight = new List<Task>();

		public static string BaseUrl;

		volatile bool m_done;
		volatile float m_progress;

		public string url { get; }
		public byte[] bytes { get; private set; }
		public string error { get; private set; }
		public bool isDone => m_done;
		public float progress => m_progress;
		/// <summary>
		/// Always decoded as UTF-8, where Unity uses the charset named in the response's
		/// Content-Type.
		/// </summary>
		public string text => bytes == null ? "" : Encoding.UTF8.GetString(bytes);
		public override bool keepWaiting => !m_done;

		public WWW(string url) : this(url, null) { }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			Task send = Task.Run(() => Send(form));
			lock (s_inFlight)
			{
				s_inFlight.Add(send);
			}
		}

		internal static void WaitForRequests()
		{
			Task[] sends;
			lock (s_inFlight)
			{
				sends = s_inFlight.ToArray();
				s_inFlight.Clear();
			}
			Task.WaitAll(sends);
		}

		static string Target(string url)
		{
			if (string.IsNullOrEmpty(BaseUrl))
			{
				return url;
			}
			return BaseUrl.TrimEnd('/') + new Uri(url).PathAndQuery;
		}

		static string Quote(string s) => "\"" + s + "\"";

		async Task Send(WWWForm form)
		{
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, Target(url));
				if (form != null)
				{
					MultipartFormDataContent content = new MultipartFormDataContent();
					foreach (var p in form.m_parts)
					{
						ByteArrayContent part = new ByteArrayContent(p.data);
						part.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = Quote(p.field), FileName = p.fileName == null ? null : Quote(p.fileName) };
						if (p.mimeType != null)
						{
							part.Headers.ContentType = new MediaTypeHeaderValue(p.mimeType);
						}
						content.Add(part);
					}
					request.Content = content;
				}
				using HttpResponseMessage response = await s_client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
				long? total = response.Content.Headers.ContentLength;
				using Stream stream = await response.Content.ReadAsStreamAsync();
				MemoryStream body = new MemoryStream();
				byte[] buffer = new byte[81920];
				for (int n; (n = await stream.ReadAsync(buffer)) > 0;)
				{
					body.Write(buffer, 0, n);
					if (total > 0)
					{
						m_progress = (float)body.Length / total.Value;
					}
				}
				bytes = body.ToArray();
				if (!response.IsSuccessStatusCode)
				{
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			m_progress = 1f;
			m_done = true;
		}
	}
}
