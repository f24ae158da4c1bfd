using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

namespace Keno
{
	// Facebook login, friends, gifts (app requests) and sharing. Lives on the "FacebookManager"
	// object of the Splash scene and is kept across scenes.
	public class FacebookManager : MonoBehaviour
	{
		private const string STORE_URL = "https://play.google.com/store/apps/details?id=com.norbetra.keno";

		public struct Friend
		{
			public string ID;
			public string Name;
			public Texture2D Picture;
			public List<Gift> Gifts;
			public bool IsAsking;
			public bool IsSending;
			public bool CanSend;
			public bool CanAsk;
			public bool IsInvitable;
		}

		public struct Gift
		{
			public string ID;
			public string Type;
		}

		public static Globals.StatusCallback LoginCallback;
		public static Globals.Callback UpdateGiftsCountCallback;

		public Dictionary<string, Friend> friendsDictionary = new Dictionary<string, Friend>();
		public List<GameObject> friendsObjectPool = new List<GameObject>();
		public bool isGiftingReady;
		public Texture2D userPicture;
		public string userName = string.Empty;

		private static FacebookManager mInstance;
		public static FacebookManager Instance
		{
			get
			{
				// A destroyed manager compares equal to null, so it is looked up again.
				if (mInstance == null)
				{
					mInstance = GameObject.Find("FacebookManager").GetComponent<FacebookManager>();
				}
				return mInstance;
			}
		}

		private void Awake()
		{
			DontDestroyOnLoad(gameObject);
			FB.Init(OnInitComplete);
		}

		private void OnInitComplete()
		{
			// The connection starts one frame later, so every object of the Splash scene has run
			// its Awake and Start first (the SDK may call back at once).
			StartCoroutine(StartingConnection());
		}

		private IEnumerator StartingConnection()
		{
			yield return null;
			// A login kept from the last start logs in again: that reads the friends and gifts, then connects.
			if (FB.IsLoggedIn)
			{
				Login();
			}
			else
			{
				RalnoNix.Instance.ConnectionState = RalnoNix.ConnectionStates.GetLatestGameInfoVersion;
			}
		}

		#region LOGIN
		public void Login()
		{
			FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, OnLoginComplete);
		}

		private void OnLoginComplete(ILoginResult result)
		{
			if (string.IsNullOrEmpty(result.Error) && !result.Cancelled && FB.IsLoggedIn)
			{
				// A new login starts from a clean list; the rows in friendsObjectPool are reused.
				isGiftingReady = false;
				friendsDictionary.Clear();
				userName = string.Empty;
				userPicture = null;

				FB.API("/me?fields=id,name", HttpMethod.GET, OnUserInfoReceived);
			}
			else
			{
				if (LoginCallback != null)
				{
					LoginCallback(false);
				}
				// A kept login that fails at start still connects, as a guest.
				if (RalnoNix.Instance.ConnectionState == RalnoNix.ConnectionStates.NotConnected)
				{
					RalnoNix.Instance.ConnectionState = RalnoNix.ConnectionStates.GetLatestGameInfoVersion;
				}
			}
		}

		private void OnUserInfoReceived(IGraphResult result)
		{
			if (IsSuccess(result) && result.ResultDictionary.ContainsKey("name"))
			{
				userName = Convert.ToString(result.ResultDictionary["name"]);
			}
			FB.API("/me/picture", HttpMethod.GET, OnUserPictureReceived);
		}

		private void OnUserPictureReceived(IGraphResult result)
		{
			if (IsSuccess(result) && result.Texture != null)
			{
				userPicture = result.Texture;
			}
			FB.API("/me/friends", HttpMethod.GET, OnFriendsReceived);
		}

		private void OnFriendsReceived(IGraphResult result)
		{
			// Friends who play the game
			AddFriends(result, false);
			FB.API("/me/invitable_friends", HttpMethod.GET, OnInvitableFriendsReceived);
		}

		private void OnInvitableFriendsReceived(IGraphResult result)
		{
			// Friends who can be invited to the game
			AddFriends(result, true);
			LoadFriendsPictures();
			FB.API("/me/apprequests", HttpMethod.GET, OnAppRequestsReceived);
		}

		private void OnAppRequestsReceived(IGraphResult result)
		{
			foreach (object item in GetDataList(result))
			{
				Dictionary<string, object> request = (Dictionary<string, object>)item;
				string senderID = Convert.ToString(((Dictionary<string, object>)request["from"])["id"]);

				// Requests from people who are not in the friends list are skipped.
				Friend friend;
				if (!friendsDictionary.TryGetValue(senderID, out friend))
				{
					continue;
				}

				Gift gift = new Gift();
				gift.ID = Convert.ToString(request["id"]);
				gift.Type = Convert.ToString(request["data"]);
				friend.IsSending |= gift.Type.Equals("Send");
				friend.IsAsking |= gift.Type.Equals("Ask");
				friend.Gifts.Add(gift);
				friendsDictionary[senderID] = friend;
			}

			OnLoginDataReady();
		}

		private void OnLoginDataReady()
		{
			isGiftingReady = true;

			if (LoginCallback != null)
			{
				LoginCallback(true);
			}

			if (UpdateGiftsCountCallback != null)
			{
				UpdateGiftsCountCallback();
			}

			// Connect again so the session of the Facebook player is synced.
			RalnoNix.Instance.ConnectionState = RalnoNix.ConnectionStates.GetLatestGameInfoVersion;
		}

