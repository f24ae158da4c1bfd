/*
 * Plays Keno rounds, mostly in Classic, and checks marking, bets, credits, the 20-ball draw,
 * payouts and bonus rounds. Logic overwrites the current room's draw rule for a spot count in
 * Data, which fixes the hits and lets payouts be computed exactly. Draw taps a start button and
 * steps until the round stops running. Entries named NumbersHitted in FB.AppEvents are counted to
 * tell how many draws were played.
 */
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;

namespace Keno.Tests
{
	// Issue 5: the Keno room (a draw from marking spots to the payout, bonus rounds and rate-us)
	public class RoomTests : GameTest
	{
		static GameUI UI { get { return GameController.Instance.gameUI; } }

		static List<int> Marks(int card)
		{
			// Card 0 is A and card 1 is B; each number keeps one selection flag per card.
			return UI.numbers.Where(n => n.isSelected[card]).Select(n => n.number).ToList();
		}

		static void TapSpots(int from, int to)
		{
			for (int n = from; n <= to; n++)
			{
				Tap(n.ToString());
			}
		}

		// Sets the current room's draw for that many spots: [hits, any, misses] for the first ten balls, then the last ten
		static void Logic(int spots, params long[] counts)
		{
			// The key is the spot count as a string. Logic(5, 2, 0, 8, 3, 0, 7) stores [2, 0, 8]
			// as first and [3, 0, 7] as second.
			Data.Instance.GetRoomLogicDictionary()[spots.ToString()] = new Dictionary<string, object>
			{
				{ "first", counts.Take(3).Cast<object>().ToList() }, { "second", counts.Skip(3).Cast<object>().ToList() }
			};
		}

		static int Played(string eventName)
		{
			return FB.AppEvents.Count(e => e == eventName);
		}

		// Classic, with made-certain draws for that many spots, marked on card A
		void MarkInClassic(int spots, int bonusRounds, params long[] logic)
		{
			StartGame();
			EnterRoom("Classic");
			Logic(spots, logic);
			// Card A's bonus rounds.
			Data.Instance.m_NoOfBonusRounds[0] = bonusRounds;
			TapSpots(1, spots);
		}

		void Draw(string button = "Start")
		{
			Tap(button);
			// Allows up to 40 game seconds for the draw, then 0.6 s for results to settle.
			RunUntil(() => !GameController.Instance.isGameRunning, 40);
			Run(0.6f);
		}

		[Fact]
		public void J5_BannerAnimatesAndOpensEachRoomWithItsBets()
		{
			StartGame();
			foreach (string[] room in new[] { new[] { "Classic", "1¢", "25¢" }, new[] { "Water", "5¢", "$1" }, new[] { "Metal", "25¢", "$5" } })
			{
				Banner banner = GameObject.Find(room[0]).GetComponent<Banner>();
				RectTransform[] balls = { banner.ballKTransform, banner.ballETransform, banner.ballNTransform, banner.ballOTransform };
				// The four letter balls' positions and scales before the tap, so the test can see
				// the banner animate.
				System.Func<string> pose = () => string.Join(" ", balls.Select(b => b.anchoredPosition + "" + b.localScale));
				string atRest = pose();
				Tap(room[0]);
				RunUntil(() => pose() != atRest, 1);
				Assert.Equal("Lobby", Engine.ActiveSceneName);
				// The lobby stays with touches blocked while the banner animates.
				Assert.True(MainController.Instance.mainUI.touchBlocker.activeSelf);
				RunUntil(() => Engine.ActiveSceneName == "Game - " + room[0] && GameController.Instance != null, 5);
				Run(0.3f);
				// Entry 0 and entry 15 of the bet list are the room's lowest and highest bets, and
				// the room opens on the highest.
				Assert.Equal(new[] { room[1], room[2], room[2] },
					new[] { UI.betSelectionAlertTexts[0].text, UI.betSelectionAlertTexts[15].text, UI.betSelectionButtonText.text });
				Tap("Home");
				RunUntil(() => Engine.ActiveSceneName == "Lobby" && MainController.Instance != null);
				Run(0.3f);
			}
		}

