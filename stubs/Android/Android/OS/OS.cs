// Stand-in for Android.OS.Bundle, IParcelable, Build, Environment, StatFs and StrictMode of Mono.Android.
// The phone's external storage is the user's home folder ($HOME), its public pictures folder
// $HOME/Pictures.
using System.Collections.Generic;
using System.IO;

namespace Android.OS
{
	// What an Intent can carry besides strings and numbers
	public interface IParcelable
	{
	}

	public class Bundle : Java.Lang.Object
	{
		private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

		public void PutBoolean(string key, bool value)
		{
			m_values[key] = value;
		}

		public bool GetBoolean(string key)
		{
			return m_values.TryGetValue(key, out object value) && value is bool b && b;
		}

		public void PutString(string key, string value)
		{
			m_values[key] = value;
		}

		public string GetString(string key)
		{
			return m_values.TryGetValue(key, out object value) ? value as string : null;
		}
	}

	// The phone is this machine
	public static class Build
	{
		public static readonly string Manufacturer = "Linux";
		public static readonly string Model = System.Environment.MachineName;

		public static class VERSION
		{
			public static readonly string Release = "11";
			public static readonly BuildVersionCodes SdkInt = BuildVersionCodes.R;
		}
	}

	public enum BuildVersionCodes
	{
		R = 30
	}

	public static class Environment
	{
		public const string DirectoryPictures = "Pictures";

		public static Java.IO.File ExternalStorageDirectory
		{
			get { return new Java.IO.File(System.Environment.GetEnvironmentVariable("HOME") ?? "/"); }
		}

		public static Java.IO.File GetExternalStoragePublicDirectory(string type)
		{
			return new Java.IO.File(Path.Combine(ExternalStorageDirectory.Path, type));
		}
	}

	// The file system that holds a path, counted in blocks of 4 KiB
	public class StatFs : Java.Lang.Object
	{
		private const long BlockSize = 4096;

		private readonly DriveInfo m_drive;

		public StatFs(string path)
		{
			m_drive = new DriveInfo(path);
		}

		public long BlockSizeLong
		{
			get { return BlockSize; }
		}

		public long BlockCountLong
		{
			get { return m_drive.TotalSize / BlockSize; }
		}

		public long AvailableBlocksLong
		{
			get { return m_drive.AvailableFreeSpace / BlockSize; }
		}
	}

	// No checks run here: a policy set is only kept
	public static class StrictMode
	{
		private static VmPolicy s_vmPolicy;

		public static void SetVmPolicy(VmPolicy policy)
		{
			s_vmPolicy = policy;
		}

		public sealed class VmPolicy : Java.Lang.Object
		{
			private VmPolicy()
			{
			}

			public sealed class Builder : Java.Lang.Object
			{
				public VmPolicy Build()
				{
					return new VmPolicy();
				}
			}
		}
	}
}
