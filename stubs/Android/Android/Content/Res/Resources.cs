// Stand-in for Android.Content.Res.Resources, Resources.Theme and TypedArray of Mono.Android:
// reads the values XML files that each part ships under Resources/<part>/values/ beside the
// program (strings, string arrays, colours, styles), merged by name as aapt does, and finds the
// other resource files (layout/, anim/, drawable/, menu/, xml/) there by name. A theme is a style
// whose items, with its parents', give the values of attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
	public class Resources
	{
		private static Values s_values;

		public string GetString(int id)
		{
			string name = ResourceIdManager.GetName("string", id);
			if (name == null || !AllValues.Strings.TryGetValue(name, out string value))
			{
				throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
			}
			return value;
		}

		// Java's format: %s and %d, numbered as %1$s, and %% for a percent sign
		public string GetString(int id, params Java.Lang.Object[] formatArgs)
		{
			return Format(GetString(id), formatArgs.Select(Java.Lang.Object.Unwrap).ToArray());
		}

		public string GetString(int id, params object[] formatArgs)
		{
			return Format(GetString(id), formatArgs);
		}

		internal static string Format(string format, object[] args)
		{
			int next = 0;
			return Regex.Replace(format, @"%(?:(\d+)\$)?([-#+ 0,(]*\d*(?:\.\d+)?)([sdfx%])", m =>
			{
				if (m.Groups[3].Value == "%")
				{
					return "%";
				}
				int index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++;
				object arg = index < args.Length ? args[index] : null;
				return m.Groups[3].Value == "x" && arg is IFormattable f ? f.ToString("x", CultureInfo.InvariantCulture) : Convert.ToString(arg, CultureInfo.InvariantCulture);
			});
		}

		public string[] GetStringArray(int id)
		{
			string name = ResourceIdManager.GetName("array", id);
			if (name == null || !AllValues.Arrays.TryGetValue(name, out string[] items))
			{
				throw new NotFoundException("Array resource ID #0x" + id.ToString("x"));
			}
			return items;
		}

		// By name, for a part whose designer numbers no arrays
		internal string[] GetStringArray(string name)
		{
			return AllValues.Arrays.TryGetValue(name, out string[] items) ? items : throw new NotFoundException("Array resource " + name);
		}

		public Color GetColor(int id)
		{
			string name = ResourceIdManager.GetName("color", id);
			if (name == null || !AllValues.Colors.TryGetValue(name, out string value))
			{
				throw new NotFoundException("Color resource ID #0x" + id.ToString("x"));
			}
			return ParseColorValue(value) ?? throw new NotFoundException("Color resource ID #0x" + id.ToString("x"));
		}

		public Color GetColor(int id, Theme theme)
		{
			return GetColor(id);
		}

		public Theme NewTheme()
		{
			return new Theme(0);
		}

		// "#RGB", "#RRGGBB", "#AARRGGBB" or "@color/name"; null for anything else
		internal static Color? ParseColorValue(string value)
		{
			value = value?.Trim();
			if (value == null)
			{
				return null;
			}
			if (value.StartsWith("@color/") || value.StartsWith("@android:color/"))
			{
				string name = value.Substring(value.IndexOf('/') + 1);
				return AllValues.Colors.TryGetValue(name, out string named) ? ParseColorValue(named) : name == "white" ? Color.White : name == "black" ? Color.Black : name == "transparent" ? Color.Transparent : (Color?)null;
			}
			if (value.Length == 4 && value[0] == '#')
			{
				value = "#" + value[1] + value[1] + value[2] + value[2] + value[3] + value[3];
			}
			try
			{
				return value.StartsWith("#") ? Color.ParseColor(value) : (Color?)null;
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		public int GetIdentifier(string name, string defType, string defPackage)
		{
			return ResourceIdManager.GetId(defType, name);
		}

		// The name of a resource of any kind, as "tvPropertyName" for @+id/tvPropertyName
		public string GetResourceEntryName(int resid)
		{
			foreach (string kind in new[] { "id", "string", "layout", "drawable", "menu", "color", "style", "xml", "anim", "array", "attribute" })
			{
				string name = ResourceIdManager.GetName(kind, resid);
				if (name != null)
				{
					return name;
				}
			}
			throw new NotFoundException("Unable to find resource ID #0x" + resid.ToString("x"));
		}

		public DisplayMetrics DisplayMetrics
		{
			get
			{
				var metrics = new DisplayMetrics();
				Android.Views.Display.Screen.GetMetrics(metrics);
				return metrics;
			}
		}

		// The file of a resource of one kind ("layout", "anim", "drawable") by id, from any part,
		// in a folder of that kind with or without qualifiers (drawable-hdpi)
		internal static string FindFile(string kind, int id)
		{
			string name = ResourceIdManager.GetName(kind, id);
			string root = Path.Combine(AppContext.BaseDirectory, "Resources");
			string file = name == null || !Directory.Exists(root) ? null : Directory.GetDirectories(root)
				.SelectMany(part => Directory.GetDirectories(part, kind + "*"))
				.Where(folder => Path.GetFileName(folder) == kind || Path.GetFileName(folder).StartsWith(kind + "-"))
				.SelectMany(folder => Directory.GetFiles(folder, name + ".*"))
				.FirstOrDefault();
			if (file == null)
			{
				throw new NotFoundException("Resource ID #0x" + id.ToString("x") + (name == null ? "" : " (" + kind + "/" + name + ")"));
			}
			return file;
		}

		private static Values AllValues
		{
			get
			{
				if (s_values == null)
				{
					var values = new Values();
					string root = Path.Combine(AppContext.BaseDirectory, "Resources");
					foreach (string file in Directory.Exists(root) ? Directory.GetFiles(root, "*.xml", SearchOption.AllDirectories) : new string[0])
					{
						if (Path.GetFileName(Path.GetDirectoryName(file)) != "values")
						{
							continue;
						}
						var doc = new XmlDocument();
						doc.Load(file);
						foreach (XmlElement element in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
						{
							string name = element.GetAttribute("name");
							switch (element.LocalName)
							{
								case "string":
									values.Strings[name] = Unescape(element.InnerText);
									break;
								case "color":
									values.Colors[name] = element.InnerText.Trim();
									break;
								case "string-array":
								case "array":
									values.Arrays[name] = element.ChildNodes.OfType<XmlElement>().Select(item => Unescape(item.InnerText)).ToArray();
									break;
								case "style":
									values.Styles[name] = element;
									break;
							}
						}
					}
					// An array item may name a string
					foreach (string[] items in values.Arrays.Values)
					{
						for (int i = 0; i < items.Length; i++)
						{
							if (items[i].StartsWith("@string/") && values.Strings.TryGetValue(items[i].Substring(8), out string text))
							{
								items[i] = text;
							}
						}
					}
					s_values = values;
				}
				return s_values;
			}
		}

		private sealed class Values
		{
			public readonly Dictionary<string, string> Strings = new Dictionary<string, string>();
			public readonly Dictionary<string, string> Colors = new Dictionary<string, string>();
			public readonly Dictionary<string, string[]> Arrays = new Dictionary<string, string[]>();
			public readonly Dictionary<string, XmlElement> Styles = new Dictionary<string, XmlElement>();
		}

		// The escapes that aapt resolves in a string resource
		private static string Unescape(string text)
		{
			text = text.Trim();
			if (text.Length > 1 && text[0] == '"' && text[text.Length - 1] == '"')
			{
				text = text.Substring(1, text.Length - 2);
			}
			return text.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n").Replace("\\t", "\t");
		}

		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message)
			{
			}
		}

		// A style applied to a context: the values it gives attributes
		public sealed class Theme : Java.Lang.Object
		{
			private readonly int m_style;

			internal Theme(int style)
			{
				m_style = style;
			}

			// A colour attribute's value as ARGB in outValue.Data; false when the theme sets none
			public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
			{
				string attribute = ResourceIdManager.GetName("attribute", resid);
				string style = ResourceIdManager.GetName("style", m_style);
				for (int depth = 0; attribute != null && style != null && depth < 20; depth++)
				{
					XmlElement element = AllValues.Styles.Keys.Where(name => name.Replace('.', '_') == style).Select(name => AllValues.Styles[name]).FirstOrDefault();
					if (element == null)
					{
						return false;
					}
					foreach (XmlElement item in element.ChildNodes.OfType<XmlElement>())
					{
						string name = item.GetAttribute("name");
						if (name == attribute || name.EndsWith(":" + attribute) || name.EndsWith("/" + attribute))
						{
							Color? colour = ParseColorValue(item.InnerText);
							int.TryParse(item.InnerText.Trim(), out int number);
							outValue.Data = colour?.ToArgb() ?? number;
							return true;
						}
					}
					string parent = element.GetAttribute("parent");
					string own = AllValues.Styles.First(kv => kv.Value == element).Key;
					parent = parent.Length > 0 ? parent.Substring(parent.IndexOf('/') + 1) : own.Contains('.') ? own.Substring(0, own.LastIndexOf('.')) : null;
					style = parent?.Replace('.', '_');
				}
				return false;
			}
		}
	}

	// The attribute values that Context.ObtainStyledAttributes found, in the order asked
	public class TypedArray : Java.Lang.Object
	{
		private string[] m_values;

		internal TypedArray(string[] values)
		{
			m_values = values;
		}

		public int GetInt(int index, int defValue)
		{
			return int.TryParse(m_values[index], out int value) ? value : defValue;
		}

		public void Recycle()
		{
			m_values = null;
		}
	}
}
