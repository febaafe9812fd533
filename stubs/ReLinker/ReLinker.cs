// Stand-in for the managed classes of the ReLinker binding (the GetKeepSafe.ReLinkerLib assembly),
// whose Java library can't be had here. __TypeRegistrations maps each Java class of ReLinker to one
// of them, and finds it in this assembly; nothing in the app calls their members, so they have none.
namespace GetKeepSafe.ReLinkerLib
{
	public class ApkLibraryInstaller : Java.Lang.Object
	{
	}

	public class MissingLibraryException : Java.Lang.Object
	{
	}

	public class ReLinker : Java.Lang.Object
	{
	}

	public class ReLinkerInstance : Java.Lang.Object
	{
	}
}

namespace GetKeepSafe.ReLinkerLib.Elfs
{
	public class Dynamic32Structure : Java.Lang.Object
	{
	}

	public class Dynamic64Structure : Java.Lang.Object
	{
	}

	public class ElfDynamicStructure : Java.Lang.Object
	{
	}

	public class ElfHeader : Java.Lang.Object
	{
	}

	public class ElfProgramHeader : Java.Lang.Object
	{
	}

	public class ElfSectionHeader : Java.Lang.Object
	{
	}

	public class Elf32Header : Java.Lang.Object
	{
	}

	public class Elf64Header : Java.Lang.Object
	{
	}

	public class ElfParser : Java.Lang.Object
	{
	}

	public class Program32Header : Java.Lang.Object
	{
	}

	public class Program64Header : Java.Lang.Object
	{
	}

	public class Section32Header : Java.Lang.Object
	{
	}

	public class Section64Header : Java.Lang.Object
	{
	}
}
