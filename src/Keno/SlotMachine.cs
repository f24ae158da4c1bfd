/*
 * Runs a three-reel bonus slot: a tap resets the reels and pulls the handle, and after 0.5 s
 * Update spins the reels until each reel's timer runs out. Stopped values collect in slotValues in
 * stop order. Once all three are in, UpdateChips turns them into a reward, holds it in
 * Data.Instance.m_TemporaryChips and shows a popup. Collecting, or finishing the video path,
 * credits the reward, resets the reels and restarts the bonus timer.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Keno
{
	public class SlotMachine : MonoBehaviour
	{

		public List<Text> reelList = new List<Text>();
		public List<GameObject> reelObject = new List<GameObject>();
		/// <summary>
		/// Spin time left for each reel. SetDefaults seeds 1.5, 2.0 and 2.5 so the reels stop left
		/// to right, and UpdateChips clears the list.
		/// </summary>
		private List<float> reelTimerList = new List<float>();
		public RectTransform handle;
		private Text leftReel;
		private Text middleReel;
		private Text rightReel;
		/// <summary>
		/// Lower bound for random reel digits: 0 while all reels spin, raised to 3 once reel 0
		/// stops.
		/// </summary>
		private int tweekValue;
		private List<int> slotValues = new List<int>();
		private int totalReward;
		/// <summary>
		/// Each row holds three equal digits, so matching any row means all three reels show the
		/// same value.
		/// </summary>
		private int[,] linePatterns = new int[,]{{0, 0, 0},{1, 1, 1},{2, 2, 2},{3, 3, 3},
			{4, 4, 4},{5, 5, 5},{6, 6, 6},{7, 7, 7},
			{8, 8, 8},{9, 9, 9}};
		private bool canStartReel;

		private AudioSource clipSource;


		public void OnSpecialBonusClicked()
		{
			Globals.Instance.ShowTapEffect (true);
			SetDefaults ();
			StartCoroutine (StartReel ());
		}
		private IEnumerator StartReel(){
			
			handle.DOScaleY (-0.6f, 0.25f);
			yield return new WaitForSeconds (0.5f);
			canStartReel = true;
			clipSource = SoundManager.PlaySFX ("Special_Bonus_Loop", true);
		}
		private void SetDefaults(){
			reelTimerList.Add (1.5f);
			reelTimerList.Add (2.0f);
			reelTimerList.Add (2.5f);

			handle.DOScaleY (1f, 0.2f);
			tweekValue = 0;
			totalReward = 0;
			for (int i = 0; i < 3; i++) {
				reelList [i].text = "$";
			}
			slotValues.Clear ();
		}
		private void Spin()
		{
			for (int i = 0; i < 3; i++) 
			{
				if (reelTimerList [i] > 0) {
					// Random.Range(int, int) excludes 9, so spinning digits run from 0 to 8.
					int randomVal = Random.Range (tweekValue, 9);
					reelList[i].text = randomVal.ToString();
					reelTimerList [i] -= Time.deltaTime;
					if (reelTimerList [i] <= 0) {
						// The bound is raised before reel 0 draws its stop value, so every stopped
						// digit falls between 3 and 8.
						if (i == 0) {
							tweekValue = 3;
						}
						int blockedVal = Random.Range (tweekValue, 9);
						slotValues.Add (blockedVal);

						reelList [i].text = blockedVal.ToString ();
					}
				}
			}
		}
		private void Update(){
			if (canStartReel) {
				Spin ();
				// Three stop values mean every reel has finished, so the reward is computed once
				// and the loop sound is stopped.
				if (slotValues.Count == 3) {
					UpdateChips ();
					canStartReel = false;
					SoundManager.StopSFXObject (clipSource);
				}
			}
		}
		private void UpdateChips()
		{
			
			bool contains = false;
			totalReward = 0;
			for (int i = 0; i < 10; i++) {
				contains = CheckForPattern (i);
				if (contains) {
					break;
				}
			}
			// Three equal digits pay from the table, for example 5, 5, 5 pays 55555. Otherwise the
			// digits are read as one number, for example 3, 7, 4 pays 374.
			if (contains) {
				int val = slotValues [0];
				switch (val) {
				case 0:
					totalReward = 50000;
					break;
				case 1:
					totalReward = 11111;
					break;
				case 2:
					totalReward = 22222;
					break;
				case 3:
					totalReward = 33333;
					break;
				case 4:
					totalReward = 44444;
					break;
				case 5:
					totalReward = 55555;
					break;
				case 6:
					totalReward = 66666;
					break;
				case 7:
					totalReward = 77777;
					break;
				case 8:
					totalReward = 88888;
					break;
				case 9:
					totalReward = 99999;
					break;
				}
			} else {
				totalReward = (slotValues[0]*100) + (slotValues [1] * 10) + slotValues [2];
			}
			reelTimerList.Clear ();
			MainController.Instance.mainUI.touchBlocker.SetActive (false);
			Data.Instance.m_TemporaryChips = totalReward;
			// At VIP level 0 the player may watch a video. That button credits the reward at once,
			// and a rewarded view credits it again, which doubles it. If no ad is ready, the
			// single credit stands and the bonus is wrapped up right here.
			if (Data.Instance.m_VIPLevel == 0) 
			{
				Globals.Instance.ShowCustomAlert ().SetSize (new Vector2 (1024, 512)).SetTitle ("Watch Video").SetMessage ("You are rewarded with $" + totalReward + ".\nWatch video and double your rewards!")
					.AddButton (Constants.Alignment.Left, "Collect", OnCollectButtonClicked, false)
					.AddButton (Constants.Alignment.Right, "Watch Video", () => 
						{
							Data.Instance.m_TemporaryChips = 0;
							Globals.Instance.UpdateCurrency (totalReward, 0.5f);
							if (AdManager.Instance.IsReady)
							{
								AnalyticsManager.Instance.LogEvent(AnalyticsManager.AnalyticsType.All, "VideoAdBanner");
								AdManager.Instance.ShowAd(OnVideoWatchedForSpecialBonus);
							}
							else
							{
								Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024, 512)).SetTitle("No Internet").SetMessage("Please check your internet connection.").AddButton(Constants.Alignment.Center, "Close", null, false);
								MainController.Instance.mainUI.ShowWinAmount(totalReward, MainController.Instance.mainUI.SpecialBonus.gameObject);
								SetDefaults();
								ResetTimer();
								RalnoNix.Instance.UploadSession();
							}
						}, false);
			} 
			else 
			{
				Globals.Instance.ShowCustomAlert ().SetSize (new Vector2 (1024, 512)).SetTitle ("Congratulations!").SetMessage ("You are rewarded with $" + totalReward + ".").AddButton (Constants.Alignment.Center, "Collect", OnCollectButtonClicked, false);
			}	
		
		}
		private void OnVideoWatchedForSpecialBonus(bool isRewarded)
		{
			if (isRewarded)
			{
				SoundManager.PlaySFX ("Chip_Place");
				Data.Instance.m_TemporaryChips = 0;
				Globals.Instance.UpdateCurrency(totalReward, 2.1f);
				MainController.Instance.mainUI.ShowWinAmount (totalReward, MainController.Instance.mainUI.SpecialBonus.gameObject);

				MainController.Instance.StartChipsAnimation (MainController.Instance.mainUI.specialBonusGlow.gameObject.transform.position, 15, SetDefaults);
			}
			// Runs whether or not the view was rewarded, so the reels and the bonus timer reset
			// either way.
			SetDefaults();
			ResetTimer();
			RalnoNix.Instance.UploadSession();
		}

		private void OnCollectButtonClicked()
		{
			SoundManager.PlaySFX ("Chip_Place");
			Data.Instance.m_TemporaryChips = 0;
			Globals.Instance.UpdateCurrency(totalReward, 2.1f);
			MainController.Instance.mainUI.ShowWinAmount (totalReward, MainController.Instance.mainUI.SpecialBonus.gameObject);

			MainController.Instance.StartChipsAnimation (MainController.Instance.mainUI.specialBonusGlow.gameObject.transform.position, 15, SetDefaults);
			SetDefaults ();
			ResetTimer ();
			RalnoNix.Instance.UploadSession ();

		}

		private void ResetTimer()
		{
			MainController.Instance.mainUI.specialBonusText.text =  "Next Bonus";
			MainController.Instance.mainUI.specialBonusText.resizeTextMaxSize = 55;
			MainController.Instance.mainUI.specialBonusText.transform.localPosition = new Vector3 (12f, 24f, 0);
			// Restarts the bonus countdown at 14400 (4 × 3600).
			Data.Instance.m_SpecialBonusTimer = 4 * 3600;
		}

		private bool CheckForPattern(int index)
		{
			for(int i = 0; i < 3; i++){
				int value = linePatterns [index, i];
				if (value != slotValues[i])
					return false;
				else if (i == 2)
					return true;
			}
			return true;
		}
	}
}
