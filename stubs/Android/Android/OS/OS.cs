// Stand-in for Android.OS.Bundle, IParcelable, IBinder, Build, Environment, StatFs, StrictMode and
// FileUriExposedException of Mono.Android.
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

	// A window's token, the handle of an object in another process
	public interface IBinder
	{
	}

	// Values by name; a getter answers its default for a name held with another type, as Android does
	public class Bundle : Java.Lang.Object, IParcelable
	{
		private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

		public Bundle()
		{
		}

		public Bundle(Bundle b)
		{
			PutAll(b);
		}

		public bool IsEmpty
		{
			get { return m_values.Count == 0; }
		}

		public ICollection<string> KeySet()
		{
			return new List<string>(m_values.Keys);
		}

		public bool ContainsKey(string key)
		{
			return m_values.ContainsKey(key);
		}

		public void PutAll(Bundle bundle)
		{
			foreach (KeyValuePair<string, object> value in bundle.m_values)
			{
				m_values[value.Key] = value.Value;
			}
		}

		public void Remove(string key)
		{
			m_values.Remove(key);
		}

		// Any value by name, as Bundle.get
		public Java.Lang.Object Get(string key)
		{
			return m_values.TryGetValue(key, out object value) ? Java.Lang.Object.Wrap(value) : null;
		}

		internal void Put(string key, object value)
		{
			m_values[key] = value;
		}

		private T Value<T>(string key, T defaultValue)
		{
			return m_values.TryGetValue(key, out object value) && value is T t ? t : defaultValue;
		}

		public void PutBoolean(string key, bool value) => m_values[key] = value;
		public bool GetBoolean(string key) => Value(key, false);
		public bool GetBoolean(string key, bool defaultValue) => Value(key, defaultValue);
		public void PutInt(string key, int value) => m_values[key] = value;
		public int GetInt(string key) => Value(key, 0);
		public int GetInt(string key, int defaultValue) => Value(key, defaultValue);
		public void PutLong(string key, long value) => m_values[key] = value;
		public long GetLong(string key) => Value(key, 0L);
		public void PutString(string key, string value) => m_values[key] = value;
		public string GetString(string key) => Value<string>(key, null);
		public string GetString(string key, string defaultValue) => Value<string>(key, null) ?? defaultValue;
		public void PutIntArray(string key, int[] value) => m_values[key] = value;
		public int[] GetIntArray(string key) => Value<int[]>(key, null);
		public void PutStringArray(string key, string[] value) => m_values[key] = value;
		public string[] GetStringArray(string key) => Value<string[]>(key, null);
		public void PutParcelable(string key, IParcelable value) => m_values[key] = value;
		public Java.Lang.Object GetParcelable(string key) => Value<Java.Lang.Object>(key, null);
		public void PutBundle(string key, Bundle value) => m_values[key] = value;
		public Bundle GetBundle(string key) => Value<Bundle>(key, null);

		// A copy of the text, spans and all
		public void PutCharSequence(string key, Java.Lang.ICharSequence value)
		{
			m_values[key] = value == null ? null : new Android.Text.SpannableStringBuilder(value);
		}

		public Java.Lang.ICharSequence GetCharSequenceFormatted(string key)
		{
			return Value<Java.Lang.ICharSequence>(key, null);
		}
	}

	// Thrown when a file:// Uri leaves the app; the stand-in's strict mode never does so
	public class FileUriExposedException : System.Exception
	{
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
