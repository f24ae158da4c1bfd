/*
 * Login popup offering Facebook connect or a guest close. While the popup is enabled it listens to
 * FacebookManager.LoginCallback. A Facebook connect shows a "Logging" alert and starts the login;
 * the callback then either switches the alert to "Syncing" and closes the popup, or shows a
 * failure and closes the alert. The guest close logs analytics, clears the first-launch flag and
 * may open the calendar. SetFBprefabData switches the layout.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

namespace Keno
{
	public class Login : MonoBehaviour
	{
		public Transform ray;
		public Text facebookLoginRewardText;
		public Button connectGuestButton;
		public Button closeButton;
		public Button fbConnectButton;		

		private MessageOnlyAlert script;

		private void OnEnable()
		{
			// Subscribing here and unsubscribing in OnDisable stops a disabled or destroyed popup
			// from receiving login results.
			FacebookManager.LoginCallback += LoginCallback;
		}

		private void OnDisable()
		{
			FacebookManager.LoginCallback -= LoginCallback;
		}

		public void OnFacebookConnectClicked()
		{
			//play sfx
			Globals.Instance.ShowTapEffect(true);

			if(Globals.Instance.IsInternetAvailable)
			{
				script = Globals.Instance.ShowMessageOnlyAlert().SetMessage("Logging")
						.StartAnimation();
			
				//login
				FacebookManager.Instance.Login();
			}
			else
			{
				Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024.0f, 512.0f)).SetTitle("No Internet!")
					.SetMessage("Please check your internet connection.")
					.AddButton(Constants.Alignment.Center, "Close");
			}
		}

		public void OnCloseButtonClicked()
		{
			//play sfx
			Globals.Instance.ShowTapEffect(true);
			AnalyticsManager.Instance.LogEvent(AnalyticsManager.AnalyticsType.All, "Connected as GuestUser", null);
			// Destroy takes effect at the end of the frame, so the first-launch steps below still
			// run.
			Destroy(gameObject);

			//if it is first launch
			if(Data.Instance.isFirstLaunch)
			{
				//mark user has played
				Data.Instance.isFirstLaunch = false;

				//if calendar reward is available
				if(Data.Instance.isCalendarRewardAvailable)
				{
					//show calendar popup
					Globals.Instance.Instantiate<RectTransform>("Calender");
				}
			}
		}

		private void LoginCallback(bool success)
		{
			if(success)
			{
				// Only the text changes here; the alert is not stopped or given a destroy time.
				script.SetMessage("Syncing");
				Destroy(gameObject);

				//if it is first launch
				if(Data.Instance.isFirstLaunch)
				{
					//mark user has played
					Data.Instance.isFirstLaunch = false;
				}
			}
			else
			{
				// The failed-login alert closes after one second, and the popup stays open.
				script.SetMessage("Login failed.").StopAnimation().SetDestroyTime(1.0f);		
			}
		}

		private void Update()
		{
			// Rotates 10 degrees per second around z; using deltaTime keeps the speed independent
			// of frame rate.
			ray.Rotate(Vector3.forward * 10.0f * Time.deltaTime);
		}

		/// <summary>
		/// With set true, the guest button is hidden and close is shown. The reward text appears
		/// only when isFacebookFirstLaunch is false, with the connect button at y 25 instead of
		/// -60. With set false, the guest button shows, close and the reward text hide, and the
		/// connect button stays where it is.
		/// </summary>
		public void SetFBprefabData(bool set)
		{
			if(set)
			{
				if(!Data.Instance.isFacebookFirstLaunch)
				{
					facebookLoginRewardText.gameObject.SetActive(true);
					fbConnectButton.transform.localPosition = new Vector3(0.0f, 25.0f, 0.0f);
				}
				else
				{
					facebookLoginRewardText.gameObject.SetActive(false);
					fbConnectButton.transform.localPosition = new Vector3(0.0f, -60.0f, 0.0f);
				}
				connectGuestButton.gameObject.SetActive(false);
				closeButton.gameObject.SetActive(true);
			}
			else
			{
				facebookLoginRewardText.gameObject.SetActive(false);
				connectGuestButton.gameObject.SetActive(true);
				closeButton.gameObject.SetActive(false);
			}
		}
	}
}
