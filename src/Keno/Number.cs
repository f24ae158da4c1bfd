/*
 * One tile of the Keno board: it stores, for each card, whether its number is picked, and redraws
 * itself for the current card or for the combined Switch view. A tap toggles the pick when
 * GameController allows it; otherwise the tile shakes and plays a wrong sound. A successful toggle
 * refreshes both the tile and GameController.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Keno
{
	public class Number : MonoBehaviour
	{
		public int number;
		public Text numberText;
		[HideInInspector]
		public bool isWon;
		private Image numberTileImage;
		private CanvasGroup numberCanvasGroup;
		[HideInInspector]
		public bool[] isSelected = new bool[4];

		void Awake()
		{
			numberTileImage = GetComponent<Image> ();
			numberCanvasGroup = GetComponent<CanvasGroup> ();
		}

		// Callback function for clicking on number
		public void OnNumberButtonClicked()
		{
			bool isPlayGrade = GameController.Instance.CheckAndReset ();
			int cardId = (int)GameController.Instance.CurrentCard;
			// An already picked number can always be unpicked, but a new pick needs CanPickNumber.
			// A rejected tap still refreshes the controller when CheckAndReset returned true.
			if (isSelected [cardId] || GameController.Instance.CanPickNumber) {
				isSelected [cardId] = !isSelected [cardId];
				Refresh ();
				GameController.Instance.Refresh ();
				SoundManager.PlaySFX ("Number-Selection");
			} else {
				if(isPlayGrade)
					GameController.Instance.Refresh ();
				Shake ();
				SoundManager.PlaySFX ("Wrong");
			}
		}

		// Refresh the number
		public void Refresh()
		{
			numberCanvasGroup.interactable = GameController.Instance.CurrentCard != Card.Switch;
			if (GameController.Instance.CurrentCard == Card.Switch) 
			{
				int count = 0;
				// Switch view: the lowest-index card holding this number labels the tile with its
				// name from Constants.CARD_NAMES, and a second holder turns the text into "*" and
				// ends the scan. Example: picked on cards 1 and 3 gives "*"; picked only on card 2
				// gives CARD_NAMES[2].
				for (int i = 0; i < 4; i++) 
				{
					if (isSelected [i]) 
					{
						count++;
						if (count == 1) 
						{
							numberTileImage.sprite = isWon ? GameController.Instance.gameUI.wonSprites [4] : GameController.Instance.gameUI.selectedSprites [4];
							numberText.text = Constants.CARD_NAMES [i];
							numberText.color = isWon ? Color.yellow : Color.white;
						} 
						else 
						{
							numberText.text = "*";
							numberText.color = isWon ? Color.yellow : Color.white;
							break;
						}
					}
				}
				if (count == 0) 
				{
					// When isWon is set, unpicked tiles use the lose sprite with black text, while
					// picked tiles use the won sprite with yellow text.
					numberTileImage.sprite = isWon ? GameController.Instance.gameUI.loseSprites [4] : GameController.Instance.gameUI.normalSprites [4];
					numberText.text = number.ToString ();
					numberText.color = isWon ? Color.black : Color.white;
				}
			} 
			else 
			{
				int cardId = (int)GameController.Instance.CurrentCard;
				if (isSelected [cardId]) 
				{
					numberTileImage.sprite = isWon ? GameController.Instance.gameUI.wonSprites [cardId] : GameController.Instance.gameUI.selectedSprites [cardId];
					numberText.color = isWon ? Color.yellow : Color.white;
				} 
				else 
				{
					numberTileImage.sprite = isWon ? GameController.Instance.gameUI.loseSprites [cardId] : GameController.Instance.gameUI.normalSprites [cardId];
					numberText.color = isWon ? Color.black : Color.white;
				}
				numberText.text = number.ToString ();
			}
		}

		// Shake the selected number
		private void Shake()
		{
			Sequence sequence = DOTween.Sequence ();
			// Taps are off while the shake runs, so repeated taps do not pile up shakes; they come back
			// after it unless the Switch view is shown. The text moves 10 units right and left, about
			// 0.1 s in all.
			sequence.OnStart (() => { numberCanvasGroup.interactable = false; });
			sequence.Append (numberText.rectTransform.DOAnchorPosX (10, 0.025f).SetEase(Ease.Linear).SetLoops(2, LoopType.Yoyo));
			sequence.Append (numberText.rectTransform.DOAnchorPosX (-10, 0.025f).SetEase(Ease.Linear).SetLoops(2, LoopType.Yoyo));
			sequence.OnComplete (() => { numberCanvasGroup.interactable = GameController.Instance.CurrentCard != Card.Switch; });
		}
	}
}
