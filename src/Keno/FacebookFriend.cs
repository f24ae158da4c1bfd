using UnityEngine;
using UnityEngine.UI;

namespace Keno
{
	// One row of the gifting screen's friends list (prefab "Facebook-Friend").
	public class FacebookFriend : MonoBehaviour
	{
		public Button friendButton;
		public Text nameText;
		public Image pictureImage;
		public GameObject tick;

		private string friendID;
		private bool isFriendSelected;

		public FacebookManager.Friend Friend
		{
			// The friend as the manager knows it now, so a send or ask made from this screen shows at once
			get { return FacebookManager.Instance.friendsDictionary[friendID]; }
			set
			{
				friendID = value.ID;
				nameText.text = value.Name;

				if (value.Picture != null)
				{
					// The sprite spans the whole picture, with its pivot at the bottom-left corner.
					pictureImage.sprite = Sprite.Create(value.Picture, new Rect(0, 0, value.Picture.width, value.Picture.height), Vector2.zero);
				}
			}
		}

		public bool Enabled
		{
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}

		public bool Interactable
		{
			get { return GetComponent<CanvasGroup>().interactable; }
			set
			{
				GetComponent<CanvasGroup>().interactable = value;
				// A row that cannot be picked is shown at half opacity.
				GetComponent<CanvasGroup>().alpha = value ? 1 : 0.5f;
			}
		}

		public bool IsFriendSelected
		{
			get { return isFriendSelected; }
			set
			{
				isFriendSelected = value;
				tick.SetActive(isFriendSelected);
			}
		}
	}
}
