// Stand-in for Android.Runtime.ResourceIdManager of Mono.Android. As on the device, the ids that a
// library's Resource class holds are rewritten at run time to the application's ids, matched by
// kind and name. The application's Resource class is the one named by an assembly's
// ResourceDesignerAttribute with IsApplication set; until it exists, each library keeps its own ids.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		[ThreadStatic]
		private static bool t_updating;
		private static readonly HashSet<Type> s_updated = new HashSet<Type>();
		private static List<Type> s_designers;
		private static int s_assemblyCount;

		public static void UpdateIdValues()
		{
			Type app = ApplicationResource();
			if (t_updating || app == null)
			{
				return;
			}
			t_updating = true;
			try
			{
				// A library loaded later is rewritten when its Resource class is first used
				foreach (Type kind in DesignerClasses().Where(t => t != app).SelectMany(t => t.GetNestedTypes()))
				{
					Type appKind = app.GetNestedType(kind.Name);
					if (!s_updated.Add(kind) || appKind == null)
					{
						continue;
					}
					foreach (FieldInfo field in kind.GetFields(BindingFlags.Public | BindingFlags.Static))
					{
						FieldInfo appField = appKind.GetField(field.Name);
						if (field.FieldType == typeof(int) && !field.IsLiteral && !field.IsInitOnly && appField != null)
						{
							field.SetValue(null, appField.GetValue(null));
						}
					}
				}
			}
			finally
			{
				t_updating = false;
			}
		}

		// The id of a resource of one kind ("string", "layout", "id", ...) by name; 0 when none
		internal static int GetId(string kind, string name)
		{
			foreach (Type kindClass in KindClasses(kind))
			{
				FieldInfo field = kindClass.GetField(name, BindingFlags.Public | BindingFlags.Static);
				if (field != null && field.FieldType == typeof(int))
				{
					return (int)field.GetValue(null);
				}
			}
			return 0;
		}

		// The name of a resource of one kind by id; null when none
		internal static string GetName(string kind, int id)
		{
			foreach (Type kindClass in KindClasses(kind))
			{
				foreach (FieldInfo field in kindClass.GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					if (field.FieldType == typeof(int) && (int)field.GetValue(null) == id)
					{
						return field.Name;
					}
				}
			}
			return null;
		}

		// The nested classes that hold one kind, the application's first
		private static IEnumerable<Type> KindClasses(string kind)
		{
			string name = kind == "anim" ? "Animation" : kind == "dimen" ? "Dimension" : kind;
			Type app = ApplicationResource();
			IEnumerable<Type> designers = app == null ? DesignerClasses() : new[] { app }.Concat(DesignerClasses().Where(t => t != app));
			foreach (Type designer in designers)
			{
				Type kindClass = designer.GetNestedTypes().FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
				if (kindClass != null)
				{
					yield return kindClass;
				}
			}
		}

		private static Type ApplicationResource()
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				var designer = assembly.GetCustomAttribute<ResourceDesignerAttribute>();
				if (designer != null && designer.IsApplication)
				{
					return assembly.GetType(designer.FullName);
				}
			}
			return null;
		}

		// Found again whenever another assembly has loaded
		private static List<Type> DesignerClasses()
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			if (s_designers == null || s_assemblyCount != assemblies.Length)
			{
				var designers = new List<Type>();
				foreach (Assembly assembly in assemblies.Where(a => !a.IsDynamic))
				{
					try
					{
						designers.AddRange(assembly.GetExportedTypes().Where(t => t.Name == "Resource" && !t.IsNested && t.GetNestedTypes().Length > 0));
					}
					catch (Exception)
					{
					}
				}
				s_designers = designers;
				s_assemblyCount = assemblies.Length;
			}
			return s_designers;
		}
	}

	[AttributeUsage(AttributeTargets.Assembly)]
	public class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string fullName)
		{
			FullName = fullName;
		}

		public string FullName { get; }

		public bool IsApplication { get; set; }
	}
}
