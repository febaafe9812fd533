// Stand-in for Java.Interop.TypeManager of Mono.Android: the table that maps Java class names to
// the managed types that bind them, filled by each binding's __TypeRegistrations.
using System;
using System.Collections.Generic;

namespace Java.Interop
{
	public static class TypeManager
	{
		private static readonly Dictionary<string, Converter<string, Type>> s_packageLookups = new Dictionary<string, Converter<string, Type>>();

		public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
		{
			lock (s_packageLookups)
			{
				for (int i = 0; i < packages.Length; i++)
				{
					s_packageLookups[packages[i]] = lookups[i];
				}
			}
		}

		// Each mapping reads "javaName:ManagedName"; null when the class is not in the table
		public static string LookupTypeMapping(string[] mappings, string javaType)
		{
			string prefix = javaType + ":";
			foreach (string mapping in mappings)
			{
				if (mapping.StartsWith(prefix, StringComparison.Ordinal))
				{
					return mapping.Substring(prefix.Length);
				}
			}
			return null;
		}

		// The managed type bound to a Java class such as "com/example/Widget", through the lookup
		// registered for its package; null when no binding knows it
		public static Type GetJavaToManagedType(string className)
		{
			int slash = className.LastIndexOf('/');
			Converter<string, Type> lookup;
			lock (s_packageLookups)
			{
				if (slash < 0 || !s_packageLookups.TryGetValue(className.Substring(0, slash), out lookup))
				{
					return null;
				}
			}
			return lookup(className);
		}
	}
}
