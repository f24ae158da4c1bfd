using System.Collections.Generic;
using DG.Tweening;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Keno
{
	/// <summary>
	/// Daily bonus popup: spin wheel reward plus a return bonus by day streak plus a per-friend
	/// bonus, paid out on Collect.
	/// </summary>
	public class DailyBonus : MonoBehaviour
	{
		public int						spinWheelReward;
		public Text						dailyBonus;
		public Text						returnBonus;
		public Text						friendsBonus;
		public Text						totalAmountText;
		public Text						returntBonusDescription;
		public Text						friendBonusDescription;
		public RectTransform			strip1;
		public RectTransform			strip2;
		public RectTransform			strip3;
		public RectTransform			strip4;
		public RectTransform			strip5;
		public GameObject				facebookShare;
		public GameObject				collect;

		private int						totalBonus;

		private void Awake()
		{
			//if user is not logged in into facebook then remove facebook share button
			if(!FB.IsLoggedIn)
			{
				facebookShare.SetActive(false);
				// With the share button hidden, Collect is moved to the horizontal centre, keeping
				// its height.
				collect.transform.position = new Vector3(0.0f, collect.transform.position.y, 0.0f);
			}

			// Strips drop in one after another; each arrival plays the shop sound. Offline there
			// is no return bonus row, so strip2 is left out and strips 3 and 4 move up one slot.
			strip1.DOAnchorPosY(275.0f, 0.225f).SetEase(Ease.InBack).OnComplete(PlaySFX);

			if(!Globals.Instance.IsOffline)
			{
				strip2.DOAnchorPosY(125.0f, 0.45f).SetEase(Ease.InBack).OnComplete(PlaySFX);
				strip3.DOAnchorPosY(-25.0f, 0.675f).SetEase(Ease.InBack).OnComplete(PlaySFX);
				strip4.DOAnchorPosY(-175.0f, 0.9f).SetEase(Ease.InBack).OnComplete(PlaySFX);
			}
			else
			{
				strip3.DOAnchorPosY(125.0f, 0.45f).SetEase(Ease.InBack).OnComplete(PlaySFX);
				strip4.DOAnchorPosY(-25.0f, 0.675f).SetEase(Ease.InBack).OnComplete(PlaySFX);
			}
			strip5.DOAnchorPosY(-335.0f, 1.125f).SetEase(Ease.InBack).OnComplete(PlaySFX);
		}

		void PlaySFX()
		{
			SoundManager.PlaySFX("Shop");
		}

		private void Start()
		{
			//show spin wheel reward
			dailyBonus.text = "$" + spinWheelReward;

			//set return reward
			int dailyReward = 0;
			// Offline the return bonus stays 0, but the day label still shows the stored day
			// count.
			if(!Globals.Instance.IsOffline)
			{
				//if daily amount has been updated before
				if(Data.Instance.m_LastSpinTimeStamp != 0)
				{
					//find time frame based on current time stamp
					int timeFrame = Timer.Instance.ServerTimeStamp - Data.Instance.m_LastSpinTimeStamp;
					//if time frame is in between 1 day and 2 days then increment day count by 1 day
					//and wrap it back to 1 after 7 days, else set it to 1
					if(timeFrame >= 86400 && timeFrame <= 172800)
					{
						// Only a gap of 1 to 2 days (86400 to 172800 seconds) keeps the streak. A
						// sooner return or a longer gap resets it to day 1.
						Data.Instance.m_DayCountSinceCame++;
						if(Data.Instance.m_DayCountSinceCame > 7)
						{
							// After day 7 the streak wraps to 1, so the return bonus stays between
							// $500 and $3500.
							Data.Instance.m_DayCountSinceCame = 1;
						}
					}
					else
					{
						Data.Instance.m_DayCountSinceCame = 1;
					}
				}
				else
				{
					//if daily count since user came is undefined then set it to one day
					Data.Instance.m_DayCountSinceCame = 1;
				}
				// For example, day 3 gives 3 * 500 = $500 * 3 = $1500.
				dailyReward = Data.Instance.m_DayCountSinceCame * 500;
			}			
			returnBonus.text = "$" + dailyReward;
			returntBonusDescription.text = "(Day " + Data.Instance.m_DayCountSinceCame + ")";

			//calculate facebook reward

			int friendsCount = FB.IsLoggedIn ? FacebookManager.Instance.GetBlackjackFriendsCount() : 0;
			friendsBonus.text = "$" + (friendsCount * 100);
			friendBonusDescription.text = "(" + friendsCount + " * $100)";

			//set total bonus
			totalBonus = dailyReward + spinWheelReward + friendsCount * 100;
			totalAmountText.text = "$" + totalBonus;

			//after showing daily reward update current time stamp and update data
			Data.Instance.m_LastSpinTimeStamp = Timer.Instance.ServerTimeStamp;

			// The bonus is kept as temporary chips until Collect clears it and credits the
			// currency.
			Data.Instance.m_TemporaryChips = totalBonus;
		} 

		public void OnFBShareButtonClicked()
		{
			//play sfx
			Globals.Instance.ShowTapEffect(true);

			if(Globals.Instance.IsInternetAvailable)
			{
				if(FB.IsLoggedIn)
				{
					FacebookManager.Instance.ShareOnFacebook("Daily Bonus", "Won free coins in daily bonus in Keno.");
				}
				else
				{
					Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024.0f, 512.0f)).SetTitle("Sorry!")
						.SetMessage("You're not logged into Facebook.")
						.AddButton(Constants.Alignment.Center, "Close");
				}
			}	
			else
			{
				Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024.0f, 512.0f)).SetTitle("No Internet!")
					.SetMessage("Please check your internet connection.")
					.AddButton(Constants.Alignment.Center, "Close");
			}
		}

		public void OnCollectButtonClicked()
		{
			//play sfx
			Globals.Instance.ShowTapEffect(true);

			// Cleared before the credit so the same amount is not held as pending and paid as
			// well.
			Data.Instance.m_TemporaryChips = 0;
			Globals.Instance.UpdateCurrency(totalBonus, 2.1f);

			MainController.Instance.mainUI.ShowWinAmount(totalBonus,
				MainController.Instance.mainUI.spinWheel.gameObject);

			RalnoNix.Instance.UploadSession();

			MainController.Instance.StartChipsAnimation(
				MainController.Instance.mainUI.spinWheelPref.position, 10,
				MainController.Instance.CheckAndShowSpinSale);

			var p = new Dictionary<string,string>();
            p.Add("DailyBonus",totalBonus.ToString());  
            AnalyticsManager.Instance.LogEvent(AnalyticsManager.AnalyticsType.All, "DailyBonus", p);
			
			// totalBonus is used above for the credit, the win display and analytics, so the popup
			// is destroyed last.
			Destroy(gameObject);
		}
	}
}
