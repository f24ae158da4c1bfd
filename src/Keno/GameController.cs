/*
 * Runs keno rounds over four cards plus a Switch summary view, keeping per-card spot counts, hit
 * counts and credit bets in step with the number grid. Player actions change the grid or the bet,
 * and each change ends in Refresh, which recounts spots and hits from gameUI.numbers and redraws
 * texts, buttons and hints. CheckAndStartGame charges the summed card bets, switches to the
 * summary view and drops twenty balls. Each ball's tween start marks its number won, and the
 * twentieth ball's completion pays out, may open a bonus game, and then either chains the next
 * bonus draw or ends the round. The drawn board is cleared only lazily, by CheckAndReset once
 * isResetRequired is set, so results stay visible until the next start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

namespace Keno
{
	public class GameController : MonoBehaviour
	{
		/// <summary>
		/// Filled lazily by Instance from the scene object named GameController and reused on every
		/// later call.
		/// </summary>
		private static GameController instance;
		public GameUI gameUI;
		/// <summary>
		/// Dollar value of one credit; card bets and wins are counted in credits and converted with
		/// it, so 3 credits at 0.25 cost 0.75 dollars.
		/// </summary>
		[HideInInspector] public double currentBet;
		/// <summary>
		/// Credits staked on cards A to D. Refresh sets a card to 1 when it has spots but a bet of
		/// 0, and back to 0 when it has none.
		/// </summary>
		[HideInInspector] public int[] cardBet = new int[4];

		private static System.Random rand = new System.Random();
		/// <summary>
		/// Both arrays are rebuilt by Refresh from the grid and indexed by card 0 to 3; a hit is a
		/// number both selected on that card and won in this draw.
		/// </summary>
		private int[] numbersSelectedInCard = {0, 0, 0, 0};
		private int[] numbersHittedInCard = {0, 0, 0, 0};

		/// <summary>
		/// Draws left in a bonus game, including the one in progress; 0 outside a bonus game.
		/// </summary>
		private int numberOfBonusRounds = 0;
		private bool isCurrencyInCredits = true;

		public bool isGameRunning = false;
		/// <summary>
		/// Set when a draw finishes so its balls and hits stay shown; the next CheckAndReset clears
		/// them and lowers the flag.
		/// </summary>
		private bool isResetRequired = false;
		/// <summary>
		/// True from StartBonusGame until its last draw ends; gates the rate-us prompt.
		/// </summary>
		private bool isBonusGameRunning = false;

		private Card currentCard = Card.Switch;

		private GameController () {}

		public static GameController Instance {
			get {
				if (instance == null) {
					instance = GameObject.Find ("GameController").GetComponent<GameController>();
				}
				return instance;
			}
		}

		void Awake ()
		{
			RalnoNix.Instance.alertsTransform = gameUI.alertsTransform;
		}

		void Start ()
		{
			// Bet choices below one dollar are labelled in whole cents, otherwise in whole dollars
			// with truncation, so 0.25 shows 25¢ and 5 shows $5.
			double[] bets = Data.Instance.GetBets ();
			for (int i = 0; i < bets.Length; i++) {
				if (bets[i] < 1) {
					gameUI.betSelectionAlertTexts[i].text = ((int)(bets [i] * 100)).ToString () + "¢";
				} else {
					gameUI.betSelectionAlertTexts[i].text = "$" + ((int)bets[i]).ToString ();
				}
			}

			// The starting bet comes from Data based on the player's cash; setting CurrentCard
			// afterwards runs the first full Refresh.
			int index = Data.Instance.GetBetIndexBasedOnCash ();
			CurrentBet = bets [index];

			CurrentCard = Card.A;
		}

		/// <summary>
		/// Changing card refreshes every number first so each redraws for the new card, then
		/// toggles the summary and card panels, swaps sprites indexed by the card value, and
		/// finally recounts through Refresh.
		/// </summary>
		public Card CurrentCard {
			get { return currentCard; }
			set {
				currentCard = value;
				int index = (int)currentCard;

				foreach (Number number in gameUI.numbers) {
					number.Refresh ();
				}

				gameUI.switchPanel.SetActive (currentCard == Card.Switch);
				gameUI.cardPanel.SetActive (currentCard != Card.Switch);

				gameUI.leftPanelImage.sprite = gameUI.leftPanelSprites[index];
				gameUI.upperBorderImage.sprite = gameUI.borderSprites[index];
				gameUI.lowerBorderImage.sprite = gameUI.borderSprites[index];

				Refresh ();
			}
		}

		/// <summary>
		/// The credits shown depend on currentBet, so the setter switches the credit label to
		/// credit mode, which recomputes it.
		/// </summary>
		public double CurrentBet {
			get { return currentBet; }
			set {
				currentBet = value;
				if (currentBet < 1) {
					gameUI.betSelectionButtonText.text = ((int)(currentBet * 100)).ToString () + "¢";
				} else {
					gameUI.betSelectionButtonText.text = "$" + ((int)currentBet).ToString ();
				}

				ShowCurrency (true);
			}
		}

		/// <summary>
		/// A card can hold at most ten spots.
		/// </summary>
		public bool CanPickNumber {
			get {
				int cardIndex = (int)CurrentCard;
				return (numbersSelectedInCard[cardIndex] < 10);
			}
		}

		/// <summary>
		/// Counts are rebuilt from the grid on every call rather than kept incrementally, so they
		/// always match the isSelected and isWon flags; every path ends by updating buttons and
		/// hint.
		/// </summary>
		public void Refresh ()
		{
			for (int i = 0; i < 4; i++) {
				numbersSelectedInCard [i] = gameUI.numbers.FindAll (item => item.isSelected [i] == true).Count;
				numbersHittedInCard [i] = gameUI.numbers.FindAll (item => item.isSelected [i] && item.isWon == true).Count;
			}

			// Summary view: each card shows spots over bet, hits and its current pay. A card with
			// 5 spots, bet 2 and 3 hits shows 5/2, 3, and twice the 5-spot table's entry for 3
			// hits, or 0 if the table has no such entry.
			if (currentCard == Card.Switch) {
				int totalCardBet = 0;
				for (int i = 0; i < 4; i++) {
					int numbersSelectedCount = numbersSelectedInCard [i];
					int numbersHittedCount = numbersHittedInCard [i];
					int currentCardBet = cardBet [i];

					gameUI.cardsInformationText [i].text = numbersSelectedCount.ToString () + "/" + currentCardBet.ToString ();
					gameUI.cardsHitText [i].text = numbersHittedCount.ToString ();

					Dictionary<int, int> payTable = Data.Instance.GetPayTable (numbersSelectedCount);
					if (payTable.ContainsKey (numbersHittedCount)) {
						gameUI.cardsPaysText [i].text = (payTable [numbersHittedCount] * currentCardBet).ToString ();
					} else {
						gameUI.cardsPaysText [i].text = "0".ToString ();
					}

					totalCardBet += currentCardBet;
				}

				gameUI.betText.text = "BET " + totalCardBet.ToString ();
			} else {
				int index = (int)CurrentCard;
				int numbersSelectedCount = numbersSelectedInCard [index];
				int numbersHittedCount = numbersHittedInCard [index];
				// Keeps the bet consistent with the spots: marking a first spot starts the card at
				// 1 credit, and erasing all spots takes it to 0 so that card stakes nothing.
				if (numbersSelectedCount > 0) {
					if (cardBet [index] == 0) {
						cardBet [index] = 1;
					}
				} else {
					cardBet [index] = 0;
				}

				int currentCardBet = cardBet [index];
				Dictionary<int, int> payTable = Data.Instance.GetPayTable (numbersSelectedCount);
				// Row i stands for i+1 hits: it is hidden when the pay table for this spot count
				// lacks that entry, otherwise it shows pay times bet, with its background image
				// lit only at the current hit count.
				for (int i = 0; i < gameUI.hitWinTexts.Length; i++) {
					if (payTable.ContainsKey (i + 1)) {
						gameUI.hitWinTexts [i].transform.parent.gameObject.SetActive (true);
						gameUI.hitWinTexts [i].transform.parent.GetComponent<Image> ().enabled = numbersHittedCount == (i + 1);
						gameUI.hitWinTexts [i].text = (payTable [i + 1] * currentCardBet).ToString ();
					} else {
						gameUI.hitWinTexts [i].transform.parent.gameObject.SetActive (false);
					}
				}

				gameUI.markedText.text = numbersSelectedCount.ToString ();
				gameUI.hitText.text = numbersHittedInCard [index].ToString ();
				gameUI.betText.text = "BET " + Constants.CARD_NAMES [index] + " " + currentCardBet.ToString ();
			}

			RefreshButtons ();
			RefreshHint ();
		}

		/// <summary>
		/// While a round runs, all navigation and betting controls are locked; Start also needs at
		/// least one card with a bet.
		/// </summary>
		private void RefreshButtons ()
		{
			// Interactable
			gameUI.homeButtonCanvasGroup.interactable = !isGameRunning;
			gameUI.switchButtonCanvasGroup.interactable = !isGameRunning;

			gameUI.cardAButtonCanvasGroup.interactable = !isGameRunning;
			gameUI.cardBButtonCanvasGroup.interactable = !isGameRunning;
			gameUI.cardCButtonCanvasGroup.interactable = !isGameRunning;
			gameUI.cardDButtonCanvasGroup.interactable = !isGameRunning;

			gameUI.settingsButtonCanvasGroup.interactable  = !isGameRunning;
			gameUI.creditButtonCanvasGroup.interactable = !isGameRunning;
			gameUI.shopButtonCanvasGroup.interactable = !isGameRunning;

			gameUI.betSelectionButtonCanvasGroup.interactable = !isGameRunning;
			gameUI.startButtonCanvasGroup.interactable = !isGameRunning && (cardBet[0] > 0 || cardBet[1] > 0 || cardBet[2] > 0 || cardBet[3] > 0);

			// Checking for whether to enable Or Disable Buttons
			if (currentCard == Card.Switch) {
				// Editing and bet controls act on a single card, so the summary view disables them
				// all.
				gameUI.quickPickButtonCanvasGroup.interactable = false;
				gameUI.eraseButtonCanvasGroup.interactable = false;

				gameUI.betButtonCanvasGroup.interactable = false;

				gameUI.increaseBetButtonCanvasGroup.interactable = false;
				gameUI.decreaseBetButtonCanvasGroup.interactable = false;
				gameUI.betMaxButtonCanvasGroup.interactable = false;
			} else {
				// Per-card rules: quick pick, erase and bet need at least one spot; the card bet
				// stays within 1 to 10, with increase and max enabled only from 1 to 9 and
				// decrease only above 1.
				int index = (int)CurrentCard;
				int numbersSelectedCount = numbersSelectedInCard[index];
				int currentCardBet = cardBet[index];

				// Quickpick-Erase Check
				gameUI.quickPickButtonCanvasGroup.interactable = numbersSelectedCount > 0;
				gameUI.eraseButtonCanvasGroup.interactable = numbersSelectedCount > 0;

				// Submit Check
				gameUI.betButtonCanvasGroup.interactable = numbersSelectedCount > 0;

				// Increase-Decrease-BetMax Check
				gameUI.increaseBetButtonCanvasGroup.interactable = currentCardBet > 0 && currentCardBet < 10;
				gameUI.decreaseBetButtonCanvasGroup.interactable = currentCardBet > 1;
				gameUI.betMaxButtonCanvasGroup.interactable = currentCardBet > 0 && currentCardBet < 10;
			}

			// Alpha
			gameUI.homeButtonCanvasGroup.alpha = gameUI.homeButtonCanvasGroup.interactable ? 1 : 0.5f;
			gameUI.switchButtonCanvasGroup.alpha = gameUI.switchButtonCanvasGroup.interactable ? 1 : 0.5f;

			gameUI.cardAButtonCanvasGroup.alpha = gameUI.cardAButtonCanvasGroup.interactable ? 1 : 0.5f;
			gameUI.cardBButtonCanvasGroup.alpha = gameUI.cardBButtonCanvasGroup.interactable ? 1 : 0.5f;
			gameUI.cardCButtonCanvasGroup.alpha = gameUI.cardCButtonCanvasGroup.interactable ? 1 : 0.5f;
			gameUI.cardDButtonCanvasGroup.alpha = gameUI.cardDButtonCanvasGroup.interactable ? 1 : 0.5f;

			gameUI.settingsButtonCanvasGroup.alpha = gameUI.settingsButtonCanvasGroup.interactable ? 1 : 0.5f;
			gameUI.creditButtonCanvasGroup.alpha = gameUI.creditButtonCanvasGroup.interactable ? 1 : 0.5f;
			gameUI.shopButtonCanvasGroup.alpha = gameUI.shopButtonCanvasGroup.interactable ? 1 : 0.5f;

			gameUI.quickPickButtonCanvasGroup.alpha = gameUI.quickPickButtonCanvasGroup.interactable ? 1 : 0.5f;
			gameUI.eraseButtonCanvasGroup.alpha = gameUI.eraseButtonCanvasGroup.interactable ? 1 : 0.5f;

			gameUI.betSelectionButtonCanvasGroup.alpha = gameUI.betSelectionButtonCanvasGroup.interactable ? 1 : 0.5f;
			gameUI.betButtonCanvasGroup.alpha = gameUI.betButtonCanvasGroup.interactable ? 1 : 0.5f;

			gameUI.increaseBetButtonCanvasGroup.alpha = gameUI.increaseBetButtonCanvasGroup.interactable ? 1 : 0.5f;
			gameUI.decreaseBetButtonCanvasGroup.alpha = gameUI.decreaseBetButtonCanvasGroup.interactable ? 1 : 0.5f;
			gameUI.betMaxButtonCanvasGroup.alpha = gameUI.betMaxButtonCanvasGroup.interactable ? 1 : 0.5f;
			gameUI.startButtonCanvasGroup.alpha = gameUI.startButtonCanvasGroup.interactable ? 1 : 0.5f;
		}

		private void RefreshHint ()
		{
			if (currentCard == Card.Switch) {
				if (isGameRunning) {
					// numberOfBonusRounds includes the draw in progress, so 3 shows BONUS ROUNDS
					// REMAINING 2, and 1 or 0 shows GOOD LUCK.
					gameUI.hintText.text = (numberOfBonusRounds > 1 ? "BONUS ROUNDS REMAINING " + (numberOfBonusRounds - 1).ToString () : "GOOD LUCK");
				} else {
					if (numbersSelectedInCard [0] == 0 && numbersSelectedInCard [1] == 0 &&
						    numbersSelectedInCard [2] == 0 && numbersSelectedInCard [3] == 0) {
						gameUI.hintText.text = "SELECT A CARD";
					} else {
						gameUI.hintText.text = "SELECT A CARD OR TOUCH START";
					}
				}
			} else {
				int index = (int)CurrentCard;
				// Ten spots is the CanPickNumber limit, so a full card asks for spots to be
				// removed rather than added.
				if (numbersSelectedInCard [index] == 0) {
					gameUI.hintText.text = "MARK SPOTS TO MAKE BET ON THIS CARD";
				} else if (numbersSelectedInCard [index] == 10) {
					gameUI.hintText.text = "REMOVE SPOTS OR TOUCH START";
				} else {
					gameUI.hintText.text = "CHANGE SPOTS OR TOUCH START";
				}
			}
		}

		public void SwitchCurrency ()
		{
			ShowCurrency (!isCurrencyInCredits);
		}

		public void ShowCurrency (bool showInCredits)
		{
			// The mode is remembered so SwitchCurrency and ShowCurrency(double) reuse it.
			isCurrencyInCredits = showInCredits;
			if (isCurrencyInCredits) {
				string creditString = "CREDIT " + GetCredits ().ToString ("N0");
				gameUI.creditText.text = creditString;
			} else {
				gameUI.creditText.text = "CASH $" + GetCash ().ToString ("N0");
			}
		}

		/// <summary>
		/// Shows a given dollar amount in the current mode without changing it. Credit mode rounds
		/// to cents and uses integer division by the bet in cents: 12.34 dollars at a 0.25 bet
		/// gives 1234 / 25 = 49 credits.
		/// </summary>
		public void ShowCurrency (double cashInDollars)
		{
			if (isCurrencyInCredits) {
				long credit = (long)System.Math.Round(cashInDollars * 100.0) / (long)(currentBet * 100.0);
				gameUI.creditText.text = "CREDIT " + credit.ToString ("N0");
			} else {
				gameUI.creditText.text = "CASH $" + cashInDollars.ToString ("N0");
			}
		}

		/// <summary>
		/// Whole credits the stored cash covers; integer division drops the remainder, so 1010
		/// cents at a 0.25 bet gives 40.
		/// </summary>
		public long GetCredits ()
		{
			return (Data.Instance.m_CashInCents / (long)(currentBet * 100.0));
		}

		public double GetCash ()
		{
			return (Data.Instance.m_CashInCents / 100.0f);
		}

		/// <summary>
		/// Clears the previous draw first, then compares the summed card bets, in credits, with the
		/// credits available.
		/// </summary>
		public void CheckAndStartGame ()
		{
			bool isResetDone = CheckAndReset ();
			long cardsBetSum = 0;
			for (int i = 0; i < 4; i++) {
				cardsBetSum += cardBet [i];
			}

			if (GetCredits () >= cardsBetSum) {
				SoundManager.PlaySFX ("Start");

				double betInDollars = cardsBetSum * currentBet;
				// The charge is the credit total times the dollar value of one credit, so 6
				// credits at 0.5 deducts 3 dollars.
				Globals.Instance.UpdateCurrency (-betInDollars, 0.5f);

				RalnoNix.Instance.UploadSession ();

				// isGameRunning must be true before switching to the summary view, because the
				// Refresh inside that setter is what locks the buttons.
				isGameRunning = true;
				Instance.CurrentCard = Card.Switch;
				GenerateRandomBalls ();

				TrackAnalytics ("NumbersSelected");
			} else {
				SoundManager.PlaySFX("Wrong");
				// A reset cleared the board but no draw follows, so the display is redrawn here.
				if (isResetDone) {
					Refresh();
				}

				// With too few credits, the store opens only when in-app purchase reports
				// Available, and a short alert follows.
				if (InAppPurchase.Instance.Status == InAppPurchase.InAppPurchaseStatus.Available) {
					Globals.Instance.Instantiate<RectTransform> ("Store");
				}

				Globals.Instance.ShowMessageOnlyAlert ().SetMessage ("You don't have enough credits.").SetDestroyTime (1);
			}
		}

		/// <summary>
		/// With exactly one card holding spots, the draw comes from GenerateNumbers for that card;
		/// with several cards, twenty numbers are picked uniformly without repeats from all 80.
		/// </summary>
		private void GenerateRandomBalls ()
		{
			int numberOfSelectedCards = 0;
			int selectedCardID = 0;
			for (int i = 0; i < 4; i++) {
				int numberOfBalls = numbersSelectedInCard[i];
				if (numberOfBalls > 0) {
					numberOfSelectedCards++;
					selectedCardID = i;
				}
			}

			if (numberOfSelectedCards == 1) {
				// GenerateNumbers yields numbers 1 to 80, hence the minus one to get a grid index;
				// it must return at least twenty entries.
				List<int> numbersToBeDropped = GenerateNumbers (selectedCardID);
				for (int i = 0; i < 20; i++) {
					DropBall (i, numbersToBeDropped[i] - 1);
				}
			} else {
				List<int> numbersList = new List<int> ();
				for (int i = 0; i < 80; i++) {
					numbersList.Add (i);
				}

				// Removing each picked index keeps the twenty draws distinct.
				for (int i = 0; i < 20; i++) {
					int randomNumberIndex = UnityEngine.Random.Range (0, numbersList.Count);
					int number = numbersList [randomNumberIndex];
					DropBall (i, number);

					numbersList.RemoveAt (randomNumberIndex);
				}
			}
		}

		/// <summary>
		/// Balls sit in pairs per row: row = ballIndex / 2, height 78 + row * 108.5, duration 1.5 -
		/// row * 0.075. Delay grows 0.375 per ball, with extra pauses for balls 12 to 17 and a full
		/// second per ball after 17, then is scaled by 0.65 in bonus draws or 0.75 otherwise. Ball
		/// 19: row 9, y 1054.5, duration 0.825, delay (7.125 + 2) * 0.75 = 6.84375.
		/// </summary>
		private void DropBall (int ballIndex, int numberIndex)
		{
			int tempBallIndex = ballIndex / 2;
			float posY = 78 + tempBallIndex * 108.5f;
			float duration = 1.5f - (tempBallIndex * 0.075f);
			float delay = ballIndex * 0.375f;
			if (ballIndex > 17) {
				delay += (ballIndex - 17) * 1f;
			} else if (ballIndex > 11) {
				delay += (ballIndex - 11) * 0.125f;
			}

			if (numberOfBonusRounds > 0) {
				delay *= 0.65f;
			} else {
				delay *= 0.75f;
			}

			Ball ball = gameUI.balls [ballIndex];
			DG.Tweening.Tweener tweener = ball.Transform.DOAnchorPosY (posY, duration).SetEase (Ease.OutBounce).SetDelay (delay);
			// The drop sound is scheduled separately, at 40 percent of the fall after the ball
			// starts.
			Timer.Instance.GetDelayed (delay + duration * 0.4f, () => {
				SoundManager.PlaySFX ("Ball-Drop");
			});

			// A number is revealed and marked won when its ball starts moving, and Refresh then
			// recounts hits, so the displays update ball by ball. A ball wins if its number is on
			// any card.
			tweener.OnStart (delegate {
				Number number = gameUI.numbers [numberIndex];
				ball.Text = number.number.ToString ();
				ball.IsWinningBall = number.isSelected[0] || number.isSelected[1] || number.isSelected[2] || number.isSelected[3];

				number.isWon = true;
				number.Refresh ();

				Refresh ();
				if (ball.IsWinningBall) {
					if (ballIndex == 19) {
						SoundManager.PlaySFX ("Last-Selected");
					} else {
						SoundManager.PlaySFX ("Number-Selected");
					}
				}
			});

			// Only the last ball settles the round.
			tweener.OnComplete (delegate {
				if (ballIndex == 19) {
					int totalWinningAmount = 0;
					int numberOfBets = 0;

					// Winnings are in credits: each card pays its pay-table entry for its hits
					// times its bet, and numberOfBets counts the cards with a bet.
					for (int i = 0; i < 4; i++) {
						int numbersSelectedCount = numbersSelectedInCard [i];
						int numbersHittedCount = numbersHittedInCard [i];
						int currentCardBet = cardBet [i];

						Dictionary<int, int> payTable = Data.Instance.GetPayTable (numbersSelectedCount);
						if (payTable.ContainsKey (numbersHittedCount)) {
							totalWinningAmount += payTable [numbersHittedCount] * currentCardBet;
						}

						numberOfBets += currentCardBet > 0 ? 1 : 0;
					}

					if (totalWinningAmount > 0) {
						SoundManager.PlaySFX ("Win");
					}

					gameUI.winText.text = "WIN " + totalWinningAmount.ToString ("N0");

					double winningInDollars = totalWinningAmount * currentBet;
					Globals.Instance.UpdateCurrency (winningInDollars, 0.5f);

					// A bonus game can start only from a normal draw whose last ball hit a spot;
					// the round count is m_NoOfBonusRounds at the number of betting cards minus
					// one, so two betting cards read entry 1.
					if (ball.IsWinningBall && numberOfBonusRounds == 0) {
						int noOfBonusRounds = Data.Instance.m_NoOfBonusRounds [numberOfBets - 1];
						if (noOfBonusRounds > 0) {
							Globals.Instance.Instantiate<BonusGame> ("BonusGame").BonusRounds = noOfBonusRounds;
							TrackAnalytics ("BonusRounds", noOfBonusRounds.ToString ());
						}
					}

					// With more than one round left, one is counted down and, after 0.25 seconds,
					// the board is cleared and drawn again while isGameRunning stays true.
					// Starting with 3 rounds gives three draws: 3 to 2, 2 to 1, then 1 ends the
					// game.
					if (numberOfBonusRounds > 1) {
						numberOfBonusRounds--;
						Timer.Instance.GetDelayed(0.25f, delegate {
							isResetRequired = true;
							CheckAndReset();
							Refresh ();
							GenerateRandomBalls();

						});
					} else {
						// Last draw: controls are unlocked, and the results stay on screen until
						// the next CheckAndReset.
						numberOfBonusRounds = 0;
						isGameRunning = false;
						Refresh ();
						isResetRequired = true;
						RalnoNix.Instance.UploadSession();

						// The rate-us prompt appears at most once, after the last bonus draw if
						// that draw won and internet is available; the flag in Data is cleared
						// when it shows.
						if (isBonusGameRunning) {
							isBonusGameRunning = false;
							if (Globals.Instance.IsInternetAvailable && totalWinningAmount > 0 && Data.Instance.canShowRateUsAlert) {
								Data.Instance.canShowRateUsAlert = false;
								Globals.Instance.Instantiate<Transform> ("RateUs");
							}
						}
					}

					TrackAnalytics ("NumbersHitted");
				}
			});
		}

		/// <summary>
		/// Starts a bonus draw without charging credits; the board is cleared unconditionally, and
		/// the round count is set before the draw reads it for ball timing.
		/// </summary>
		public void StartBonusGame (int bonusRounds)
		{
			numberOfBonusRounds = bonusRounds;
			isResetRequired = true;
			CheckAndReset();

			isGameRunning = true;
			isBonusGameRunning = true;
			Refresh ();
			GenerateRandomBalls ();
		}

		/// <summary>
		/// Clears balls, won marks, hit counts and the win label only when a finished draw is
		/// pending; spots and card bets are kept. The return value tells callers whether a Refresh
		/// may be needed.
		/// </summary>
		public bool CheckAndReset ()
		{
			if (isResetRequired) {
				isResetRequired = false;
				foreach (Ball ball in gameUI.balls) {
					ball.Reset ();
				}

				List<Number> numbers = gameUI.numbers.FindAll (item => item.isWon == true);
				foreach (Number number in numbers) {
					number.isWon = false;
					number.Refresh ();
				}

				System.Array.Clear (numbersHittedInCard, 0, numbersHittedInCard.Length);
				gameUI.winText.text = "WIN 0";
				return true;
			}

			return false;
		}

		/// <summary>
		/// NumbersSelected and NumbersHitted send one entry per card, keyed by Card plus its name;
		/// BonusRounds sends data as NoOfRounds; any other event name is logged with an empty
		/// dictionary.
		/// </summary>
		public void TrackAnalytics (string eventName, string data = null)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string> ();
			if (eventName.Equals ("NumbersSelected")) {
				for (int i = 0; i < 4; i++) {
					dictionary.Add("Card" + Constants.CARD_NAMES[i], numbersSelectedInCard[i].ToString());
				}
			} else if (eventName.Equals ("NumbersHitted")) {
				for (int i = 0; i < 4; i++) {
					dictionary.Add("Card" + Constants.CARD_NAMES[i], numbersHittedInCard[i].ToString());
				}
			} else if (eventName.Equals ("BonusRounds")) {
				dictionary = new Dictionary<string, string> (){
					{ "NoOfRounds", data}
				};
			}

			AnalyticsManager.Instance.LogEvent (AnalyticsManager.AnalyticsType.All, eventName, dictionary);
		}

		/// <summary>
		/// The touch blocker is raised to the top of its siblings and stays on until the last chip
		/// lands.
		/// </summary>
		public void StartChipsAnimation (Vector3 startPosition, int totalChips, Globals.Callback callback = null)
		{
			gameUI.touchBlocker.SetActive (true);
			gameUI.touchBlocker.transform.SetAsLastSibling ();
			StartCoroutine (StartingChipsAnimation (startPosition, totalChips, callback));
		}

		/// <summary>
		/// Spreads the chips over 1.875 seconds in total, so 15 chips start 0.125 seconds apart.
		/// With zero chips none are made, so the blocker stays on and the callback is not run.
		/// </summary>
		private IEnumerator StartingChipsAnimation (Vector3 startPosition, int totalChips, Globals.Callback callback)
		{
			for (int i = 0; i < totalChips; i++) {
				RectTransform chip = Globals.Instance.Instantiate<RectTransform> ("Coin-Animation");
				chip.position = startPosition;
				ApplyAnimation (chip, (i == totalChips - 1), callback);

				yield return new WaitForSeconds (1.875f / totalChips);
			}
		}

		/// <summary>
		/// Every chip flies for one second, so chips finish in the order they start, and the last
		/// chip's completion is when the blocker drops and the callback runs.
		/// </summary>
		private void ApplyAnimation (RectTransform trans, bool isLastChip, Globals.Callback callback)
		{
			Tweener tweener = trans.DOMove (gameUI.creditText.transform.position, 1f).SetEase (Ease.Linear);
			tweener.OnStart (delegate {
				SoundManager.PlaySFX ("Floating_Chip");
            });
			tweener.OnComplete (delegate {
				SoundManager.PlaySFX ("Floating_Chip");

				Destroy (trans.gameObject);
				gameUI.creditText.rectTransform.DOPunchScale (new Vector3 (0.25f, 0.25f, 1), 0.125f, 10, 1);

				if (isLastChip) {
					gameUI.touchBlocker.SetActive (false);

					if (callback != null) {
						callback ();
					}
				}
			});
		}

		/// <summary>
		/// Builds the twenty-number draw for one card from the room-logic entry for its spot count.
		/// Shuffled spots are consumed from the front, so each matching pick is a distinct spot,
		/// while every other pick avoids the remaining spots and numbers already chosen. The draw
		/// therefore hits exactly the sum of the two matching counts, provided the card has that
		/// many spots.
		/// </summary>
		public List<int> GenerateNumbers (int cardID)
		{
			List<int> numbersToBeDropped = new List<int> ();
			List<Number> selectedNumbers = gameUI.numbers.FindAll (item => item.isSelected [cardID] == true);

			List<int> selectedNumbersIndices = new List<int> ();
			for (int i = 0; i < selectedNumbers.Count; i++) {
				selectedNumbersIndices.Add (selectedNumbers [i].number);
			}

			selectedNumbersIndices = ShuffleNumbers (0, selectedNumbersIndices.Count - 1, selectedNumbersIndices);

			// Each of first and second holds three counts: spots to include, non-matching numbers,
			// then further non-matching random numbers. Convert.ToInt32 accepts whatever numeric
			// type the values are boxed as.
			var roomLogic = Data.Instance.GetRoomLogicDictionary ()[numbersSelectedInCard [cardID].ToString ()] as Dictionary<string, object>;
			var firstMandatory = roomLogic ["first"] as List<object>;
			var secondMandatory = roomLogic ["second"] as List<object>;

			int mandatory1Matching = System.Convert.ToInt32 (firstMandatory [0]);
			int mandatory1NonMatching = System.Convert.ToInt32 (firstMandatory [1]);
			int randomNumberCounter = System.Convert.ToInt32 (firstMandatory [2]);

			int randomCondition = mandatory1Matching + mandatory1NonMatching;

			// Fills the first half: matching picks come first while mandatory1Matching is
			// positive, then random numbers from 1 to 80 until the target count is reached.
			while (numbersToBeDropped.Count < randomCondition) {
				int ranNumber = rand.Next (1, 81);
				bool contains = numbersToBeDropped.Contains (ranNumber);

				if (mandatory1Matching > 0) {
					bool containsInMatching = numbersToBeDropped.Contains (selectedNumbersIndices [0]);
					if (!containsInMatching) {
						numbersToBeDropped.Add (selectedNumbersIndices [0]);
					}
					selectedNumbersIndices.RemoveAt (0);
					mandatory1Matching--;
				} else {
					if(!contains && !selectedNumbersIndices.Contains (ranNumber))
						numbersToBeDropped.Add (ranNumber);
				}
			}

			randomCondition = randomCondition + randomNumberCounter;
			while (numbersToBeDropped.Count < randomCondition) {
				int ranNumber = rand.Next (1, 81);
				bool contains = numbersToBeDropped.Contains (ranNumber);
				bool containsInMatching = (selectedNumbersIndices.Contains (ranNumber));

				if (!contains && !containsInMatching) {
					numbersToBeDropped.Add (ranNumber);
				}
			}

			// Mixing positions 0 to 9 hides the order in which matches were added; this needs at
			// least ten entries.
			numbersToBeDropped = ShuffleNumbers (0, 9, numbersToBeDropped);

			int mandatory2Matching = System.Convert.ToInt32 (secondMandatory [0]);
			int mandatory2NonMatching = System.Convert.ToInt32 (secondMandatory [1]);
			randomNumberCounter = System.Convert.ToInt32 (secondMandatory [2]);

			randomCondition = randomCondition + mandatory2Matching + mandatory2NonMatching;
			// The second half repeats the same steps for positions 10 to 19.
			while (numbersToBeDropped.Count < randomCondition) {
				int ranNumber = rand.Next (1, 81);
				bool contains = numbersToBeDropped.Contains (ranNumber);

				if (mandatory2Matching > 0) {
					bool containsInMatching = numbersToBeDropped.Contains (selectedNumbersIndices [0]);
					if (!containsInMatching) {
						numbersToBeDropped.Add (selectedNumbersIndices [0]);
					}
					selectedNumbersIndices.RemoveAt (0);
					mandatory2Matching--;
				} else {
					if (!contains && !selectedNumbersIndices.Contains (ranNumber))
						numbersToBeDropped.Add (ranNumber);
				}
			}

			randomCondition = randomCondition + randomNumberCounter;
			while (numbersToBeDropped.Count < randomCondition) {
				int ranNumber = rand.Next (1, 81);
				bool contains = numbersToBeDropped.Contains (ranNumber);
				bool containsInMatching = (selectedNumbersIndices.Contains (ranNumber));

				if (!contains && !containsInMatching) {
					numbersToBeDropped.Add (ranNumber);
				}
			}

			numbersToBeDropped = ShuffleNumbers (10, 19, numbersToBeDropped);
			return numbersToBeDropped;
		}

		/// <summary>
		/// Shuffles in place between beginIndex and endIndex. From the end down, each slot swaps
		/// with beginIndex + floor(r * (endIndex - beginIndex)) for r in [0,1), so for 10 to 19 the
		/// partner is 10 to 18. Slots outside the range are untouched, and the same list is
		/// returned.
		/// </summary>
		private List<int> ShuffleNumbers (int beginIndex, int endIndex, List<int> numbersToBeDropped)
		{
			for (int i = endIndex; i >= beginIndex; i--) {
				int randomIndex = beginIndex + (int)(rand.NextDouble () * (endIndex - beginIndex));

				int temp = numbersToBeDropped [randomIndex];
				numbersToBeDropped [randomIndex] = numbersToBeDropped [i];
				numbersToBeDropped [i] = temp;
			}
			return numbersToBeDropped;
		}
	}
}
