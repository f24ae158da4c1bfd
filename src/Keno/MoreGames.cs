using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Keno
{
	/// <summary>
	/// More-games popup whose banners follow server-side game entries in the same order.
	/// </summary>
	public class MoreGames : MonoBehaviour
	{
		[HideInInspector]
		public string moreGamesEvent = string.Empty; 

		public List<GameObject>		banners = new List<GameObject>();
		public List<Sprite>			bannerImages = new List<Sprite>();

		// Use this for initialization
		void Start()
		{
			for(int i = 0; i < banners.Count; ++i)
			{
				// The banner at position i uses game entry i, so m_MoreGames needs at least as
				// many entries as there are banners.
				if(Data.Instance.m_MoreGames[i].Status == 0)
				{
					banners[i].SetActive(false);
				}
				else
				{
					//find index of banner image from banner image list stored in Hierarchy
					int index = bannerImages.FindIndex(item => item.name == Data.Instance.m_MoreGames[i].ObjectCode);
					//assign image to corresponding banner game objects; a game with no image is hidden
					if(index < 0) { banners[i].SetActive(false); continue; }
					banners[i].GetComponent<Image>().sprite = bannerImages[index];
				}
			}
		}

		public void OnBannerImageClicked(int index)
		{
			//play sfx
			Globals.Instance.ShowTapEffect(true);

			// The game is found again by sprite name, so banner order and data order can differ.
			string objectCode = banners[index].GetComponent<Image>().sprite.name;
			int dataIndex = Data.Instance.m_MoreGames.FindIndex(item => item.ObjectCode == objectCode);
			string url = Data.Instance.m_MoreGames[dataIndex].Url;
			string gameName = Data.Instance.m_MoreGames[dataIndex].GameName;

			//log analytic event
			LogAnalyticEvent(gameName);

			//open url in native default browser
			Application.OpenURL(url);
		}

		public void OnCloseButtonClicked()
		{
			//play sfx
			Globals.Instance.ShowTapEffect(true);

			Destroy(gameObject);
		}

		private void LogAnalyticEvent(string gameName)
		{
			var p = new Dictionary<string,string>();
            p.Add("GameName",gameName);  
            AnalyticsManager.Instance.LogEvent(AnalyticsManager.AnalyticsType.All, moreGamesEvent, p);
		}
	}
}
