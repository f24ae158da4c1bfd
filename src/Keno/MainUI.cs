/*
 * Drives the lobby screen: button callbacks open prefabs through Globals.Instance.Instantiate or
 * show alerts, most of them after playing the tap effect and checking connectivity or store
 * status. The reward flow runs from OnFreeChipsButtonClicked through AdManager to OnVideoWatched,
 * then to Collect or back into another ad. Update refreshes three timer labels from Data.Instance
 * every frame and counts down bannerChangeTimer, calling OnChangeDeal to rotate which promo button
 * is shown; a manual rotation restarts that countdown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Keno
{
	public class MainUI : MonoBehaviour
	{
		#region Declarations
		#region GameObject
		[Header("GameObject")]
		public GameObject dealOfTheDayButton;
		public GameObject freeChipsButton;
		public GameObject spinWheelBg;
		public GameObject specialBonusGlow;
		public GameObject arrowButton;
		public GameObject storeButton;
		public GameObject facebookButton;
		public GameObject touchBlocker;
		public GameObject shopBadge;
		public GameObject moreGamesBanner;
		#endregion

		#region Transform
		[HideInInspector]
		public Transform spinWheelPref;
		#endregion

		#region RectTransform
		[Header("RectTransform")]
		public RectTransform alertTransform;
		public RectTransform chipIcon;
		#endregion

		#region Image
		[Header("Image")]
		public Image[] lobbyBanners;
		public Image avatar;
		#endregion

		#region Text
		[Header("Text")]
		public Text chips;
		public Text spinWheelTimer;
		public Text specialBonusTimer;
		public Text specialBonusText;
		public Text giftsCountText;
		public Text currentDealTimer;
		public Text spinCountText;
		#endregion

		#region Button
		[Header("Button")]
		public Button SpecialBonus;
		public Button SpecialBonusHandle;
		public Button spinWheel;
		#endregion
		#region ScrollRect
		[Header("ScrollRect")]
		public ScrollRect bannersScrollRect;
		#endregion

		#region Animator
		[Header("Animator")]
		public Animator giftButtonAnimator;
		#endregion

		#region Private Variables
		/// <summary>
		/// Seconds until the next automatic promo rotation; Update calls OnChangeDeal when it
		/// reaches zero and sets it back to 5, so the automatic cycle is 5 s, while a manual change
		/// restarts it at 4 s.
		/// </summary>
		float bannerChangeTimer = 5f;
		#endregion
		#endregion

		#region Awake
		/// <summary>
		/// The more-games banner starts hidden, and nothing in this class shows it again.
		/// </summary>
		void Awake()
		{
			moreGamesBanner.SetActive(false);
		}
		#endregion

		#region Button Callbacks
		public void OnFreeChipsButtonClicked()
		{
			Globals.Instance.ShowTapEffect(true);

			// The ad path is gated on AdManager readiness, and a not-ready state is reported to
			// the player as no internet.
			if (AdManager.Instance.IsReady == false)
			{
				Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024, 512)).SetTitle("No Internet").
			SetMessage("Please check your internet connection.").AddButton(Constants.Alignment.Center, "Close");
			}
			else
			{
				AnalyticsManager.Instance.LogEvent(AnalyticsManager.AnalyticsType.All, "VideoAdBanner");
				AdManager.Instance.ShowAd(OnVideoWatched);
			}
		}


		void OnVideoWatched(bool isRewarded)
		{
			// A false result shows nothing. On reward, Collect credits m_AdsReward once, while
			// Watch Video credits the same reward and then reopens the ad flow, so the player can
			// chain ads, each adding another reward.
			if (isRewarded)
			{
				Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024, 512)).SetTitle("Congratulations!").
						SetMessage("You are rewarded with $" + Data.Instance.m_AdsReward + ".").AddButton(Keno.Constants.Alignment.Left, "Collect", Collect).
						AddButton(Keno.Constants.Alignment.Right, "Watch Video", () =>
						   {
							   Data.Instance.m_TemporaryChips = 0;
							   Globals.Instance.UpdateCurrency(Data.Instance.m_AdsReward, 0.5f);
							   OnFreeChipsButtonClicked();
						   });
			}
		}

		/// <summary>
		/// Unlike the Watch Video branch, this path also plays the collect sound and calls
		/// UploadSession after crediting.
		/// </summary>
		void Collect()
		{
			SoundManager.PlaySFX("Collect");
			Data.Instance.m_TemporaryChips = 0;
			Globals.Instance.UpdateCurrency(Data.Instance.m_AdsReward, 0.5f);
			RalnoNix.Instance.UploadSession();
		}

		public void OnMoreGamesButtonClicked()
		{
			Globals.Instance.ShowTapEffect(true);
			// Online, the MoreGames prefab is created and its moreGamesEvent is set to the lobby
			// source string.
			if (Globals.Instance.IsInternetAvailable)
				Globals.Instance.Instantiate<MoreGames>("More-Games").moreGamesEvent = "MoreGamesFromLobby";
			else
			{
				Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024, 512)).SetTitle("No Internet").
			SetMessage("Please check your internet connection.").AddButton(Constants.Alignment.Center, "Close");
			}
		}

		/// <summary>
		/// Three gates in order: connectivity, Facebook login, then gifting readiness; a logged-out
		/// player gets the FBGift-Alert prefab, and while gifting is not ready a message alert
		/// appears and is removed after 1 s.
		/// </summary>
		public void OnGiftButtonClicked()
		{
			Globals.Instance.ShowTapEffect(true);
			if (Globals.Instance.IsInternetAvailable)
			{
				if (Facebook.Unity.FB.IsLoggedIn)
				{
					if (FacebookManager.Instance.isGiftingReady)
					{
						Globals.Instance.Instantiate<RectTransform>("Facebook-Gifting");
					}
					else
					{
						Globals.Instance.ShowMessageOnlyAlert().SetMessage("Fetching friends.").SetDestroyTime(1f);
					}
				}
				else
				{
					Globals.Instance.Instantiate<RectTransform>("FBGift-Alert", true);
				}
			}
			else
			{
				Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024, 512)).SetTitle("No Internet").
			SetMessage("Please check your internet connection.").AddButton(Constants.Alignment.Center, "Close");
			}
		}

		public void OnSpinWheelButtonClicked()
		{
			Globals.Instance.ShowTapEffect(true);
			// The spawned wheel is kept in spinWheelPref, which is hidden from the Inspector and
			// set only here.
			spinWheelPref = Globals.Instance.Instantiate<Transform>("Spin-Wheel");
		}

		public void OnFacebookConnectClicked()
		{
			Globals.Instance.ShowTapEffect(true);
			AnalyticsManager.Instance.LogEvent(AnalyticsManager.AnalyticsType.All, "Taped on FaceboockConnect");
			Globals.Instance.Instantiate<Login>("FB-Login").SetFBprefabData(true);

		}

		public void OnBuyChipsButtonClicked()
		{
			Globals.Instance.ShowTapEffect(true);
			AnalyticsManager.Instance.LogEvent(AnalyticsManager.AnalyticsType.All, "Taped on store");
			// Only the Available status opens the store; Checking is reported as a connection
			// problem and any other status as the store being unavailable.
			if (InAppPurchase.Instance.Status == InAppPurchase.InAppPurchaseStatus.Available)
			{
				Globals.Instance.Instantiate<RectTransform>("Store");
			}
			else if (InAppPurchase.Instance.Status == InAppPurchase.InAppPurchaseStatus.Checking)
			{
				Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024, 512)).SetTitle("No Internet").
			SetMessage("Please check your internet connection.").AddButton(Constants.Alignment.Center, "Close");
			}
			else
			{
				Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024, 512)).SetTitle("Sorry!").
			SetMessage("Store is not currently available.").AddButton(Constants.Alignment.Center, "Close");
			}
		}

		public void OnPayTableButtonClicked()
		{
			Globals.Instance.ShowTapEffect(true);
			Button payTable = Globals.Instance.Instantiate<Button>("PayTable");
			// The pay table closes when it is clicked: the listener plays the tap effect and
			// destroys its own GameObject.
			payTable.onClick.AddListener(() =>
			{
				Globals.Instance.ShowTapEffect(true);
				Destroy(payTable.gameObject);
			});
		}

		/// <summary>
		/// Each branch starts from whichever promo button is active, hides the others, then shows
		/// the first candidate in the cycle store, free chips (VIP level 0), Facebook connect
		/// (logged out, not first launch), deal (timer above zero). Example: VIP 2, logged out, not
		/// first launch, deal timer 0: store gives Facebook; the next call skips the deal and shows
		/// store again, so the two alternate.
		/// </summary>
		public void OnChangeDeal(bool canShowEffect = true)
		{
			if (canShowEffect)
				Globals.Instance.ShowTapEffect(true);

			arrowButton.SetActive(true);
			if (storeButton.activeInHierarchy)
			{
				storeButton.SetActive(false);
				dealOfTheDayButton.SetActive(false);
				freeChipsButton.SetActive(false);
				facebookButton.SetActive(false);
				if (Data.Instance.m_VIPLevel == 0)
					freeChipsButton.SetActive(true);
				else if (facebookButton.activeInHierarchy == false && Facebook.Unity.FB.IsLoggedIn == false && Data.Instance.isFacebookFirstLaunch == false)
					facebookButton.SetActive(true);
				else if (Data.Instance.m_CurrentDealTimer > 0)
					dealOfTheDayButton.SetActive(true);
				else if (storeButton.activeInHierarchy == false)
					storeButton.SetActive(true);
			}
			else if (dealOfTheDayButton.activeInHierarchy)
			{
				dealOfTheDayButton.SetActive(false);
				freeChipsButton.SetActive(false);
				facebookButton.SetActive(false);
				if (storeButton.activeInHierarchy == false)
					storeButton.SetActive(true);
				else if (Data.Instance.m_VIPLevel == 0)
					freeChipsButton.SetActive(true);
				else if (facebookButton.activeInHierarchy == false && Facebook.Unity.FB.IsLoggedIn == false && Data.Instance.isFacebookFirstLaunch == false)
					facebookButton.SetActive(true);
				else if (Data.Instance.m_CurrentDealTimer > 0)
					dealOfTheDayButton.SetActive(true);
			}
			else if (freeChipsButton.activeInHierarchy)
			{
				dealOfTheDayButton.SetActive(false);
				freeChipsButton.SetActive(false);
				facebookButton.SetActive(false);
				if (facebookButton.activeInHierarchy == false && Facebook.Unity.FB.IsLoggedIn == false && Data.Instance.isFacebookFirstLaunch == false)
					facebookButton.SetActive(true);
				else if (Data.Instance.m_CurrentDealTimer > 0)
					dealOfTheDayButton.SetActive(true);
				else if (storeButton.activeInHierarchy == false)
					storeButton.SetActive(true);
				else if (Data.Instance.m_VIPLevel == 0)
					freeChipsButton.SetActive(true);
			}
			else if (facebookButton.activeInHierarchy && Facebook.Unity.FB.IsLoggedIn == false && Data.Instance.isFacebookFirstLaunch == false)
			{
				// This branch runs only while the Facebook button shows and login is still
				// possible; if it shows while logged in, no branch matches and the buttons stay
				// unchanged.
				dealOfTheDayButton.SetActive(false);
				freeChipsButton.SetActive(false);
				facebookButton.SetActive(false);
				if (Data.Instance.m_CurrentDealTimer > 0)
					dealOfTheDayButton.SetActive(true);
				else if (storeButton.activeInHierarchy == false)
					storeButton.SetActive(true);
				else if (Data.Instance.m_VIPLevel == 0)
					freeChipsButton.SetActive(true);
				else if (facebookButton.activeInHierarchy == false && Facebook.Unity.FB.IsLoggedIn == false && Data.Instance.isFacebookFirstLaunch == false)
					facebookButton.SetActive(true);
			}

			// With no deal running and a nonzero VIP level only store and Facebook remain as
			// candidates, so the cycling arrow is hidden.
			if (Data.Instance.m_CurrentDealTimer <= 0 && Data.Instance.m_VIPLevel != 0)
				arrowButton.SetActive(false);

			// A manual change delays the next automatic rotation by 4 s; the automatic path in
			// Update overwrites this with 5.
			bannerChangeTimer = 4;
		}

		public void OnSettingsButtonClicked()
		{
			Globals.Instance.ShowTapEffect(true);
			Globals.Instance.Instantiate<RectTransform>("Settings");
		}

		public void OnDealOfTheDayButtonClicked()
		{
			Globals.Instance.ShowTapEffect(true);
			if (InAppPurchase.Instance.Status == InAppPurchase.InAppPurchaseStatus.Available)
			{
				// The deal screen opens only when exactly five deal images are held by
				// MainController; any other count shows a retry alert.
				if (MainController.Instance.DealOfTheDayImages.Count == 5)
				{
					AnalyticsManager.Instance.LogEvent(AnalyticsManager.AnalyticsType.All, "DealOfTheDay");
					Globals.Instance.Instantiate<RectTransform>("DealOfTheDay");
				}
				else
				{
					Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024, 512)).SetTitle("Sorry!").
			SetMessage("Something went wrong! Please try again after sometime.").AddButton(Constants.Alignment.Center, "Ok");
				}
			}
			else if (InAppPurchase.Instance.Status == InAppPurchase.InAppPurchaseStatus.Checking)
			{
				Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024, 512)).SetTitle("No Internet").
			SetMessage("Please check your internet connection.").AddButton(Constants.Alignment.Center, "Close");
			}
			else
			{
				Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024, 512)).SetTitle("Sorry!").
			SetMessage("Deal is not currently available.").AddButton(Constants.Alignment.Center, "Close");
			}
		}

		public void OnSpecialBonusClicked()
		{
			Globals.Instance.ShowTapEffect(true);
			// Moving the blocker to the last sibling draws it above the lobby so it catches
			// touches; nothing in this class re-enables the bonus buttons or glow.
			touchBlocker.SetActive(true);
			touchBlocker.transform.SetAsLastSibling();
			SpecialBonus.interactable = false;
			SpecialBonusHandle.interactable = false;
			specialBonusGlow.SetActive(false);
		}
		#endregion

		public void ShowWinAmount(int amount, GameObject parent)
		{
			SoundManager.PlaySFX("Collect");
			Transform effects = Globals.Instance.Instantiate<Transform>("WinAmountText", false);
			effects.SetParent(parent.transform, false);
			// The text shows 50 units below the parent's centre and is destroyed after 1.5 s.
			effects.localPosition = new Vector3(0, -50, 0);
			effects.GetComponent<Text>().text = "+$" + amount;
			Destroy(effects.gameObject, 1.5f);
		}

		void Update()
		{
			// Timers are floats cast to int, which truncates, so 59.9 s shows as 59 s; the spin
			// label reads Spin and the special-bonus label goes blank at zero, while the deal
			// timer is always formatted.
			spinWheelTimer.text = Data.Instance.m_SpinWheelTimer <= 0 ? "Spin" : Timer.Instance.GetTimeInHHMMSS((int)Data.Instance.m_SpinWheelTimer);
			specialBonusTimer.text = Data.Instance.m_SpecialBonusTimer <= 0 ? string.Empty : Timer.Instance.GetTimeInHHMMSS((int)Data.Instance.m_SpecialBonusTimer);
			currentDealTimer.text = Timer.Instance.GetTimeInHHMMSS((int)Data.Instance.m_CurrentDealTimer);

			if (bannerChangeTimer > 0)
			{
				bannerChangeTimer -= Time.deltaTime;
				if (bannerChangeTimer <= 0)
				{
					OnChangeDeal(false);
					bannerChangeTimer = 5;
				}
			}
		}

		void OnApplicationPause(bool isPaused)
		{
			// Runs on both pause and resume, ignoring isPaused, and pulls the banner scroll back
			// into the 0 to 1 range, so an overscrolled 1.2 becomes 1.
			bannersScrollRect.horizontalNormalizedPosition = Mathf.Clamp01(bannersScrollRect.horizontalNormalizedPosition);
		}
	}
}
