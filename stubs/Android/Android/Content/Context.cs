// Stand-in for Android.Content.Context of Mono.Android: the host's context, here holding the
// merged resources of every part.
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

		protected Context()
		{
		}

		public virtual Resources Resources { get; } = new Resources();

		// The application's package is named after the program that runs it
		public virtual string PackageName
		{
			get { return Assembly.GetEntryAssembly()?.GetName().Name.ToLowerInvariant(); }
		}

		// No content provider is installed here, so every query answers null as Android does for
		// an unknown authority
		public ContentResolver ContentResolver { get; } = new ContentResolver();

		public string GetString(int resId)
		{
			return Resources.GetString(resId);
		}

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case LayoutInflaterService:
					return new LayoutInflater(this);
				case WindowService:
					return new WindowManager();
				default:
					return null;
			}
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
