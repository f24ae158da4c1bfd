// Stand-in for Unity's legacy web requests (UnityEngine.WWW, WWWForm): real HTTP on a background task, and file:// reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Only binary parts can be added, and they are sent as multipart form data; Unity's WWWForm
	/// also takes plain text fields through AddField.
	/// </summary>
	public class WWWForm
	{
		internal readonly List<(string field, byte[] data, string fileName, string mimeType)> m_Files = new List<(string, byte[], string, string)>();

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			m_Files.Add((fieldName, contents ?? new byte[0], fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
		}
	}

	public class WWW : IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromMinutes(5) };

		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		volatile bool m_Done;
		byte[] m_Bytes;
		string m_Error;
		Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public WWW(string url) : this(url, null) { }

		public WWW(string url, WWWForm form)
		{
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				try
				{
					m_Bytes = File.ReadAllBytes(new Uri(url).LocalPath);
				}
				catch (Exception e)
				{
					m_Error = "Couldn't open file " + url + ": " + e.Message;
				}
				m_Done = true;
				return;
			}
			string target = Rewrite(url);
			Task.Run(() => Fetch(target, form));
		}

		public bool isDone { get { return m_Done; } }
		public string error { get { return m_Done ? m_Error : null; } }
		public byte[] bytes { get { return m_Done && m_Bytes != null ? m_Bytes : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture { get { return Texture2D.FromPng(bytes, ""); } }
		public Dictionary<string, string> responseHeaders { get { return m_Done ? m_Headers : new Dictionary<string, string>(); } }

		public void Dispose() { m_Cancel.Cancel(); }

		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }

		// The game's server host casino.example (https) is sent to KENO_SERVER (default 127.0.0.1 and KENO_SERVER_PORT or
		// 5080), where the server stand-in answers plain HTTP on loopback.
		static string Rewrite(string url)
		{
			if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || !string.Equals(uri.Host, "casino.example", StringComparison.OrdinalIgnoreCase))
				return url;
			string server = Environment.GetEnvironmentVariable("KENO_SERVER");
			if (string.IsNullOrEmpty(server))
			{
				string port = Environment.GetEnvironmentVariable("KENO_SERVER_PORT");
				server = "127.0.0.1:" + (string.IsNullOrEmpty(port) ? "5080" : port);
			}
			int start = url.IndexOf("://", StringComparison.Ordinal) + 3;
			int end = url.IndexOfAny(new[] { '/', '?', '#' }, start);
			return "http://" + server + (end < 0 ? "" : url.Substring(end));
		}

		async Task Fetch(string target, WWWForm form)
		{
			try
			{
				HttpResponseMessage response;
				if (form == null)
					response = await s_Client.GetAsync(target, m_Cancel.Token);
				else
				{
					var content = new MultipartFormDataContent();
					foreach (var file in form.m_Files)
					{
						var part = new ByteArrayContent(file.data);
						part.Headers.ContentType = MediaTypeHeaderValue.Parse(file.mimeType);
						content.Add(part, file.field, file.fileName);
					}
					response = await s_Client.PostAsync(target, content, m_Cancel.Token);
				}
				using (response)
				{
					m_Bytes = await response.Content.ReadAsByteArrayAsync(m_Cancel.Token);
					var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (var header in response.Headers)
						headers[header.Key] = string.Join(", ", header.Value);
					foreach (var header in response.Content.Headers)
						headers[header.Key] = string.Join(", ", header.Value);
					headers["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					m_Headers = headers;
					if (!response.IsSuccessStatusCode)
						m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (OperationCanceledException) when (m_Cancel.IsCancellationRequested)
			{
				m_Error = "Request aborted";
			}
			catch (Exception e)
			{
				m_Error = e.Message;
			}
			finally
			{
				m_Done = true;
			}
		}
	}
}
