// Stand-in for Android.Content.ISharedPreferences and ISharedPreferencesEditor of Mono.Android:
// named sets of preferences, each kept as the phone keeps it, in an XML file
// <map><string name="key">value</string><boolean name="key" value="true" />...</map>, here
// $HOME/.dorvemex-prefs/<name>.xml. A getter throws Java.Lang.ClassCastException for a key held
// with another type, as Android does. Commit writes at once; Apply too (its later write is a
// device detail).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Android.Content
{
	public interface ISharedPreferences
	{
		IDictionary<string, object> All { get; }

		bool Contains(string key);

		string GetString(string key, string defValue);

		bool GetBoolean(string key, bool defValue);

		int GetInt(string key, int defValue);

		long GetLong(string key, long defValue);

		float GetFloat(string key, float defValue);

		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);

		ISharedPreferencesEditor PutBoolean(string key, bool value);

		ISharedPreferencesEditor PutInt(string key, int value);

		ISharedPreferencesEditor PutLong(string key, long value);

		ISharedPreferencesEditor PutFloat(string key, float value);

		ISharedPreferencesEditor Remove(string key);

		ISharedPreferencesEditor Clear();

		bool Commit();

		void Apply();
	}

	internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		private static readonly ConcurrentDictionary<string, SharedPreferences> s_files = new ConcurrentDictionary<string, SharedPreferences>();

		private readonly string m_file;
		private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

		private SharedPreferences(string file)
		{
			m_file = file;
			if (File.Exists(file))
			{
				var document = new XmlDocument();
				document.Load(file);
				foreach (XmlNode node in document.DocumentElement.ChildNodes)
				{
					if (node is XmlElement element)
					{
						string value = element.HasAttribute("value") ? element.GetAttribute("value") : element.InnerText;
						// An element of a kind not listed here, such as the set of strings Android
						// writes as a set element, is read as one string of its inner text, where
						// Android would give back a set.
						m_values[element.GetAttribute("name")] = element.LocalName switch
						{
							"boolean" => value == "true",
							"int" => int.Parse(value, CultureInfo.InvariantCulture),
							"long" => long.Parse(value, CultureInfo.InvariantCulture),
							"float" => float.Parse(value, CultureInfo.InvariantCulture),
							_ => value
						};
					}
				}
			}
		}

		// The set of that name in the current home folder
		internal static SharedPreferences Get(string name)
		{
			string home = System.Environment.GetEnvironmentVariable("HOME") ?? "/";
			return s_files.GetOrAdd(Path.Combine(home, ".dorvemex-prefs", name + ".xml"), file => new SharedPreferences(file));
		}

		public IDictionary<string, object> All
		{
			get
			{
				lock (m_values)
				{
					return new Dictionary<string, object>(m_values);
				}
			}
		}

		public bool Contains(string key)
		{
			lock (m_values)
			{
				return m_values.ContainsKey(key);
			}
		}

		private T Get<T>(string key, T defValue)
		{
			lock (m_values)
			{
				if (!m_values.TryGetValue(key, out object value))
				{
					return defValue;
				}
				if (value is T t)
				{
					return t;
				}
				throw new Java.Lang.ClassCastException(value.GetType().Name + " cannot be cast to " + typeof(T).Name);
			}
		}

		public string GetString(string key, string defValue) => Get(key, defValue);
		public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
		public int GetInt(string key, int defValue) => Get(key, defValue);
		public long GetLong(string key, long defValue) => Get(key, defValue);
		public float GetFloat(string key, float defValue) => Get(key, defValue);

		public ISharedPreferencesEditor Edit()
		{
			return new Editor(this);
		}

		private void Write(Dictionary<string, object> changes, bool clear)
		{
			lock (m_values)
			{
				if (clear)
				{
					m_values.Clear();
				}
				foreach (KeyValuePair<string, object> change in changes)
				{
					if (change.Value == null)
					{
						m_values.Remove(change.Key);
					}
					else
					{
						m_values[change.Key] = change.Value;
					}
				}
				var document = new XmlDocument();
				XmlElement map = document.CreateElement("map");
				document.AppendChild(map);
				foreach (KeyValuePair<string, object> value in m_values)
				{
					string kind = value.Value is bool ? "boolean" : value.Value is int ? "int" : value.Value is long ? "long" : value.Value is float ? "float" : "string";
					XmlElement element = document.CreateElement(kind);
					element.SetAttribute("name", value.Key);
					string text = Convert.ToString(value.Value, CultureInfo.InvariantCulture);
					if (kind == "string")
					{
						element.InnerText = text;
					}
					else
					{
						element.SetAttribute("value", kind == "boolean" ? text.ToLowerInvariant() : text);
					}
					map.AppendChild(element);
				}
				Directory.CreateDirectory(Path.GetDirectoryName(m_file));
				document.Save(m_file);
			}
		}

		private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			private readonly SharedPreferences m_preferences;
			private readonly Dictionary<string, object> m_changes = new Dictionary<string, object>();
			private bool m_clear;

			public Editor(SharedPreferences preferences)
			{
				m_preferences = preferences;
			}

			private ISharedPreferencesEditor Put(string key, object value)
			{
				m_changes[key] = value;
				return this;
			}

			public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
			public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
			public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
			public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
			public ISharedPreferencesEditor Remove(string key) => Put(key, null);

			public ISharedPreferencesEditor Clear()
			{
				m_clear = true;
				return this;
			}

			public bool Commit()
			{
				m_preferences.Write(m_changes, m_clear);
				m_changes.Clear();
				m_clear = false;
				// Always true here: a failed save throws from XmlDocument.Save instead, while
				// Android's commit returns false when it cannot write the file.
				return true;
			}

			public void Apply()
			{
				Commit();
			}
		}
	}
}
