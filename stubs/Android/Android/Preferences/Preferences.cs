// Stand-in for Android.Preferences of Mono.Android: PreferenceManager, PreferenceFragment and the
// preferences a settings screen holds (Preference, ListPreference, CheckBoxPreference,
// SwitchPreference, EditTextPreference, PreferenceCategory, PreferenceScreen). The default shared
// preferences are the set named <package>_preferences. AddPreferencesFromResource reads a part's
// xml/ resource into preferences keyed by android:key; the fragment's view is a list of them
// (title, then value or summary), and a tap on one asks for a new value as Android does (a choice,
// a text, or a toggle). A new value goes to the PreferenceChange handlers and is stored when they
// leave it Handled. The fragment is an AndroidX fragment here, hosted like any other.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context)
		{
			return SharedPreferences.Get((context.PackageName ?? "app") + "_preferences");
		}
	}

	public class Preference : Java.Lang.Object
	{
		public Preference(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		public string Key { get; set; }

		public string Title { get; set; }

		public string Summary { get; set; }

		public bool Enabled { get; set; } = true;

		public bool Persistent { get; set; } = true;

		// From android:defaultValue
		internal string DefaultValue { get; set; }

		internal ISharedPreferences SharedPreferences
		{
			get { return PreferenceManager.GetDefaultSharedPreferences(Context); }
		}

		public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;

		public event EventHandler<PreferenceClickEventArgs> PreferenceClick;

		// True when the new value may be stored: no handler, or the handlers left it Handled
		public bool CallChangeListener(Java.Lang.Object newValue)
		{
			var args = new PreferenceChangeEventArgs(true, this, newValue);
			PreferenceChange?.Invoke(this, args);
			return args.Handled;
		}

		// What the list shows under the title
		internal virtual string ShownValue
		{
			get { return Summary; }
		}

		// A tap: the PreferenceClick handlers, then the preference's own asking
		internal void PerformClick(Action changed)
		{
			if (!Enabled)
			{
				return;
			}
			var args = new PreferenceClickEventArgs(true, this);
			PreferenceClick?.Invoke(this, args);
			if (PreferenceClick == null || !args.Handled)
			{
				OnClick(changed);
			}
		}

		internal virtual void OnClick(Action changed)
		{
		}

		public class PreferenceChangeEventArgs : EventArgs
		{
			public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue)
			{
				Handled = handled;
				Preference = preference;
				NewValue = newValue;
			}

			public bool Handled { get; set; }

			public Preference Preference { get; }

			public Java.Lang.Object NewValue { get; }
		}

		public class PreferenceClickEventArgs : EventArgs
		{
			public PreferenceClickEventArgs(bool handled, Preference preference)
			{
				Handled = handled;
				Preference = preference;
			}

			public bool Handled { get; set; }

			public Preference Preference { get; }
		}
	}

	public class PreferenceGroup : Preference
	{
		private readonly List<Preference> m_preferences = new List<Preference>();

		public PreferenceGroup(Context context) : base(context)
		{
		}

		public int PreferenceCount
		{
			get { return m_preferences.Count; }
		}

		public Preference GetPreference(int index)
		{
			return m_preferences[index];
		}

		/// <summary>
		/// A preference already held is added a second time here and shows twice; Android's
		/// PreferenceGroup returns true without adding it again.
		/// </summary>
		public bool AddPreference(Preference preference)
		{
			m_preferences.Add(preference);
			return true;
		}

		// This group's preferences and, after each group, its own
		internal IEnumerable<Preference> All()
		{
			foreach (Preference preference in m_preferences)
			{
				yield return preference;
				if (preference is PreferenceGroup group)
				{
					foreach (Preference inner in group.All())
					{
						yield return inner;
					}
				}
			}
		}
	}

	public class PreferenceCategory : PreferenceGroup
	{
		public PreferenceCategory(Context context) : base(context)
		{
		}
	}

	public class PreferenceScreen : PreferenceGroup
	{
		public PreferenceScreen(Context context) : base(context)
		{
		}
	}

	public class TwoStatePreference : Preference
	{
		public TwoStatePreference(Context context) : base(context)
		{
		}

		/// <summary>
		/// Checked is read from and written to the default shared preferences on every access,
		/// whatever Persistent says; Android keeps it in the preference and stores it only when
		/// Persistent is true.
		/// </summary>
		public bool Checked
		{
			get { return SharedPreferences.GetBoolean(Key, DefaultValue == "true"); }
			set { SharedPreferences.Edit().PutBoolean(Key, value).Commit(); }
		}

		internal override string ShownValue
		{
			get { return (Checked ? "[x] " : "[ ] ") + Summary; }
		}

		internal override void OnClick(Action changed)
		{
			bool value = !Checked;
			if (CallChangeListener(Java.Lang.Object.Wrap(value)))
			{
				Checked = value;
				changed();
			}
		}
	}

	public class CheckBoxPreference : TwoStatePreference
	{
		public CheckBoxPreference(Context context) : base(context)
		{
		}
	}

	public class SwitchPreference : TwoStatePreference
	{
		public SwitchPreference(Context context) : base(context)
		{
		}
	}

	public class ListPreference : Preference
	{
		public ListPreference(Context context) : base(context)
		{
		}

		public string[] Entries { get; set; } = new string[0];

		public string[] EntryValues { get; set; } = new string[0];

		/// <summary>
		/// Like Checked, Value and Text below go straight to the shared preferences and ignore
		/// Persistent.
		/// </summary>
		public string Value
		{
			get { return SharedPreferences.GetString(Key, DefaultValue); }
			set { SharedPreferences.Edit().PutString(Key, value).Commit(); }
		}

		// The entry shown for the value
		public string Entry
		{
			get
			{
				int index = Array.IndexOf(EntryValues, Value);
				return index >= 0 && index < Entries.Length ? Entries[index] : null;
			}
		}

		internal override string ShownValue
		{
			get { return Entry ?? Summary; }
		}

		internal override void OnClick(Action changed)
		{
			new Android.App.AlertDialog.Builder(Context)
				.SetTitle(Title)
				.SetSingleChoiceItems(Entries, Array.IndexOf(EntryValues, Value), (sender, e) =>
				{
					((Android.App.Dialog)sender).Dismiss();
					if (CallChangeListener(EntryValues[e.Which]))
					{
						Value = EntryValues[e.Which];
						changed();
					}
				})
				.SetNegativeButton("Cancel", null)
				.Show();
		}
	}

	public class EditTextPreference : Preference
	{
		public EditTextPreference(Context context) : base(context)
		{
		}

		internal bool Password { get; set; }

		public string Text
		{
			get { return SharedPreferences.GetString(Key, DefaultValue); }
			set { SharedPreferences.Edit().PutString(Key, value).Commit(); }
		}

		internal override string ShownValue
		{
			get { return string.IsNullOrEmpty(Text) ? Summary : Password ? new string('*', Text.Length) : Text; }
		}

		internal override void OnClick(Action changed)
		{
			var edit = new EditText(Context) { Text = Text ?? "", Id = Android.Resource.Id.Edit };
			if (Password)
			{
				edit.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
			}
			new Android.App.AlertDialog.Builder(Context)
				.SetTitle(Title)
				.SetView(edit)
				.SetPositiveButton("OK", (sender, e) =>
				{
					if (CallChangeListener(edit.Text))
					{
						Text = edit.Text;
						changed();
					}
				})
				.SetNegativeButton("Cancel", null)
				.Show();
		}
	}

	public class PreferenceFragment : AndroidX.Fragment.App.Fragment
	{
		private PreferenceAdapter m_adapter;

		public PreferenceScreen PreferenceScreen { get; private set; }

		// Each element becomes a preference of its kind; a group holds the elements inside it
		public void AddPreferencesFromResource(int preferencesResId)
		{
			var document = new XmlDocument();
			document.Load(Resources.FindFile("xml", preferencesResId));
			PreferenceScreen ??= new PreferenceScreen(Activity);
			AddChildren(document.DocumentElement, PreferenceScreen);
			m_adapter?.NotifyDataSetChanged();
		}

		public Preference FindPreference(string key)
		{
			return PreferenceScreen?.All().FirstOrDefault(p => p.Key == key);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var list = new ListView(Activity) { Id = Android.Resource.Id.List };
			m_adapter = new PreferenceAdapter(this);
			list.Adapter = m_adapter;
			list.ItemClick += (sender, e) => m_adapter.Preferences[e.Position].PerformClick(m_adapter.NotifyDataSetChanged);
			return list;
		}

		private void AddChildren(XmlElement parent, PreferenceGroup group)
		{
			foreach (XmlElement element in parent.ChildNodes.OfType<XmlElement>())
			{
				string kind = element.LocalName.Substring(element.LocalName.LastIndexOf('.') + 1);
				Preference preference;
				switch (kind)
				{
					case "PreferenceCategory":
						preference = new PreferenceCategory(Activity);
						break;
					case "PreferenceScreen":
						preference = new PreferenceScreen(Activity);
						break;
					case "ListPreference":
						preference = new ListPreference(Activity) { Entries = Array(element, "entries"), EntryValues = Array(element, "entryValues") };
						break;
					case "CheckBoxPreference":
						preference = new CheckBoxPreference(Activity);
						break;
					case "SwitchPreference":
						preference = new SwitchPreference(Activity);
						break;
					case "EditTextPreference":
						preference = new EditTextPreference(Activity) { Password = (Attribute(element, "inputType") ?? "").Contains("Password") || Attribute(element, "password") == "true" };
						break;
					// Any other element, a custom Preference class named in full among them,
					// becomes a plain Preference that does nothing on a tap; Android's inflater
					// builds the class the element names.
					default:
						preference = new Preference(Activity);
						break;
				}
				preference.Key = Attribute(element, "key");
				preference.Title = Text(element, "title");
				preference.Summary = Text(element, "summary");
				// android:defaultValue only answers a read here and is never written to the shared
				// preferences, unlike Android, which stores it when the preference is attached; a
				// direct read of the key elsewhere gets nothing until the user sets a value.
				preference.DefaultValue = Text(element, "defaultValue");
				preference.Enabled = Attribute(element, "enabled") != "false";
				group.AddPreference(preference);
				if (preference is PreferenceGroup inner)
				{
					AddChildren(element, inner);
				}
			}
		}

		private static string Attribute(XmlElement element, string name)
		{
			return element.HasAttribute(name, LayoutInflater.AndroidNamespace) ? element.GetAttribute(name, LayoutInflater.AndroidNamespace) : null;
		}

		// A text, or the string resource it names
		private string Text(XmlElement element, string name)
		{
			string value = Attribute(element, name);
			return value != null && value.StartsWith("@string/") ? Resources.GetString(ResourceIdManager.GetId("string", value.Substring(8))) : value;
		}

		private string[] Array(XmlElement element, string name)
		{
			string value = Attribute(element, name);
			return value != null && value.StartsWith("@array/") ? Resources.GetStringArray(value.Substring(7)) : new string[0];
		}

		// One row a preference: its title and, below, its value or summary
		private sealed class PreferenceAdapter : BaseAdapter
		{
			private readonly PreferenceFragment m_fragment;

			public PreferenceAdapter(PreferenceFragment fragment)
			{
				m_fragment = fragment;
			}

			public List<Preference> Preferences
			{
				get { return m_fragment.PreferenceScreen?.All().ToList() ?? new List<Preference>(); }
			}

			public override int Count => Preferences.Count;
			public override Java.Lang.Object GetItem(int position) => Preferences[position];
			public override long GetItemId(int position) => position;
			/// <summary>
			/// Groups, nested PreferenceScreens included, are rows that cannot be tapped, with
			/// their preferences listed flat below them; on Android a tap on a nested
			/// PreferenceScreen opens it as a screen of its own.
			/// </summary>
			public override bool IsEnabled(int position) => !(Preferences[position] is PreferenceGroup);

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				Preference preference = Preferences[position];
				var row = new LinearLayout(parent.Context) { Orientation = Orientation.Vertical, Enabled = preference.Enabled };
				row.AddView(new TextView(parent.Context) { Id = Android.Resource.Id.Title, Text = preference.Title ?? "" });
				string shown = preference.ShownValue;
				if (!string.IsNullOrEmpty(shown))
				{
					row.AddView(new TextView(parent.Context) { Id = Android.Resource.Id.Summary, Text = shown });
				}
				return row;
			}
		}
	}
}
