/*
 * Shows the maximum bet of the room picked by bannerID and, when the banner is clicked, runs that
 * room's ball animation and then loads its game scene. A click plays a sound, stores the room in
 * Globals, logs an analytics event and builds one DOTween sequence. The sequence raises the touch
 * blocker when it starts. When it completes it loads the scene that matches the stored room, so
 * CurrentRoom must be set before the sequence finishes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Keno
{
    public class Banner : MonoBehaviour
    {
        /// <summary>
        /// Chooses the room data, the sound, the analytics name and the animation style: 0 is
        /// Classic, 1 is Water, and any other value is Metal.
        /// </summary>
        public int bannerID;
        public Text maximumBetText;

        public RectTransform ballKTransform;
        public RectTransform ballETransform;
        public RectTransform ballNTransform;
        public RectTransform ballOTransform;

        private void Start()
        {
            // Bets below 1 are shown in cents and others in whole dollars, truncated: 0.5 gives
            // "Max Bet - 50¢" and 2500.7 gives "Max Bet - $2,500" (the group separator depends on
            // the current culture).
            double maximumBet = Data.Instance.m_Rooms[bannerID].MaxBet;
            if (maximumBet < 1)
            {
                maximumBetText.text = "Max Bet - " + ((int)(maximumBet * 100)).ToString("N0") + "¢";
            }
            else
                maximumBetText.text = "Max Bet - $" + ((int)maximumBet).ToString("N0");
        }

        public void OnBannerButtonClicked()
        {
            SoundManager.PlaySFX(bannerID == 0 ? "Banner_Classic" : bannerID == 1 ? "Banner_Water" : "Banner_Metal", false);
            // The room is stored here, before the animation starts, because the OnComplete handler
            // reads it back to choose the scene.
            Globals.Instance.CurrentRoom = (RoomTypes)bannerID;

            AnalyticsManager.Instance.LogEvent(AnalyticsManager.AnalyticsType.All, bannerID == 0 ? "Classic-Theme" : bannerID == 1 ? "Water-Theme" : "Metal-Theme");
            PlayBallsAnimation();
        }

        void PlayBallsAnimation()
        {
            var sequence = DOTween.Sequence();
            if (bannerID == 0)
            {
                // Join returns the sequence itself, so SetLoops applies to the whole sequence, not
                // to a single tween. All four balls slide together to x = -120, -30, 30 and 120 in
                // 0.125 s, and the two yoyo loops bring them back, about 0.25 s in total.
                sequence.Join(ballKTransform.DOAnchorPosX(-120, 0.125f, false).SetEase(Ease.OutQuad)).SetLoops(2, LoopType.Yoyo);
                sequence.Join(ballETransform.DOAnchorPosX(-30, 0.125f, false).SetEase(Ease.OutQuad)).SetLoops(2, LoopType.Yoyo);
                sequence.Join(ballNTransform.DOAnchorPosX(30, 0.125f, false).SetEase(Ease.OutQuad)).SetLoops(2, LoopType.Yoyo);
                sequence.Join(ballOTransform.DOAnchorPosX(120, 0.125f, false).SetEase(Ease.OutQuad)).SetLoops(2, LoopType.Yoyo);
            }
            else if (bannerID == 1)
            {
                // Squash and stretch passes from ball to ball. Each Append starts a new 0.1 s step
                // and each Join runs beside that step, so while one ball stretches the next one
                // squashes. There are seven appended steps, about 0.7 s in total.
                sequence.Append(ballKTransform.DOScale(new Vector3(1.25f, 0.75f, 1), 0.1f).SetEase(Ease.Linear));
                sequence.Append(ballKTransform.DOScale(new Vector3(0.875f, 1.125f, 1), 0.1f).SetEase(Ease.Linear));
                sequence.Join(ballETransform.DOScale(new Vector3(1.25f, 0.75f, 1), 0.1f).SetEase(Ease.Linear));
                sequence.Append(ballKTransform.DOScale(new Vector3(1, 1, 1), 0.1f).SetEase(Ease.Linear));
                sequence.Join(ballETransform.DOScale(new Vector3(0.875f, 1.125f, 1), 0.1f).SetEase(Ease.Linear));
                sequence.Append(ballETransform.DOScale(new Vector3(1, 1, 1), 0.1f).SetEase(Ease.Linear));
                sequence.Join(ballNTransform.DOScale(new Vector3(1.25f, 0.75f, 1), 0.1f).SetEase(Ease.Linear));
                sequence.Append(ballNTransform.DOScale(new Vector3(0.875f, 1.125f, 1), 0.1f).SetEase(Ease.Linear));
                sequence.Join(ballOTransform.DOScale(new Vector3(1.25f, 0.75f, 1), 0.1f).SetEase(Ease.Linear));
                sequence.Append(ballNTransform.DOScale(new Vector3(1, 1, 1), 0.1f).SetEase(Ease.Linear));
                sequence.Join(ballOTransform.DOScale(new Vector3(0.875f, 1.125f, 1), 0.1f).SetEase(Ease.Linear));
                sequence.Append(ballOTransform.DOScale(new Vector3(1, 1, 1), 0.1f).SetEase(Ease.Linear));
            }
            else
            {
                // Each ball jumps 50 units and lands back on its own anchored position, one ball
                // after another, 0.125 s each, about 0.5 s in total.
                sequence.Append(ballKTransform.DOJumpAnchorPos(ballKTransform.anchoredPosition, 50, 1, 0.125f, false).SetEase(Ease.Linear));
                sequence.Append(ballETransform.DOJumpAnchorPos(ballETransform.anchoredPosition, 50, 1, 0.125f, false).SetEase(Ease.Linear));
                sequence.Append(ballNTransform.DOJumpAnchorPos(ballNTransform.anchoredPosition, 50, 1, 0.125f, false).SetEase(Ease.Linear));
                sequence.Append(ballOTransform.DOJumpAnchorPos(ballOTransform.anchoredPosition, 50, 1, 0.125f, false).SetEase(Ease.Linear));
            }
            // The blocker is moved to the last sibling so that it draws above the other UI and
            // catches input while the animation runs.
            sequence.OnStart(delegate
            {
                MainController.Instance.mainUI.touchBlocker.SetActive(true);
                MainController.Instance.mainUI.touchBlocker.transform.SetAsLastSibling();
            });
            // No scene is loaded if CurrentRoom is none of Room1, Room2 or Room3.
            sequence.OnComplete(delegate
            {
                if (Globals.Instance.CurrentRoom == RoomTypes.Room1)
                    StartCoroutine(Globals.Instance.LoadScene("Game - Classic", false));
                else if (Globals.Instance.CurrentRoom == RoomTypes.Room2)
                    StartCoroutine(Globals.Instance.LoadScene("Game - Water", false));
                else if (Globals.Instance.CurrentRoom == RoomTypes.Room3)
                    StartCoroutine(Globals.Instance.LoadScene("Game - Metal", false));
            });
        }
    }
}
