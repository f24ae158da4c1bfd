/*
 * Connects native invite features (text message, mail, tweet) to the game and pays the user when a
 * result reports success. The three result methods each take a numeric code as a string and parse
 * it; only the codes meaning "sent" call RewardUser.
 */
using UnityEngine;

public class InviteFriend : MonoBehaviour {
	private static InviteFriend mInstance;
	public static InviteFriend Instance {
		get {
			if (mInstance == null) {
				// The component is looked up by the GameObject name "InviteFriend" and cached.
				// Unity's == null treats a destroyed object as null, so the lookup repeats after
				// destruction.
				mInstance = GameObject.Find("InviteFriend").GetComponent<InviteFriend>();
			}
			return mInstance;
		}
	}

	void Awake()
	{		
		// Keeps this object across scene loads, so the cached Instance stays valid.
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// "__Internal" binds to symbols linked into the app binary itself. Calling these where no such
	/// symbol exists fails at runtime.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("__Internal")] public static extern void _sendInviteMessage(string subject, string content);
	[System.Runtime.InteropServices.DllImport("__Internal")] public static extern void _sendInviteMail(string subject, string content);
	[System.Runtime.InteropServices.DllImport("__Internal")] public static extern void _tweetYourMessage(string subject);

	public void MailComposeResult(string Id)
	{
		// int.Parse throws on a non-numeric Id. Mail treats code 3 as sent, while message and
		// tweet treat code 2 as sent.
		switch(int.Parse(Id))
		{
		case 1:
			//MAIL COMPOSE WAS CANCELLED
			break;
		case 2:
			//MAIL COMPOSE FAILED
			break;
		case 3:
			//MAIL WAS SENT
			RewardUser();
			break;
		case 4:
			//MAIL IS UNSUPPORTED
			break;			
		}
	}

	public void MessageComposeResult(string Id)
	{
		switch(int.Parse(Id))
		{
		case 1:
			//TEXT MESSAGE WAS CANCELLED
			break;
		case 2:
			//TEXT MESSAGE WAS SENT
			RewardUser();
			break;
		}
	}

	public void TweetComposeResult(string Id)
	{
		switch(int.Parse(Id))
		{
		case 1:
			//TWEET COMPOSE WAS CANCELLED
			break;
		case 2:
			//TWEET WAS MADE					
			RewardUser();
			break;			
		}
	}

	void RewardUser()
	{
		// Adds 100 to the currency, matching the $100 in the alert below.
		Keno.Globals.Instance.UpdateCurrency(100d, 0.5f);
		Keno.Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024.0f, 512.0f))
			.SetTitle("Congratulations!")
			.SetMessage("You are rewarded with $100.")
			.AddButton(Keno.Constants.Alignment.Center, "Ok");
	}
}
