// Stand-in for the game's app server: HTTP listener on 127.0.0.1, form and multipart parsing, file GETs and JSON replies.
global using Reply = System.Collections.Generic.Dictionary<string, object>;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;

namespace AppServer
{
	/// <summary>One gateway request: its form fields, uploaded files and the user of a valid session (or null).</summary>
	public sealed class Req
	{
		public readonly Dictionary<string, string> Fields = new Dictionary<string, string>();
		public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
		public string BaseUrl = "";
		public User User;

		public string this[string key] { get { return Fields.TryGetValue(key, out string v) ? v : (Files.TryGetValue(key, out byte[] b) ? Encoding.UTF8.GetString(b) : ""); } }
		public bool Has(string key) { return Fields.ContainsKey(key) || Files.ContainsKey(key); }
		public int Int(string key, int fallback = 0) { return int.TryParse(this[key], out int v) ? v : fallback; }
		public bool Flag(string key) { string v = this[key].ToLowerInvariant(); return v == "true" || v == "1" || v == "t"; }
		public byte[] File(string key) { return Files.TryGetValue(key, out byte[] b) ? b : (Fields.TryGetValue(key, out string v) ? Encoding.UTF8.GetBytes(v) : null); }
	}

	public class Server
	{
		HttpListener listener;
		Actions actions;

		public Store Store { get; private set; }
		public int Port { get; private set; }
		public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }
		/// <summary>Writes one line per gateway call to standard error (on when APP_SERVER_LOG is set).</summary>
		public bool Log = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("APP_SERVER_LOG"));

		/// <summary>A server over the data in seed.json beside the program (or an empty store if it is missing).</summary>
		public Server() : this(LoadSeed()) { }

		public Server(Store store)
		{
			Store = store;
			actions = new Actions(store);
		}

		public static Store LoadSeed()
		{
			string path = Path.Combine(AppContext.BaseDirectory, "seed.json");
			return File.Exists(path) ? Store.Load(path) : new Store();
		}

		/// <summary>Starts listening on 127.0.0.1; port 0 picks a free port.</summary>
		public void Start(int port = 0)
		{
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Task.Run(Loop);
		}

		public void Stop()
		{
			if (listener == null)
				return;
			listener.Close();
			listener = null;
		}

		async Task Loop()
		{
			HttpListener l = listener;
			while (l != null && l.IsListening)
			{
				HttpListenerContext context;
				try { context = await l.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Serve(context));
			}
		}

		void Serve(HttpListenerContext context)
		{
			try
			{
				HttpListenerRequest request = context.Request;
				string path = "/" + string.Join("/", request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries));
				if (request.HttpMethod == "POST" && path == "/gateway.php")
				{
					Req req = ParseForm(request);
					req.BaseUrl = BaseUrl;
					Reply reply;
					lock (Store)
						reply = actions.Handle(req);
					if (Log)
						Console.Error.WriteLine("AppServer: " + req["method"] + " (" + req["username"] + ") -> " + reply["result"] + (reply.TryGetValue("msg", out object msg) ? " " + msg : ""));
					Send(context.Response, 200, "application/json", Encoding.UTF8.GetBytes(ToJson(reply)));
				}
				else if (request.HttpMethod == "GET")
				{
					byte[] body;
					lock (Store)
						body = actions.Get(path.TrimStart('/'), request.QueryString);
					if (path == "/")
						Send(context.Response, 200, "text/plain", Encoding.UTF8.GetBytes("OK"));
					else if (body != null)
						Send(context.Response, 200, ContentType(path), body);
					else
						Send(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
				}
				else
					Send(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("AppServer: " + e);
				try { Send(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); } catch (Exception) { }
			}
		}

		static string ContentType(string path)
		{
			if (path.EndsWith(".jpg")) return "image/jpeg";
			if (path.EndsWith(".png")) return "image/png";
			if (path.EndsWith(".html") || path.EndsWith(".php") || !path.Contains('.')) return "text/html";
			return "application/octet-stream";
		}

		static void Send(HttpListenerResponse response, int status, string type, byte[] body)
		{
			response.StatusCode = status;
			response.ContentType = type;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
		}

		static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public static string ToJson(Reply reply) { return JsonSerializer.Serialize(reply, JsonOptions); }

		static Req ParseForm(HttpListenerRequest request)
		{
			Req req = new Req();
			byte[] body;
			using (MemoryStream ms = new MemoryStream())
			{
				request.InputStream.CopyTo(ms);
				body = ms.ToArray();
			}
			string type = request.ContentType ?? string.Empty;
			int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (type.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase) && b >= 0)
				ParseMultipart(req, body, type.Substring(b + 9).Split(';')[0].Trim().Trim('"'));
			else
				ParseUrlEncoded(req, Encoding.UTF8.GetString(body));
			return req;
		}

		static void ParseUrlEncoded(Req req, string text)
		{
			foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string name = Decode(eq < 0 ? pair : pair.Substring(0, eq));
				req.Fields[name] = eq < 0 ? "" : Decode(pair.Substring(eq + 1));
			}
		}

		static string Decode(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }

		static void ParseMultipart(Req req, byte[] body, string boundary)
		{
			byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
			int pos = IndexOf(body, delimiter, 0);
			while (pos >= 0)
			{
				int start = pos + delimiter.Length;
				if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-')
					break;
				int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
				int next = IndexOf(body, delimiter, start);
				if (headerEnd < 0 || next < 0)
					break;
				string headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
				int dataStart = headerEnd + 4, dataEnd = next - 2;
				byte[] data = new byte[Math.Max(0, dataEnd - dataStart)];
				Buffer.BlockCopy(body, dataStart, data, 0, data.Length);
				string name = HeaderParam(headers, "name"), fileName = HeaderParam(headers, "filename");
				if (name != null)
				{
					if (fileName != null)
						req.Files[name] = data;
					else
						req.Fields[name] = Encoding.UTF8.GetString(data);
				}
				pos = next;
			}
		}

		static string HeaderParam(string headers, string key)
		{
			foreach (string line in headers.Split("\r\n"))
			{
				if (!line.StartsWith("content-disposition", StringComparison.OrdinalIgnoreCase))
					continue;
				foreach (string part in line.Split(';'))
				{
					string p = part.Trim();
					if (p.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
						return p.Substring(key.Length + 1).Trim('"');
				}
			}
			return null;
		}

		static int IndexOf(byte[] haystack, byte[] needle, int from)
		{
			for (int i = Math.Max(0, from); i <= haystack.Length - needle.Length; i++)
			{
				int j = 0;
				while (j < needle.Length && haystack[i + j] == needle[j])
					j++;
				if (j == needle.Length)
					return i;
			}
			return -1;
		}
	}
}
