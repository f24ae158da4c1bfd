/*
 * Runs a started game's lobby and checks its counters, timers, rotating promotion slot and the
 * popups it opens, reading both UI components and Data.Instance. Helpers find which of four
 * promotion buttons holds the shared slot, open prefabs the way the host does, and capture console
 * output during an action. Each captured line is tagged with the message alert shown at that
 * moment, so billing and ad log lines can be checked against the alert on screen. Several tests
 * shorten Data timers directly and then step the clock past them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Keno.Tests
{
	// Issue 6: the lobby and its popups
	public class LobbyTests : GameTest
	{
		static MainUI UI { get { return MainController.Instance.mainUI; } }

		// The promotion button now in the shared slot
		static string Slot()
		{
			// First() throws if none of the four buttons is active, so an empty slot fails the
			// test.
			return new[] { UI.storeButton, UI.freeChipsButton, UI.facebookButton, UI.dealOfTheDayButton }.First(b => b.activeSelf).name;
		}

		static void ShowInSlot(string name)
		{
			// Four arrow taps are enough to reach any of the four buttons; the assert fails if the
			// name never appears.
			for (int i = 0; i < 4 && Slot() != name; i++)
			{
				Tap("Arrow");
			}
			Assert.Equal(name, Slot());
		}

		// A screen opened over the lobby
		static bool IsOpen(string name)
		{
			// Counts only objects parented directly to the alerts transform, so an object with the
			// same name elsewhere does not count.
			return Engine.Objects.Any(go => go != null && go.activeInHierarchy && go.name == name && go.transform.parent == RalnoNix.Instance.alertsTransform);
		}

		// What the host's "open <prefab>" does
		void Open(string prefab)
		{
			Engine.Invoke(() => Globals.Instance.Instantiate<Transform>(prefab));
			Run(0.1f);
		}

		// The printed lines, each with the message alert shown at that moment
		sealed class Probe : StringWriter
		{
			/// <summary>
			/// Only WriteLine(string) is overridden, so text written any other way is captured
			/// without the alert tag.
			/// </summary>
			public override void WriteLine(string value)
			{
				// With no alert open the tag is empty, which gives lines like "text | ".
				base.WriteLine(value + " | " + MessageAlertText());
			}
		}

		static string Output(Action action)
		{
			TextWriter console = Console.Out;
			Probe probe = new Probe();
			Console.SetOut(probe);
			// The finally restores the real console even when the action's assert throws.
			try { action(); }
			finally { Console.SetOut(console); }
			return probe.ToString();
		}

		// A new player who logs in to Facebook once the game images are on disk; the lobby reloads with them
		void StartOnFacebook()
		{
			StartGame(false);
			// The login waits until the images timestamp is 1, so the lobby reload after login can
			// use the stored images.
			RunUntil(() => Data.Instance.GameImagesResetTimestamp == 1);
			Tap("FacebookConnect");
			RunUntil(() => Alert("Congratulations!") != null);
			Run(0.6f);
		}

		[Fact]
		public void J4_LobbyShowsCashTimersBannersGiftsAvatarRotatesAndWakes()
		{
			StartOnFacebook();
			// A new player's 100000 cents, shown as whole dollars.
			Assert.Equal("$1,000", UI.chips.text);
			Assert.True(UI.spinWheel.interactable);
			Assert.Equal("Spin", UI.spinWheelTimer.text);
			Assert.True(UI.SpecialBonus.interactable);
			Assert.Equal("Spin", UI.specialBonusText.text);
			Assert.Equal("", UI.specialBonusTimer.text);
			// The deal timer shows just under an hour, in the form 00:5x:xx.
			Assert.Matches(new Regex("^00:5\\d:\\d\\d$"), UI.currentDealTimer.text);
			Assert.Equal(new[] { "Max Bet - 25¢", "Max Bet - $1", "Max Bet - $5" },
				UI.lobbyBanners.Select(b => b.GetComponent<Banner>().maximumBetText.text));
			Assert.All(UI.lobbyBanners, b => Assert.NotNull(b.sprite.texture));
			Assert.Equal("3", UI.giftsCountText.text);
			Assert.True(UI.giftsCountText.gameObject.activeInHierarchy);
			// The avatar must hold the same texture object as the Facebook picture, not merely an
			// equal one.
			Assert.Same(FacebookManager.Instance.userPicture, UI.avatar.sprite.texture);

			// Free chips, deal, store for a Facebook player at VIP 0 with a deal running: on the arrow, then every 5 s
			string[] cycle = { "FreeChips", "DealOfTheDay", "Store" };
			// The cycle wraps: from Store (index 2) the next button is (2 + 1) % 3 = 0, FreeChips.
			string before = Slot();
			Tap("Arrow");
			string shown = Slot();
			Assert.Equal(cycle[(Array.IndexOf(cycle, before) + 1) % 3], shown);
			// The first automatic change must come between 3.9 and 4.1 game seconds after the tap,
			// and the next between 4.7 and 5.0 s after that.
			Run(3.9f);
			Assert.Equal(shown, Slot());
			Run(0.2f);
			Assert.Equal(cycle[(Array.IndexOf(cycle, shown) + 1) % 3], Slot());
			shown = Slot();
			Run(4.7f);
			Assert.Equal(shown, Slot());
			Run(0.3f);
			Assert.Equal(cycle[(Array.IndexOf(cycle, shown) + 1) % 3], Slot());

			// The Check calls make both buttons read the two-second timers right away. After a
			// tenth of a second each shows 00:00:01, and two more seconds turn both back to Spin.
			Data.Instance.m_SpinWheelTimer = 2;
			Data.Instance.m_SpecialBonusTimer = 2;
			MainController.Instance.CheckAndEnableSpinWheel();
			MainController.Instance.CheckAndEnableSpecialBonus();
			Run(0.1f);
			Assert.False(UI.spinWheel.interactable);
			Assert.False(UI.SpecialBonus.interactable);
			Assert.Equal("00:00:01", UI.spinWheelTimer.text);
			Assert.Equal("00:00:01", UI.specialBonusTimer.text);
			Assert.Equal("Next Bonus", UI.specialBonusText.text);
			Run(2);
			Assert.True(UI.spinWheel.interactable);
			Assert.True(UI.SpecialBonus.interactable);
			Assert.Equal("Spin", UI.specialBonusText.text);
		}

		[Fact]
		public void J8_SpinWheelOpensDailyBonusCollectCreditsThenSpinSaleFails()
		{
			StartOnFacebook();
			Tap("SpinWheel");
			Tap("Spin");
			Run(0.1f);
			DailyBonus bonus = Find<DailyBonus>();
			// The wheel reward is drawn from m_SpinWheelRewards. The other parts are fixed for
			// this player: $500 for day 1 and four friends at $100.
			int reward = bonus.spinWheelReward;
			Assert.Contains(reward, Data.Instance.m_SpinWheelRewards);
			Assert.Equal("$" + reward, bonus.dailyBonus.text);
			Assert.Equal("$500", bonus.returnBonus.text);
			Assert.Equal("(Day 1)", bonus.returntBonusDescription.text);
			Assert.Equal("$400", bonus.friendsBonus.text);
			Assert.Equal("(4 * $100)", bonus.friendBonusDescription.text);
			// The total is the wheel reward plus 500 + 400 = $900.
			Assert.Equal("$" + (reward + 900), bonus.totalAmountText.text);

			long cash = Cash;
			Tap("Collect");
			// Dollars times 100: a $250 wheel reward adds (250 + 900) × 100 = 115,000 cents.
			Assert.Equal(cash + (reward + 900) * 100, Cash);
			Run(0.3f);
			Assert.Contains(Engine.Objects, go => go != null && go.name == "Coin-Animation");
			// Within 5 s after the coins, the wheel closes and a spin sale opens.
			RunUntil(() => Find<SpinSale>() != null, 5);
			Assert.Null(Find<SpinWheel>());
			SpinSale sale = Find<SpinSale>();
			string output = Output(() => Tap("Buy"));
			// The product id ends with the sale object's name minus its first 10 characters. The
			// purchase is logged as unpaid while the Connecting alert is up.
			Assert.Contains("[billing] com.norbetra.keno.spinsale_" + sale.name.Substring(10) + " unpaid | Connecting", output);
			Assert.Equal("Purchase Failed.", MessageAlertText());

			// About 86400 s, which is 24 h, less the time stepped since the spin.
			Assert.InRange(Data.Instance.m_SpinWheelTimer, 86390, 86400);
			Assert.False(UI.spinWheel.interactable);
			Assert.StartsWith("23:59:", UI.spinWheelTimer.text);
		}

		[Fact]
		public void J9_SpecialBonusPaysReelsCollectAndDoubleByVideoThenWaits4h()
		{
			StartGame();
			for (int round = 0; round < 2; round++)
			{
				// The second round starts from the handle instead of the button.
				Tap(round == 0 ? "SpecialBonus" : "SpecialBonusHandle");
				Assert.False(UI.SpecialBonus.interactable);
				RunUntil(() => Alert("Watch Video") != null, 5);
				int[] reels = Find<SlotMachine>().reelList.Select(r => int.Parse(r.text)).ToArray();
				Assert.InRange(reels[0], 0, 8);
				Assert.InRange(reels[1], 3, 8);
				Assert.InRange(reels[2], 3, 8);
				// Three equal reels pay the digit times 11111, so 7,7,7 gives $77,777. Otherwise
				// the reels are read as a three-digit number, so 3,5,8 gives $358.
				int reward = reels.Distinct().Count() == 1 ? reels[0] * 11111 : reels[0] * 100 + reels[1] * 10 + reels[2];
				Assert.StartsWith("You are rewarded with $" + reward + ".", Alert("Watch Video").messageText.text);

				long cash = Cash;
				string output = Output(() => Tap(round == 0 ? "Collect" : "Watch Video"));
				// Collect pays the reward once and the video pays it twice, both in cents.
				Assert.Equal(cash + (round + 1) * reward * 100, Cash);
				Assert.Equal(round == 1, output.Contains("[ad] video"));
				// Either choice sets the next wait to 4 h, which is 14400 s.
				Assert.Equal(4 * 3600, Data.Instance.m_SpecialBonusTimer);
				Assert.Equal("Next Bonus", UI.specialBonusText.text);
				RunUntil(() => !UI.touchBlocker.activeSelf, 5);
				Assert.False(UI.SpecialBonus.interactable);

				// Cutting the wait to 0.1 s and stepping 0.2 s enables the bonus again for the
				// next round.
				Data.Instance.m_SpecialBonusTimer = 0.1f;
				Run(0.2f);
			}
		}

		[Fact]
		public void J10_FreeChipsVideoCreditsAdsRewardInLobbyAndRoom()
		{
			StartGame();
			ShowInSlot("FreeChips");
			Assert.Contains("[ad] video", Output(() => Tap("FreeChips")));
			Assert.Equal("You are rewarded with $100.", Alert("Congratulations!").messageText.text);
			Tap("Watch Video");
			Tap("Collect");
			// Cash starts at 100000 and gets two $100 rewards, one from the video and one from
			// Collect, each 10000 cents.
			Assert.Equal(100000 + 2 * 10000, Cash);

			EnterRoom("Classic");
			Assert.Contains("[ad] video", Output(() => Tap("FreeChips")));
			Tap("Collect");
			// In the room one more $100 is credited, taking 120000 to 130000.
			Assert.Equal(130000, Cash);
			Run(0.1f);
			Assert.Null(Alert("Congratulations!"));
		}

		[Fact]
		public void J11_DealOfTheDayShowsImagesAndTimeBuyFailsClosesWhenTimeRunsOut()
		{
			StartOnFacebook();
			ShowInSlot("DealOfTheDay");
			Tap("DealOfTheDay");
			Run(0.1f);
			DealOfTheDay deal = Find<DealOfTheDay>();
			var images = MainController.Instance.DealOfTheDayImages;
			// The five deal sprites are the first five DealOfTheDayImages, in this order.
			Assert.Equal(new[] { images[0], images[1], images[2], images[3], images[4] },
				new[] { deal.dealOfTheDayBanner.sprite, deal.buyDealOfTheDay.sprite, deal.glowImageForBuy.sprite, deal.heading.sprite, deal.glowImageForHeading.sprite });
			// Downloaded, not the built-in fallback sprites "00".."11"
			Assert.All(images, s => Assert.DoesNotMatch("^\\d\\d$", s.name));
			Assert.Matches(new Regex("^59:\\d\\d$"), deal.dealOfTheDayTimer.text);

			string output = Output(() => Tap("Buy"));
			Assert.Contains("[billing] com.norbetra.keno.deal_1 unpaid | Connecting", output);
			Assert.Equal("Purchase Failed.", MessageAlertText());
			// The failure message closes within about a second while the deal stays open.
			Run(1.1f);
			Assert.Null(MessageAlertText());
			Assert.NotNull(Find<DealOfTheDay>());

			// One second is left on the deal. Once it runs out the deal closes and the slot falls
			// back to FreeChips.
			Data.Instance.m_CurrentDealTimer = 1;
			Run(1.2f);
			Assert.Null(Find<DealOfTheDay>());
			Assert.False(UI.dealOfTheDayButton.activeSelf);
			Assert.True(UI.freeChipsButton.activeSelf);
		}

		[Fact]
		public void J12_StorePayTableSettingsOpenOrStoreAlerts()
		{
			StartGame();
			Tap("Shop");
			Assert.True(IsOpen("Store"));
			Tap("Close");
			Tap("PayTable");
			Assert.True(IsOpen("PayTable"));
			// A second tap on PayTable closes it.
			Tap("PayTable");
			Run(0.1f);
			Assert.False(IsOpen("PayTable"));
			Tap("Settings");
			Assert.True(IsOpen("Settings"));
			Tap("Close");
			Run(0.1f);

			// Status is set through reflection so the test can force the store's reachability
			// state.
			var status = typeof(InAppPurchase).GetProperty("Status");
			status.SetValue(InAppPurchase.Instance, InAppPurchase.InAppPurchaseStatus.NotReachable);
			Tap("Shop");
			// NotReachable and Checking raise different alerts, and neither opens the store.
			Assert.Equal("Store is not currently available.", Alert("Sorry!").messageText.text);
			status.SetValue(InAppPurchase.Instance, InAppPurchase.InAppPurchaseStatus.Checking);
			Tap("Shop");
			Assert.Equal("Please check your internet connection.", Alert("No Internet").messageText.text);
			Run(0.1f);
			Assert.False(IsOpen("Store"));
		}

		[Fact]
		public void J15_MoreGamesShowsLiveGamesAndOpensTheirUrl()
		{
			StartGame();
			Tap("MoreGames");
			Run(0.1f);
			MoreGames games = Find<MoreGames>();
			// Of three banner slots, only the first two have live games.
			Assert.Equal(new[] { true, true, false }, games.banners.Select(b => b.activeSelf));
			Assert.Equal("MoreGame1", games.banners[0].GetComponent<UnityEngine.UI.Image>().sprite.name);
			Assert.Equal("MoreGame2", games.banners[1].GetComponent<UnityEngine.UI.Image>().sprite.name);
			Tap("MoreGame2");
			// Engine.OpenedUrls lists the URLs the game has opened; tapping the second banner adds
			// only its store link.
			Assert.Equal(new[] { "https://play.google.com/store/apps/details?id=com.norbetra.slots" }, Engine.OpenedUrls);

			// A game with no banner image is hidden; the banners after it are still set
			Tap("Close");
			// An object code with no banner sprite hides that first slot, while the second is
			// still set.
			Data.Instance.m_MoreGames[0].ObjectCode = "MoreGame9";
			Tap("MoreGames");
			Run(0.1f);
			games = Find<MoreGames>();
			Assert.Equal(new[] { false, true, false }, games.banners.Select(b => b.activeSelf));
			Assert.Equal("MoreGame2", games.banners[1].GetComponent<UnityEngine.UI.Image>().sprite.name);
		}

		[Fact]
		public void J16_RateUsStoreForFourStarsSupportForThree()
		{
			StartGame();
			Open("RateUs");
			Tap("Star3");
			// Tapping the third star lights the first three stars.
			Assert.Equal(new[] { true, true, true, false, false }, Find<RateUs>().starsGameObjects.Select(s => s.activeSelf));
			Tap("RateItNow");
			Run(0.1f);
			// Three stars lead to Support, not the store, and open no URL.
			Assert.True(IsOpen("Support"));
			Assert.Null(Find<RateUs>());
			Assert.Empty(Engine.OpenedUrls);

			Open("RateUs");
			Tap("Star4");
			Tap("RateItNow");
			Assert.Equal(new[] { "https://play.google.com/store/apps/details?id=com.norbetra.keno" }, Engine.OpenedUrls);
			// Four stars open the store link, and the Support screen from the three-star round is
			// still the only one.
			Assert.Equal(1, Engine.Objects.Count(go => go != null && go.name == "Support"));
		}

		[Fact]
		public void J17_HelpTurnsThreePagesArrowsOffAtEnds()
		{
			StartGame();
			Open("Help");
			Help help = Find<Help>();
			Assert.False(help.leftArrow.interactable);
			Tap("RightArrow");
			Tap("RightArrow");
			Run(0.6f);
			// Pages slide 1650 units. After two right taps the third page is at 0 and the first
			// two at -1650; half a second lets the slides finish.
			Assert.Equal(new[] { -1650f, -1650f, 0f }, help.pageList.Select(p => p.anchoredPosition.x));
			Assert.Equal(Color.white, help.dotImageList[2].color);
			Assert.False(help.rightArrow.interactable);
			Assert.True(help.leftArrow.interactable);
			Tap("LeftArrow");
			Tap("LeftArrow");
			Run(0.6f);
			Assert.Equal(new[] { 0f, 1650f, 1650f }, help.pageList.Select(p => p.anchoredPosition.x));
			Assert.Equal(Color.white, help.dotImageList[0].color);
			Assert.False(help.leftArrow.interactable);
			Assert.True(help.rightArrow.interactable);
		}

		[Fact]
		public void J21_InvitationButtonsAndSentInvitesPay100()
		{
			StartGame();
			Open("Send-Invitation");
			Tap("Close");
			Run(0.1f);
			Assert.Null(Find<SendInvitation>());

			// Result code 3 on mail is a sent invite worth $100: 100000 becomes 110000 cents.
			Call("InviteFriend MailComposeResult 3");
			Assert.Equal(110000, Cash);
			Assert.Equal("You are rewarded with $100.", Alert("Congratulations!").messageText.text);
			Tap("Ok");
			Call("InviteFriend MessageComposeResult 2");
			Call("InviteFriend TweetComposeResult 2");
			// Code 2 on message and tweet also pays, adding two more $100 rewards.
			Assert.Equal(130000, Cash);
			// Mail code 2 is a failure, 1 is a cancel
			Call("InviteFriend MailComposeResult 2");
			// Code 1 on message and tweet pays nothing either.
			Call("InviteFriend MessageComposeResult 1");
			Call("InviteFriend TweetComposeResult 1");
			Assert.Equal(130000, Cash);
		}

		[Fact]
		public void SpinWheel_FreeSpinThenSpareSpins_DayStreakKeepsWrapsOrResets()
		{
			StartGame();
			Data data = Data.Instance;
			// Three spare spins beyond the free one.
			data.m_SpinCount = 3;
			// Seconds since the last spin, day before, day now
			int[,] cases = { { 86400, 3, 4 }, { 172800, 7, 1 }, { 172801, 3, 1 }, { 86399, 3, 1 } };
			// Case by case: exactly one day since the last spin moves day 3 to day 4; two days
			// wraps day 7 to day 1; one second past two days resets to day 1; just under a day
			// also shows day 1. The return bonus is the day times $500, so day 4 shows $2000.
			for (int i = 0; i < 4; i++)
			{
				data.m_LastSpinTimeStamp = Timer.Instance.ServerTimeStamp - cases[i, 0];
				data.m_DayCountSinceCame = cases[i, 1];
				if (i > 0)
				{
					// From the second case on, a 100 s wait is still running, so the spin has to
					// come from the spare count.
					data.m_SpinWheelTimer = 100;
				}
				Tap("SpinWheel");
				Tap("Spin");
				Run(0.1f);
				DailyBonus bonus = Find<DailyBonus>();
				Assert.Equal("(Day " + cases[i, 2] + ")", bonus.returntBonusDescription.text);
				Assert.Equal("$" + cases[i, 2] * 500, bonus.returnBonus.text);
				// The first spin is the free one and starts the 24 h wait; the others use the spare spins and leave the wait
				Assert.Equal(3 - i, data.m_SpinCount);
				// The first spin sets about 86400 s. Later spins leave the 100 s wait, less the
				// tenth of a second stepped.
				Assert.InRange(data.m_SpinWheelTimer, i == 0 ? 86390 : 90, i == 0 ? 86400 : 100);
			}
			// No spin left: the lobby's wheel button is off; a wheel spins once
			Assert.False(UI.spinWheel.interactable);
			Tap("Spin");
			Run(0.1f);
			// There are still four DailyBonus objects, one per case, so the extra Spin tap made no
			// fifth.
			Assert.Equal(4, Engine.Objects.Count(go => go != null && go.GetComponent<DailyBonus>() != null));
		}

		[Fact]
		public void PaidDeal_MakesVipClosesDealAndSpecialBonusOffersNoVideo()
		{
			StartGame();
			ShowInSlot("DealOfTheDay");
			Tap("DealOfTheDay");
			// The next purchase is approved, so Buy goes through.
			InAppPurchase.Instance.ApproveNextPurchaseForTest();
			Tap("Buy");
			Run(0.1f);
			// The paid deal raises VIP from 0 to 1, pays $7,500, clears the current deal timer and
			// sets the next deal about an hour away.
			Assert.Equal(1, Data.Instance.m_VIPLevel);
			Assert.Equal("$7,500", Find<PurchaseSuccessAlert>().reward.text);
			Assert.Null(Find<DealOfTheDay>());
			Assert.False(UI.dealOfTheDayButton.activeSelf);
			Assert.Equal(0, Data.Instance.m_CurrentDealTimer);
			Assert.InRange(Data.Instance.m_DealOfTheDayTimer, 3599, 3600);

			Tap("SpecialBonus");
			RunUntil(() => Alert("Congratulations!") != null, 5);
			// At VIP 1 the bonus ends on a Congratulations alert with no video offer and no right
			// button.
			Assert.Null(Alert("Watch Video"));
			Assert.False(Alert("Congratulations!").rightButton.gameObject.activeSelf);
		}

		[Fact]
		public void NoInternet_MoreGamesMailAndTweetAlert()
		{
			StartGame();
			server.Stop();
			// Allows up to 60 game seconds for the game to see that the server is gone.
			RunUntil(() => !Globals.Instance.IsInternetAvailable, 60);
			Tap("MoreGames");
			Assert.Null(Find<MoreGames>());
			Open("Send-Invitation");
			Tap("Mail");
			Tap("Twitter");
			Tap("Message");
			// Each of the three share taps raises its own No Internet alert.
			Assert.Equal(3, Engine.Objects.Count(go => go != null && go.GetComponent<CustomAlert>() != null && go.GetComponent<CustomAlert>().titleText.text == "No Internet"));
		}
	}
}
