using System.Collections.Generic;
using UnityEngine;

namespace Keno
{
	// Daily spin wheel popup (prefab "Spin-Wheel"). A spin picks one of the rewards of game info
	// and opens the daily bonus with it.
	public class SpinWheel : MonoBehaviour
	{
		public RectTransform wheel;

		private DailyBonus dailyBonus;
		private float wheelAngle;

		public void OnSpinButtonClicked()
		{
			//play sfx
			Globals.Instance.ShowTapEffect(true);

			// One daily bonus at a time: it is collected before the next spin.
			if (dailyBonus != null)
			{
				return;
			}

			IList<int> rewards = Data.Instance.m_SpinWheelRewards;
			if (rewards == null || rewards.Count == 0)
			{
				return;
			}

			// The free spin is used when its timer has run out, else one of the spare spins.
			if (Data.Instance.m_SpinWheelTimer <= 0)
			{
				Data.Instance.m_SpinWheelTimer = 24 * 3600;
			}
			else if (Data.Instance.m_SpinCount > 0)
			{
				Data.Instance.m_SpinCount--;
			}
			else
			{
				return;
			}

			int index = Random.Range(0, rewards.Count);
			int reward = rewards[index];

			// The wheel turns three times and stops with the picked segment at the top.
			float angle = 360.0f * index / rewards.Count;
			wheel.Rotate(new Vector3(0.0f, 0.0f, 3 * 360.0f + angle - wheelAngle));
			wheelAngle = angle;

			MainController.Instance.CheckAndEnableSpinWheel();

			dailyBonus = Globals.Instance.Instantiate<DailyBonus>("Daily-Bonus");
			dailyBonus.spinWheelReward = reward;
		}
	}
}
