using System.Collections.Generic;
using UnityEngine;

namespace Keno
{
	// Daily spin wheel popup (prefab "Spin-Wheel"). A spin picks one of the rewards of game info
	// and opens the daily bonus with it.
	public class SpinWheel : MonoBehaviour
	{
		public void OnSpinButtonClicked()
		{
			//play sfx
			Globals.Instance.ShowTapEffect(true);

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

			List<int> rewards = Data.Instance.m_SpinWheelRewards;
			int reward = rewards[Random.Range(0, rewards.Count)];

			MainController.Instance.CheckAndEnableSpinWheel();

			Globals.Instance.Instantiate<DailyBonus>("Daily-Bonus").spinWheelReward = reward;
		}
	}
}
