/*
 * Invokes the binding assembly's generated package registration by reflection, as the app does at
 * start. It then checks that Java class names map to their managed binding types, including a
 * nested class written with '$', and that an unbound name gives null.
 */
using System.Reflection;
using Java.Interop;
using Xunit;

namespace Tests
{
	public class JavaInteropTests
	{
		[Fact]
		public void RegisteredJavaClassesFindTheirBindingTypes()
		{
			// As the app registers the binding's packages at start
			Assembly binding = Assembly.Load("JavaInterop");
			binding.GetType("Java.Interop.__TypeRegistrations").GetMethod("RegisterPackages", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);

			Assert.Equal(typeof(GetKeepSafe.ReLinkerLib.ReLinker), TypeManager.GetJavaToManagedType("com/getkeepsafe/relinker/ReLinker"));
			Assert.Equal(typeof(GetKeepSafe.ReLinkerLib.Elfs.ElfHeader), TypeManager.GetJavaToManagedType("com/getkeepsafe/relinker/elf/Elf$Header"));
			Assert.Null(TypeManager.GetJavaToManagedType("com/getkeepsafe/relinker/Unknown"));
		}
	}
}
