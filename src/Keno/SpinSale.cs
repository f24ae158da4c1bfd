using UnityEngine;

namespace Keno
{
	// Spin sale offer shown after the daily bonus (prefabs "Spin-Sale-2.99" and "Spin-Sale-4.99").
	public class SpinSale : MonoBehaviour
	{
		public int SpinSaleID;

		private MessageOnlyAlert script;

		// Game info lists 6 store packs, then one product per deal, then the two spin sales.
		private Data.InAppProduct Product
		{
			get { return Data.Instance.inAppProductsList[6 + Data.Instance.m_Deals.Count + SpinSaleID]; }
		}

		public void OnBuyButtonClicked()
		{
			//play sfx
			Globals.Instance.ShowTapEffect(true);

			if (InAppPurchase.Instance.Status == InAppPurchase.InAppPurchaseStatus.Available)
			{
				string id = Product.ID;

				script = Globals.Instance.ShowMessageOnlyAlert()
					.SetMessage("Connecting").StartAnimation();

				// script is kept so PurchaseCallBack can change or dismiss the Connecting alert.
				InAppPurchase.Instance.PurchaseProduct(id, PurchaseCallBack);
			}
			else if (InAppPurchase.Instance.Status == InAppPurchase.InAppPurchaseStatus.NoInternet)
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

		public void OnCloseButtonClicked()
		{
			//play sfx
			Globals.Instance.ShowTapEffect(true);

			Destroy(gameObject);
		}

		private void PurchaseCallBack(bool status)
		{
			if (status)
			{
				// A purchase makes a level 0 player a VIP (level 1); higher levels stay.
				if (Data.Instance.m_VIPLevel == 0)
				{
					Data.Instance.m_VIPLevel++;
				}

				//reset message
				script.SetMessage(string.Empty).StopAnimation().SetDestroyTime(0.01f);

				//instantiate purchase success alert
				Globals.Instance.Instantiate<PurchaseSuccessAlert>("PurchaceSuccessAlert").rewardAmount = Product.TotalReward;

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
