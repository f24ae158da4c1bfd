using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Keno
{
	public class Timer : MonoBehaviour
	{
		#region Declarations
		// Unix time; the device's until the server sends its own, then advanced once per second
		public int ServerTimeStamp { get; set; } = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		// Part of a second not yet added to ServerTimeStamp
		private float secondFraction = 0;
		#endregion

		#region Unity Lifecycle
		private static Timer mInstance;
		public static Timer Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = GameObject.Find("Timer").GetComponent<Timer>();
				}
				return mInstance;
			}
		}

		private void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}

		private void Update()
		{
			secondFraction += Time.deltaTime;
			if (secondFraction >= 1)
			{
				int seconds = (int)secondFraction;
				ServerTimeStamp += seconds;
				secondFraction -= seconds;
			}

			RunTimers(Time.deltaTime);
		}
		#endregion

		#region Public Methods
		public void GetDelayed(float delay, Globals.Callback callback)
		{
			StartCoroutine(GettingDelayed(delay, callback));
		}

		public string GetTimeInHHMMSS(int seconds)
		{
			seconds = Math.Max(seconds, 0);
			return string.Format("{0:D2}:{1:D2}:{2:D2}", seconds / 3600, (seconds % 3600) / 60, seconds % 60);
		}

		public string GetTimeInMMSS(int seconds)
		{
			seconds = Math.Max(seconds, 0);
			return string.Format("{0:D2}:{1:D2}", seconds / 60, seconds % 60);
		}

		// Runs Data's countdowns down by the given seconds (each stops at 0) and handles the ones that reach 0
		public void RunTimers(float seconds)
		{
			Data data = Data.Instance;
			bool isLobby = SceneManager.GetActiveScene().name == "Lobby";
			// A wait that the current deal's end starts here runs from the next call on
			bool isNextDealWaiting = data.m_DealOfTheDayTimer > 0;

			// Spin wheel
			if (data.m_SpinWheelTimer > 0 && CountDown(ref data.m_SpinWheelTimer, seconds) && isLobby)
			{
				MainController.Instance.CheckAndEnableSpinWheel();
			}

			// Special bonus
			if (data.m_SpecialBonusTimer > 0 && CountDown(ref data.m_SpecialBonusTimer, seconds) && isLobby)
			{
				MainController.Instance.CheckAndEnableSpecialBonus();
			}

			// Current deal ended: the next deal comes after the delay
			if (data.m_CurrentDealTimer > 0 && CountDown(ref data.m_CurrentDealTimer, seconds))
			{
				data.m_DealOfTheDayIndex = (data.m_DealOfTheDayIndex + 1) % data.m_Deals.Count;
				data.m_DealOfTheDayTimer = data.m_DelayForDealOfTheDay;
				if (isLobby)
				{
					MainController.Instance.DisableDealOfTheDay();
				}
			}

			// Wait for the next deal over: the deal at m_DealOfTheDayIndex starts
			if (isNextDealWaiting && CountDown(ref data.m_DealOfTheDayTimer, seconds))
			{
				data.m_CurrentDealTimer = data.m_Deals[data.m_DealOfTheDayIndex].Duration;
				if (isLobby)
				{
					MainController.Instance.StartCoroutine(MainController.Instance.LoadDealOfTheDayImages());
				}
			}

			// VIP reward
			if (data.m_VIPTimer > 0 && CountDown(ref data.m_VIPTimer, seconds) && data.m_VIPDaysLeft > 0)
			{
				data.isVIPRewardAvailable = true;
			}

			// Calendar reward
			if (data.m_OneDayTimer > 0 && CountDown(ref data.m_OneDayTimer, seconds))
			{
				data.isCalendarRewardAvailable = true;
			}
		}
		#endregion

		#region Private Methods
		private IEnumerator GettingDelayed(float delay, Globals.Callback callback)
		{
			yield return new WaitForSeconds(delay);
			if (callback != null)
			{
				callback();
			}
		}

		// Returns true when the timer reaches 0
		private bool CountDown(ref float timer, float seconds)
		{
			timer -= seconds;
			if (timer <= 0)
			{
				timer = 0;
				return true;
			}
			return false;
		}
		#endregion
	}
}
