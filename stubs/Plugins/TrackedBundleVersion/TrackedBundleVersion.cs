// Stands in for the TrackedBundleVersion class that Unity's build tooling generates from the Android bundle version code.
public class TrackedBundleVersion
{
	/// <summary>This build's Android version code; the server's "android_version" above it asks the player to update.</summary>
	public const int CurrentAndroidBundleVersionCode = 1;
}
