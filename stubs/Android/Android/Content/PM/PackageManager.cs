// Stand-in for Android.Content.PM.PackageManager, PackageInfo and ScreenOrientation of
// Mono.Android. The phone has a camera: the device program answers its capture requests from a
// file a person names. The app's version is the one its manifest (Properties/AndroidManifest.xml
// beside the program) names, 1.0 when there is none.
using System.Collections.Generic;
using System.IO;
using System.Xml;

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

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			var info = new PackageInfo { PackageName = packageName, VersionName = "1.0", VersionCode = 1 };
			string manifest = Path.Combine(System.AppContext.BaseDirectory, "Properties", "AndroidManifest.xml");
			if (File.Exists(manifest))
			{
				var document = new XmlDocument();
				document.Load(manifest);
				string name = document.DocumentElement.GetAttribute("versionName", Android.Views.LayoutInflater.AndroidNamespace);
				int.TryParse(document.DocumentElement.GetAttribute("versionCode", Android.Views.LayoutInflater.AndroidNamespace), out int code);
				info.VersionName = name.Length > 0 ? name : info.VersionName;
				info.VersionCode = code > 0 ? code : info.VersionCode;
			}
			return info;
		}
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }

		public string VersionName { get; set; }

		public int VersionCode { get; set; }
	}

	public enum PackageInfoFlags
	{
		None = 0
	}

	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1,
		Sensor = 4,
		SensorPortrait = 7
	}
}