		[Fact]
		public void J6_MarkBetAndDrawPaysEachCardByTable()
		{
			StartGame();
			EnterRoom("Classic");
			// Eleven taps mark only ten spots; the eleventh number is disabled.
			TapSpots(1, 11);
			Run(1 / 30f);
			Assert.False(UI.numbers[10].GetComponent<CanvasGroup>().interactable);
			Assert.Equal(Enumerable.Range(1, 10), Marks(0));
			Assert.Equal("BET A 1", UI.betText.text);
			Tap("QuickPick");
			Assert.Equal(10, Marks(0).Count);
			// Quick pick replaces the marks with ten numbers, none of them 1 to 10.
			Assert.Empty(Marks(0).Intersect(Enumerable.Range(1, 10)));

			Tap("CardB");
			TapSpots(11, 12);
			Tap("+");
			Tap("+");
			Tap("-");
			Assert.Equal("BET B 2", UI.betText.text);
			Tap("Erase");
			Assert.Empty(Marks(1));
			Assert.Equal("BET B 0", UI.betText.text);
			TapSpots(11, 12);
			Tap("Max Bet");
			Assert.Equal("BET B 10", UI.betText.text);
			Assert.Equal("120", UI.hitWinTexts[1].text);
			Tap("BetSelection");
			Run(0.5f);
			Tap("Bet10");
			Run(0.5f);
			Assert.Equal("10¢", UI.betSelectionButtonText.text);
			// $1,000 at 10¢ is 10,000 credits.
			Assert.Equal("CREDIT 10,000", UI.creditText.text);
			// Whole cents over the bet in cents: $999.30 at 10¢ is 9,993 credits
			GameController.Instance.ShowCurrency(999.3);
			Assert.Equal("CREDIT 9,993", UI.creditText.text);
			Tap("Credit");
			Assert.Equal("CASH $1,000", UI.creditText.text);

			// 11 credits at 10¢; two cards: 20 distinct balls of 80, each card paid by its own hits
			Tap("Start");
			// Card A's bet of 1 plus card B's bet of 10 is 11 credits, which at 10¢ is 110 cents.
			Assert.Equal(100000 - 110, Cash);
			RunUntil(() => !GameController.Instance.isGameRunning, 30);
			Run(0.6f);
			List<int> balls = UI.balls.Select(b => int.Parse(b.numberText.text)).ToList();
			Assert.Equal(20, balls.Distinct().Count(n => n >= 1 && n <= 80));
			int win = 0;
			for (int card = 0; card < 2; card++)
			{
				int hits = Marks(card).Intersect(balls).Count();
				Assert.Equal(hits.ToString(), UI.cardsHitText[card].text);
				Dictionary<int, int> pays = Data.Instance.GetPayTable(Marks(card).Count);
				// Each card wins its pay table value for its hit count, or 0 if there is none,
				// times its bet. Cash then grows by win × 10 cents.
				win += (pays.ContainsKey(hits) ? pays[hits] : 0) * GameController.Instance.cardBet[card];
			}
			Assert.Equal("WIN " + win.ToString("N0"), UI.winText.text);
			Assert.Equal(100000 - 110 + win * 10, Cash);

			// $1 is less than the 110-cent stake, so the round is refused, nothing is charged and
			// the store opens.
			Data.Instance.m_CashInCents = 100;
			Tap("Start");
			Assert.Equal("You don't have enough credits.", MessageAlertText());
			Assert.NotNull(GameObject.Find("Store"));
			Assert.False(GameController.Instance.isGameRunning);
			Assert.Equal(100, Cash);
			Tap("Home");
			RunUntil(() => Engine.ActiveSceneName == "Lobby");
		}

		[Fact]
		public void J7_LastBallHitOffersBonusRoundsThenRateUsOnce()
		{
			// The 10 spots fill the last ten balls, so every draw hits all 10 and the last ball hits
			MarkInClassic(10, 2, 0, 0, 10, 10, 0, 0);
			Draw();
			Assert.True(UI.balls[19].IsWinningBall);
			// The last ball hit and card A has two rounds.
			Assert.Equal("2 BONUS ROUNDS", Find<BonusGame>().roundsText.text);
			int draws = Played("NumbersHitted");
			Draw("Play");
			// Each of the two bonus draws logs one more event.
			Assert.Equal(draws + 2, Played("NumbersHitted"));
			// The stake once (25¢), then 10,000 credits at 25¢ for each of the three draws
			Assert.Equal(100000 - 25 + 3 * 250000, Cash);
			Assert.NotNull(Find<RateUs>());
			Tap("Close");

			// One round this time shows the singular label, and RateUs does not open again.
			Data.Instance.m_NoOfBonusRounds[0] = 1;
			Draw();
			Assert.Equal("1 BONUS ROUND", Find<BonusGame>().roundsText.text);
			Draw("Play");
			Assert.Null(Find<BonusGame>());
			Assert.Null(Find<RateUs>());
		}

