// Stand-in for the Android native dialog plug-in (AndroidNativeFunctions, DialogInterface): the alert is printed and answered by the host.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

public enum DialogInterface { Positive = -1, Negative = -2, Neutral = -3 }

public class AndroidNativeFunctions
{
	private static UnityAction<DialogInterface> pendingAction;

	public static string PendingTitle { get; private set; }

	public static void ShowAlert(string message, string title, string positiveButton, string negativeButton, string neutralButton, UnityAction<DialogInterface> action)
	{
		List<string> buttons = new List<string>();
		foreach (string button in new[] { positiveButton, negativeButton, neutralButton })
		{
			if (button != null) { buttons.Add(button); }
		}
		Console.WriteLine("[native alert] " + title + ": " + message + " [" + string.Join("/", buttons) + "]");
		PendingTitle = title ?? string.Empty;
		pendingAction = action;
	}

	// Stand-in only: the user taps a button of the pending alert; false when none is shown.
	public static bool Answer(DialogInterface which)
	{
		if (PendingTitle == null) { return false; }
		UnityAction<DialogInterface> action = pendingAction;
		PendingTitle = null;
		pendingAction = null;
		if (action != null) { action(which); }
		return true;
	}
}
