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

		private FacebookManager.Friend friend;
		private bool isFriendSelected;

		public FacebookManager.Friend Friend
		{
			get { return friend; }
			set
			{
				friend = value;
				nameText.text = friend.Name;

				if (friend.Picture != null)
				{
					// The sprite spans the whole picture, with its pivot at the bottom-left corner.
					pictureImage.sprite = Sprite.Create(friend.Picture, new Rect(0, 0, friend.Picture.width, friend.Picture.height), Vector2.zero);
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
