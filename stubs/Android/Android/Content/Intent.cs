// Stand-in for Android.Content.Intent, ActivityFlags, ClipData, IDialogInterface, the dialog event
// arguments and DialogButtonType of Mono.Android: an intent names an activity class or an action,
// with a data Uri and type, flags, clip data and extras (strings, numbers, arrays and parcelables
// such as a Uri) by name.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
	public class Intent : Java.Lang.Object, IParcelable
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionPick = "android.intent.action.PICK";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		public const string CategoryOpenable = "android.intent.category.OPENABLE";

		private readonly Bundle m_extras = new Bundle();
		private readonly List<string> m_categories = new List<string>();

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri) : this(action)
		{
			Data = uri;
		}

		// For the activity of that class
		public Intent(Context packageContext, Type type)
		{
			// The context is ignored in this stub and only the class is kept, while Android also
			// takes the package name from the context to build the component.
			ComponentType = type;
		}

		public Intent(Intent o)
		{
			Action = o.Action;
			Data = o.Data;
			Type = o.Type;
			Flags = o.Flags;
			ClipData = o.ClipData;
			ComponentType = o.ComponentType;
			m_extras.PutAll(o.m_extras);
			m_categories.AddRange(o.m_categories);
		}

		public string Action { get; set; }

		public Android.Net.Uri Data { get; set; }

		public string Type { get; private set; }

		public ActivityFlags Flags { get; set; }

		public ClipData ClipData { get; set; }

		public ICollection<string> Categories
		{
			get { return m_categories.Count == 0 ? null : new List<string>(m_categories); }
		}

		// The activity class it names, or null for an intent by action
		internal Type ComponentType { get; private set; }

		// A copy of the extras, or null when it has none
		public Bundle Extras
		{
			get { return m_extras.IsEmpty ? null : new Bundle(m_extras); }
		}

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.m_extras.Put(ExtraIntent, target);
			chooser.m_extras.Put(ExtraTitle, title);
			return chooser;
		}

		public Intent SetAction(string action)
		{
			Action = action;
			return this;
		}

		public Intent SetData(Android.Net.Uri data)
		{
			Data = data;
			Type = null;
			return this;
		}

		public Intent SetType(string type)
		{
			Type = type;
			Data = null;
			return this;
		}

		public Intent SetDataAndType(Android.Net.Uri data, string type)
		{
			Data = data;
			Type = type;
			return this;
		}

		public Intent SetFlags(ActivityFlags flags)
		{
			Flags = flags;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public Intent AddCategory(string category)
		{
			m_categories.Add(category);
			return this;
		}

		public Intent SetClass(Context packageContext, Type type)
		{
			// As in the constructor, the context is not read here, unlike Android, which names the
			// component by the context's package and the class.
			ComponentType = type;
			return this;
		}

		public bool HasExtra(string name) => m_extras.ContainsKey(name);

		public Intent PutExtras(Bundle extras)
		{
			m_extras.PutAll(extras);
			return this;
		}

		private Intent Put(string name, object value)
		{
			m_extras.Put(name, value);
			return this;
		}

		public Intent PutExtra(string name, string value) => Put(name, value);
		public Intent PutExtra(string name, int value) => Put(name, value);
		public Intent PutExtra(string name, long value) => Put(name, value);
		public Intent PutExtra(string name, bool value) => Put(name, value);
		public Intent PutExtra(string name, string[] value) => Put(name, value);
		public Intent PutExtra(string name, int[] value) => Put(name, value);
		public Intent PutExtra(string name, IParcelable value) => Put(name, value);

		public string GetStringExtra(string name) => m_extras.GetString(name);
		public int GetIntExtra(string name, int defaultValue) => m_extras.GetInt(name, defaultValue);
		public long GetLongExtra(string name, long defaultValue) => m_extras.ContainsKey(name) ? m_extras.GetLong(name) : defaultValue;
		public bool GetBooleanExtra(string name, bool defaultValue) => m_extras.GetBoolean(name, defaultValue);
		public string[] GetStringArrayExtra(string name) => m_extras.GetStringArray(name);
		public int[] GetIntArrayExtra(string name) => m_extras.GetIntArray(name);
		public Java.Lang.Object GetParcelableExtra(string name) => m_extras.GetParcelable(name);

		public override string ToString()
		{
			return "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "") + (Type != null ? "typ=" + Type + " " : "") + (ComponentType != null ? "cmp=" + ComponentType.Name + " " : "") + "}";
		}
	}

	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 1,
		GrantWriteUriPermission = 2,
		NoHistory = 0x40000000,
		SingleTop = 0x20000000,
		NewTask = 0x10000000,
		ClearTop = 0x4000000
	}

	// Items handed over with an intent, such as the several files picked in a gallery
	public class ClipData : Java.Lang.Object
	{
		private readonly List<Item> m_items = new List<Item>();

		public ClipData(string label, string[] mimeTypes, Item item)
		{
			// The MIME types given are dropped in this stub and no clip description is kept, while
			// Android stores them in the ClipData's description.
			Label = label;
			m_items.Add(item);
		}

		public string Label { get; }

		public int ItemCount
		{
			get { return m_items.Count; }
		}

		public Item GetItemAt(int index)
		{
			return m_items[index];
		}

		public void AddItem(Item item)
		{
			m_items.Add(item);
		}

		public class Item : Java.Lang.Object
		{
			public Item(Android.Net.Uri uri)
			{
				Uri = uri;
			}

			public Item(string text)
			{
				Text = text;
			}

			public Android.Net.Uri Uri { get; }

			public string Text { get; }
		}
	}

	public interface IDialogInterface
	{
		void Cancel();

		void Dismiss();
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		// A button (DialogButtonType) or the position of a list item
		public int Which { get; }
	}

	public class DialogMultiChoiceClickEventArgs : EventArgs
	{
		public DialogMultiChoiceClickEventArgs(int which, bool isChecked)
		{
			Which = which;
			IsChecked = isChecked;
		}

		public int Which { get; }

		public bool IsChecked { get; }
	}

	public enum DialogButtonType
	{
		Positive = -1,
		Negative = -2,
		Neutral = -3
	}
}
