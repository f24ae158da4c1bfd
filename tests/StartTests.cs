using System.IO;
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
			RunUntil(() => server.Users["test-device"].UpdateNumber == 2);
			RestartGame();
			Assert.Equal(123400, Cash);
			Assert.Equal("$1,234", MainController.Instance.mainUI.chips.text);
		}
	}
}
