// Stand-in for the TUNE attribution SDK (TuneSDK.Tune): measured sessions are counted.
namespace TuneSDK
{
	public class Tune
	{
		public static int MeasuredSessions { get; private set; }

		public static void MeasureSession()
		{
			MeasuredSessions++;
		}
	}
}
