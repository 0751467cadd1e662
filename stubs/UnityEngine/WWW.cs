// Stand-in for the Unity engine: WWW downloads and posts over real HTTP (file:// reads the local file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler { AutomaticDecompression = System.Net.DecompressionMethods.All })
		{
			Timeout = Timeout.InfiniteTimeSpan
		};

		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		readonly object m_Lock = new object();
		volatile bool m_Done;
		volatile float m_UploadProgress;
		long m_Downloaded, m_Total = -1;
		string m_Error;
		byte[] m_Bytes = new byte[0];
		Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();

		public WWW(string url) : this(url, (byte[])null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			byte[] body = postData == null ? null : (byte[])postData.Clone();
			Dictionary<string, string> h = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
			Task.Run(() => Run(url, body, h));
		}

		public string url { get; }
		public bool isDone => m_Done;
		public override bool keepWaiting => !m_Done;
		public float uploadProgress => m_Done ? 1f : m_UploadProgress;

		public float progress
		{
			get
			{
				if (m_Done) return 1f;
				long total = Interlocked.Read(ref m_Total);
				return total > 0 ? Math.Min(1f, (float)Interlocked.Read(ref m_Downloaded) / total) : 0f;
			}
		}

		public int bytesDownloaded => (int)Interlocked.Read(ref m_Downloaded);
		public int size => m_Done ? m_Bytes.Length : bytesDownloaded;
		public string error { get { lock (m_Lock) return m_Error; } }
		public byte[] bytes => m_Done ? m_Bytes : new byte[0];
		public Dictionary<string, string> responseHeaders { get { lock (m_Lock) return new Dictionary<string, string>(m_ResponseHeaders); } }

		/// <summary>
		/// The body is always decoded as UTF-8, skipping a byte-order mark, whereas Unity takes the
		/// encoding from the response's charset; reads before the end behave as for bytes.
		/// </summary>
		public string text
		{
			get
			{
				if (!m_Done) return "";
				byte[] b = m_Bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}

		// a new texture on each call, as in Unity
		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				if (m_Done) t.LoadImage(m_Bytes);
				return t;
			}
		}

		public void LoadImageIntoTexture(Texture2D tex)
		{
			if (!m_Done) { Debug.LogError("You are trying to load data from a www stream which has not completed the download yet."); return; }
			tex.LoadImage(m_Bytes);
		}

		public void Dispose()
		{
			if (!m_Done) Finish("Aborted", null);
			m_Cancel.Cancel();
		}

		void Finish(string err, byte[] data)
		{
			lock (m_Lock)
			{
				if (m_Done) return;
				m_Error = err;
				if (data != null) m_Bytes = data;
				m_UploadProgress = 1f;
				m_Done = true;
			}
		}

		async Task Run(string address, byte[] body, Dictionary<string, string> headers)
		{
			try
			{
				if (address.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					string path = LocalPath(address);
					byte[] data;
					try { data = File.ReadAllBytes(path); }
					catch (Exception) { Finish("Couldn't open file " + path, null); return; }
					Interlocked.Exchange(ref m_Total, data.Length);
					Interlocked.Exchange(ref m_Downloaded, data.Length);
					Finish(null, data);
					return;
				}
				using (HttpRequestMessage req = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, address))
				{
					if (body != null)
					{
						req.Content = new ByteArrayContent(body);
						req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/x-www-form-urlencoded");
					}
					foreach (KeyValuePair<string, string> kv in headers)
					{
						if (kv.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
						if (kv.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
						{
							if (req.Content != null)
							{
								req.Content.Headers.Remove("Content-Type");
								req.Content.Headers.TryAddWithoutValidation("Content-Type", kv.Value);
							}
							continue;
						}
						if (!req.Headers.TryAddWithoutValidation(kv.Key, kv.Value) && req.Content != null)
							req.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
					}
					using (HttpResponseMessage resp = await s_Client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token).ConfigureAwait(false))
					{
						m_UploadProgress = 1f;
						Dictionary<string, string> rh = new Dictionary<string, string>();
						rh["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
						foreach (var kv in resp.Headers) rh[kv.Key.ToUpperInvariant()] = string.Join(", ", kv.Value);
						foreach (var kv in resp.Content.Headers) rh[kv.Key.ToUpperInvariant()] = string.Join(", ", kv.Value);
						lock (m_Lock) m_ResponseHeaders = rh;
						if (resp.Content.Headers.ContentLength.HasValue) Interlocked.Exchange(ref m_Total, resp.Content.Headers.ContentLength.Value);
						using (MemoryStream ms = new MemoryStream())
						using (Stream s = await resp.Content.ReadAsStreamAsync(m_Cancel.Token).ConfigureAwait(false))
						{
							byte[] buf = new byte[81920];
							int n;
							while ((n = await s.ReadAsync(buf, 0, buf.Length, m_Cancel.Token).ConfigureAwait(false)) > 0)
							{
								ms.Write(buf, 0, n);
								Interlocked.Add(ref m_Downloaded, n);
							}
							int code = (int)resp.StatusCode;
							Finish(code >= 200 && code < 300 ? null : code + " " + resp.ReasonPhrase, ms.ToArray());
						}
					}
				}
			}
			catch (Exception e)
			{
				Finish(e.InnerException != null ? e.InnerException.Message : e.Message, null);
			}
		}

		static string LocalPath(string address)
		{
			string p = address.Substring("file://".Length);
			if (p.Length >= 3 && p[0] == '/' && p[2] == ':') return p.Substring(1);	// file:///C:/...
			while (p.StartsWith("//")) p = p.Substring(1);
			return p;
		}

		const string k_Forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";

		// Unity's form encoding: spaces become '+', reserved and non-ASCII bytes become %XX.
		public static string EscapeURL(string s)
		{
			if (s == null) return null;
			StringBuilder sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s))
			{
				if (b == (byte)' ') sb.Append('+');
				else if (b < 32 || b > 126 || k_Forbidden.IndexOf((char)b) >= 0) sb.Append('%').Append(b.ToString("X2"));
				else sb.Append((char)b);
			}
			return sb.ToString();
		}

		public static string UnEscapeURL(string s)
		{
			if (s == null) return null;
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}
	}
}
