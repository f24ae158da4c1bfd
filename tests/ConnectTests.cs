using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using KenoServer;
using Prime31;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Keno.Tests
{
	// Issue 4: connecting, offline play, server calls, pause, quit and loading
	public class ConnectTests : GameTest
	{
		// Starts the program again on the same data folder, closed first (quit) or killed
		void Relaunch(bool quit)
		{
			// A quit runs the engine's quit path first, so anything saved on quitting reaches
			// disk; without it the restart behaves like a killed process.
			if (quit)
			{
				Engine.Quit();
			}
			Engine.Reset();
			// Clearing the private static mInstance stops the relaunched game from reusing the
			// Data object of the run before; OnConnected is cleared for the same reason, so old
			// handlers cannot fire.
			typeof(Data).GetField("mInstance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			RalnoNix.OnConnected = null;
			Engine.LoadFirstScene();
		}

		void RunUntilLobby()
		{
			// Waits, with a limit of 30, until the Lobby scene is active and its controller
			// exists, then runs half a second more so the lobby can finish setting up.
			RunUntil(() => Engine.ActiveSceneName == "Lobby" && MainController.Instance != null, 30);
			Run(0.5f);
		}

		// Sits between the game and the server stand-in: a path ending in a key of Faults gets that status, or no answer
		// for 0; the rest are passed on
		sealed class Proxy : IDisposable
		{
			/// <summary>
			/// Keys are matched with EndsWith against the request path; a value of 0 leaves the
			/// request unanswered, any other value is sent back as the status, and a path with no
			/// match is forwarded.
			/// </summary>
			public readonly ConcurrentDictionary<string, int> Faults = new ConcurrentDictionary<string, int>();
			readonly HttpListener listener = new HttpListener();
			readonly HttpClient client = new HttpClient();
			readonly ConcurrentBag<HttpListenerContext> unanswered = new ConcurrentBag<HttpListenerContext>();

			public Proxy(int target)
			{
				// Binding port 0 lets the system pick a free loopback port; the probe is stopped
				// so the HttpListener can take that port.
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				listener.Start();
				Environment.SetEnvironmentVariable("KENO_SERVER", "127.0.0.1:" + port);
				new Thread(() =>
				{
					while (listener.IsListening)
					{
						// Requests are answered one at a time on this thread; errors are swallowed
						// so one bad request doesn't end the loop, and once the listener is closed
						// IsListening turns false and the loop ends.
						try { Answer(listener.GetContext(), target); }
						catch (Exception) { }
					}
				}) { IsBackground = true }.Start();
			}

			void Answer(HttpListenerContext context, int target)
			{
				// With no matching key DefaultIfEmpty gives -1, which means forward; for example
				// "images/Version_1.zip" set to 500 matches any path ending in that name.
				int status = Faults.Where(f => context.Request.Url.AbsolutePath.EndsWith(f.Key)).Select(f => f.Value).DefaultIfEmpty(-1).First();
				if (status == 0)
				{
					// The context is kept and never closed, so the game gets no answer and has to
					// rely on its own timeout.
					unanswered.Add(context);
					return;
				}
				// Fault answers carry a one-byte body; a forwarded request replaces both status
				// and body with the server's.
				byte[] body = new byte[] { (byte)'!' };
				if (status < 0)
				{
					// Forwards with the same method, path and query to the server's loopback port,
					// copying the body and its Content-Type when there is one.
					HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), "http://127.0.0.1:" + target + context.Request.Url.PathAndQuery);
					if (context.Request.HasEntityBody)
					{
						MemoryStream sent = new MemoryStream();
						context.Request.InputStream.CopyTo(sent);
						request.Content = new ByteArrayContent(sent.ToArray());
						request.Content.Headers.TryAddWithoutValidation("Content-Type", context.Request.ContentType);
					}
					HttpResponseMessage response = client.Send(request);
					status = (int)response.StatusCode;
					body = response.Content.ReadAsByteArrayAsync().Result;
				}
				context.Response.StatusCode = status;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}

			public void Dispose()
			{
				listener.Close();
			}
		}

		[Fact]
		public void J1_SessionNewerOnServerIsDownloaded()
		{
			// Keeps the first session file, then uploads a richer session so the server is at
			// update 2, and puts the older file back before a killed relaunch.
			StartGame();
			string file = Path.Combine(dataDir, ".Data", "Session.binary");
			byte[] older = File.ReadAllBytes(file);
			Data.Instance.m_CashInCents = 333300;
			RalnoNix.Instance.UploadSession();
			RunUntil(() => server.Users["test-device"].UpdateNumber == 2);
			// This device still has the older copy
			File.WriteAllBytes(file, older);
			Relaunch(false);
			RunUntilLobby();
			Assert.Equal(333300, Cash);
			// 333300 cents is $3,333.00, and the chips label shows it as "$3,333".
			Assert.Equal("$3,333", MainController.Instance.mainUI.chips.text);
		}

		[Fact]
		public void J2_ErrorAlertOffersTryAgainThenOfflineOnceDataIsOnDisk()
		{
			// The server is stopped before the first scene, so the very first connection fails
			// with no data on disk; the center button, which later offers the offline choice,
			// stays hidden.
			int port = server.Port;
			server.Stop();
			Engine.LoadFirstScene();
			RunUntil(() => Alert("Error!") != null, 30);
			Assert.Equal("Try Again", Alert("Error!").rightButton.GetComponentInChildren<Text>().text);
			Assert.False(Alert("Error!").centerButton.gameObject.activeSelf);

			// The server comes back on the same port, so the Try Again tap can reach it once the
			// game sees the internet again.
			server.Start(port);
			RunUntil(() => Globals.Instance.IsInternetAvailable, 30);
			Tap("Try Again");
			RunUntilLobby();
			Data.Instance.m_CashInCents = 55500;
			// With the server down again, a quit-relaunch finds data on disk, so the alert offers
			// Offline, and offline play keeps the 55500 cents set before quitting.
			server.Stop();
			Relaunch(true);
			RunUntil(() => Alert("Error!") != null, 30);
			Assert.Equal("Try Again", Alert("Error!").centerButton.GetComponentInChildren<Text>().text);
			Tap("Offline");
			RunUntilLobby();
			Assert.True(Globals.Instance.IsOffline);
			Assert.Equal(55500, Cash);
		}

		[Fact]
		public void ServerErrorsAndUnansweredRequestsFailTheConnectionOnce()
		{
			string data = Path.Combine(dataDir, ".Data");
			using (Proxy proxy = new Proxy(server.Port))
			{
				// An image pack that fails is left for the next scene
				proxy.Faults["images/Version_1.zip"] = 500;
				StartGame(false);
				Run(1);
				Assert.Empty(exceptions);
				Assert.Equal(0, Data.Instance.GameImagesResetTimestamp);
				// Connecting Facebook creates user 1001 on the server, so later relaunches have an
				// account to check.
				Tap("Facebook Connect");
				RunUntil(() => Alert("Congratulations!") != null, 30);
				RunUntil(() => server.Users.ContainsKey("1001") && server.Users["1001"].SessionZip != null);

				// Game info, then the session, missing here and answered with an error
				foreach (string[] fault in new[] { new[] { "game-info/download.json", "GameInfo.binary" }, new[] { "users/get-static-session.json", "Session.binary" } })
				{
					proxy.Faults.Clear();
					proxy.Faults[fault[0]] = 500;
					// Deleting the local file forces the download that the proxy fails, so each
					// relaunch must end on the Error alert without exceptions.
					File.Delete(Path.Combine(data, fault[1]));
					Relaunch(true);
					RunUntil(() => Alert("Error!") != null, 30);
					Assert.Empty(exceptions);
				}

				// The server lost the Facebook player and its account check never answers: one failure after the timeout
				proxy.Faults.Clear();
				proxy.Faults["users/check.json"] = 0;
				server.Users.Clear();
				Relaunch(true);
				RunUntil(() => Alert("Error!") != null, 30);
				// Twelve more seconds let the unanswered check time out; the count below must
				// still find exactly one active Error alert, not a second one from the timeout.
				Run(12);
				Assert.Equal(1, Engine.Objects.Where(go => go != null && go.activeInHierarchy).Select(go => go.GetComponent<CustomAlert>())
					.Count(a => a != null && a.titleText.text == "Error!"));
			}
		}

		[Fact]
		public void J3_UnsupportedVersionOpensForceUpdateAndItsStoreUrl()
		{
			// A second server whose game info lists "0.9,2.0" instead of "1.0" is used for this
			// test through KENO_SERVER.
			string json = server.GameInfoJson.Replace("\"supportedVersions\": \"1.0\"", "\"supportedVersions\": \"0.9,2.0\"");
			using (GameServer newer = new GameServer(json))
			{
				newer.Start(0);
				Environment.SetEnvironmentVariable("KENO_SERVER", "127.0.0.1:" + newer.Port);
				Engine.LoadFirstScene();
				RunUntil(() => Find<ForceUpdate>() != null, 30);
				Run(1);
				// The game stays on the Splash scene and does not load the lobby.
				Assert.Equal("Splash", Engine.ActiveSceneName);
				Assert.StartsWith("A new version of Keno", Find<ForceUpdate>().m_Message.text);
				Tap("Update");
				Assert.Equal(new[] { "https://play.google.com/store/apps/details?id=com.norbetra.keno" }, Engine.OpenedUrls);
			}
		}

		[Fact]
		public void J18_SupportMailTokenCrashAndDeleteReachServer()
		{
			StartGame();
			bool? sent = null;
			RalnoNix.Instance.SendSupportMail("Ann", "ann@example.com", "Chips", "Where are they?", ok => sent = ok);
			RalnoNix.Instance.StartCoroutine(RalnoNix.Instance.UploadDeviceTokenToServer("token-1"));
			// An exception thrown in code the engine runs must arrive at the server as a crash
			// report whose reason contains "boom".
			Engine.Invoke(() => throw new InvalidOperationException("boom"));
			RunUntil(() => sent != null && server.DeviceTokens.Count == 1 && server.CrashReports.Any(r => r["reason"].Contains("boom")));
			Assert.True(sent);
			Assert.Equal(("ann@example.com", "Where are they?"), (server.SupportMails[0]["email"], server.SupportMails[0]["description"]));
			Assert.Equal("token-1", server.DeviceTokens[0]["deviceToken"]);

			RalnoNix.Instance.DeleteUser();
			// Deleting the user must both reach the server and remove the local session file.
			RunUntil(() => server.Deleted.Contains("test-device") && !File.Exists(Path.Combine(dataDir, ".Data", "Session.binary")));
			server.Stop();
			sent = null;
			// With the server stopped, the mail callback gets false rather than never being
			// called.
			RalnoNix.Instance.SendSupportMail("Ann", "ann@example.com", "Chips", "Again", ok => sent = ok);
			RunUntil(() => sent != null);
			Assert.False(sent);
		}

		[Fact]
		public void J19_PauseSavesSessionAndSchedulesNotificationsResumeCancelsThem()
		{
			StartGame();
			Data.Instance.m_CashInCents = 424200;
			Data.Instance.m_SpinWheelTimer = 600;
			Engine.Pause(true);
			// Pausing must save the session at once, so the chips value is already in the session
			// dictionary.
			Assert.Equal("424200", RalnoNix.Instance.GetSessionDictionary()["chips"]);
			// The first notification follows the 600-second spin wheel timer; 172800 seconds is
			// two days.
			Assert.Equal(new long[] { 600, 172800 }, EtceteraAndroid.ScheduledNotifications.Select(n => n.secondsFromNow));
			Engine.Pause(false);
			Assert.Empty(EtceteraAndroid.ScheduledNotifications);
			Assert.Equal(-1, Data.Instance.GetNotificationID(4));
		}

		[Fact]
		public void J20_EscapeInLobbyAsksToQuitAndOnlyQuitEnds()
		{
			StartGame();
			// Neutral is answered first, before any dialog is open.
			AndroidNativeFunctions.Answer(DialogInterface.Neutral);
			Engine.PressKey(KeyCode.Escape);
			Run(0.1f);
			Assert.Equal("Quit?", AndroidNativeFunctions.PendingTitle);
			Engine.Invoke(() => AndroidNativeFunctions.Answer(DialogInterface.Negative));
			Run(0.1f);
			// Answering Negative closes the dialog without asking to quit.
			Assert.False(Engine.QuitRequested);
			Engine.PressKey(KeyCode.Escape);
			Run(0.1f);
			Engine.Invoke(() => AndroidNativeFunctions.Answer(DialogInterface.Positive));
			Assert.True(Engine.QuitRequested);
		}

		[Fact]
		public void J22_SceneLoadShowsLoadingDotsUntilSceneIsThere()
		{
			StartGame();
			Tap("Classic");
			// Right after the tap the Loading screen is not there yet; going Home must show it at
			// once and keep it until the Lobby is active.
			Assert.Null(Find<Loading>());
			RunUntil(() => Engine.ActiveSceneName.StartsWith("Game") && GameController.Instance != null);
			Run(0.5f);
			Tap("Home");
			Loading loading = Find<Loading>();
			Assert.NotNull(loading);
			RunUntil(() => Engine.ActiveSceneName == "Lobby");
			Assert.StartsWith("Loading", loading.dot.text);
			Assert.Null(Find<Loading>());
		}

		[Fact]
		public void SessionIsReadBackAsSavedWithTimersRunDownByTimeAway()
		{
			StartGame();
			Data data = Data.Instance;
			string[] timers = { "m_SpinWheelTimer", "m_SpecialBonusTimer", "m_VIPTimer", "m_OneDayTimer", "m_CurrentDealTimer", "m_DealOfTheDayTimer" };
			// Takes every public instance field of Data that is a primitive or a string, so a new
			// field of those kinds is checked without changing this test.
			FieldInfo[] fields = typeof(Data).GetFields(BindingFlags.Public | BindingFlags.Instance)
				.Where(f => f.FieldType.IsPrimitive || f.FieldType == typeof(string)).ToArray();
			Dictionary<string, object> expected = new Dictionary<string, object>();
			for (int i = 0; i < fields.Length; i++)
			{
				// A value no new player has
				Type type = fields[i].FieldType;
				// Bools are flipped, strings become "s" plus the index and numbers become 100 plus
				// the index, converted to the field's type with Convert.ChangeType.
				fields[i].SetValue(data, type == typeof(bool) ? !(bool)fields[i].GetValue(data) : type == typeof(string) ? "s" + i : Convert.ChangeType(100 + i, type));
				// Timers are expected 60 lower because the server time moves 60 ahead before
				// reading back; for example a timer at index 3 set to 103 should come back as 43.
				expected[fields[i].Name] = timers.Contains(fields[i].Name) ? Convert.ChangeType(100 + i - 60, type) : fields[i].GetValue(data);
			}
			data.isVIPRewardAvailable = true;
			RalnoNix.Instance.SaveOfflineSession();
			Timer.Instance.ServerTimeStamp += 60;
			data.Reset();
			Assert.True(data.RefineSession());
			foreach (FieldInfo field in fields)
			{
				// Pairing the name with the value makes a failure name the field that differs.
				Assert.Equal((field.Name, expected[field.Name]), (field.Name, field.GetValue(data)));
			}
			Assert.True(data.isVIPRewardAvailable);
		}

		[Fact]
		public void TimersReachingZeroMoveDealsAndMakeRewardsAvailable()
		{
			StartGame();
			Data data = Data.Instance;
			int vipCalls = 0;
			Data.VIPRewardAvailableCallback += () => vipCalls++;
			data.m_DealOfTheDayIndex = 2;
			data.m_CurrentDealTimer = 5;
			data.m_VIPDaysLeft = 3;
			data.m_VIPTimer = 5;
			data.m_OneDayTimer = 5;
			// Eight seconds pass the 5-second deal, VIP and day timers together.
			Timer.Instance.RunTimers(8);
			// The last deal ended: the first one comes after the delay
			Assert.Equal((0, 0f, 3600f), (data.m_DealOfTheDayIndex, data.m_CurrentDealTimer, data.m_DealOfTheDayTimer));
			Assert.False(MainController.Instance.mainUI.dealOfTheDayButton.activeSelf);
			Assert.True(data.isVIPRewardAvailable && data.isCalendarRewardAvailable);
			Assert.Equal(1, vipCalls);
			// After the 3600-second delay the first deal starts with a 3600-second timer and the
			// delay is at 0.
			Timer.Instance.RunTimers(3600);
			Assert.Equal((0, 3600f, 0f), (data.m_DealOfTheDayIndex, data.m_CurrentDealTimer, data.m_DealOfTheDayTimer));

			// No VIP days left: no reward
			data.isVIPRewardAvailable = false;
			data.m_VIPDaysLeft = 0;
			data.m_VIPTimer = 1;
			Timer.Instance.RunTimers(1);
			Assert.False(data.isVIPRewardAvailable);
		}

		[Fact]
		public void BetIndexIsHighestBetCashCovers40TimesAndNoSpotsPayNothing()
		{
			StartGame();
			Globals.Instance.CurrentRoom = RoomTypes.Room1;
			double[] bets = Data.Instance.GetBets();
			for (int i = 0; i < bets.Length; i++)
			{
				// bets[i] * 4000 is 40 times the bet in cents; a bet of 0.5 gives 2000 cents, and
				// one cent less must drop to the bet below, or stay at index 0 for the first.
				Data.Instance.m_CashInCents = (long)Math.Round(bets[i] * 4000);
				Assert.Equal(i, Data.Instance.GetBetIndexBasedOnCash());
				Data.Instance.m_CashInCents--;
				Assert.Equal(Math.Max(i - 1, 0), Data.Instance.GetBetIndexBasedOnCash());
			}
			Assert.Empty(Data.Instance.GetPayTable(0));
		}

		[Fact]
		public void AlertButtonClosesAlertThenRunsItsCallback()
		{
			StartGame();
			int taps = 0;
			CustomAlert first = Globals.Instance.ShowCustomAlert().SetTitle("Test");
			first.AddButton(Constants.Alignment.Right, "Yes", () =>
			{
				taps++;
				Globals.Instance.ShowCustomAlert().SetTitle("Test");
			});
			Tap("Yes");
			Run(0.1f);
			// Closed; the alert its callback opened stays
			Assert.Equal(1, taps);
			// The stub's == treats a destroyed Object as null, so this checks that the alert was
			// destroyed before the callback's new alert opened.
			Assert.True(first == null);
			Assert.NotNull(Alert("Test"));
		}
	}
}
