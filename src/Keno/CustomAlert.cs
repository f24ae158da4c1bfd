/*
 * Builds an alert popup through chained setters that each return the same instance, so one
 * expression can size it, fill it and add buttons. Awake hides all three buttons. AddButton
 * reveals the one for the alignment, relabels it and replaces its listeners.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Keno
{
	public class CustomAlert : MonoBehaviour
	{
		public RectTransform panel;
		public Text titleText;
		public Text messageText;
		public Button leftButton;
		public Button centerButton;
		public Button rightButton;

		private void Awake()
		{
			// Only the buttons added with AddButton are shown
			leftButton.gameObject.SetActive(false);
			centerButton.gameObject.SetActive(false);
			rightButton.gameObject.SetActive(false);
		}

		public CustomAlert SetSize(Vector2 size)
		{
			panel.sizeDelta = size;
			return this;
		}

		public CustomAlert SetTitle(string title)
		{
			titleText.text = title;
			return this;
		}

		public CustomAlert SetMessage(string message)
		{
			messageText.text = message;
			return this;
		}

		// A tap plays the tap effect (when asked), closes the alert, then runs the callback
		public CustomAlert AddButton(Constants.Alignment alignment, string title, Globals.Callback callback = null, bool playTapEffect = true)
		{
			// Any alignment other than Left or Center falls to the right button.
			Button button = alignment == Constants.Alignment.Left ? leftButton :
				alignment == Constants.Alignment.Center ? centerButton : rightButton;

			button.gameObject.SetActive(true);
			button.GetComponentInChildren<Text>().text = title;

			// Because the old listeners are cleared, adding the same alignment twice keeps only
			// the last title and callback.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() =>
			{
				if (playTapEffect)
				{
					Globals.Instance.ShowTapEffect(true);
				}
				// Destroy takes effect at the end of the frame, so the callback still runs.
				Destroy(gameObject);
				if (callback != null)
				{
					callback();
				}
			});
			return this;
		}
	}
}
