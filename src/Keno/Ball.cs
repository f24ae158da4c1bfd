/*
 * Drives one Keno ball on a UI canvas. Awake caches the RectTransform and Image and records the
 * starting anchored position, IsWinningBall swaps the sprite, text colour and shadow together, and
 * Reset restores that position and the normal look.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Keno
{
	public class Ball : MonoBehaviour
	{
		public Text numberText;
		public Shadow numberShadow;
		public Sprite[] ballSprites;

		private RectTransform rectTransform;
		private Image ballImage;
		private Vector2 startPosition;
		private bool isWinningBall;

		void Awake()
		{
			rectTransform = gameObject.GetComponent<RectTransform>();
			startPosition = rectTransform.anchoredPosition;
			ballImage = gameObject.GetComponent<Image>();
		}

		public RectTransform Transform { get { return rectTransform; } }

		public string Text { set { numberText.text = value; } }

		public bool IsWinningBall
		{
			get { return isWinningBall; }
			set
			{
				isWinningBall = value;
				// ballSprites needs at least two entries: index 0 is the normal look and index 1
				// the winning look.
				ballImage.sprite = isWinningBall ? ballSprites[1] : ballSprites[0];
				numberText.color = isWinningBall ? Color.yellow : Color.black;
				numberShadow.enabled = isWinningBall;
			}
		}

		public void Reset()
		{
			rectTransform.anchoredPosition = startPosition;
			IsWinningBall = false;
		}
	}
}
