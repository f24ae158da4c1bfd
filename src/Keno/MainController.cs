/*
 * Drives the lobby screen. On Start it refreshes the currency, the spin wheel, the special bonus,
 * the gift and shop badges and the avatar from Data and FacebookManager, starts loading the banner
 * and deal images, and shows at most one popup. Gift and VIP changes arrive later through
 * callbacks that are subscribed only while the object is enabled. Chip rewards are animated as
 * coins that fly to the chip icon. A touch blocker covers the screen from the moment the coins
 * start until the last coin lands, and then the caller's callback runs.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using DG.Tweening;
using Facebook.Unity;

namespace Keno
{
    public class MainController : MonoBehaviour
    {
        public MainUI mainUI;

        /// <summary>
        /// Loaded from Resources in Awake. Entries are indexed by avatar id and by the fixed
        /// indices used for the default deal images, so it must hold at least 12 sprites.
        /// </summary>
        private Sprite[] spriteAtlas;

        [HideInInspector]
        public List<Sprite> DealOfTheDayImages = new List<Sprite>();

        private static MainController mInstance;
        public static MainController Instance
        {
            get
            {
                // Unity's overloaded == treats a destroyed object as null, so after a scene reload
                // the instance is looked up again. The lookup needs a GameObject named exactly
                // "MainController"; otherwise GetComponent is called on null.
                if (mInstance == null)
                {
                    mInstance = GameObject.Find("MainController").GetComponent<MainController>();
                }
                return mInstance;
            }
        }

        private void Awake()
        {
            // Awake runs before Start, so the atlas is ready before UpdateAvatarImage indexes into
            // it.
            RalnoNix.Instance.alertsTransform = mainUI.alertTransform;
            spriteAtlas = Resources.LoadAll<Sprite>("Images/DealAndAvatars");
        }

        private void OnEnable()
        {
            // Each subscription is removed in OnDisable, so a disabled or destroyed controller
            // gets no more callbacks.
            FacebookManager.UpdateGiftsCountCallback += UpdateGiftsCount;
            Data.VIPRewardAvailableCallback += UpdateShopBadge;
        }

        private void OnDisable()
        {
            FacebookManager.UpdateGiftsCountCallback -= UpdateGiftsCount;
            Data.VIPRewardAvailableCallback -= UpdateShopBadge;
        }

        void Start()
        {
            Globals.Instance.UpdateCurrency(0, 0.5f);

            CheckAndEnableSpinWheel();

            CheckAndEnableSpecialBonus();

            UpdateGiftsCount();

            UpdateShopBadge();

            UpdateAvatarImage();

            StartCoroutine(LoadBanners());

            // Deal images are loaded only while a deal timer is still running.
            if (Data.Instance.m_CurrentDealTimer > 0)
                StartCoroutine(LoadDealOfTheDayImages());

            // Because this is an else-if chain, only one popup opens per Start, in this priority:
            // first-launch login, then the one-time Facebook reward, then the calendar (skipped
            // while a VIP reward is active), then the VIP reward.
            if (Data.Instance.isFirstLaunch)
            {
                var fbLogin = Globals.Instance.Instantiate<Login>("FB-Login", true);
                fbLogin.SetFBprefabData(false);
            }
            else if (FB.IsLoggedIn && !Data.Instance.isFacebookFirstLaunch)
            {
                // The flag is set before the alert is shown, so this reward is offered only once,
                // even if Collect is never pressed.
                Data.Instance.isFacebookFirstLaunch = true;
                Globals.Instance.ShowCustomAlert()
                    .SetSize(new Vector2(1024, 512))
                    .SetTitle("Congratulations!")
                    .SetMessage("You are rewarded with $5000.")
                    .AddButton(Constants.Alignment.Center, "Collect", () =>
                    {
                        SoundManager.PlaySFX("Chip_Place", false);
                        // Temporary chips are cleared before the 5000 is added, and then the
                        // session is uploaded.
                        Data.Instance.m_TemporaryChips = 0;
                        Globals.Instance.UpdateCurrency(5000, 2.1f);
                        RalnoNix.Instance.UploadSession(false, null);
                    }, false);
            }
            else if (Data.Instance.isCalendarRewardAvailable && !Globals.Instance.isVipRewardActive)
            {
                var calender = Globals.Instance.Instantiate<RectTransform>("Calender", true);
            }
            else if (Data.Instance.isVIPRewardAvailable)
            {
                var vipReward = Globals.Instance.Instantiate<RectTransform>("VIP-Reward", true);
            }
        }

        public void CheckAndEnableSpinWheel()
        {
            // Enabled when the timer is exactly zero or when spins remain. For example, a timer of
            // 30 with a count of 2 still enables the wheel and shows "2".
            if (Data.Instance.m_SpinWheelTimer == 0 || Data.Instance.m_SpinCount > 0)
            {
                mainUI.spinWheel.interactable = true;
                mainUI.spinWheelBg.SetActive(true);
                mainUI.spinCountText.transform.parent.gameObject.SetActive(true);
                mainUI.spinCountText.text = Data.Instance.m_SpinCount.ToString();
            }
            else
            {
                mainUI.spinWheel.interactable = false;
                mainUI.spinWheelBg.SetActive(false);
                mainUI.spinCountText.transform.parent.gameObject.SetActive(false);
            }
        }

        public void CheckAndShowSpinSale()
        {
            // Does anything only while the spin wheel prefab still exists. Random.Range on ints
            // excludes the maximum, so rnd runs from 0 to 9: 0 to 4 opens the 2.99 sale (ID 0) and
            // 5 to 9 opens the 4.99 sale (ID 1), even odds.
            if (mainUI.spinWheelPref != null)
            {
                Destroy(mainUI.spinWheelPref.gameObject);

                var rnd = Random.Range(0, 10);

                if (rnd < 5)
                {
                    var spinSale_299 = Globals.Instance.Instantiate<SpinSale>("Spin-Sale-2.99", true);
                    spinSale_299.SpinSaleID = 0;
                }
                else
                {
                    var spinSale_499 = Globals.Instance.Instantiate<SpinSale>("Spin-Sale-4.99", true);
                    spinSale_499.SpinSaleID = 1;
                }
            }
        }

        public void CheckAndEnableSpecialBonus()
        {
            // A positive timer means the bonus is still cooling down, so the controls are locked
            // and the smaller "Next Bonus" label is raised.
            if (Data.Instance.m_SpecialBonusTimer > 0)
            {
                mainUI.SpecialBonus.interactable = false;
                mainUI.SpecialBonusHandle.interactable = false;
                mainUI.specialBonusText.text = "Next Bonus";
                mainUI.specialBonusText.resizeTextMaxSize = 55;
                mainUI.specialBonusText.transform.localPosition = new Vector3(12, 24.0f, 0.0f);
                mainUI.specialBonusGlow.SetActive(false);
            }
            else
            {
                mainUI.SpecialBonus.interactable = true;
                mainUI.SpecialBonusHandle.interactable = true;
                mainUI.specialBonusText.text = "Spin";
                mainUI.specialBonusText.resizeTextMaxSize = 120;
                mainUI.specialBonusText.transform.localPosition = new Vector3(12, 0.0f, 0.0f);
                mainUI.specialBonusGlow.SetActive(true);
            }
        }

        public void DisableDealOfTheDay()
        {
            mainUI.freeChipsButton.SetActive(true);
            mainUI.dealOfTheDayButton.SetActive(false);
            DealOfTheDayImages.Clear();
        }

        public void UpdateAvatarImage()
        {
            // When logged in, the Facebook picture is used if it has loaded, otherwise the atlas
            // avatar. The gift button animator runs only while logged out.
            if (FB.IsLoggedIn)
            {
                var fbImg = FacebookManager.Instance.userPicture;

                if (fbImg != null)
                {
                    var rect = new Rect(0, 0, fbImg.width, fbImg.height);
                    // The sprite covers the whole texture, with its pivot at the bottom-left and
                    // 0.1 pixels per unit.
                    var pnb = Sprite.Create(fbImg, rect, new Vector2(0f, 0f), 0.1f);
                    mainUI.avatar.sprite = pnb;
                }
                else
                {
                    // m_AvatarId must be a valid index into the atlas.
                    mainUI.avatar.sprite = spriteAtlas[Data.Instance.m_AvatarId];
                }
                mainUI.giftButtonAnimator.enabled = false;
            }
            else
            {
                mainUI.avatar.sprite = spriteAtlas[Data.Instance.m_AvatarId];
                mainUI.giftButtonAnimator.enabled = true;
            }
        }

        void UpdateGiftsCount()
        {
            int count = FacebookManager.Instance.GetGiftsCount();
            // The gift badge is hidden when the count is zero or below.
            if (count > 0)
            {
                mainUI.giftsCountText.transform.parent.gameObject.SetActive(true);
                mainUI.giftsCountText.text = count.ToString();
            }
            else
            {
                mainUI.giftsCountText.transform.parent.gameObject.SetActive(false);
            }
        }

        void UpdateShopBadge()
        {
            mainUI.shopBadge.SetActive(Data.Instance.isVIPRewardAvailable);
        }

        IEnumerator LoadBanners()
        {
            // yield return waits for each load before the next one starts, so banners load in
            // order. Index i maps names to lobbyBanners, which must have at least as many entries.
            // A null sprite leaves the existing banner unchanged.
            for (int i = 0; i < Data.Instance.m_BannerImagesNames.Count; i++)
            {
                yield return StartCoroutine(RalnoNix.Instance.LoadSpriteFromDisk(Data.Instance.m_BannerImagesNames[i], (sprite) =>
                {
                    if (sprite != null)
                    {
                        mainUI.lobbyBanners[i].sprite = sprite;
                    }
                }));
            }
        }

        public IEnumerator LoadDealOfTheDayImages()
        {
            DealOfTheDayImages.Clear();

            // m_DealOfTheDayIndex must be a valid index into m_Deals.
            Data.DealOfTheDay deal = Data.Instance.m_Deals[Data.Instance.m_DealOfTheDayIndex];

            for (int i = 0; i < deal.ImagesNames.Count; i++)
            {
                yield return StartCoroutine(RalnoNix.Instance.LoadSpriteFromDisk(deal.ImagesNames[i], (sprite) =>
                {
                    if (sprite != null)
                    {
                        DealOfTheDayImages.Add(sprite);
                    }
                }));
            }

            // Anything other than exactly five loaded images falls back to the defaults. For
            // example, if 4 of 5 load, the list becomes atlas sprites 0, 2, 1, 10 and 11.
            if (DealOfTheDayImages.Count != 5)
            {
                DealOfTheDayImages.Clear();

                DealOfTheDayImages.Add(spriteAtlas[0]);
                DealOfTheDayImages.Add(spriteAtlas[2]);
                DealOfTheDayImages.Add(spriteAtlas[1]);
                DealOfTheDayImages.Add(spriteAtlas[10]);
                DealOfTheDayImages.Add(spriteAtlas[11]);

                // Only a deal other than the first is reset to the first deal and its full
                // duration, so an already-first deal keeps its running timer.
                if (Data.Instance.m_DealOfTheDayIndex != 0)
                {
                    Data.Instance.m_DealOfTheDayIndex = 0;
                    Data.Instance.m_CurrentDealTimer = Data.Instance.m_Deals[Data.Instance.m_DealOfTheDayIndex].Duration;
                }
            }
        }

        public void StartChipsAnimation(Vector3 startPosition, int totalChips, Globals.Callback callback = null)
        {
            // The blocker goes up before any coin spawns and stays up until the last coin lands.
            mainUI.touchBlocker.SetActive(true);
            mainUI.touchBlocker.transform.SetAsLastSibling();
            StartCoroutine(StartingChipsAnimation(startPosition, totalChips, callback));
        }

        IEnumerator StartingChipsAnimation(Vector3 startPosition, int totalChips, Globals.Callback callback)
        {
            for (int i = 0; i < totalChips; i++)
            {
                RectTransform chip = Globals.Instance.Instantiate<RectTransform>("Coin-Animation", true);
                chip.position = startPosition;

                ApplyAnimation(chip, i == (totalChips - 1), callback);
                // Coins spawn over 1.875 s in total. For example, 15 chips are spawned 0.125 s
                // apart, and the last lands about 2.75 s after the start. With a totalChips of 0
                // no coin spawns, so nothing lowers the blocker or calls the callback.
                yield return new WaitForSeconds(1.875f / totalChips);
            }
        }

        void ApplyAnimation(RectTransform trans, bool isLastChip, Globals.Callback callback)
        {
            // Each coin flies in a straight line for 1 s to the icon's position as read when the
            // tween is created.
            var seq = trans.DOMove(mainUI.chipIcon.position, 1f).SetEase(Ease.Linear);

            seq.OnStart(() =>
            {
                SoundManager.PlaySFX("Floating_Chip", false);
            });

            // Every coin has the same flight time and spawns in order, so the coin flagged as last
            // also lands last. Only that coin lowers the blocker and invokes the callback.
            seq.OnComplete(() =>
            {
                SoundManager.PlaySFX("Floating_Chip", false);
                Destroy(trans.gameObject);
                mainUI.chipIcon.DOPunchScale(new Vector3(0.25f, 0.25f, 1), 0.125f, 10, 1);

                if (isLastChip)
                {
                    mainUI.touchBlocker.SetActive(false);
                    if (callback != null)
                        callback();
                }
            });
        }
    }
}
