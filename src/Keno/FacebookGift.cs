/*
 * Shows one inbox entry for a Facebook friend, either a request asking for gifts or a gift the
 * friend sent. InitializeGift looks the friend up by ID, fills in the picture and message, and
 * wires the single button to SendButtonClicked for a request or AcceptButtonClicked for a gift.
 * Both handlers check the connection, delete that friend's matching pending requests, clear the
 * friend's flag and write the friend back into FacebookManager's dictionary. Accepting credits 250
 * chips, and players at VIP level 0 are offered a video for another 250. Each path that completes
 * an entry destroys this object and then calls UpdateInboxPanel(true).
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using static Keno.Constants;

namespace Keno
{
	public class FacebookGift : MonoBehaviour {
		public Image friendImage;
		public Text messageText;
		public Button giftActionButton;

		/// <summary>
		/// Filled from this GameObject's own CanvasGroup in Awake, so Interactable only works once
		/// Awake has run and the component is present.
		/// </summary>
		[HideInInspector]
		public new CanvasGroup canvasGroup;

		public Globals.StatusCallback UpdateInboxPanel;

		/// <summary>
		/// Key into FacebookManager.Instance.friendsDictionary. Both handlers index with it, so the
		/// friend has to still be in the dictionary when the button is clicked.
		/// </summary>
		private string friendID		= string.Empty;
		private bool isAsking;

		public bool Enabled
		{
			get { return gameObject.activeInHierarchy; }
			set { gameObject.SetActive(value); }
		}

		public bool Interactable {
			get { return canvasGroup.interactable; }
			set { 
				canvasGroup.interactable = value;
				// A disabled entry stays visible but is drawn at half opacity.
				canvasGroup.alpha = value ? 1 : 0.5f;
			}
		}

		private void Awake() {
			canvasGroup = GetComponent<CanvasGroup> ();
		}

		/// <summary>
		/// Call this once the friend is in friendsDictionary. _isAsking picks the message, the
		/// button label and the click handler.
		/// </summary>
		public void InitializeGift(string senderID, bool _isAsking) {
			friendID	= senderID;
			isAsking = _isAsking;

			FacebookManager.Friend friend = FacebookManager.Instance.friendsDictionary[friendID];

			if(friend.Picture != null) {
				// The sprite covers the whole texture, with its pivot at the bottom-left corner.
				// With no picture, the image keeps whatever sprite it already had.
				friendImage.sprite = Sprite.Create(friend.Picture, new Rect (0, 0, friend.Picture.width, friend.Picture.height), Vector2.zero);
			}

			if (isAsking) {
				messageText.text	= friend.Name + " requested you for gifts.";

				giftActionButton.GetComponentInChildren<Text>().text = "Send";
				giftActionButton.onClick.AddListener(() => { SendButtonClicked(); });
			} else {
				messageText.text	= friend.Name + " sent you free gifts.";

				giftActionButton.GetComponentInChildren<Text>().text = "Accept";
				giftActionButton.onClick.AddListener(() => { AcceptButtonClicked(); });
			}
		}

		public void SendButtonClicked() {
			Globals.Instance.ShowTapEffect (true);
			if (Globals.Instance.IsInternetAvailable) {
				FacebookManager.Friend friend = FacebookManager.Instance.friendsDictionary[friendID];

				// Delete previous ask notifications for this friend (if any)
				if(friend.Gifts.Count > 0) {
					// Walks backwards, so removing an entry does not shift the ones still to be
					// visited. For example, with three gifts where index 1 is "Ask", index 1 is
					// removed and index 0 is checked next.
					for(int i = friend.Gifts.Count - 1; i >= 0; i--) {
						FacebookManager.Gift gift = friend.Gifts[i];

						if(gift.Type.Equals("Ask")) {
							FacebookManager.Instance.DeleteRequest(gift.ID);
							friend.Gifts.Remove(gift);
						}
					}
				}

				// Reset the value for this friend
				friend.IsAsking = false;

				// Set back the value in the friends dictionary
				FacebookManager.Instance.friendsDictionary[friendID] = friend;

                //Send only if were not already sent
                if (friend.CanSend)
                {
                    // Sends a request with friendID as the only recipient, and only when CanSend
                    // allows it.
                    FacebookManager.Instance.SendAppRequests(new List<string> { friendID }, Facebook.Unity.OGActionType.SEND);
                }
                else
                {
                    Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024, 512f)).SetTitle("Sorry!").SetMessage("You have already sent a gift to " + friend.Name + ".").AddButton(Alignment.Center, "Close", null);
                }

                // Delete the gift object
                DestroyImmediate (gameObject);

				// The entry is destroyed immediately, before the inbox refresh runs, so the
				// refreshed panel no longer includes it.
				if(UpdateInboxPanel != null)
					UpdateInboxPanel(true);
			} else {
				Globals.Instance.ShowCustomAlert()
					.SetSize(new Vector2(1024, 512f))
					.SetTitle("No Internet")
					.SetMessage("Please check your internet connection.")
					.AddButton(Alignment.Center, "Close", null);
			}
		}

		public void AcceptButtonClicked() {
			Globals.Instance.ShowTapEffect (true);
			if (Globals.Instance.IsInternetAvailable) {
				FacebookManager.Friend friend = FacebookManager.Instance.friendsDictionary[friendID];

				// Delete previous sent notifications for this friend (if any)
				if(friend.Gifts.Count > 0) {
					for(int i = friend.Gifts.Count - 1; i >= 0; i--) {
						FacebookManager.Gift gift = friend.Gifts[i];

						if(gift.Type.Equals("Send")) {
							FacebookManager.Instance.DeleteRequest(gift.ID);
							friend.Gifts.Remove(gift);
						}
					}
				}

				// Reset the value for this friend
				friend.IsSending = false;

				// Set back the value in the friends dictionary
				FacebookManager.Instance.friendsDictionary[friendID] = friend;

				// Award a gift
				Data.Instance.m_TemporaryChips = 250;

				// While the choice is open, m_TemporaryChips holds the pending 250. Collect and
				// both video outcomes set it back to 0. Any nonzero VIP level skips the offer and
				// collects straight away.
				if(Data.Instance.m_VIPLevel == 0) {
					Globals.Instance.ShowCustomAlert()
						.SetSize(new Vector2(1024, 512f))
						.SetTitle("Watch Video")
						.SetMessage("You are rewarded with $250.\nWatch video and double your rewards!")
						.AddButton(Alignment.Left, "Collect", OnCollectButtonClicked)
						.AddButton(Alignment.Right, "Watch Video", () => {
							Data.Instance.m_TemporaryChips = 0;

							// The base 250 is credited before the ad plays, so choosing the video
							// never pays less than Collect. An ad that pays out adds 250 more, for
							// 500 in total.
							Globals.Instance.UpdateCurrency (250, 0.5f);

							if(AdManager.Instance.IsReady) {
								AnalyticsManager.Instance.LogEvent(AnalyticsManager.AnalyticsType.All, "VideoAdBanner");
								AdManager.Instance.ShowAd(OnVideoWatchedForFBGifting);
							}
							else {
								// When no ad is ready, the entry is completed without the bonus
								// before the alert appears.
								OnVideoWatchedForFBGifting(false);
								Globals.Instance.ShowCustomAlert()
									.SetSize(new Vector2(1024, 512f))
									.SetTitle("No Internet")
									.SetMessage("Please check your internet connection.")
									.AddButton(Alignment.Center, "Close", null);
							}
						});
				}
				else {
					OnCollectButtonClicked();
				}
			} else {
				Globals.Instance.ShowCustomAlert()
					.SetSize(new Vector2(1024, 512f))
					.SetTitle("No Internet")
					.SetMessage("Please check your internet connection.")
					.AddButton(Alignment.Center, "Close", null);
			}
		}

		/// <summary>
		/// The ad calls this with whether it paid out, and the video path with false when no ad is
		/// ready. Without a reward, only the 250 already credited on the video path remains, and the
		/// entry is still removed.
		/// </summary>
		void OnVideoWatchedForFBGifting(bool isRewarded) {
			if(isRewarded) {
				SoundManager.PlaySFX("Chip_Place");

				Data.Instance.m_TemporaryChips = 0;

				// The only place the second 250 is credited, and it happens only when the ad
				// reports a reward.
				Globals.Instance.UpdateCurrency (250, 0.5f);
			}

			// Delete the gift object
			DestroyImmediate (gameObject);

			if(UpdateInboxPanel != null)
				UpdateInboxPanel(true);
		}

		private void OnCollectButtonClicked() {
			// Play claim gift SFX
			SoundManager.PlaySFX("Chip_Place");

			// Clears the pending amount and credits the same 250, so no chips are left in
			// m_TemporaryChips once the entry is gone.
			Data.Instance.m_TemporaryChips = 0;

			Globals.Instance.UpdateCurrency (250, 0.5f);

			// Delete the gift object
			DestroyImmediate (gameObject);

			if(UpdateInboxPanel != null)
				UpdateInboxPanel(true);
		}
	}

}
