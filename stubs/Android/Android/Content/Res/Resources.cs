// Stand-in for Android.Content.Res.Resources of Mono.Android: reads the values XML files that each
// part ships under Resources/<part>/values/ beside the program, merged by name as aapt does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Android.Runtime;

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
	}
}
