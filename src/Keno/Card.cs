namespace Keno
{
	// A to D index the per-card arrays; Switch is the overview of all four cards
	public enum Card
	{
		A = 0,
		B = 1,
		C = 2,
		D = 3,
		Switch = 4
	}
}
