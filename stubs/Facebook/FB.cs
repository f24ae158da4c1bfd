// Stand-in for the Facebook SDK for Unity (Facebook.Unity): login, graph reads and app requests on a local graph file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.MiniJSON;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
	public interface IGraphResult : IResult { Texture2D Texture { get; } }
	public interface IAppRequestResult : IResult { string RequestID { get; } IEnumerable<string> To { get; } }
	public interface IShareResult : IResult { string PostId { get; } }

	public enum HttpMethod { GET, POST, DELETE }
	public enum OGActionType { SEND = 0, ASKFOR = 1, TURN = 2 }

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string UserId { get; private set; }
		public string TokenString { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }

		internal AccessToken(string userId, IEnumerable<string> permissions)
		{
			UserId = userId;
			TokenString = "local-token-" + userId;
			Permissions = permissions == null ? new List<string>() : permissions.ToList();
		}
	}

	internal sealed class Result : ILoginResult, IGraphResult, IAppRequestResult, IShareResult
	{
		public string Error { get; set; }
		public string RawResult { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get; set; }
		public Texture2D Texture { get; set; }
		public string RequestID { get; set; }
		public IEnumerable<string> To { get; set; }
		public string PostId { get; set; }

		public static Result Failed(string error) { return new Result { Error = error, RawResult = Json.Serialize(new Dictionary<string, object> { { "error", error } }) }; }

		public static Result Ok(Dictionary<string, object> body) { return new Result { ResultDictionary = body, RawResult = Json.Serialize(body) }; }
	}

	public static class FB
	{
		public sealed class SentRequest
		{
			public List<string> To;
			public OGActionType ActionType;
			public string Data;
			public string Message;
			public string ObjectId;
			public string Title;
		}

		public sealed class Share
		{
			public Uri ContentUrl;
			public string Title;
			public string Description;
			public Uri PhotoUrl;
			public string PostId;
		}

		public static readonly List<SentRequest> SentRequests = new List<SentRequest>();
		public static readonly List<Share> Shares = new List<Share>();
		public static readonly List<string> AppEvents = new List<string>();

		private static Dictionary<string, object> graph;
		private static string graphPath;
		private static int requestCount;

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		// The graph is read from KENO_FB_GRAPH at Init, like a fresh app start; a login keeps only while "me" is the same user.
		public static void Init(InitDelegate onInitComplete = null)
		{
			LoadGraph();
			IsInitialized = true;
			if (IsLoggedIn && MeId() != AccessToken.CurrentAccessToken.UserId) { LogOut(); }
			if (onInitComplete != null) { onInitComplete(); }
		}

		public static void ActivateApp()
		{
			AppEvents.Add("fb_mobile_activate_app");
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			if (graph == null || graphPath != GraphPath()) { LoadGraph(); }
			string meId = MeId();
			Result result;
			if (string.IsNullOrEmpty(meId))
			{
				AccessToken.CurrentAccessToken = null;
				result = Result.Failed("Login failed: no Facebook user in " + GraphPath());
			}
			else
			{
				AccessToken token = new AccessToken(meId, permissions);
				AccessToken.CurrentAccessToken = token;
				result = Result.Ok(new Dictionary<string, object>
				{
					{ "user_id", meId }, { "access_token", token.TokenString }, { "granted_permissions", token.Permissions.Cast<object>().ToList() }
				});
				result.AccessToken = token;
			}
			if (callback != null) { callback(result); }
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			Result result = IsLoggedIn ? Graph(query ?? string.Empty, method) : Result.Failed("An active access token must be used to query information about the current user.");
			if (callback != null) { callback(result); }
		}

		public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			List<string> recipients = to == null ? new List<string>() : to.Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
			Result result;
			if (!IsLoggedIn) { result = Result.Failed("An active access token must be used to send app requests."); }
			else if (recipients.Count == 0) { result = new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" }; }
			else
			{
				string stranger = recipients.FirstOrDefault(id => FindPerson(id, "friends") == null && FindPerson(id, "invitable_friends") == null);
				if (stranger != null) { result = Result.Failed("(#2) Recipient " + stranger + " is not a friend of " + MeId()); }
				else
				{
					string requestId = "req" + (++requestCount);
					SentRequests.Add(new SentRequest { To = recipients, ActionType = actionType, Data = data, Message = message, ObjectId = objectId, Title = title });
					result = Result.Ok(new Dictionary<string, object> { { "request", requestId }, { "to", recipients.Cast<object>().ToList() } });
					result.RequestID = requestId;
					result.To = recipients;
				}
			}
			if (callback != null) { callback(result); }
		}

		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
		{
			Result result;
			if (!IsLoggedIn) { result = Result.Failed("An active access token must be used to share."); }
			else
			{
				string postId = MeId() + "_" + (Shares.Count + 1);
				Shares.Add(new Share { ContentUrl = contentURL, Title = contentTitle, Description = contentDescription, PhotoUrl = photoURL, PostId = postId });
				result = Result.Ok(new Dictionary<string, object> { { "postId", postId } });
				result.PostId = postId;
			}
			if (callback != null) { callback(result); }
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			AppEvents.Add(logEvent);
		}

		private static string GraphPath()
		{
			string path = Environment.GetEnvironmentVariable("KENO_FB_GRAPH");
			return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "Facebook", "graph.json") : path;
		}

		private static void LoadGraph()
		{
			graphPath = GraphPath();
			graph = File.Exists(graphPath) ? Json.Deserialize(File.ReadAllText(graphPath)) as Dictionary<string, object> : null;
		}

		private static Dictionary<string, object> Me()
		{
			return graph == null ? null : graph.GetValueOrDefault("me") as Dictionary<string, object>;
		}

		private static string MeId()
		{
			Dictionary<string, object> me = Me();
			return me == null ? null : Convert.ToString(me.GetValueOrDefault("id"));
		}

		private static List<object> GraphList(string key)
		{
			List<object> list = graph == null ? null : graph.GetValueOrDefault(key) as List<object>;
			if (list == null && graph != null) { graph[key] = list = new List<object>(); }
			return list ?? new List<object>();
		}

		private static Dictionary<string, object> FindPerson(string id, string listKey)
		{
			return GraphList(listKey).OfType<Dictionary<string, object>>().FirstOrDefault(p => Convert.ToString(p.GetValueOrDefault("id")) == id);
		}

		private static Dictionary<string, object> Fields(Dictionary<string, object> item, string[] fields)
		{
			if (fields == null) { return new Dictionary<string, object>(item); }
			return item.Where(pair => pair.Key == "id" || fields.Contains(pair.Key)).ToDictionary(pair => pair.Key, pair => pair.Value);
		}

		private static Dictionary<string, object> DataList(string key, string[] fields)
		{
			List<object> items = GraphList(key).OfType<Dictionary<string, object>>().Select(item => (object)Fields(item, fields)).ToList();
			return new Dictionary<string, object> { { "data", items }, { "summary", new Dictionary<string, object> { { "total_count", (long)items.Count } } } };
		}

		// Graph paths: /me, /me/friends, /me/invitable_friends, /me/apprequests, /<id>/picture, /<id>; DELETE /<requestId>.
		private static Result Graph(string query, HttpMethod method)
		{
			string[] parts = query.Split(new[] { '?' }, 2);
			string[] segments = parts[0].Trim('/').Split('/');
			string[] fields = null;
			if (parts.Length > 1)
			{
				foreach (string parameter in parts[1].Split('&'))
				{
					if (parameter.StartsWith("fields=")) { fields = Uri.UnescapeDataString(parameter.Substring(7)).Split(',').Select(f => f.Trim()).ToArray(); }
				}
			}
			string meId = MeId();
			string subject = segments[0] == "me" ? meId : segments[0];
			Dictionary<string, object> request = GraphList("apprequests").OfType<Dictionary<string, object>>().FirstOrDefault(r => Convert.ToString(r.GetValueOrDefault("id")) == segments[0]);

			if (method == HttpMethod.DELETE)
			{
				if (segments.Length != 1 || request == null) { return Result.Failed("(#100) Unknown object to delete: " + parts[0]); }
				GraphList("apprequests").Remove(request);
				return Result.Ok(new Dictionary<string, object> { { "success", true } });
			}
			if (method != HttpMethod.GET) { return Result.Failed("(#3) Unsupported " + method + " request: " + parts[0]); }

			Dictionary<string, object> person = subject == meId ? Me() : FindPerson(subject, "friends") ?? FindPerson(subject, "invitable_friends");
			if (segments.Length == 1)
			{
				if (person != null) { return Result.Ok(Fields(person, fields)); }
				if (request != null) { return Result.Ok(Fields(request, fields)); }
			}
			else if (segments.Length == 2 && segments[1] == "picture" && person != null)
			{
				Result picture = Result.Ok(new Dictionary<string, object> { { "width", 50L }, { "height", 50L }, { "is_silhouette", true } });
				picture.Texture = new Texture2D(50, 50);
				return picture;
			}
			else if (segments.Length == 2 && subject == meId && (segments[1] == "friends" || segments[1] == "invitable_friends" || segments[1] == "apprequests"))
			{
				return Result.Ok(DataList(segments[1], fields));
			}
			return Result.Failed("(#803) Some of the aliases you requested do not exist: " + parts[0]);
		}
	}
}
