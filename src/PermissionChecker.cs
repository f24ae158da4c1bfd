/*
 * Keeps this object alive across scene loads and, whenever the app resumes from a pause, checks
 * the storage and phone-state Android permissions. With both granted, it moves on from the
 * PermissionChecker scene to Splash. Otherwise a native alert offers Continue, which checks again
 * after 2 seconds, or Exit, which quits the app.
 */
using System;
using System.Collections;
using Prime31;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PermissionChecker : MonoBehaviour {

	void Awake(){
		DontDestroyOnLoad(this.gameObject);
	}

	private void OnApplicationPause(bool isPaused)
	{
		if (isPaused == false)
		{
			CheckForPermissions();
		}
	}

	private void CheckForPermissions(float delay = 0)
	{
		StartCoroutine(CheckingForPermissions(delay));
	}

	private IEnumerator CheckingForPermissions(float delay)
	{
		yield return new WaitForSeconds(delay);
		bool isStoragePermissionGranted = EtceteraAndroid.checkSelfPermission("android.permission.WRITE_EXTERNAL_STORAGE");
		bool isTelephonePermissionGranted = EtceteraAndroid.checkSelfPermission("android.permission.READ_PHONE_STATE");
		if (isStoragePermissionGranted && isTelephonePermissionGranted)
		{
			// Other scenes are left as they are, so a resume mid-game with both permissions
			// granted changes nothing.
			if (SceneManager.GetActiveScene().name.Equals("PermissionChecker"))
				SceneManager.LoadScene("Splash");
		}
		else
		{
			AndroidNativeFunctions.ShowAlert("In order to play the game, you need to enable the Storage and Telephone permissions from App Info. Enable the required permissions to continue.",
				"Permission Required",
				"Continue",
				"Exit",
				null, (dialogInterface) =>
				{
					if (dialogInterface == DialogInterface.Positive)
						CheckForPermissions(2);
					else if (dialogInterface == DialogInterface.Negative)
						Application.Quit();
				});
		}
	}
}
