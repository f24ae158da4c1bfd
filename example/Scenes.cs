// The game's scenes and prefabs built in code (what the Unity editor's scene and prefab files held), for the engine stand-in.
using System;
using System.IO;
using Keno;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace KenoExample
{
	/// <summary>
	/// Builds the game's scenes and prefabs out of plain GameObjects. Register sets the engine's
	/// resources folder, then gives the engine a builder for each scene name and each prefab name.
	/// Each builder creates the objects the game's scripts look for, assigns their public fields,
	/// and adds click listeners that call the scripts' handlers. The helpers at the end make named
	/// objects, labels, buttons, tabs and blank sprites, which every builder uses. The three game
	/// rooms share one builder, so they differ only by scene name.
	/// </summary>
	public static class Scenes
	{
		/// <summary>
		/// Guards against registering scenes and prefabs twice.
		/// </summary>
		static bool registered;

		// Scenes in build order, then every prefab the code instantiates. Fields left null here are
		// filled by the engine with blank objects named after them.
		public static void Register()
		{
			// Set before the guard, so every call, a repeated one too, points the engine at the
			// Resources folder beside the program's files.
			Engine.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
			if (registered)
			{
				return;
			}
			registered = true;

			// PermissionChecker gets its script alone and no UI objects.
			Engine.RegisterScene("PermissionChecker", () => Add<PermissionChecker>("PermissionChecker"));
			Engine.RegisterScene("Splash", Splash);
			Engine.RegisterScene("Lobby", Lobby);
			// All three rooms use the same Game builder; whatever differs between them can come
			// only from the scene name.
			Engine.RegisterScene("Game - Classic", Game);
			Engine.RegisterScene("Game - Water", Game);
			Engine.RegisterScene("Game - Metal", Game);
			RegisterPrefabs();
		}

		#region Scenes
		static void Splash()
		{
			// RalnoNix first, so its Awake runs before FacebookManager's starts the connection
			Add<RalnoNix>("RalnoNix");
			// Globals, Timer, FacebookManager and InviteFriend each sit on their own root object
			// named after the script.
			Add<Globals>("Globals");
			Add<Timer>("Timer");
			Add<FacebookManager>("FacebookManager");
			Add<InviteFriend>("InviteFriend");
		}

		static void Lobby()
		{
			MainController controller = Add<MainController>("MainController");
			MainUI ui = Add<MainUI>("MainUI");
			// The controller and UI are separate root objects, so the controller's mainUI is
			// assigned by hand.
			controller.mainUI = ui;
			Transform t = ui.transform;

			ui.chips = Txt("Chips", t);
			// Shop's Button is kept so the badge can sit under it; the Settings, Pay Table and
			// More Games buttons are not kept.
			Button shop = Btn("Shop", t, "Shop", ui.OnBuyChipsButtonClicked);
			ui.shopBadge = Obj("ShopBadge", shop.transform);
			Btn("Settings", t, "Settings", ui.OnSettingsButtonClicked);
			Btn("PayTable", t, "Pay Table", ui.OnPayTableButtonClicked);
			Btn("MoreGames", t, "More Games", ui.OnMoreGamesButtonClicked);
			Button gift = Btn("Gift", t, "Gifts", ui.OnGiftButtonClicked);
			// The Gift button carries the Animator the UI drives, and the gift count text sits
			// inside a GiftsCount object under it.
			ui.giftButtonAnimator = gift.gameObject.AddComponent<Animator>();
			ui.giftsCountText = Txt("Count", Obj("GiftsCount", gift.transform).transform);

			// The promotion slot: one of these shows at a time, the arrow rotates them
			ui.storeButton = Btn("Store", t, "Store", ui.OnBuyChipsButtonClicked).gameObject;
			ui.freeChipsButton = Btn("FreeChips", t, "Free Chips", ui.OnFreeChipsButtonClicked).gameObject;
			ui.facebookButton = Btn("Facebook", t, "Connect", ui.OnFacebookConnectClicked).gameObject;
			ui.dealOfTheDayButton = Btn("DealOfTheDay", t, "Deal of the Day", ui.OnDealOfTheDayButtonClicked).gameObject;
			ui.currentDealTimer = Txt("Timer", ui.dealOfTheDayButton.transform);
			// Store alone starts visible; the deal timer text lives inside the deal button, so it
			// hides with it.
			ui.freeChipsButton.SetActive(false);
			ui.facebookButton.SetActive(false);
			ui.dealOfTheDayButton.SetActive(false);
			ui.arrowButton = Btn("Arrow", t, ">", () => ui.OnChangeDeal()).gameObject;

			// The spin wheel button shows its timer; its spare spins sit on a badge
			ui.spinWheel = Btn("SpinWheel", t, "", ui.OnSpinWheelButtonClicked);
			// With an empty label, Label returns the button's first child Text, which becomes the
			// spin wheel timer.
			ui.spinWheelTimer = Label(ui.spinWheel);
			ui.spinCountText = Txt("Count", Obj("SpinCount", ui.spinWheel.transform).transform);

			// The special bonus button and its handle run the lobby's part and the slot machine's
			SlotMachine slot = Add<SlotMachine>("SlotMachine");
			// Three reels, Reel1 to Reel3, each a Text starting at "$", go into the slot machine's
			// reel list in order.
			for (int i = 1; i <= 3; i++)
			{
				slot.reelList.Add(Txt("Reel" + i, slot.transform, "$"));
			}
			// Button and handle both get two listeners, the lobby UI's handler first and then the
			// slot machine's, since Btn adds them in the order given.
			ui.SpecialBonus = Btn("SpecialBonus", t, "", ui.OnSpecialBonusClicked, slot.OnSpecialBonusClicked);
			ui.specialBonusText = Label(ui.SpecialBonus);
			ui.SpecialBonusHandle = Btn("SpecialBonusHandle", t, "Pull", ui.OnSpecialBonusClicked, slot.OnSpecialBonusClicked);
			ui.specialBonusTimer = Txt("SpecialBonusTimer", t);

			// The three room banners, in room order
			ui.bannersScrollRect = Add<ScrollRect>("Banners", t);
			// Banner i gets bannerID i, so 0 is Classic, 1 Water and 2 Metal, as in the Game scene
			// names; each banner is a button calling its own handler, and its Image fills
			// lobbyBanners[i].
			ui.lobbyBanners = new Image[3];
			string[] rooms = { "Classic", "Water", "Metal" };
			for (int i = 0; i < 3; i++)
			{
				Banner banner = Add<Banner>(rooms[i], ui.bannersScrollRect.transform);
				banner.bannerID = i;
				banner.maximumBetText = Txt("MaxBet", banner.transform);
				ui.lobbyBanners[i] = banner.gameObject.AddComponent<Image>();
				banner.gameObject.AddComponent<Button>().onClick.AddListener(banner.OnBannerButtonClicked);
			}
			// The touch blocker starts inactive.
			ui.touchBlocker = Obj("TouchBlocker", t, false);
		}

		static void Game()
		{
			GameController controller = Add<GameController>("GameController");
			GameUI ui = Add<GameUI>("GameUI");
			// As in the lobby, the controller is linked to its UI by hand.
			controller.gameUI = ui;
			Transform t = ui.transform;

			// Most game buttons come from GroupBtn, and the UI keeps their CanvasGroup rather than
			// the Button; Free Chips is a plain button that is not stored.
			ui.homeButtonCanvasGroup = GroupBtn("Home", t, "Home", ui.OnHomeButtonClicked);
			ui.switchButtonCanvasGroup = GroupBtn("Switch", t, "Switch", ui.OnSwitchButtonClicked);
			ui.cardAButtonCanvasGroup = GroupBtn("CardA", t, "Card A", ui.OnCardAButtonClicked);
			ui.cardBButtonCanvasGroup = GroupBtn("CardB", t, "Card B", ui.OnCardBButtonClicked);
			ui.cardCButtonCanvasGroup = GroupBtn("CardC", t, "Card C", ui.OnCardCButtonClicked);
			ui.cardDButtonCanvasGroup = GroupBtn("CardD", t, "Card D", ui.OnCardDButtonClicked);
			ui.settingsButtonCanvasGroup = GroupBtn("Settings", t, "Settings", ui.OnSettingsButtonClicked);
			ui.creditButtonCanvasGroup = GroupBtn("Credit", t, "", ui.OnCreditButtonClicked);
			// Credit and bet selection start without a label; their Text is handed to the UI to
			// fill in.
			ui.creditText = Label(ui.creditButtonCanvasGroup);
			ui.shopButtonCanvasGroup = GroupBtn("Shop", t, "Shop", ui.OnShopButtonClicked);
			ui.shopBadge = Obj("ShopBadge", ui.shopButtonCanvasGroup.transform);
			Btn("FreeChips", t, "Free Chips", ui.OnFreeChipsButtonClicked);
			ui.quickPickButtonCanvasGroup = GroupBtn("QuickPick", t, "Quick Pick", ui.OnQuickPickButtonClicked);
			ui.eraseButtonCanvasGroup = GroupBtn("Erase", t, "Erase", ui.OnEraseButtonClicked);
			ui.betSelectionButtonCanvasGroup = GroupBtn("BetSelection", t, "", ui.OnBetSelectionButtonClicked);
			ui.betSelectionButtonText = Label(ui.betSelectionButtonCanvasGroup);

			// The bet controls sit in one group that is off while the card has no spots
			GameObject betButtons = Obj("BetButtons", t);
			ui.betButtonCanvasGroup = betButtons.AddComponent<CanvasGroup>();
			// These three sit under BetButtons, so its CanvasGroup acts on them on top of their
			// own.
			ui.increaseBetButtonCanvasGroup = GroupBtn("IncreaseBet", betButtons.transform, "+", ui.OnIncreaseBetButtonClicked);
			ui.decreaseBetButtonCanvasGroup = GroupBtn("DecreaseBet", betButtons.transform, "-", ui.OnDecreaseBetButtonClicked);
			ui.betMaxButtonCanvasGroup = GroupBtn("BetMax", betButtons.transform, "Max Bet", ui.OnBetMaxButtonClicked);
			ui.startButtonCanvasGroup = GroupBtn("Start", t, "Start", ui.OnStartButtonClicked);
			ui.hintText = Txt("Hint", t);
			ui.betText = Txt("Bet", t);
			ui.winText = Txt("Win", t);

			// The overview of the four cards (Switch) and the current card's pay panel
			ui.switchPanel = Obj("SwitchPanel", t);
			// One Spots, Hits and Pays text per card, under children named A to D of the switch
			// panel; index 0 is card A.
			ui.cardsInformationText = new Text[4];
			ui.cardsHitText = new Text[4];
			ui.cardsPaysText = new Text[4];
			for (int i = 0; i < 4; i++)
			{
				Transform card = Obj("ABCD"[i].ToString(), ui.switchPanel.transform).transform;
				ui.cardsInformationText[i] = Txt("Spots", card);
				ui.cardsHitText[i] = Txt("Hits", card);
				ui.cardsPaysText[i] = Txt("Pays", card);
			}
			ui.cardPanel = Obj("CardPanel", t);
			ui.markedText = Txt("Marked", ui.cardPanel.transform);
			ui.hitText = Txt("Hit", ui.cardPanel.transform);
			// Ten pay rows, Hit1 to Hit10, each an Image with a Pays text; row Hit1 is index 0.
			ui.hitWinTexts = new Text[10];
			for (int i = 0; i < 10; i++)
			{
				GameObject hit = Obj("Hit" + (i + 1), ui.cardPanel.transform);
				hit.AddComponent<Image>();
				ui.hitWinTexts[i] = Txt("Pays", hit.transform);
			}

			// The bet selection alert waits below the screen, faded out and not interactable
			GameObject alert = Obj("BetSelectionAlert", t);
			ui.betSelectionAlertTransform = alert.GetComponent<RectTransform>();
			// Parked 1200 units below its anchor; with alpha 0, Show's Hidden check skips its
			// texts.
			ui.betSelectionAlertTransform.anchoredPosition = new Vector2(0, -1200);
			ui.betSelectionAlertCanvasGroup = alert.AddComponent<CanvasGroup>();
			ui.betSelectionAlertCanvasGroup.alpha = 0;
			ui.betSelectionAlertCanvasGroup.interactable = false;
			ui.betSelectionAlertCanvasGroup.blocksRaycasts = false;
			ui.betSelectionAlertTexts = new Text[16];
			for (int i = 0; i < 16; i++)
			{
				// betID copies the loop index so each lambda keeps its own value, 0 to 15, instead
				// of sharing the loop variable's final value.
				int betID = i;
				Button bet = Btn("Bet" + (i + 1), alert.transform, "", () => ui.OnBetButtonClicked(betID));
				// Each bet button carries an Animator that starts disabled.
				bet.gameObject.AddComponent<Animator>().enabled = false;
				ui.betSelectionAlertTexts[i] = Label(bet);
			}
			Btn("BetSelectionClose", alert.transform, "Close", ui.OnBetSelectionCloseButtonClicked);

			// Five blank sprites per set, named e.g. LeftPanel0 to LeftPanel4.
			ui.leftPanelSprites = Sprites("LeftPanel", 5);
			ui.borderSprites = Sprites("Border", 5);
			ui.normalSprites = Sprites("Normal", 5);
			ui.selectedSprites = Sprites("Selected", 5);
			ui.wonSprites = Sprites("Won", 5);
			ui.loseSprites = Sprites("Lose", 5);

			// The board: numbers "1".."80", each a button tile
			Transform board = Obj("Board", t).transform;
			// Each tile's object is named by its number, e.g. "7", which is how tap 7 and "call
			// Number 7 OnNumberButtonClicked" find it; its click calls the tile's own handler.
			for (int n = 1; n <= 80; n++)
			{
				Number number = Add<Number>(n.ToString(), board);
				number.number = n;
				number.gameObject.AddComponent<Image>();
				number.gameObject.AddComponent<CanvasGroup>();
				number.gameObject.AddComponent<Button>().onClick.AddListener(number.OnNumberButtonClicked);
				number.numberText = Txt("Text", number.transform, n.ToString());
				ui.numbers.Add(number);
			}

			// The 20 balls of a draw
			Transform tube = Obj("Balls", t).transform;
			// Ball1 to Ball20, each with a Text, a Shadow on that Text and two blank sprites,
			// Ball0 and Ball1.
			for (int i = 1; i <= 20; i++)
			{
				Ball ball = Add<Ball>("Ball" + i, tube);
				ball.gameObject.AddComponent<Image>();
				ball.numberText = Txt("Text", ball.transform);
				ball.numberShadow = ball.numberText.gameObject.AddComponent<Shadow>();
				ball.ballSprites = Sprites("Ball", 2);
				ui.balls.Add(ball);
			}
			// Starts inactive, as in the lobby.
			ui.touchBlocker = Obj("TouchBlocker", t, false);
		}
		#endregion

		#region Prefabs
		static void RegisterPrefabs()
		{
			// These three have no build action: each is only its script on a root object named
			// after the prefab.
			Popup<CustomAlert>("Custom-Alert");
			Popup<MessageOnlyAlert>("Message-Only-Alert");
			Popup<Loading>("Loading");
			Popup<ForceUpdate>("Force-Update", (s, t) => Btn("Okay", t, "Update", s.OnOkayButtonClick));
			Popup<BonusGame>("BonusGame", (s, t) => Btn("Play", t, "Play", s.OnPlayButtonClicked));
			Popup<DealOfTheDay>("DealOfTheDay", (s, t) =>
			{
				Btn("Buy", t, "Buy", s.OnBuyDealOfTHeDayButtonClicked);
				Btn("Close", t, "Close", s.OnDealOfTheDayCloseButtonClicked);
			});
			Popup<PurchaseSuccessAlert>("PurchaceSuccessAlert", (s, t) => Btn("Ok", t, "Ok", s.OnOkButtonClicked));
			Popup<SpinWheel>("Spin-Wheel", (s, t) =>
			{
				Btn("Spin", t, "Spin", s.OnSpinButtonClicked);
				// Closing the wheel offers a spin sale
				Btn("Close", t, "Close", () => MainController.Instance.CheckAndShowSpinSale());
			});
			Popup<DailyBonus>("Daily-Bonus", (s, t) =>
			{
				s.facebookShare = Btn("Share", t, "Share", s.OnFBShareButtonClicked).gameObject;
				s.collect = Btn("Collect", t, "Collect", s.OnCollectButtonClicked).gameObject;
			});
			// Both spin sale names share one builder, so the two prefabs differ only by name.
			foreach (string name in new[] { "Spin-Sale-2.99", "Spin-Sale-4.99" })
			{
				Popup<SpinSale>(name, (s, t) =>
				{
					Btn("Buy", t, "Buy", s.OnBuyButtonClicked);
					Btn("Close", t, "Close", s.OnCloseButtonClicked);
				});
			}
			Popup<Login>("FB-Login", (s, t) =>
			{
				s.fbConnectButton = Btn("FacebookConnect", t, "Facebook Connect", s.OnFacebookConnectClicked);
				// Guest and Close call the same handler.
				s.connectGuestButton = Btn("Guest", t, "Play as Guest", s.OnCloseButtonClicked);
				s.closeButton = Btn("Close", t, "Close", s.OnCloseButtonClicked);
			});
			Popup<MoreGames>("More-Games", (s, t) =>
			{
				for (int i = 0; i < 3; i++)
				{
					// index copies i for the lambda, so the banners pass 0, 1 and 2; each also
					// adds a blank sprite to bannerImages.
					int index = i;
					Button banner = Btn("MoreGame" + (i + 1), t, "Game " + (i + 1), () => s.OnBannerImageClicked(index));
					banner.gameObject.AddComponent<Image>();
					s.banners.Add(banner.gameObject);
					s.bannerImages.Add(BlankSprite("MoreGame" + (i + 1)));
				}
				Btn("Close", t, "Close", s.OnCloseButtonClicked);
			});
			Popup<RateUs>("RateUs", (s, t) =>
			{
				s.starsGameObjects = new GameObject[5];
				// Stars run from 1 to 5; star i passes i when clicked, and its Lit child goes to
				// starsGameObjects[i - 1].
				for (int i = 1; i <= 5; i++)
				{
					int stars = i;
					Button star = Btn("Star" + i, t, i.ToString(), () => s.OnStarButtonClicked(stars));
					s.starsGameObjects[i - 1] = Obj("Lit", star.transform);
				}
				Btn("RateItNow", t, "Rate It Now", s.OnRateItNowButtonClicked);
				Btn("Close", t, "Close", s.OnCloseButtonClicked);
			});
			Popup<Help>("Help", (s, t) =>
			{
				for (int i = 0; i < 3; i++)
				{
					// Page1 sits at x 0 and the other two at 1650, off to the side; each page has
					// its own dot image.
					RectTransform page = Obj("Page" + (i + 1), t).GetComponent<RectTransform>();
					page.anchoredPosition = new Vector2(i == 0 ? 0 : 1650, 0);
					s.pageList.Add(page);
					s.dotImageList.Add(Add<Image>("Dot" + (i + 1), t));
				}
				// Help's "left" handler turns to the next page (the pages move left) and enables the
				// left arrow, so the right arrow calls it, and the left arrow calls the "right" one
				s.leftArrow = Btn("LeftArrow", t, "<", s.OnRightButtonClicked);
				s.rightArrow = Btn("RightArrow", t, ">", s.OnLeftButtonClicked);
				Btn("Close", t, "Close", s.OnCloseButtonClicked);
			});
			Popup<SendInvitation>("Send-Invitation", (s, t) =>
			{
				Btn("Mail", t, "Mail", s.OnMailButtonClicked);
				Btn("Message", t, "Message", s.OnMessageButtonClicked);
				Btn("Twitter", t, "Twitter", s.OnTwitterButtonClicked);
				Btn("Close", t, "Close", s.OnCloseButtonClicked);
			});
			Popup<FacebookFriend>("Facebook-Friend", (s, t) =>
			{
				// The whole row is the button; its label is the friend's name
				s.gameObject.AddComponent<CanvasGroup>();
				// The row has no child button: the Button sits on the root beside the script, and
				// nameText is its only child.
				s.friendButton = s.gameObject.AddComponent<Button>();
				s.nameText = Txt("Name", t);
			});
			// A gift row is its script plus a CanvasGroup.
			Popup<FacebookGift>("Facebook-Gift", (s, t) => s.gameObject.AddComponent<CanvasGroup>());
			Popup<FacebookGifting>("Facebook-Gifting", Gifting);
			// PayTable is a button with no listener; WinAmountText and Coin-Animation are a single
			// Text and a single Image.
			Engine.RegisterPrefab("PayTable", () => Btn("PayTable", null, "Pay Table").gameObject);
			Engine.RegisterPrefab("WinAmountText", () => Add<Text>("WinAmountText").gameObject);
			Engine.RegisterPrefab("Coin-Animation", () => Add<Image>("Coin-Animation").gameObject);

			// Screens whose scripts are not in the sources: a blank screen that closes
			foreach (string name in new[] { "Settings", "Store", "Support", "Calender", "VIP-Reward", "FBGift-Alert" })
			{
				// Each screen's Close button destroys that screen's root, which the lambda
				// captures along with the name.
				Engine.RegisterPrefab(name, () =>
				{
					GameObject screen = Obj(name);
					Btn("Close", screen.transform, "Close", () => UnityEngine.Object.Destroy(screen));
					return screen;
				});
			}
		}

		static void Gifting(FacebookGifting s, Transform t)
		{
			// Inbox and Gifts tabs. The inbox is open at first: the gifts load into it, and a gift row
			// finds its button's label only while its object is active
			Toggle inbox = Tab("InboxTab", t, "Inbox", true, s.OnInboxValueChanged);
			Toggle gifts = Tab("GiftsTab", t, "Gifts", false, s.OnGiftsValueChanged);
			Tabs(gifts, inbox);
			s.giftsPanel = Obj("GiftsPanel", t, false);
			// Send Gifts and Invite Friends share OnSendGiftsButtonClicked, told apart by its
			// flag.
			Btn("SendGifts", s.giftsPanel.transform, "Send Gifts", () => s.OnSendGiftsButtonClicked(false));
			Btn("RequestGifts", s.giftsPanel.transform, "Request Gifts", () => s.OnRequestGiftsButtonClicked(false));
			Btn("InviteFriends", s.giftsPanel.transform, "Invite Friends", () => s.OnSendGiftsButtonClicked(true));
			s.inboxPanel = Obj("InboxPanel", t);
			s.inboxScrollRect = Add<ScrollRect>("Inbox", s.inboxPanel.transform);
			// Inbox rows go straight under the scroll rect's own transform, which serves as
			// inboxContent.
			s.inboxContent = s.inboxScrollRect.transform;
			s.inboxNoGiftsPanel = Obj("NoGifts", t, false);
			Txt("Text", s.inboxNoGiftsPanel.transform, "No gifts yet.");

			// The friends list, opened by the gifts panel's buttons
			s.friendsPanel = Obj("FriendsPanel", t, false);
			Transform f = s.friendsPanel.transform;
			s.friendsTitleText = Txt("Title", f);
			s.poolFriendsToggle = Tab("PoolFriends", f, "Friends", true, s.OnPoolFriendsValueChanged);
			s.allFriendsToggle = Tab("AllFriends", f, "All Friends", false, s.OnAllFriendsValueChanged);
			Tabs(s.poolFriendsToggle, s.allFriendsToggle);
			s.poolFriendsPanel = Obj("PoolFriendsPanel", f);
			s.allFriendsPanel = Obj("AllFriendsPanel", f, false);
			s.friendsScrollRect = Add<ScrollRect>("Friends", f);
			s.friendsContent = s.friendsScrollRect.transform;
			Button selectAll = Btn("SelectAll", f, "Select All", s.OnSelectAllButtonClicked);
			s.selectAllFriendsCanvasGroup = Add<CanvasGroup>("Tick", selectAll.transform);
			// The Select All tick starts faded out.
			s.selectAllFriendsCanvasGroup.alpha = 0;
			s.friendsSearchInputField = Add<InputField>("SearchField", f);
			s.searchText = Txt("SearchText", f);
			Btn("Search", f, "Search", s.OnSearchFieldButtonClicked);
			// Send gets no listener here; the script receives the button itself.
			s.friendsSendRequestButton = Btn("SendRequest", f, "Send");
			Btn("FriendsClose", f, "Back", s.OnFriendsCloseButtonClicked);
			// The keyboard sits under the gifting root, outside the friends panel.
			s.keyboard = Add<Keyboard>("Keyboard", t);
			Btn("Close", t, "Close", s.OnCloseButtonClicked);
		}
		#endregion

		#region Helpers
		static GameObject Obj(string name, Transform parent = null, bool active = true)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
			{
				// worldPositionStays false keeps the local position, rotation and scale instead of
				// the world ones.
				go.transform.SetParent(parent, false);
			}
			// Activity is set after parenting, so an object built inactive is already in its
			// place.
			go.SetActive(active);
			return go;
		}

		static T Add<T>(string name, Transform parent = null) where T : Component
		{
			return Obj(name, parent).AddComponent<T>();
		}

		static Text Txt(string name, Transform parent, string text = "")
		{
			Text label = Add<Text>(name, parent);
			// The default text is empty.
			label.text = text;
			return label;
		}

		// A button whose first child "Text" is its label, calling the given actions in order
		static Button Btn(string name, Transform parent, string label, params UnityAction[] onClick)
		{
			// Listeners go on in the order of the params array; with none the button does nothing.
			// The label Text is the button's first child, which Label relies on.
			Button button = Add<Button>(name, parent);
			Txt("Text", button.transform, label);
			foreach (UnityAction action in onClick)
			{
				button.onClick.AddListener(action);
			}
			return button;
		}

		// A button with its own CanvasGroup (the game turns buttons on and off through these)
		static CanvasGroup GroupBtn(string name, Transform parent, string label, UnityAction onClick)
		{
			// The CanvasGroup goes on the button's own object.
			return Btn(name, parent, label, onClick).gameObject.AddComponent<CanvasGroup>();
		}

		static Text Label(Component button)
		{
			// Takes the component's first child as the label, as Btn and GroupBtn build it;
			// GetComponent gives null if that child has no Text.
			return button.transform.GetChild(0).GetComponent<Text>();
		}

		static Toggle Tab(string name, Transform parent, string label, bool isOn, UnityAction<bool> onValueChanged)
		{
			Toggle toggle = Add<Toggle>(name, parent);
			Txt("Text", toggle.transform, label);
			// isOn is set before the listener is added, so building a tab calls no handler.
			toggle.isOn = isOn;
			toggle.onValueChanged.AddListener(onValueChanged);
			return toggle;
		}

		// What a toggle group does for two tabs: turning one on turns the other off
		static void Tabs(Toggle a, Toggle b)
		{
			// Only switching on acts; switching a tab off leaves the other as it is.
			a.onValueChanged.AddListener(on => { if (on) b.isOn = false; });
			b.onValueChanged.AddListener(on => { if (on) a.isOn = false; });
		}

		static Sprite BlankSprite(string name)
		{
			// A 1x1 texture with a full rect and its pivot at the corner; only the name tells
			// these sprites apart.
			Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
			sprite.name = name;
			return sprite;
		}

		static Sprite[] Sprites(string name, int count)
		{
			Sprite[] sprites = new Sprite[count];
			for (int i = 0; i < count; i++)
			{
				// Names start at name0, e.g. Sprites("Ball", 2) gives Ball0 and Ball1.
				sprites[i] = BlankSprite(name + i);
			}
			return sprites;
		}

		// A prefab whose root carries the screen's script; build adds what the script needs
		static void Popup<T>(string name, Action<T, Transform> build = null) where T : Component
		{
			// The registered function builds a new root each time it is called, named after the
			// prefab, with the script added before build runs.
			Engine.RegisterPrefab(name, () =>
			{
				T script = Add<T>(name);
				if (build != null)
				{
					build(script, script.transform);
				}
				return script.gameObject;
			});
		}
		#endregion
	}
}
