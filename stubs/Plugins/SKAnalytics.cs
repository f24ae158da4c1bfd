// Stand-in for the studio's session analytics service (SKAnalytics): sessions go nowhere.
public class SKAnalytics
{
	private static SKAnalytics instance;
	public static SKAnalytics Instance { get { return instance ?? (instance = new SKAnalytics()); } }

	public void SessionStart() { }
	public void SessionEnd() { }
}
