// Stand-in for the Keno game server (casino.example/api/v1/kenoandriod): users, sessions, game info and image packs kept in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace KenoServer
{
	public sealed class UserRecord
	{
		public string Username;
		public string FacebookId;
		public string Name;
		public string JoinedDate;
		public byte[] SessionZip;
		public int SessionNumber;
		public int UpdateNumber;
		public string Udid;
		public string SessionName;
		public int ManuallyModified;
	}

	public sealed class GameServer : IDisposable
	{
		public const string ApiPrefix = "/api/v1/kenoandriod/";

		public readonly Dictionary<string, UserRecord> Users = new Dictionary<string, UserRecord>();
		public readonly List<Dictionary<string, string>> SupportMails = new List<Dictionary<string, string>>();
		public readonly List<Dictionary<string, string>> CrashReports = new List<Dictionary<string, string>>();
		public readonly List<Dictionary<string, string>> DeviceTokens = new List<Dictionary<string, string>>();
		public readonly List<string> Deleted = new List<string>();

		private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		private readonly object sync = new object();
		private readonly byte[] gameInfoZip;
		private readonly List<int> imageVersions = new List<int>();
		private readonly List<string> imageNames = new List<string>();
		private HttpListener listener;
		private Thread loop;

		public string GameInfoJson { get; private set; }
		public int GameInfoVersion { get; private set; }
		public int Port { get; private set; }
		public TextWriter Log { get; set; }

		// null: the GameInfo.json copied beside the program.
		public GameServer(string gameInfoJson = null)
		{
			GameInfoJson = gameInfoJson ?? File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "GameInfo.json"));
			using (JsonDocument document = JsonDocument.Parse(GameInfoJson))
			{
				JsonElement root = document.RootElement;
				JsonElement element;
				GameInfoVersion = root.GetProperty("version").GetInt32();
				if (root.TryGetProperty("bannerImages", out element)) { imageNames.AddRange(element.EnumerateArray().Select(e => e.GetString())); }
				if (root.TryGetProperty("deals", out element))
				{
					foreach (JsonElement deal in element.EnumerateArray()) { imageNames.AddRange(deal.GetProperty("images").EnumerateArray().Select(e => e.GetString())); }
				}
				if (root.TryGetProperty("imageVersions", out element)) { imageVersions.AddRange(element.EnumerateArray().Select(e => e.GetProperty("version").GetInt32())); }
			}
			gameInfoZip = Zip(new Dictionary<string, byte[]> { { "GameInfo.json", Encoding.UTF8.GetBytes(GameInfoJson) } });
		}

		// port 0 picks a free loopback port.
		public void Start(int port)
		{
			if (listener != null) { throw new InvalidOperationException("The server is already started."); }
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Port = port;
			HttpListener current = listener;
			loop = new Thread(() => Serve(current)) { IsBackground = true, Name = "KenoServer" };
			loop.Start();
		}

		public void Stop()
		{
			if (listener == null) { return; }
			HttpListener current = listener;
			listener = null;
			current.Stop();
			current.Close();
			loop.Join(2000);
		}

		public void Dispose()
		{
			Stop();
		}

		private void Serve(HttpListener current)
		{
			while (current.IsListening)
			{
				HttpListenerContext context;
				try { context = current.GetContext(); }
				catch (Exception) { return; }
				try { Handle(context); }
				catch (Exception exception)
				{
					try { Reply(context, 500, Json(new Dictionary<string, object> { { "status", "error" }, { "message", exception.Message } })); }
					catch (Exception) { }
				}
			}
		}

		private void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath;
			Dictionary<string, string> query = Query(request.QueryString);
			int status;
			lock (sync)
			{
				status = Route(context, path.StartsWith(ApiPrefix) ? path.Substring(ApiPrefix.Length) : null, query);
			}
			TextWriter log = Log;
			if (log != null) { log.WriteLine(request.HttpMethod + " " + path + " -> " + status); }
		}

		private int Route(HttpListenerContext context, string route, Dictionary<string, string> query)
		{
			string username = query.GetValueOrDefault("username");
			UserRecord user = username == null ? null : Users.GetValueOrDefault(username);
			Match image = Regex.Match(route ?? string.Empty, @"^images/Version_(\d+)\.zip$");
			switch (route)
			{
				case "game-info/latest-version.json":
					bool hasSession = user != null && user.SessionZip != null;
					return Reply(context, 200, Json(new Dictionary<string, object>
					{
						{ "status", "success" }, { "isLogin", user != null }, { "isUserSessionExists", hasSession }, { "version", GameInfoVersion },
						{ "manuallyModified", user == null ? 0 : user.ManuallyModified },
						{ "sessionnumber", hasSession ? user.SessionNumber : 0 }, { "updatenumber", hasSession ? user.UpdateNumber : 0 },
						{ "udid", hasSession ? user.Udid : "0" }, { "name", hasSession ? user.SessionName : string.Empty },
						{ "ts", DateTimeOffset.UtcNow.ToUnixTimeSeconds() }
					}));
				case "game-info/download.json":
					return Reply(context, 200, gameInfoZip, "application/zip");
				case "users/check.json":
					if (user == null) { return NotFound(context, "No such user: " + username); }
					return Reply(context, 200, Json(new Dictionary<string, object> { { "status", "success" }, { "userDet", Details(user) } }));
				case "users/login.json":
					return Login(context, query);
				case "users/add-static-session.json":
					return AddSession(context, user, query);
				case "users/get-static-session.json":
					if (user == null || user.SessionZip == null) { return NotFound(context, "No session for " + username); }
					return Reply(context, 200, user.SessionZip, "application/zip");
				case "users/delete.json":
					if (user == null) { return NotFound(context, "No such user: " + username); }
					Users.Remove(username);
					Deleted.Add(username);
					return Success(context);
				case "support/send.json":
					SupportMails.Add(query);
					return Success(context);
				case "game-crash/add.json":
					CrashReports.Add(query);
					return Success(context);
				case "users/start-session.json":
					DeviceTokens.Add(query);
					return Success(context);
			}
			if (image.Success && imageVersions.Contains(int.Parse(image.Groups[1].Value)))
			{
				return Reply(context, 200, Zip(imageNames.Distinct().ToDictionary(name => name, name => BlankPng(16, 16))), "application/zip");
			}
			return NotFound(context, "Unknown path");
		}

		// With a facebookId the user keyed by that Facebook id is added; otherwise the one keyed by username.
		private int Login(HttpListenerContext context, Dictionary<string, string> query)
		{
			string facebookId = query.GetValueOrDefault("facebookId");
			string key = string.IsNullOrEmpty(facebookId) ? query.GetValueOrDefault("username") : facebookId;
			if (string.IsNullOrEmpty(key)) { return Reply(context, 400, Json(new Dictionary<string, object> { { "status", "error" }, { "message", "username is required" } })); }
			string fbname = query.GetValueOrDefault("fbname");
			UserRecord user = Users.GetValueOrDefault(key);
			bool isNew = user == null;
			if (isNew)
			{
				user = new UserRecord { Username = key, Name = "Guest", FacebookId = string.Empty, JoinedDate = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") };
				Users[key] = user;
			}
			if (!string.IsNullOrEmpty(facebookId)) { user.FacebookId = facebookId; }
			if (!string.IsNullOrEmpty(fbname)) { user.Name = fbname; }
			return Reply(context, 200, Json(new Dictionary<string, object> { { "status", "success" }, { "isNewUser", isNew }, { "userDet", Details(user) } }));
		}

		private int AddSession(HttpListenerContext context, UserRecord user, Dictionary<string, string> query)
		{
			if (user == null) { return NotFound(context, "No such user: " + query.GetValueOrDefault("username")); }
			byte[] body;
			using (MemoryStream buffer = new MemoryStream())
			{
				context.Request.InputStream.CopyTo(buffer);
				body = buffer.ToArray();
			}
			byte[] zip = FilePart(body, context.Request.ContentType, "staticFile");
			if (zip == null || !IsZip(zip)) { return Reply(context, 400, Json(new Dictionary<string, object> { { "status", "error" }, { "message", "staticFile (a zip) is required" } })); }
			int number;
			user.SessionZip = zip;
			user.SessionNumber = int.TryParse(query.GetValueOrDefault("sessionnumber"), out number) ? number : 0;
			user.UpdateNumber = int.TryParse(query.GetValueOrDefault("updatenumber"), out number) ? number : 0;
			user.Udid = query.GetValueOrDefault("udid") ?? string.Empty;
			user.SessionName = query.GetValueOrDefault("name") ?? string.Empty;
			user.ManuallyModified = 0;
			string facebookId = query.GetValueOrDefault("facebookId");
			if (!string.IsNullOrEmpty(facebookId)) { user.FacebookId = facebookId; }
			return Reply(context, 200, Json(new Dictionary<string, object> { { "status", "success" }, { "sessionnumber", user.SessionNumber }, { "updatenumber", user.UpdateNumber } }));
		}

		private static Dictionary<string, object> Details(UserRecord user)
		{
			return new Dictionary<string, object> { { "username", user.Username }, { "name", user.Name }, { "facebookId", user.FacebookId }, { "joinedDate", user.JoinedDate } };
		}

		private static Dictionary<string, string> Query(NameValueCollection collection)
		{
			Dictionary<string, string> query = new Dictionary<string, string>();
			foreach (string key in collection.AllKeys.Where(k => k != null)) { query[key] = collection[key]; }
			return query;
		}

		private static byte[] Json(Dictionary<string, object> body)
		{
			return JsonSerializer.SerializeToUtf8Bytes(body, JsonOptions);
		}

		private static int Success(HttpListenerContext context)
		{
			return Reply(context, 200, Json(new Dictionary<string, object> { { "status", "success" } }));
		}

		private static int NotFound(HttpListenerContext context, string message)
		{
			return Reply(context, 404, Json(new Dictionary<string, object> { { "status", "error" }, { "message", message } }));
		}

		private static int Reply(HttpListenerContext context, int status, byte[] body, string contentType = "application/json")
		{
			HttpListenerResponse response = context.Response;
			response.StatusCode = status;
			response.ContentType = contentType;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
			return status;
		}

		// Minimal multipart/form-data reader: the bytes of the part whose Content-Disposition name is field.
		private static byte[] FilePart(byte[] body, string contentType, string field)
		{
			Match boundaryMatch = Regex.Match(contentType ?? string.Empty, "boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
			if (!boundaryMatch.Success) { return null; }
			byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundaryMatch.Groups[1].Value);
			int position = IndexOf(body, Encoding.ASCII.GetBytes("--" + boundaryMatch.Groups[1].Value), 0);
			while (position >= 0)
			{
				int headerStart = position + delimiter.Length - 2;
				if (headerStart + 2 > body.Length || (body[headerStart] == '-' && body[headerStart + 1] == '-')) { return null; }
				int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headerStart);
				if (headerEnd < 0) { return null; }
				string headers = Encoding.UTF8.GetString(body, headerStart, headerEnd - headerStart);
				int dataStart = headerEnd + 4;
				int dataEnd = IndexOf(body, delimiter, dataStart);
				if (dataEnd < 0) { return null; }
				Match name = Regex.Match(headers, "content-disposition:[^\\r\\n]*?;\\s*name\\s*=\\s*(?:\"([^\"]*)\"|([^;\\s]+))", RegexOptions.IgnoreCase);
				if (name.Success && (name.Groups[1].Success ? name.Groups[1].Value : name.Groups[2].Value) == field)
				{
					return body.Skip(dataStart).Take(dataEnd - dataStart).ToArray();
				}
				position = dataEnd + 2;
			}
			return null;
		}

		private static int IndexOf(byte[] data, byte[] pattern, int start)
		{
			int index = data.AsSpan(start).IndexOf(pattern);
			return index < 0 ? -1 : start + index;
		}

		private static bool IsZip(byte[] data)
		{
			try
			{
				using (ZipArchive archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
				{
					return archive.Entries.Count >= 0;
				}
			}
			catch (InvalidDataException) { return false; }
		}

		private static byte[] Zip(Dictionary<string, byte[]> files)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
				{
					foreach (KeyValuePair<string, byte[]> file in files)
					{
						using (Stream entry = archive.CreateEntry(file.Key).Open()) { entry.Write(file.Value, 0, file.Value.Length); }
					}
				}
				return stream.ToArray();
			}
		}

		// A fully transparent RGBA PNG.
		public static byte[] BlankPng(int width, int height)
		{
			byte[] raw = new byte[(width * 4 + 1) * height];
			byte[] pixels;
			using (MemoryStream compressed = new MemoryStream())
			{
				using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true)) { zlib.Write(raw, 0, raw.Length); }
				pixels = compressed.ToArray();
			}
			byte[] header = new byte[13];
			WriteInt(header, 0, width);
			WriteInt(header, 4, height);
			header[8] = 8;
			header[9] = 6;
			using (MemoryStream png = new MemoryStream())
			{
				png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
				Chunk(png, "IHDR", header);
				Chunk(png, "IDAT", pixels);
				Chunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}

		private static void Chunk(Stream png, string type, byte[] data)
		{
			byte[] bytes = new byte[12 + data.Length];
			WriteInt(bytes, 0, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, bytes, 4);
			Array.Copy(data, 0, bytes, 8, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + data.Length; i++)
			{
				crc ^= bytes[i];
				for (int bit = 0; bit < 8; bit++) { crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1; }
			}
			WriteInt(bytes, 8 + data.Length, (int)~crc);
			png.Write(bytes, 0, bytes.Length);
		}

		private static void WriteInt(byte[] buffer, int offset, int value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}
	}
}
