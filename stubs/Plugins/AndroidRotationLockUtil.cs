// Stand-in for the Android rotation-lock plug-in (AndroidRotationLockUtil): the device never locks rotation.
public class AndroidRotationLockUtil
{
	public static bool AllowAutorotation()
	{
		return true;
	}
}
