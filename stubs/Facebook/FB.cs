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
		IDictionary<string, object> ResultDictionary { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult { }
	public interface IGraphResult : IResult { Texture2D Texture { get; } }
	public interface IAppRequestResult : IResult { }
	public interface IShareResult : IResult { }

	/// <summary>
	/// POST is missing here although the SDK has it, so no graph write other than DELETE can be
	/// made.
	/// </summary>
	public enum HttpMethod { GET, DELETE }
	public enum OGActionType { SEND = 0, ASKFOR = 1 }

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string UserId { get; private set; }

		internal AccessToken(string userId)
		{
			UserId = userId;
		}
	}

	internal sealed class Result : ILoginResult, IGraphResult, IAppRequestResult, IShareResult
	{
		public string Error { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public bool Cancelled { get; set; }
		public Texture2D Texture { get; set; }

		public static Result Failed(string error) { return new Result { Error = error }; }

		public static Result Ok(Dictionary<string, object> body) { return new Result { ResultDictionary = body }; }
	}

	public static class FB
	{
		public sealed class SentRequest
		{
			public List<string> To;
			public OGActionType ActionType;
		}

		public sealed class Share
		{
			public string Title;
		}

		public static readonly List<SentRequest> SentRequests = new List<SentRequest>();
		public static readonly List<Share> Shares = new List<Share>();
		public static readonly List<string> AppEvents = new List<string>();

		private static Dictionary<string, object> graph;
		private static string graphPath;

		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		// The graph is read from KENO_FB_GRAPH at Init, like a fresh app start; the login is kept on the device, as the SDK
		// keeps its token, while "me" is the same user.
		public static void Init(InitDelegate onInitComplete = null)
		{
			LoadGraph();
			string keptId = File.Exists(TokenPath()) ? File.ReadAllText(TokenPath()) : null;
			if (keptId != null && keptId == MeId()) { AccessToken.CurrentAccessToken = new AccessToken(keptId); }
			else { LogOut(); }
			if (onInitComplete != null) { onInitComplete(); }
		}

		public static void ActivateApp()
		{
			AppEvents.Add("fb_mobile_activate_app");
		}

		/// <summary>
		/// The permissions are ignored and no login dialog appears: the player is logged in at once
		/// as the graph's "me", while the SDK asks the player and grants the requested permissions.
		/// </summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			if (graph == null || graphPath != GraphPath()) { LoadGraph(); }
			string meId = MeId();
			Result result;
			if (string.IsNullOrEmpty(meId))
			{
				LogOut();
				result = Result.Failed("Login failed: no Facebook user in " + GraphPath());
			}
			else
			{
				AccessToken.CurrentAccessToken = new AccessToken(meId);
				File.WriteAllText(TokenPath(), meId);
				result = Result.Ok(new Dictionary<string, object> { { "user_id", meId } });
			}
			if (callback != null) { callback(result); }
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			File.Delete(TokenPath());
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			Result result = IsLoggedIn ? Graph(query ?? string.Empty, method) : Result.Failed("An active access token must be used to query information about the current user.");
			if (callback != null) { callback(result); }
		}

		/// <summary>
		/// No request dialog is shown, unlike the SDK: message, objectId, data and title are
		/// ignored, the listed friends get the request at once, and an empty list gives a cancelled
		/// result.
		/// </summary>
		public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			List<string> recipients = to == null ? new List<string>() : to.Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
			Result result;
			if (!IsLoggedIn) { result = Result.Failed("An active access token must be used to send app requests."); }
			else if (recipients.Count == 0) { result = new Result { Cancelled = true }; }
			else
			{
				string stranger = recipients.FirstOrDefault(id => FindPerson(id, "friends") == null && FindPerson(id, "invitable_friends") == null);
				if (stranger != null) { result = Result.Failed("(#2) Recipient " + stranger + " is not a friend of " + MeId()); }
				else
				{
					SentRequests.Add(new SentRequest { To = recipients, ActionType = actionType });
					result = Result.Ok(new Dictionary<string, object> { { "to", recipients.Cast<object>().ToList() } });
				}
			}
			if (callback != null) { callback(result); }
		}

		/// <summary>
		/// No share dialog opens, unlike the SDK: only the title is kept, and the links and
		/// description are ignored.
		/// </summary>
		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
		{
			Result result;
			if (!IsLoggedIn) { result = Result.Failed("An active access token must be used to share."); }
			else
			{
				Shares.Add(new Share { Title = contentTitle });
				result = Result.Ok(new Dictionary<string, object> { { "postId", MeId() + "_" + Shares.Count } });
			}
			if (callback != null) { callback(result); }
		}

		/// <summary>
		/// valueToSum and parameters are dropped in this stub, while the SDK sends them with the
		/// event.
		/// </summary>
		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			AppEvents.Add(logEvent);
		}

		private static string GraphPath()
		{
			string path = Environment.GetEnvironmentVariable("KENO_FB_GRAPH");
			return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "Facebook", "graph.json") : path;
		}

		private static string TokenPath()
		{
			return Path.Combine(Application.persistentDataPath, "FacebookToken.txt");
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

			Dictionary<string, object> person = subject == meId ? Me() : FindPerson(subject, "friends") ?? FindPerson(subject, "invitable_friends");
			if (segments.Length == 1)
			{
				if (person != null) { return Result.Ok(Fields(person, fields)); }
				if (request != null) { return Result.Ok(Fields(request, fields)); }
			}
			else if (segments.Length == 2 && segments[1] == "picture" && person != null)
			{
				// Every picture is a blank 50 by 50 silhouette here, not the profile image the
				// Graph API returns.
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