		private void AddFriends(IGraphResult result, bool isInvitable)
		{
			foreach (object item in GetDataList(result))
			{
				Dictionary<string, object> person = (Dictionary<string, object>)item;

				// A friend who plays is never listed again as invitable.
				string id = Convert.ToString(person["id"]);
				if (friendsDictionary.ContainsKey(id))
				{
					continue;
				}

				Friend friend = new Friend();
				friend.ID = id;
				friend.Name = Convert.ToString(person["name"]);
				friend.Gifts = new List<Gift>();
				friend.CanSend = true;
				friend.CanAsk = true;
				friend.IsInvitable = isInvitable;
				friendsDictionary.Add(id, friend);
			}
		}

		private void LoadFriendsPictures()
		{
			foreach (string id in new List<string>(friendsDictionary.Keys))
			{
				string friendID = id;
				FB.API("/" + friendID + "/picture", HttpMethod.GET, (IGraphResult result) =>
				{
					Friend friend;
					if (IsSuccess(result) && result.Texture != null && friendsDictionary.TryGetValue(friendID, out friend))
					{
						friend.Picture = result.Texture;
						friendsDictionary[friendID] = friend;
					}
				});
			}
		}

		private static bool IsSuccess(IResult result)
		{
			return result != null && string.IsNullOrEmpty(result.Error) && !result.Cancelled && result.ResultDictionary != null;
		}

		private static List<object> GetDataList(IResult result)
		{
			object data;
			if (IsSuccess(result) && result.ResultDictionary.TryGetValue("data", out data) && data is List<object>)
			{
				return (List<object>)data;
			}
			return new List<object>();
		}
		#endregion

		#region GIFTS
		public int GetGiftsCount()
		{
			// One inbox row for each friend asking and one for each friend sending.
			int count = 0;
			foreach (Friend friend in friendsDictionary.Values)
			{
				if (friend.Gifts.Exists(gift => gift.Type.Equals("Ask")))
				{
					count++;
				}
				if (friend.Gifts.Exists(gift => gift.Type.Equals("Send")))
				{
					count++;
				}
			}
			return count;
		}

		public int GetBlackjackFriendsCount()
		{
			// Friends who play the game
			int count = 0;
			foreach (Friend friend in friendsDictionary.Values)
			{
				if (!friend.IsInvitable)
				{
					count++;
				}
			}
			return count;
		}

		public void DeleteRequest(string requestID)
		{
			FB.API("/" + requestID, HttpMethod.DELETE, null);

			// The gift leaves the inbox at once, so the lobby's badge counts the ones left.
			foreach (Friend friend in friendsDictionary.Values)
			{
				friend.Gifts.RemoveAll(gift => gift.ID == requestID);
			}
			if (UpdateGiftsCountCallback != null)
			{
				UpdateGiftsCountCallback();
			}
		}

		public void SendAppRequests(List<string> friendIDs, OGActionType actionType)
		{
			bool isAsking = actionType == OGActionType.ASKFOR;
			string message = isAsking ? "Please send me some free chips in Keno!" : "Here are some free chips for you in Keno!";
			string title = isAsking ? "Ask for chips" : "Send chips";
			List<string> ids = new List<string>(friendIDs);

			FB.AppRequest(message, actionType, null, ids, isAsking ? "Ask" : "Send", title, (IAppRequestResult result) =>
			{
				if (!string.IsNullOrEmpty(result.Error) || result.Cancelled)
				{
					return;
				}

				// A friend is sent to (or asked) once; the struct is written back into the dictionary.
				foreach (string id in ids)
				{
					Friend friend;
					if (friendsDictionary.TryGetValue(id, out friend))
					{
						if (isAsking)
						{
							friend.CanAsk = false;
						}
						else
						{
							friend.CanSend = false;
						}
						friendsDictionary[id] = friend;
					}
				}
			});
		}
		#endregion

		#region SHARE
		public void ShareOnFacebook(string title, string description)
		{
			FB.ShareLink(new Uri(STORE_URL), title, description, null, null);
		}
		#endregion

		#region SESSION
		public Dictionary<string, object> GetSerializedFriendsDictionary()
		{
			// What the session keeps of each friend: id -> {"CanSend", "CanAsk"}
			Dictionary<string, object> serializedFriends = new Dictionary<string, object>();
			foreach (KeyValuePair<string, Friend> pair in friendsDictionary)
			{
				Dictionary<string, object> values = new Dictionary<string, object>();
				values.Add("CanSend", pair.Value.CanSend);
				values.Add("CanAsk", pair.Value.CanAsk);
				serializedFriends.Add(pair.Key, values);
			}
			return serializedFriends;
		}

		public void SetSerializedFriendsDictionary(object data)
		{
			// The inverse of GetSerializedFriendsDictionary, applied only to the friends that are known.
			IDictionary<string, object> serializedFriends = data as IDictionary<string, object>;
			if (serializedFriends == null)
			{
				return;
			}

			foreach (KeyValuePair<string, object> pair in serializedFriends)
			{
				IDictionary<string, object> values = pair.Value as IDictionary<string, object>;
				Friend friend;
				if (values == null || !friendsDictionary.TryGetValue(pair.Key, out friend))
				{
					continue;
				}

				if (values.ContainsKey("CanSend") && values["CanSend"] != null)
				{
					friend.CanSend = Convert.ToBoolean(values["CanSend"]);
				}
				if (values.ContainsKey("CanAsk") && values["CanAsk"] != null)
				{
					friend.CanAsk = Convert.ToBoolean(values["CanAsk"]);
				}
				friendsDictionary[pair.Key] = friend;
			}
		}
		#endregion
	}
}
