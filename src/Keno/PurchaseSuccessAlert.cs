using UnityEngine;
using UnityEngine.UI;

namespace Keno
{
	public class PurchaseSuccessAlert : MonoBehaviour
	{
		public Text reward;

		/// <summary>
		/// Reward amount.
		/// </summary>
		[HideInInspector]
		public int rewardAmount;

		private void Start()
		{
			// N0 adds group separators with no decimals, for example 25000 is shown as 25,000.
			reward.text = "$" + rewardAmount.ToString("N0");
		}

		/// <summary>
		/// Raises the ok button clicked event.
		/// </summary>
		public void OnOkButtonClicked()
		{
			//play sfx
			Globals.Instance.ShowTapEffect(true);

			//destroy current object
			Destroy(gameObject);
		}
	}
}
