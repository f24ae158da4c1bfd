using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Keno
{
	public class Globals : MonoBehaviour
	{
		#region Delegates
		public delegate void Callback();
		public delegate void StatusCallback(bool status);
		public delegate void SpriteCallback(Sprite sprite);
		#endregion

		#region Declarations
		public bool isVipRewardActive = false;

		public RoomTypes CurrentRoom { get; set; }

		public bool IsOffline { get; set; }

		// Kept by the internet checking thread
		private volatile bool isInternetAvailable = false;
		public bool IsInternetAvailable
		{
			get { return isInternetAvailable; }
		}

		private volatile bool runInternetCheckingThread = false;
		// Each start gets a new id, so a thread that was stopped never runs on beside a newer one
		private volatile int internetCheckingThreadID = 0;

		// Currency counting
		private int currencyAnimationID = 0;
		private bool isCountingCurrency = false;
		private double shownCashInDollars = 0;
		#endregion

		#region Unity Lifecycle
		private static Globals mInstance;
		public static Globals Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = GameObject.Find("Globals").GetComponent<Globals>();
				}
				return mInstance;
			}
		}

		private void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}

		private void OnDestroy()
		{
			runInternetCheckingThread = false;
		}
		#endregion

		#region Internet Check
		// true: checks once now, then every 3 s on a background thread until set to false
		public bool RunInternetCheckingThread
		{
			get { return runInternetCheckingThread; }
			set
			{
				if (value)
				{
					if (mInstance == null)
					{
						mInstance = this;
					}
					runInternetCheckingThread = true;
					int threadID = ++internetCheckingThreadID;
					isInternetAvailable = CheckInternet();

					System.Threading.Thread thread = new System.Threading.Thread(() => CheckingInternet(threadID));
					thread.IsBackground = true;
					thread.Name = "Internet-Check";
					thread.Start();
				}
				else
				{
					runInternetCheckingThread = false;
				}
			}
		}

		private void CheckingInternet(int threadID)
		{
			while (IsInternetCheckingThreadRunning(threadID))
			{
				// Waits 3 s in small steps so a stop is seen soon
				for (int i = 0; i < 30 && IsInternetCheckingThreadRunning(threadID); i++)
				{
					System.Threading.Thread.Sleep(100);
				}
				if (IsInternetCheckingThreadRunning(threadID))
				{
					isInternetAvailable = CheckInternet();
				}
			}
		}

		// Also stops when another Globals took this one's place (this one was destroyed without OnDestroy)
		private bool IsInternetCheckingThreadRunning(int threadID)
		{
			return runInternetCheckingThread && threadID == internetCheckingThreadID && ReferenceEquals(mInstance, this);
		}

		// The game's server is reachable when it answers anything at all (even 404) within about 3 s
		private bool CheckInternet()
		{
			try
			{
				WWW www = new WWW(RalnoNix.SOCIAL_KENESIS_URL + RalnoNix.GAME_CODE + "/");
				DateTime endTime = DateTime.UtcNow.AddSeconds(3);
				while (!www.isDone && DateTime.UtcNow < endTime)
				{
					System.Threading.Thread.Sleep(20);
				}
				bool isReachable = www.isDone && www.responseHeaders != null && www.responseHeaders.Count > 0;
				www.Dispose();
				return isReachable;
			}
			catch (Exception)
			{
				return false;
			}
		}
		#endregion

		#region Prefabs
		// Loads the prefab from Resources and creates it, under the alerts of the current screen when asked
		public T Instantiate<T>(string name, bool underAlerts = true) where T : Component
		{
			GameObject prefab = Resources.Load<GameObject>(name);
			GameObject instance;
			if (underAlerts)
			{
				instance = UnityEngine.Object.Instantiate(prefab, RalnoNix.Instance.alertsTransform);
			}
			else
			{
				instance = UnityEngine.Object.Instantiate(prefab);
			}
			return instance.GetComponent<T>();
		}

		public CustomAlert ShowCustomAlert()
		{
			return Instantiate<CustomAlert>("Custom-Alert");
		}

		public MessageOnlyAlert ShowMessageOnlyAlert()
		{
			return Instantiate<MessageOnlyAlert>("Message-Only-Alert");
		}

		public void ShowTapEffect(bool playSound)
		{
			if (playSound)
			{
				SoundManager.PlaySFX("Tap");
			}
		}
		#endregion

		#region Scenes
		public IEnumerator LoadScene(string sceneName, bool showLoading = true)
		{
			if (showLoading)
			{
				Instantiate<Loading>("Loading", false);
			}

			AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName);
			while (!operation.isDone)
			{
				yield return null;
			}
		}
		#endregion

		#region Currency
		// Adds the amount (in dollars) to the cash and counts the shown amount up (or down) to it over duration seconds
		public void UpdateCurrency(double amount, float duration)
		{
			double fromDollars = isCountingCurrency ? shownCashInDollars : Data.Instance.m_CashInCents / 100.0;
			Data.Instance.m_CashInCents += (long)Math.Round(amount * 100.0);
			double toDollars = Data.Instance.m_CashInCents / 100.0;

			StartCoroutine(CountingCurrency(++currencyAnimationID, fromDollars, toDollars, duration));
		}

		private IEnumerator CountingCurrency(int id, double fromDollars, double toDollars, float duration)
		{
			isCountingCurrency = true;
			float elapsedTime = 0;
			while (elapsedTime < duration)
			{
				ShowCurrency(fromDollars + (toDollars - fromDollars) * (elapsedTime / duration));
				yield return null;

				// A newer count took over
				if (id != currencyAnimationID)
				{
					yield break;
				}
				elapsedTime += Time.deltaTime;
			}
			ShowCurrency(toDollars);
			isCountingCurrency = false;
		}

		private void ShowCurrency(double cashInDollars)
		{
			shownCashInDollars = cashInDollars;
			string sceneName = SceneManager.GetActiveScene().name;
			if (sceneName == "Lobby")
			{
				MainController.Instance.mainUI.chips.text = "$" + cashInDollars.ToString("N0");
			}
			else if (sceneName.Contains("Game"))
			{
				GameController.Instance.ShowCurrency(cashInDollars);
			}
		}
		#endregion

		#region Files
		public void CreateDirectory(string path)
		{
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
		}
		#endregion
	}
}
