namespace Keno
{
	public static class Constants
	{
		// Names of the four cards, indexed by (int)Card
		public static readonly string[] CARD_NAMES = { "A", "B", "C", "D" };

		// Position of a button on a CustomAlert
		public enum Alignment
		{
			Left,
			Center,
			Right
		}
	}
}
