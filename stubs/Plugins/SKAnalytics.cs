// Stand-in for the studio's session analytics service (SKAnalytics): sessions are counted.
public class SKAnalytics
{
	private static SKAnalytics instance;
	public static SKAnalytics Instance { get { return instance ?? (instance = new SKAnalytics()); } }

	public int SessionsStarted { get; private set; }
	public int SessionsEnded { get; private set; }

	public void SessionStart()
	{
		SessionsStarted++;
	}

	public void SessionEnd()
	{
		SessionsEnded++;
	}
}
