using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Keno
{
	public class MessageOnlyAlert : MonoBehaviour
	{
		public Text messageText;

		private string message = string.Empty;

		public MessageOnlyAlert SetMessage(string message)
		{
			// A running animation puts its dots after the new message from its next step on
			this.message = message;
			messageText.text = message;
			return this;
		}

		// Dots after the message: "", ".", "..", "..." every 0.2 s
		public MessageOnlyAlert StartAnimation()
		{
			StopAllCoroutines();
			StartCoroutine(Animating());
			return this;
		}

		public MessageOnlyAlert StopAnimation()
		{
			StopAllCoroutines();
			messageText.text = message;
			return this;
		}

		public MessageOnlyAlert SetDestroyTime(float seconds)
		{
			Destroy(gameObject, seconds);
			return this;
		}

		private IEnumerator Animating()
		{
			for (int dots = 0; ; dots = (dots + 1) % 4)
			{
				messageText.text = message + new string('.', dots);
				yield return new WaitForSeconds(0.2f);
			}
		}
	}
}
