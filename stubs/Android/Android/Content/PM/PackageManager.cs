// Stand-in for Android.Content.PM.PackageManager and ScreenOrientation of Mono.Android. The phone
// has a camera: the device program answers its capture requests from a file a person names.
using System.Collections.Generic;

namespace Android.Content.PM
{
	public class PackageManager : Java.Lang.Object
	{
		public const string FeatureCamera = "android.hardware.camera";

		private static readonly HashSet<string> s_features = new HashSet<string> { FeatureCamera, "android.hardware.camera.any" };

		internal PackageManager()
		{
		}

		public bool HasSystemFeature(string name)
		{
			return s_features.Contains(name);
		}
	}

	public enum ScreenOrientation
	{
		Portrait = 1
	}
}
