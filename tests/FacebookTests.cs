/*
 * Xunit tests of Facebook login or guest play, the first-login reward, sharing, and gifting with
 * friends. The Facebook classes record shares and sent requests in FB.Shares and FB.SentRequests,
 * and friends and requests come from a graph file chosen by KENO_FB_GRAPH. LogIn, OpenGifting and
 * Search drive the UI the way a player would, and Rows and Shown look only at active objects, so
 * anything hidden or destroyed does not count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;

namespace Keno.Tests
{
	// Issue 7: Facebook login or guest, first-login reward, share, gifting with friends
	public class FacebookTests : GameTest
	{
		[Fact]
		public void J13_GuestClosesLoginAndOpensCalendar()
		{
			// StartGame(false) stops on the Login screen; with a calendar reward waiting, Guest
			// must close it and open the calendar.
			StartGame(false);
			Assert.NotNull(Find<Login>());
			Data.Instance.isCalendarRewardAvailable = true;
			Tap("Guest");
			Run(0.2f);
			Assert.Null(Find<Login>());
			Assert.True(Shown("Calender"));
			Assert.False(Data.Instance.isFirstLaunch);
		}

		[Fact]
		public void J13_FacebookConnectSyncsAndRewardsOnce()
		{
			StartGame(false);
			// Points the graph at none.json, which this test never writes, so the login fails.
			Environment.SetEnvironmentVariable("KENO_FB_GRAPH", Path.Combine(dataDir, "none.json"));
			Tap("Facebook Connect");
			Assert.Equal("Login failed.", MessageAlertText());
			Assert.False(FB.IsLoggedIn);
			Assert.NotNull(Find<Login>());

			// With the graph back: "Logging" while the login runs (seen first), then "Syncing"
			Environment.SetEnvironmentVariable("KENO_FB_GRAPH", null);
			string shown = null;
			Globals.StatusCallback seeLogging = ok => shown = MessageAlertText();
			// Putting this handler first in the delegate makes it read the message while "Logging"
			// still shows, before the game's handler changes it.
			FacebookManager.LoginCallback = seeLogging + FacebookManager.LoginCallback;
			Run(1.5f); // the failure message closes itself
			Tap("Facebook Connect");
			Assert.StartsWith("Logging", shown);
			Assert.Equal("Syncing", MessageAlertText());
			Assert.Equal("1001", Data.Instance.FacebookID);
			RunUntil(() => Alert("Congratulations!") != null, 30);
			Assert.Equal("Alex Player", Data.Instance.FacebookName);
			RunUntil(() => server.Users.ContainsKey("1001") && server.Users["1001"].SessionZip != null);
			Tap("Collect");
			Run(3);
			// A new player starts at 100000 cents, as the second device shows below, so the
			// first-login reward adds 500000.
			Assert.Equal(600000, Cash);

			// The same Facebook player on a new device gets that session, without a second reward
			FB.LogOut();
			// A new device id and data folder make the next start look like another device with no
			// session.
			Environment.SetEnvironmentVariable("KENO_DEVICE_ID", "device-2");
			Environment.SetEnvironmentVariable("KENO_DATA_DIR", Path.Combine(dataDir, "device-2"));
			RestartGame();
			Assert.Equal(100000, Cash);
			Tap("Facebook Connect");
			// The server's session brings the cash to 600000 and no second reward alert appears.
			RunUntil(() => Cash == 600000 && MessageAlertText() == null, 30);
			Assert.Null(Alert("Congratulations!"));

			// The next start keeps the login on the device; once the user is deleted, the start after asks again
			RestartGame();
			Assert.Equal(600000, Cash);
			Assert.Null(Find<Login>());
			Call("RalnoNix DeleteUser");
			RunUntil(() => !Directory.Exists(Path.Combine(dataDir, "device-2", ".Data")));
			RestartGame();
			Assert.NotNull(Find<Login>());
		}

		[Fact]
		public void J13_DailyBonusSharesAndCountsFriends()
		{
			LogIn();
			Tap("SpinWheel");
			Tap("Spin");
			Run(0.2f);
			// The friends bonus reads $400 with the friends in this graph.
			Assert.Equal("$400", Find<DailyBonus>().friendsBonus.text);
			Tap("Share");
			Assert.Equal("Daily Bonus", FB.Shares.Single().Title);

			FB.LogOut();
			Call("DailyBonus OnFBShareButtonClicked");
			Assert.Equal("You're not logged into Facebook.", Alert("Sorry!").messageText.text);
			// Sharing while logged out shows the Sorry alert and adds no share.
			Assert.Single(FB.Shares);
		}

		[Fact]
		public void J14_GiftButtonInboxAcceptAndSendOnce()
		{
			StartGame();
			Tap("Gift");
			Assert.True(Shown("FBGift-Alert"));
			Tap("Close");
			LogIn(false);
			// The count shows 3, one for each inbox row listed below.
			Assert.Equal("3", MainController.Instance.mainUI.giftsCountText.text);
			OpenGifting();
			Assert.Equal(new[] { "Dana Brooks requested you for gifts.", "Sam Rivera sent you free gifts.", "Priya Shah sent you free gifts." },
				Rows<FacebookGift>().Select(g => g.messageText.text));

			long cash = Cash;
			Tap("Accept");
			Assert.NotNull(Alert("Watch Video"));
			Tap("Collect");
			Run(1);
			Assert.Equal(cash + 25000, Cash);
			Assert.Equal("2", MainController.Instance.mainUI.giftsCountText.text);
			Tap("Send");
			Assert.Equal(new[] { "2001" }, FB.SentRequests.Single().To);
			Assert.Equal(OGActionType.SEND, FB.SentRequests[0].ActionType);
			Assert.Single(Rows<FacebookGift>());

			// No ad ready: the video path keeps the 250 and the entry is gone
			typeof(AdManager).GetProperty("IsReady").SetValue(AdManager.Instance, false);
			cash = Cash;
			Tap("Accept");
			Tap("Watch Video");
			Run(1);
			Assert.Equal(cash + 25000, Cash);
			Assert.Empty(Rows<FacebookGift>());
			Tap("Close");
			Run(0.1f);

			// Closing pools the rows and reopening reuses them; Dana, sent to, cannot be picked again
			Tap("GiftsTab");
			Tap("Send Gifts");
			GameObject[] rows = Rows<FacebookFriend>().Select(f => f.gameObject).ToArray();
			Tap("Close");
			Assert.Equal(7, FacebookManager.Instance.friendsObjectPool.Count);
			OpenGifting();
			Assert.Empty(FacebookManager.Instance.friendsObjectPool);
			Tap("GiftsTab");
			Tap("Send Gifts");
			Assert.Equal(rows, Rows<FacebookFriend>().Select(f => f.gameObject));
			Tap("Select All");
			Tap("SendRequest");
			// 2001 was sent to already and cannot be picked, so Select All reaches only 2002 to
			// 2004.
			Assert.Equal(new[] { "2002", "2003", "2004" }, FB.SentRequests[1].To);
		}

		[Fact]
		public void J14_RequestInviteAndSearch()
		{
			LogIn();
			OpenGifting();
			Tap("GiftsTab");
			Tap("Request Gifts");
			Tap("SendRequest");
			Assert.Equal("Please select friends to request gifts.", Alert("Sorry!").messageText.text);
			Tap("Ok");
			Tap("Select All");
			Tap("SendRequest");
			Assert.Equal(OGActionType.ASKFOR, FB.SentRequests.Single().ActionType);
			Assert.Equal(new[] { "2001", "2002", "2003", "2004" }, FB.SentRequests[0].To);
			Tap("Invite Friends");
			Tap("Maria Gomez");
			Tap("SendRequest");
			Assert.Equal(new[] { "inv-3002" }, FB.SentRequests[1].To);

			Tap("Send Gifts");
			Search("sam");
			Assert.Equal(new[] { "Sam Rivera" }, Rows<FacebookFriend>().Select(f => f.Friend.Name));
			Search("zzz");
			Assert.Equal("No Friend found with this name.", Alert("Sorry!").messageText.text);
			// A search with no match shows the alert and keeps the four rows.
			Assert.Equal(4, Rows<FacebookFriend>().Length);
		}

		[Fact]
		public void GiftsCountCountsBothKindsAndSessionKeepsCanSendCanAsk()
		{
			// Dana asks and sends: two inbox rows
			string graph = Path.Combine(dataDir, "graph.json");
			Directory.CreateDirectory(dataDir);
			// Copies the bundled graph and puts a fourth request, a Send from 2001, at the start
			// of apprequests, so the count reads 4.
			File.WriteAllText(graph, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Facebook", "graph.json"))
				.Replace("\"apprequests\": [", "\"apprequests\": [ { \"id\": \"r4\", \"from\": { \"id\": \"2001\" }, \"data\": \"Send\" },"));
			Environment.SetEnvironmentVariable("KENO_FB_GRAPH", graph);
			LogIn();
			Assert.Equal("4", MainController.Instance.mainUI.giftsCountText.text);
			FacebookManager.Instance.SendAppRequests(new List<string> { "2001" }, OGActionType.SEND);
			FacebookManager.Instance.SendAppRequests(new List<string> { "2002" }, OGActionType.ASKFOR);

			RestartGame();
			Assert.Equal("4", MainController.Instance.mainUI.giftsCountText.text);
			var friends = FacebookManager.Instance.friendsDictionary;
			// Sending to 2001 clears its CanSend and asking 2002 clears its CanAsk, and both must
			// survive the restart; 2003 keeps both.
			Assert.Equal(new[] { false, true, true, false, true, true }, new[] { friends["2001"].CanSend, friends["2001"].CanAsk,
				friends["2002"].CanSend, friends["2002"].CanAsk, friends["2003"].CanSend, friends["2003"].CanAsk });
		}

		void LogIn(bool start = true)
		{
			// With start false the game is already running, so the login screen is opened through
			// the main UI's handler before the tap.
			if (start)
			{
				StartGame(false);
				Tap("Facebook Connect");
			}
			else
			{
				Call("MainUI OnFacebookConnectClicked");
				Tap("Facebook Connect");
			}
			RunUntil(() => Alert("Congratulations!") != null, 30);
			Tap("Collect");
			Run(0.5f);
		}

		void OpenGifting()
		{
			Tap("Gift");
			// Gifting is ready once the message alert reads "Done.".
			RunUntil(() => MessageAlertText() == "Done.");
		}

		void Search(string text)
		{
			Tap("Search");
			// The typing is run through the engine, then a tenth of a second lets the search
			// apply.
			Engine.Invoke(() => TouchScreenKeyboard.Type(text));
			Run(0.1f);
		}

		static T[] Rows<T>() where T : Component
		{
			// Rows come in the order of Engine.Objects, which the tests compare against directly.
			return Engine.Objects.Where(go => go != null && go.activeInHierarchy).Select(go => go.GetComponent<T>()).Where(c => c != null).ToArray();
		}

		static bool Shown(string name)
		{
			return Engine.Objects.Any(go => go != null && go.activeInHierarchy && go.name == name);
		}
	}
}
