using UnityEngine;

namespace Keno
{
	// Opens the device keyboard and hands the typed text back when the player is done.
	public class Keyboard : MonoBehaviour
	{
		private TouchScreenKeyboard touchScreenKeyboard;
		private System.Action<string> onDone;

		public void Open(System.Action<string> onDone, string text)
		{
			this.onDone = onDone;
			touchScreenKeyboard = TouchScreenKeyboard.Open(text);
		}

		private void Update()
		{
			if (touchScreenKeyboard == null)
			{
				return;
			}

			if (touchScreenKeyboard.status == TouchScreenKeyboard.Status.Done)
			{
				// The keyboard is let go first, so the text is handed back once.
				string text = touchScreenKeyboard.text;
				System.Action<string> callback = onDone;
				touchScreenKeyboard = null;
				onDone = null;

				if (callback != null)
				{
					callback(text);
				}
			}
			else if (touchScreenKeyboard.status == TouchScreenKeyboard.Status.Canceled)
			{
				// A cancelled keyboard leaves the text as it was.
				touchScreenKeyboard = null;
				onDone = null;
			}
		}
	}
}
