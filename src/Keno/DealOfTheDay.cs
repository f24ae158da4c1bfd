/*
 * Shows the deal-of-the-day popup with five sprites taken from MainController.DealOfTheDayImages.
 * Each FixedUpdate it displays the countdown held in Data.m_CurrentDealTimer and closes itself
 * when the countdown hits zero. A purchase buys inAppProductsList[6 + m_DealOfTheDayIndex]. On
 * success it may raise the VIP level, shows the reward, resets both deal timers and disables the
 * deal in MainController.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Keno
{
	public class DealOfTheDay : MonoBehaviour
	{
		public Image					dealOfTheDayBanner;
		public Image					buyDealOfTheDay;
		public Image					heading;
		public Image					glowImageForBuy;
		public Image					glowImageForHeading;
		public Text						dealOfTheDayTimer;

		private MessageOnlyAlert		script;

		private List<Sprite>			imageList = new List<Sprite>();

		private void Awake()
		{
			// Exactly five images are needed, one per Image field. With any other count the popup
			// removes itself and shows an error. Destroy is deferred to the end of the frame, so
			// the alert call after it still runs.
			if(MainController.Instance.DealOfTheDayImages.Count != 5)
			{
				Destroy(gameObject);
				Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024.0f, 512.0f)).SetTitle("Sorry!")
					.SetMessage("Something went wrong! Please try again after sometime.")
					.AddButton(Constants.Alignment.Center, "Ok");
			}
		}

		private void Start()
		{
			imageList = MainController.Instance.DealOfTheDayImages;

			// Index order is 0 banner, 1 buy button, 2 buy glow, 3 heading, 4 heading glow. A null
			// entry keeps that Image's existing sprite.
			if(imageList.Count == 5)
			{
				Sprite image = imageList[0];
				if(image != null)
				{
					dealOfTheDayBanner.sprite = image;
				}
				image = imageList[1];
				if(image != null)
				{
					buyDealOfTheDay.sprite = image;
				}
				image = imageList[2];
				if(image != null)
				{
					glowImageForBuy.sprite = image;
				}
				image = imageList[3];
				if(image != null)
				{
					heading.sprite = image;
				}
				image = imageList[4];
				if(image != null)
				{
					glowImageForHeading.sprite = image;
				}
			}
		}

		private void FixedUpdate()
		{
			// The timer is clamped to 0 for display and truncated by the int cast, e.g. 59.9 is
			// passed as 59.
			dealOfTheDayTimer.text = Data.Instance.m_CurrentDealTimer <= 0.0f ?
		    	Timer.Instance.GetTimeInMMSS(0) : Timer.Instance.GetTimeInMMSS((int)Data.Instance.m_CurrentDealTimer);
			
		    // This class only reads the timer, never decrements it. Once the timer is at or below
		    // zero the popup closes.
		    if(Data.Instance.m_CurrentDealTimer <= 0.0f)
		    {
				Destroy(gameObject);
		    }
		}

		public void OnBuyDealOfTHeDayButtonClicked()
		{
			//play sfx
			Globals.Instance.ShowTapEffect(true);

			// Only an Available store starts a purchase. The product sits at offset 6 plus
			// m_DealOfTheDayIndex, e.g. index 2 reads entry 8, and the same entry supplies
			// TotalReward in PurchaseCallBack.
			if(InAppPurchase.Instance.Status == InAppPurchase.InAppPurchaseStatus.Available)
			{
				//define deal of the day
				string id = Data.Instance.inAppProductsList[6 + Data.Instance.m_DealOfTheDayIndex].ID;

				// Kept in script so PurchaseCallBack can update and close this alert.
				script = Globals.Instance.ShowMessageOnlyAlert()
					.SetMessage("Connecting").StartAnimation();

				InAppPurchase.Instance.PurchaseProduct(id, PurchaseCallBack);
			}
			else if(InAppPurchase.Instance.Status == InAppPurchase.InAppPurchaseStatus.NoInternet)
			{
				Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024.0f, 512.0f)).SetTitle("No Internet")
					.SetMessage("Please check your internet connection.")
					.AddButton(Constants.Alignment.Center, "Close");
			}
			else
			{
				Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024.0f, 512.0f)).SetTitle("Sorry!")
					.SetMessage("Deal is not currently available.")
					.AddButton(Constants.Alignment.Center, "Close");
			}
		}

		public void OnDealOfTheDayCloseButtonClicked()
		{
			//play sfx
			Globals.Instance.ShowTapEffect(true);

			Destroy(gameObject);
		}

		/// <summary>
		/// On failure the connecting alert shows "Purchase Failed." and closes after one second.
		/// </summary>
		private void PurchaseCallBack(bool status)
		{
			if(status)
			{
				//if user purchase deal of the day from main screen then mark user as vip user.
				if(Data.Instance.m_VIPLevel == 0)
				{
					// Only a level-0 user is raised to 1; higher levels are left unchanged.
					Data.Instance.m_VIPLevel++;
				}

				//reset message
				script.SetMessage(string.Empty).StopAnimation().SetDestroyTime(0.01f);

				//instantiate purchase success alert
				Globals.Instance.Instantiate<PurchaseSuccessAlert>("PurchaceSuccessAlert").rewardAmount = 
								Data.Instance.inAppProductsList[6 + Data.Instance.m_DealOfTheDayIndex].TotalReward;
				//reset current deal timer
				
				Data.Instance.m_CurrentDealTimer = 0.0f;
				// Clears the running countdown and restarts the wait before the next deal from
				// m_DelayForDealOfTheDay.
				Data.Instance.m_DealOfTheDayTimer = Data.Instance.m_DelayForDealOfTheDay;

				//disable deal of the day
				MainController.Instance.DisableDealOfTheDay();

				//destroy this gameObject
				Destroy(gameObject);
			}
			else
			{
				//reset message
				script.SetMessage("Purchase Failed.").StopAnimation().SetDestroyTime(1.0f);
			}
		}
	}
}
