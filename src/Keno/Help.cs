/*
 * Pages a three-page help carousel. pageNo tracks the visible page. OnLeftButtonClicked moves
 * forward and OnRightButtonClicked moves back, each sliding two pages, recolouring two dots and
 * enabling or disabling the arrow buttons at the ends.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Keno
{
	public class Help : MonoBehaviour
	{
		/// <summary>
		/// Kept within 0..2, so both lists need at least three entries.
		/// </summary>
		private int pageNo = 0;

		public Button					leftArrow;
		public Button					rightArrow;
		public List<RectTransform>		pageList = new List<RectTransform>();
		public List<Image>				dotImageList = new List<Image>();

		private void Start()
		{
			// leftArrow stays disabled while pageNo is 0. OnLeftButtonClicked enables it, and
			// OnRightButtonClicked disables it again on returning to 0.
			leftArrow.interactable = false;
		}

		public void OnLeftButtonClicked()
		{
			// Advances one page: the current page slides to x -1650 and the next page slides to 0
			// over 0.5 s. For example, going from page 1 to page 2 disables rightArrow.
			if(pageNo < 2)
			{
				//play sfx
				Globals.Instance.ShowTapEffect(true);

				leftArrow.interactable = true;

				//move page to left
				pageList[pageNo].DOAnchorPosX(-1650.0f, 0.5f).SetEase(Ease.InOutBack).SetDelay(0.0f);
				//show next page
				pageList[pageNo + 1].DOAnchorPosX(0.0f, 0.5f).SetEase(Ease.InOutBack).SetDelay(0.0f);

				// White marks the newly shown page's dot; grey marks the one left.
				dotImageList[pageNo + 1].color = new Color(1.0f, 1.0f, 1.0f);
				dotImageList[pageNo].color = new Color(0.5f, 0.48f, 0.48f);

				pageNo++;

				if(pageNo == 2)
				{
					rightArrow.interactable = false;
				}
			}
		}

		public void OnRightButtonClicked()
		{
			// Mirror of OnLeftButtonClicked: the previous page returns to 0 and the current page
			// slides out to +1650.
			if(pageNo > 0)
			{
				//play sfx
				Globals.Instance.ShowTapEffect(true);

				rightArrow.interactable = true;

				//show previous page
				pageList[pageNo - 1].DOAnchorPosX(0.0f, 0.5f).SetEase(Ease.InOutBack).SetDelay(0.0f);
				//moveo current page to right
				pageList[pageNo].DOAnchorPosX(1650.0f, 0.5f).SetEase(Ease.InOutBack).SetDelay(0.0f);

				dotImageList[pageNo - 1].color = new Color(1.0f, 1.0f, 1.0f);
				dotImageList[pageNo].color = new Color(0.5f, 0.48f, 0.48f);

				pageNo--;

				if(pageNo == 0)
				{
					leftArrow.interactable = false;
				}
			}
		}

		public void OnCloseButtonClicked()
		{
			//play sfx
			Globals.Instance.ShowTapEffect(true);

			Destroy(gameObject);
		}
	}
}
