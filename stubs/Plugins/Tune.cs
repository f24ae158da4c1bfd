// Stand-in for the TUNE attribution SDK (TuneSDK.Tune): measured sessions go nowhere.
namespace TuneSDK
{
	public class Tune
	{
		public static void MeasureSession() { }
	}
}
