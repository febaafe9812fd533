// Stand-in for Android.Content.Res.Resources and TypedArray of Mono.Android: reads the values XML
// files that each part ships under Resources/<part>/values/ beside the program, merged by name as
// aapt does, and finds the other resource files (layout/, anim/, drawable/) there by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
	public class Resources
	{
		private static Dictionary<string, string> s_strings;

		public string GetString(int id)
		{
			string name = ResourceIdManager.GetName("string", id);
			if (name == null || !Strings.TryGetValue(name, out string value))
			{
				throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
			}
			return value;
		}

		public int GetIdentifier(string name, string defType, string defPackage)
		{
			return ResourceIdManager.GetId(defType, name);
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

		private static Dictionary<string, string> Strings
		{
			get
			{
				if (s_strings == null)
				{
					var strings = new Dictionary<string, string>();
					string root = Path.Combine(AppContext.BaseDirectory, "Resources");
					if (Directory.Exists(root))
					{
						foreach (string file in Directory.GetFiles(root, "*.xml", SearchOption.AllDirectories))
						{
							if (Path.GetFileName(Path.GetDirectoryName(file)) != "values")
							{
								continue;
							}
							var doc = new XmlDocument();
							doc.Load(file);
							foreach (XmlElement element in doc.GetElementsByTagName("string"))
							{
								strings[element.GetAttribute("name")] = Unescape(element.InnerText);
							}
						}
					}
					s_strings = strings;
				}
				return s_strings;
			}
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

		public sealed class Theme
		{
			private Theme()
			{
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
