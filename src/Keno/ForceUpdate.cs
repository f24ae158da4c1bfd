using UnityEngine;
using UnityEngine.UI;

namespace Keno
{
	/// <summary>
	/// Prompt that sends the user to the store to update.
	/// </summary>
	public class ForceUpdate : MonoBehaviour
	{
		public Text m_Message;

		private string mStoreUrl = string.Empty;

		/// <summary>
		/// Sets the message and the store url.
		/// </summary>
		public void Initialize(string message, string url)
		{
			// An empty message keeps the prefab text. An empty url keeps the field empty.
			if(!string.IsNullOrEmpty(message))
			{
				m_Message.text = message;
			}
			if(!string.IsNullOrEmpty(url))
			{
				mStoreUrl = url;
			}
		}

		/// <summary>
		/// Raises the okay button click event.
		/// </summary>
		public void OnOkayButtonClick()
		{
			//play sfx
			Globals.Instance.ShowTapEffect(true);

			AnalyticsManager.Instance.LogEvent(AnalyticsManager.AnalyticsType.All, "App Updated", null);
			
			Application.OpenURL(mStoreUrl);
	
			Destroy(gameObject);
		}
	}
}
