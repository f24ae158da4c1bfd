// Stand-in for the studio's rewarded-video ad service (AdManager): ready after Initialize, every video plays to its end.
using System;

public class AdManager
{
	private static AdManager instance;
	public static AdManager Instance { get { return instance ?? (instance = new AdManager()); } }

	public bool IsReady { get; private set; }

	public void Initialize()
	{
		IsReady = true;
	}

	public void ShowAd(Action<bool> onAdFinished)
	{
		if (!IsReady)
		{
			if (onAdFinished != null) { onAdFinished(false); }
			return;
		}
		Console.WriteLine("[ad] video");
		if (onAdFinished != null) { onAdFinished(true); }
	}
}
