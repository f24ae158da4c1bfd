/*
 * Starts a new player against the GameServer and checks that the server knows the device and
 * receives its session. It then restarts on the same data folder and checks that saved cash comes
 * back. A second server, sharing the same user record but with a raised version and ads reward,
 * checks that a restart picks up the new game info.
 */
using System;
using System.IO;
using KenoServer;
using Xunit;

namespace Keno.Tests
{
	// Issue 4: start and connect
	public class StartTests : GameTest
	{
		[Fact]
		public void J1_NewPlayerReachesLobbyAndSecondStartKeepsCash()
		{
			StartGame();
			Assert.Equal(100000, Cash);
			Assert.True(server.Users.ContainsKey("test-device"));
			RunUntil(() => server.Users["test-device"].SessionZip != null);
			Assert.True(File.Exists(Path.Combine(dataDir, ".Data", "GameInfo.binary")));

			Data.Instance.m_CashInCents = 123400;
			RalnoNix.Instance.UploadSession();
			// Waits until the server has counted the second update, so the restart reads back
			// 123400 cents.
			RunUntil(() => server.Users["test-device"].UpdateNumber == 2);
			RestartGame();
			Assert.Equal(123400, Cash);
			Assert.Equal("$1,234", MainController.Instance.mainUI.chips.text);

			// A raised game info version reaches the returning player
			using (GameServer updated = new GameServer(server.GameInfoJson.Replace("\"version\": 1", "\"version\": 2").Replace("\"adsReward\": 100", "\"adsReward\": 250")))
			{
				// Sharing the user record makes the player a returning one.
				updated.Users["test-device"] = server.Users["test-device"];
				updated.Start(0);
				Environment.SetEnvironmentVariable("KENO_SERVER", "127.0.0.1:" + updated.Port);
				RestartGame();
				Assert.Equal(250, Data.Instance.m_AdsReward);
				Assert.Equal(123400, Cash);
			}
		}
	}
}
