/*
 * Drives the Keno game screen's buttons and the bet selection panel, and passes most game state to
 * GameController and popups to Globals. Each button handler first calls
 * Globals.Instance.ShowTapEffect. Handlers that change a card's numbers or bet call
 * GameController.Instance.CheckAndReset before the change and GameController.Instance.Refresh
 * after it. The card being edited comes from GameController.Instance.CurrentCard, whose int value
 * indexes each Number's isSelected array and the controller's cardBet array. The shop badge
 * follows Data.Instance.isVIPRewardAvailable through a static callback that is subscribed only
 * while the component is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Linq;

namespace Keno
{
	public class GameUI : MonoBehaviour
	{
		#region Private & Public Instance Fields
		[Header("GameObjects")]
		public GameObject switchPanel;
		public GameObject cardPanel;
		public GameObject shopBadge;
		public GameObject touchBlocker;

		[Header("RectTransforms")]
		public RectTransform betSelectionAlertTransform;
		public RectTransform alertsTransform;

		[Header("Images")]
		public Image leftPanelImage;
		public Image upperBorderImage;
		public Image lowerBorderImage;

		[Header("Texts")]
		public Text[] cardsInformationText;
		public Text[] cardsHitText;
		public Text[] cardsPaysText;
		public Text[] hitWinTexts;
		/// <summary>
		/// ShowBetSelectionAlert reads the first 16 entries and takes the Animator from each text's
		/// parent button, so at least 16 are needed.
		/// </summary>
		public Text[] betSelectionAlertTexts;
		public Text markedText;
		public Text hitText;
		public Text hintText;
		public Text winText;
		public Text betText;
		public Text creditText;
		public Text betSelectionButtonText;
		
		[Header("CanvasGroups")]
		public CanvasGroup homeButtonCanvasGroup;
		public CanvasGroup switchButtonCanvasGroup;
		public CanvasGroup cardAButtonCanvasGroup;
		public CanvasGroup cardBButtonCanvasGroup;
		public CanvasGroup cardCButtonCanvasGroup;
		public CanvasGroup cardDButtonCanvasGroup;
		public CanvasGroup settingsButtonCanvasGroup;
		public CanvasGroup creditButtonCanvasGroup;
		public CanvasGroup shopButtonCanvasGroup;
		public CanvasGroup quickPickButtonCanvasGroup;
		public CanvasGroup eraseButtonCanvasGroup;
		public CanvasGroup betSelectionButtonCanvasGroup;
		public CanvasGroup betButtonCanvasGroup;
		public CanvasGroup increaseBetButtonCanvasGroup;
		public CanvasGroup decreaseBetButtonCanvasGroup;
		public CanvasGroup betMaxButtonCanvasGroup;
		public CanvasGroup startButtonCanvasGroup;
		public CanvasGroup betSelectionAlertCanvasGroup;

		[Header("Sprites")]
		public Sprite[] leftPanelSprites;
		public Sprite[] borderSprites;
		/// <summary>
		/// Indexed by card id, with slot 4 read by Number.Refresh for the Switch view, so this
		/// array and the selected, won and lose arrays need at least five entries.
		/// </summary>
		public Sprite[] normalSprites;
		public Sprite[] selectedSprites;
		public Sprite[] wonSprites;
		public Sprite[] loseSprites;
		public Sprite alertBackgroundSprite;

		[Header("Scripts")]
		public List<Number> numbers = new List<Number>();
		public List<Ball> balls = new List<Ball>();
		#endregion

		#region Private Methods
		// Use this for initialization
		void Start()
		{
			// Sets the badge once at start, so it matches the stored flag even before any callback
			// arrives.
			UpdateShopBadge();
		}

		void OnEnable()
		{
			// Subscribed only while enabled and removed again in OnDisable, so the static event
			// does not call into a disabled or destroyed screen.
			Data.VIPRewardAvailableCallback += UpdateShopBadge;
		}

		void OnDisable()
		{
			Data.VIPRewardAvailableCallback -= UpdateShopBadge;
		}

		// Update the shop badge
		// - If VIP reward is available, then en=able the badge
		// - Else disable it
		private void UpdateShopBadge()
		{
			shopBadge.SetActive(Data.Instance.isVIPRewardAvailable);
		}
		#endregion

		#region Public Methods
		// Callback function for clicking 'Home' button
		public void OnHomeButtonClicked()
		{
			Globals.Instance.ShowTapEffect (true);
			StartCoroutine(Globals.Instance.LoadScene("Lobby"));
		}

		// Callback function for clicking 'Switch' button
		public void OnSwitchButtonClicked()
		{
			Globals.Instance.ShowTapEffect (true);
			// Assigns only when the card actually changes, so tapping the card already shown does
			// not set it again.
			if (GameController.Instance.CurrentCard != Card.Switch)
				GameController.Instance.CurrentCard = Card.Switch;
		}

		// Callback function for clicking 'Card A' button
		public void OnCardAButtonClicked()
		{
			Globals.Instance.ShowTapEffect (true);
			if (GameController.Instance.CurrentCard != Card.A)
				GameController.Instance.CurrentCard = Card.A;
		}

		// Callback function for clicking 'Card B' button
		public void OnCardBButtonClicked()
		{
			Globals.Instance.ShowTapEffect (true);
			if (GameController.Instance.CurrentCard != Card.B)
				GameController.Instance.CurrentCard = Card.B;
		}

		// Callback function for clicking 'Card C' button
		public void OnCardCButtonClicked()
		{
			Globals.Instance.ShowTapEffect (true);
			if (GameController.Instance.CurrentCard != Card.C)
				GameController.Instance.CurrentCard = Card.C;
		}

		// Callback function for clicking 'Card D' button
		public void OnCardDButtonClicked()
		{
			Globals.Instance.ShowTapEffect (true);
			if (GameController.Instance.CurrentCard != Card.D)
				GameController.Instance.CurrentCard = Card.D;
		}

		// Callback function for clicking 'Settings' button
		public void OnSettingsButtonClicked()
		{
			Globals.Instance.ShowTapEffect (true);
			Globals.Instance.Instantiate<RectTransform>("Settings");
		}

		// Callback function for clicking 'Credit' button
		public void OnCreditButtonClicked()
		{
			Globals.Instance.ShowTapEffect (true);
			GameController.Instance.SwitchCurrency();
		}

		// Callback function for clicking 'Shop' button
		public void OnShopButtonClicked()
		{
			Globals.Instance.ShowTapEffect (true);
			AnalyticsManager.Instance.LogEvent(AnalyticsManager.AnalyticsType.All, "Taped on store");
			// There are three outcomes: the store opens when purchases are Available, a
			// no-internet alert appears for NotReachable, and a generic unavailable alert covers
			// any other status.
			if(InAppPurchase.Instance.Status == InAppPurchase.InAppPurchaseStatus.Available)
				Globals.Instance.Instantiate<RectTransform>("Store");
			else if(InAppPurchase.Instance.Status == InAppPurchase.InAppPurchaseStatus.NotReachable)
				Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024, 512)).SetTitle("No Internet").SetMessage("Please check your internet connection.").AddButton(Constants.Alignment.Center, "Close", null, false);
			else
				Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024, 512)).SetTitle("Sorry!").SetMessage("Store is not currently available.").AddButton(Constants.Alignment.Center, "Close", null, false);
		}

		// Callback function for clicking 'Quick Pick' button
		public void OnQuickPickButtonClicked()
		{
			Globals.Instance.ShowTapEffect (true);
			GameController.Instance.CheckAndReset ();

			// Fetch the erased numbers
			List<int> erasedNumbers = EraseNumbers();

			// Fetch the unselected numbers
			List<int> unselectedNumbers = new List<int> ();
			// Erasing first clears this card's picks and returns their zero-based indices. The
			// same count is then re-picked at random from the remaining indices, so a quick pick
			// never repeats a number it just erased. Example: with 5 picked, 75 candidates remain
			// and 5 of them are chosen. With nothing picked, the loop below runs zero times and
			// the card stays empty.
			for (int i = 0; i < 80; i++)
				if (!erasedNumbers.Contains (i))
					unselectedNumbers.Add (i);

			int cardId = (int)GameController.Instance.CurrentCard;

			// Select random numbers and set them selected
			// Ramove it from the list to avoid another pick
			for (int i = 0; i < erasedNumbers.Count; i++) {
				// Random.Range with ints excludes the upper bound, so the index is always inside
				// the list, and removing the chosen entry keeps each pick distinct.
				int randomPickIndex = UnityEngine.Random.Range (0, unselectedNumbers.Count);
				int numberIndex = unselectedNumbers [randomPickIndex];
				numbers [numberIndex].isSelected [cardId] = true;
				numbers [numberIndex].Refresh ();
				unselectedNumbers.RemoveAt (randomPickIndex);
			}
			GameController.Instance.Refresh ();
		}

		// Callback function for clicking 'Erase' button
		public void OnEraseButtonClicked()
		{
			Globals.Instance.ShowTapEffect (true);
			GameController.Instance.CheckAndReset ();
			EraseNumbers ();
			GameController.Instance.Refresh ();
		}

		// Callback function for clicking 'BetSelection' button
		public void OnBetSelectionButtonClicked()
		{
			Globals.Instance.ShowTapEffect (true);
			ShowBetSelectionAlert (true);
		}

		// Callback function for clicking 'Bet' button
		public void OnBetButtonClicked(int betID)
		{
			Globals.Instance.ShowTapEffect (true);
			// betID comes from the tapped button and must be a valid index into the array returned
			// by Data.Instance.GetBets.
			double[] bets = Data.Instance.GetBets ();
			GameController.Instance.CurrentBet = bets[betID];
			ShowBetSelectionAlert (false);
		}
		
		// Callback function for clicking 'Close' button from 'BetSelection' alert
		public void OnBetSelectionCloseButtonClicked()
		{
			Globals.Instance.ShowTapEffect (true);
			ShowBetSelectionAlert (false);
		}

		// Callback function for clicking 'IncreaseBet' button
		public void OnIncreaseBetButtonClicked()
		{
			Globals.Instance.ShowTapEffect (true);
			GameController.Instance.CheckAndReset ();
			int cardId = (int)GameController.Instance.CurrentCard;
			// The card id from CurrentCard selects which card's bet count moves by one.
			GameController.Instance.cardBet [cardId]++;
			GameController.Instance.Refresh ();
		}

		// Callback function for clicking 'DecreaseBet' button
		public void OnDecreaseBetButtonClicked()
		{
			Globals.Instance.ShowTapEffect (true);
			GameController.Instance.CheckAndReset ();
			int cardId = (int)GameController.Instance.CurrentCard;
			GameController.Instance.cardBet [cardId]--;
			GameController.Instance.Refresh ();
		}

		// Callback function for clicking 'BetMax' button
		public void OnBetMaxButtonClicked()
		{
			Globals.Instance.ShowTapEffect (false);
			SoundManager.PlaySFX ("Max-Bet");
			GameController.Instance.CheckAndReset ();
			int cardId = (int)GameController.Instance.CurrentCard;
			// Sets the current card's bet straight to 10, whatever it was before.
			GameController.Instance.cardBet [cardId] = 10;
			GameController.Instance.Refresh ();
		}

		// Callback function for clicking 'Start' button
		public void OnStartButtonClicked()
		{
			Globals.Instance.ShowTapEffect (false);
			GameController.Instance.CheckAndStartGame ();
		}

		// Erase the selected numbers
		private List<int> EraseNumbers()
		{
			int cardID = (int)GameController.Instance.CurrentCard;
			// Gathers this card's picked tiles first and then clears each one. The result lists
			// zero-based indices (number - 1), which OnQuickPickButtonClicked uses to avoid
			// re-picking them; picks on other cards are untouched.
			List<Number> selectedNumbers = numbers.FindAll (item => item.isSelected [cardID] == true);
			List<int> erasedNumbers = new List<int>();
			foreach(Number number in selectedNumbers)
			{
				number.isSelected [cardID] = false;
				number.Refresh ();
				erasedNumbers.Add (number.number - 1);
			}
			return erasedNumbers;
		}

		// Toggle the visibility of 'BetSelectionAlert'
		private void ShowBetSelectionAlert(bool isShowing)
		{
			Sequence alertSequence = DOTween.Sequence ();
			// Both tweens run together for 0.25 s: the panel slides to y 0 when shown or to y
			// -1200 when hidden, while the canvas group fades to 1 or 0.
			alertSequence.Join(betSelectionAlertTransform.DOAnchorPosY(isShowing ? 0 : -1200, 0.25f).SetEase(Ease.OutQuad));
			alertSequence.Join (DOTween.To(() => betSelectionAlertCanvasGroup.alpha, x => betSelectionAlertCanvasGroup.alpha = x, 
				isShowing ? 1 : 0, 0.25f).SetEase(Ease.Linear));
			alertSequence.OnStart (() => 
				{
					// During the animation the panel catches raycasts but ignores input, so taps
					// neither reach the screen behind it nor hit bet buttons mid-slide. On hide,
					// every button's animation stops immediately.
					betSelectionAlertCanvasGroup.interactable = false;
					betSelectionAlertCanvasGroup.blocksRaycasts = true;
					if (!isShowing)
						for (int i = 0; i != 16; i++)
						{
							Animator btnAnim = betSelectionAlertTexts[i].transform.parent.GetComponent<Animator>();
							btnAnim.enabled = false;
						}
				});
			alertSequence.OnComplete (() => 
				{
					// Interactivity and raycast blocking follow the final state. On show, only the
					// button at Data.Instance.GetBetIndexBasedOnCash gets its Animator enabled,
					// which highlights one suggested bet among the 16.
					betSelectionAlertCanvasGroup.interactable = isShowing;
					betSelectionAlertCanvasGroup.blocksRaycasts = isShowing;
					if (isShowing)
					{
						int index = Data.Instance.GetBetIndexBasedOnCash();
						for (int i = 0; i != 16; i++)
						{
							Animator btnAnim = betSelectionAlertTexts[i].transform.parent.GetComponent<Animator>();
							if (i == index)
								btnAnim.enabled = true;
						}
					}
				});
		}

		// Callback function for clicking 'FreeChips' ad button
		public void OnFreeChipsButtonClicked()
		{
			Globals.Instance.ShowTapEffect(true);
			// Any state where the ad is not ready is reported to the player as a connection
			// problem.
			if (AdManager.Instance.IsReady) 
			{
				AnalyticsManager.Instance.LogEvent(AnalyticsManager.AnalyticsType.All, "VideoAdBanner");
				AdManager.Instance.ShowAd(OnVideoWatched);
			}
			else
				Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024, 512)).SetTitle("No Internet").SetMessage("Please check your internet connection.").AddButton(Constants.Alignment.Center, "Close", null, false);
		}

		// Callback function for Video Watched receiving from ad network
		private void OnVideoWatched(bool isRewarded)
		{
			// An unrewarded view does nothing. For a rewarded view, both buttons clear
			// m_TemporaryChips and credit Data.Instance.m_AdsReward. Watch Video then starts
			// another ad through OnFreeChipsButtonClicked, so rewards can be chained one video at
			// a time.
			if (isRewarded) 
			{
				Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024, 512)).SetTitle("Congratulations!").SetMessage("You are rewarded with $" + Data.Instance.m_AdsReward + ".")
					.AddButton(Constants.Alignment.Left, "Collect", Collect, false)
					.AddButton(Constants.Alignment.Right, "Watch Video", ()=> {
						Data.Instance.m_TemporaryChips = 0;
						Globals.Instance.UpdateCurrency(Data.Instance.m_AdsReward, 0.5f);
						OnFreeChipsButtonClicked();}, false);
			}
		}

		private void Collect()
		{
			// Zeroes the pending m_TemporaryChips and credits the ad reward through
			// Globals.Instance.UpdateCurrency, then plays a sound and uploads the session.
			Data.Instance.m_TemporaryChips = 0;
			Globals.Instance.UpdateCurrency(Data.Instance.m_AdsReward, 0.5f);
			SoundManager.PlaySFX ("Collect");
			RalnoNix.Instance.UploadSession ();
		}
		#endregion
	}
}
