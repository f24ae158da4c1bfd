using UnityEngine;
using UnityEngine.UI;

namespace Keno
{
	// Popup offering the bonus rounds won by the last draw (prefab "BonusGame").
	public class BonusGame : MonoBehaviour
	{
		public int BonusRounds;
		public Text roundsText;

		private void Start()
		{
			// For example "5 BONUS ROUNDS".
			roundsText.text = BonusRounds + (BonusRounds == 1 ? " BONUS ROUND" : " BONUS ROUNDS");
		}

		public void OnPlayButtonClicked()
		{
			//play sfx
			Globals.Instance.ShowTapEffect(true);

			GameController.Instance.StartBonusGame(BonusRounds);

			Destroy(gameObject);
		}
	}
}