		[Fact]
		public void SingleCardDrawIsTwentyDistinctNumbersWithTheRoomLogicsForcedHits()
		{
			StartGame();
			EnterRoom("Classic");
			for (int room = 0; room < 4; room++)
			{
				// Room 3: Classic again, with made-up logic that fixes the hits of each half exactly
				Globals.Instance.CurrentRoom = (RoomTypes)(room % 3);
				if (room == 3)
				{
					Logic(5, 2, 0, 8, 3, 0, 7);
				}
				for (int spots = room == 3 ? 5 : 1; spots <= (room == 3 ? 5 : 10); spots++)
				{
					foreach (Number number in UI.numbers)
					{
						// Marks 3, 10, 17 and so on below spots × 7, which gives exactly that many
						// spots; for 5 spots these are 3, 10, 17, 24 and 31.
						number.isSelected[0] = number.number % 7 == 3 && number.number < spots * 7;
					}
					GameController.Instance.Refresh();
					List<int> marks = Marks(0);
					Assert.Equal(spots, marks.Count);
					Dictionary<string, object> logic = (Dictionary<string, object>)Data.Instance.GetRoomLogicDictionary()[spots.ToString()];
					// Element 0 of each half is the forced hit count.
					int first = System.Convert.ToInt32(((List<object>)logic["first"])[0]);
					int second = System.Convert.ToInt32(((List<object>)logic["second"])[0]);
					for (int i = 0; i < 100; i++)
					{
						List<int> draw = GameController.Instance.GenerateNumbers(0);
						Assert.Equal(20, draw.Count);
						Assert.Equal(20, draw.Distinct().Count(n => n >= 1 && n <= 80));
						// early is the hits among the first ten balls, hits is the hits among all
						// twenty.
						int early = draw.Take(10).Count(marks.Contains), hits = draw.Count(marks.Contains);
						Assert.True(early == first && hits == first + second, room + "/" + spots + ": " + string.Join(",", draw));
						// In room 3 the logic forces 2 hits in the first ten balls and 3 in the
						// last ten, 5 in all.
						Assert.True(room < 3 || (early == 2 && hits == 5), string.Join(",", draw));
					}
				}
			}
		}

		[Fact]
		public void PayoutIsPayTableTimesCardBetAndBonusNeedsLastBallHitAndRounds()
		{
			// 5 spots, exactly 4 hits, all in the first ten balls: the last ball misses
			MarkInClassic(5, 3, 4, 0, 6, 0, 0, 10);
			// Two taps raise the bet from 1 to 3 credits, which at 25¢ is 75 cents a draw.
			Tap("+");
			Tap("+");
			Draw();
			// 4 hits pays 60 credits at a bet of 3, which adds 60 × 25 cents.
			Assert.Equal(new[] { "4", "60", "WIN 60" }, new[] { UI.cardsHitText[0].text, UI.cardsPaysText[0].text, UI.winText.text });
			Assert.Equal(100000 - 75 + 60 * 25, Cash);
			Assert.False(UI.balls[19].IsWinningBall);
			Assert.Null(Find<BonusGame>());

			// 10 spots all hit, the last ball too, but one card has no bonus rounds (as in game info)
			Data.Instance.m_NoOfBonusRounds[0] = 0;
			// All ten spots hit, including the last ball. The pay is 30,000 credits at 25¢, but
			// there is no bonus because card A has 0 rounds.
			Logic(10, 0, 0, 10, 10, 0, 0);
			Tap("CardA");
			// Adds spots 6 to 10 to card A's five, making ten.
			TapSpots(6, 10);
			Assert.Equal("0", UI.hitText.text);
			Draw();
			Assert.Equal("WIN 30,000", UI.winText.text);
			Assert.Equal(100000 - 75 + 60 * 25 - 75 + 30000 * 25, Cash);
			Assert.True(UI.balls[19].IsWinningBall);
			Assert.Null(Find<BonusGame>());
		}
	}
}
