namespace Keno
{
	// Same order as the lobby banners (bannerID) and Data.m_Rooms
	public enum RoomTypes
	{
		Room1 = 0,
		Room2 = 1,
		Room3 = 2
	}
}
