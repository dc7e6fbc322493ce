// Stand-in for the Android plug-in that reads the device's rotation lock; this machine has no lock, so it allows rotation.
public static class AndroidRotationLockUtil
{
	public static bool AllowAutorotation() => true;
}
