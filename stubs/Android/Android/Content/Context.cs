// Stand-in for Android.Content.Context and ContentResolver of Mono.Android: the host's context,
// here holding the merged resources of every part, its theme, its system services (layout
// inflater, window manager, keyboard) and its storage: the app's external files are under
// $HOME/Android/data/<package>/files, its shared preferences under $HOME/.dorvemex-prefs.
using System;
using System.IO;
using System.Reflection;
using Android.Content.Res;
using Android.Util;
using Android.Views;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string LayoutInflaterService = "layout_inflater";
		public const string WindowService = "window";
		public const string InputMethodService = "input_method";

		protected Context()
		{
		}

		public virtual Resources Resources { get; } = new Resources();

		private static string s_package;

		// The package its manifest (Properties/AndroidManifest.xml beside the program) names, else
		// the program's name
		public virtual string PackageName
		{
			get
			{
				if (s_package == null)
				{
					string manifest = Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml");
					string package = null;
					if (File.Exists(manifest))
					{
						var document = new System.Xml.XmlDocument();
						document.Load(manifest);
						package = document.DocumentElement.GetAttribute("package");
					}
					s_package = string.IsNullOrEmpty(package) ? Assembly.GetEntryAssembly()?.GetName().Name.ToLowerInvariant() ?? "app" : package;
				}
				return s_package;
			}
		}

		// The application's own context
		public virtual Context ApplicationContext
		{
			get { return Android.App.Application.Context; }
		}

		// No content provider is installed here, so every query answers null as Android does for
		// an unknown authority
		public ContentResolver ContentResolver { get; } = new ContentResolver();

		// The style set by SetTheme, 0 for the default
		internal int ThemeResId { get; private set; }

		public Resources.Theme Theme
		{
			get { return new Resources.Theme(ThemeResId); }
		}

		public virtual void SetTheme(int resid)
		{
			ThemeResId = resid;
		}

		public string GetString(int resId)
		{
			return Resources.GetString(resId);
		}

		public string GetString(int resId, params Java.Lang.Object[] formatArgs)
		{
			return Resources.GetString(resId, formatArgs);
		}

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case LayoutInflaterService:
					return new LayoutInflater(this);
				case WindowService:
					return new WindowManager();
				case InputMethodService:
					return Android.Views.InputMethods.InputMethodManager.Instance;
				default:
					return null;
			}
		}

		// The app's folder of that type on the external storage, made when missing
		public Java.IO.File GetExternalFilesDir(string type)
		{
			string folder = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "Android", "data", PackageName ?? "app", "files", type ?? "");
			Directory.CreateDirectory(folder);
			return new Java.IO.File(folder);
		}

		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			return SharedPreferences.Get(name);
		}

		public virtual void StartActivity(Intent intent)
		{
			Android.App.Instrumentation.Instance.Launch(intent, null, -1);
		}

		// The values of the framework attributes asked for, read from the attribute set
		public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs)
		{
			var values = new string[attrs.Length];
			for (int i = 0; i < attrs.Length; i++)
			{
				foreach (FieldInfo field in typeof(Android.Resource.Attribute).GetFields())
				{
					if ((int)field.GetValue(null) == attrs[i] && set != null)
					{
						values[i] = set.GetAttributeValue(LayoutInflater.AndroidNamespace, char.ToLowerInvariant(field.Name[0]) + field.Name.Substring(1));
					}
				}
			}
			return new TypedArray(values);
		}
	}

	public enum FileCreationMode
	{
		Private = 0
	}

	public class ContentResolver
	{
		internal ContentResolver()
		{
		}

		public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			return null;
		}
	}
}
