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
			if (touchScreenKeyboard != null && touchScreenKeyboard.status == TouchScreenKeyboard.Status.Done)
			{
				// The keyboard is let go first, so the text is handed back once.
				string text = touchScreenKeyboard.text;
				touchScreenKeyboard = null;
				onDone(text);
			}
		}
	}
}
