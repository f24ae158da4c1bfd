/*
 * Handles the invitation popup's buttons. Every handler first plays the tap effect. Close destroys
 * the popup. Mail and Twitter show a No Internet alert when Globals reports no connection.
 */
using UnityEngine;
using Facebook.Unity;

public class SendInvitation : MonoBehaviour
{
	public void OnCloseButtonClicked()
	{
		//play sfx
		Keno.Globals.Instance.ShowTapEffect(true);

	    // Removes the whole popup GameObject at the end of the frame.
	    Destroy(gameObject);
	}

    public void OnMailButtonClicked()
    {
		//play sfx
		Keno.Globals.Instance.ShowTapEffect(true);

        // The alert below appears only when IsInternetAvailable is false.
        if (Keno.Globals.Instance.IsInternetAvailable)
        {
        }
        else
        {
            Keno.Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024.0f, 512.0f)).SetTitle("No Internet")
                .SetMessage("Please check your internet connection.")
                .AddButton(Keno.Constants.Alignment.Center, "Close");
        }
    }

    public void OnMessageButtonClicked()
    {
		//play sfx
		Keno.Globals.Instance.ShowTapEffect(true);
    }

    public void OnTwitterButtonClicked()
    {
		//play sfx
		Keno.Globals.Instance.ShowTapEffect(true);

        if (Keno.Globals.Instance.IsInternetAvailable)
        {
        }
        else
        {
            Keno.Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024.0f, 512.0f)).SetTitle("No Internet")
                .SetMessage("Please check your internet connection.")
                .AddButton(Keno.Constants.Alignment.Center, "Close");
        }
    }
}
