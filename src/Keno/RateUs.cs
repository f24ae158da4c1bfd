using UnityEngine;

namespace Keno
{
	public class RateUs : MonoBehaviour
	{
		public GameObject[]		starsGameObjects;

		/// <summary>
		/// Defaults to 5 so that rating without tapping a star opens the store.
		/// </summary>
		private int				starsRated = 5;

		public void OnCloseButtonClicked()
		{
			//play sfx
			Globals.Instance.ShowTapEffect(true);

			Destroy(gameObject);
		}

		public void OnStarButtonClicked(int starID)
		{
			//play sfx
			Globals.Instance.ShowTapEffect(true);

			starsRated = starID;
			for(int i = 0; i < starsGameObjects.Length; ++i)
			{
				// Stars with an index below starID stay lit, so starID is a 1-based count.
				starsGameObjects[i].SetActive(i < starID ? true : false);
			}
		}

		public void OnRateItNowButtonClicked()
		{
			//play sfx
			Globals.Instance.ShowTapEffect(true);
			AnalyticsManager.Instance.LogEvent(AnalyticsManager.AnalyticsType.All, "Rate us", null);
			
			// Ratings of 3 or lower open the support screen instead of the store.
			if(starsRated <= 3)
			{
				//instantiate support screen
				Globals.Instance.Instantiate<Transform>("Support");
			}
			else
			{
				//open url in native default browser to rate in app store
				Application.OpenURL("https://play.google.com/store/apps/details?id=com.norbetra.keno");
			}
			
			Destroy(gameObject);
		}
	}
}
