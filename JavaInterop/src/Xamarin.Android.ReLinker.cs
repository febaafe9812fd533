/*
 * Tells the Java interop type manager how to turn Java class names from two ReLinker packages into
 * managed types. RegisterPackages hands over both package prefixes, each with its own lookup
 * delegate. When a class from one of those packages is needed, its delegate builds that package's
 * name table on first use. It then passes the table to Lookup, which finds the managed name and
 * resolves it by reflection.
 */
namespace Java.Interop {
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.BindingGenerator", "1.0.0.0")]
	internal class __TypeRegistrations {
		[global::System.Runtime.CompilerServices.CompilerGenerated]
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.BindingGenerator", "1.0.0.0")]
		public static void RegisterPackages ()
		{
			// The prefix array and the delegate array are matched by position, so a new package
			// needs its entry in both arrays at the same index.
			global::Java.Interop.TypeManager.RegisterPackages (
					new string[] {
						"com/getkeepsafe/relinker",
						"com/getkeepsafe/relinker/elf"
					}, new global::System.Converter<string, global::System.Type> [] {
						lookup_com_getkeepsafe_relinker_package,
						lookup_com_getkeepsafe_relinker_elf_package
					}
			);
		}

		[global::System.Runtime.CompilerServices.CompilerGenerated]
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.BindingGenerator", "1.0.0.0")]
		static global::System.Type Lookup (string[] mappings, string javaType)
		{
			// The tables hold "javaName:ManagedName" pairs. A null result means the class is not
			// listed, and null is returned without calling reflection.
			var rt = global::Java.Interop.TypeManager.LookupTypeMapping (mappings, javaType);
			if (rt == null)
				return null;
			// Type.GetType with a name that is not assembly-qualified searches only the calling
			// assembly and the core library. It returns null instead of throwing when nothing
			// matches.
			return global::System.Type.GetType (rt);
		}

		static string[] package_com_getkeepsafe_relinker_mappings;

		[global::System.Runtime.CompilerServices.CompilerGenerated]
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.BindingGenerator", "1.0.0.0")]
		static global::System.Type lookup_com_getkeepsafe_relinker_package (string klass)
		{
			// The table is built on the first lookup for this package, and later lookups reuse the
			// same array.
			if (package_com_getkeepsafe_relinker_mappings == null)
				package_com_getkeepsafe_relinker_mappings = new string[] {
					"com/getkeepsafe/relinker/ApkLibraryInstaller:GetKeepSafe.ReLinkerLib.ApkLibraryInstaller",
					"com/getkeepsafe/relinker/MissingLibraryException:GetKeepSafe.ReLinkerLib.MissingLibraryException",
					"com/getkeepsafe/relinker/ReLinker:GetKeepSafe.ReLinkerLib.ReLinker",
					"com/getkeepsafe/relinker/ReLinkerInstance:GetKeepSafe.ReLinkerLib.ReLinkerInstance",
				};
			return Lookup (package_com_getkeepsafe_relinker_mappings, klass);
		}

		static string[] package_com_getkeepsafe_relinker_elf_mappings;

		[global::System.Runtime.CompilerServices.CompilerGenerated]
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.BindingGenerator", "1.0.0.0")]
		static global::System.Type lookup_com_getkeepsafe_relinker_elf_package (string klass)
		{
			if (package_com_getkeepsafe_relinker_elf_mappings == null)
				package_com_getkeepsafe_relinker_elf_mappings = new string[] {
					"com/getkeepsafe/relinker/elf/Dynamic32Structure:GetKeepSafe.ReLinkerLib.Elfs.Dynamic32Structure",
					"com/getkeepsafe/relinker/elf/Dynamic64Structure:GetKeepSafe.ReLinkerLib.Elfs.Dynamic64Structure",
					"com/getkeepsafe/relinker/elf/Elf$DynamicStructure:GetKeepSafe.ReLinkerLib.Elfs.ElfDynamicStructure",
					"com/getkeepsafe/relinker/elf/Elf$Header:GetKeepSafe.ReLinkerLib.Elfs.ElfHeader",
					"com/getkeepsafe/relinker/elf/Elf$ProgramHeader:GetKeepSafe.ReLinkerLib.Elfs.ElfProgramHeader",
					"com/getkeepsafe/relinker/elf/Elf$SectionHeader:GetKeepSafe.ReLinkerLib.Elfs.ElfSectionHeader",
					"com/getkeepsafe/relinker/elf/Elf32Header:GetKeepSafe.ReLinkerLib.Elfs.Elf32Header",
					"com/getkeepsafe/relinker/elf/Elf64Header:GetKeepSafe.ReLinkerLib.Elfs.Elf64Header",
					"com/getkeepsafe/relinker/elf/ElfParser:GetKeepSafe.ReLinkerLib.Elfs.ElfParser",
					"com/getkeepsafe/relinker/elf/Program32Header:GetKeepSafe.ReLinkerLib.Elfs.Program32Header",
					"com/getkeepsafe/relinker/elf/Program64Header:GetKeepSafe.ReLinkerLib.Elfs.Program64Header",
					"com/getkeepsafe/relinker/elf/Section32Header:GetKeepSafe.ReLinkerLib.Elfs.Section32Header",
					"com/getkeepsafe/relinker/elf/Section64Header:GetKeepSafe.ReLinkerLib.Elfs.Section64Header",
				};
			// Resolution goes through the same Lookup helper, so a class missing from this table
			// also yields null.
			return Lookup (package_com_getkeepsafe_relinker_elf_mappings, klass);
		}
	}
}
