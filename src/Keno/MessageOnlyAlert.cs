using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Keno
{
	public class MessageOnlyAlert : MonoBehaviour
	{
		public Text messageText;

		private static readonly string[] DOTS = { "", ".", "..", "..." };

		private string message = string.Empty;
		private bool isAnimating = false;
		// Lets a running animation know it was stopped or restarted
		private int animationID = 0;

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
			isAnimating = true;
			StartCoroutine(Animating(++animationID));
			return this;
		}

		public MessageOnlyAlert StopAnimation()
		{
			isAnimating = false;
			++animationID;
			messageText.text = message;
			return this;
		}

		public MessageOnlyAlert SetDestroyTime(float seconds)
		{
			Destroy(gameObject, seconds);
			return this;
		}

		private IEnumerator Animating(int id)
		{
			int dotIndex = 0;
			while (isAnimating && id == animationID)
			{
				messageText.text = message + DOTS[dotIndex];
				dotIndex = (dotIndex + 1) % DOTS.Length;
				yield return new WaitForSeconds(0.2f);
			}
		}
	}
}
