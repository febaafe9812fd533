using System;
using System.IO;
using System.Threading.Tasks;
using CalbeRel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	// A fresh phone for each test: its own home folder with Documents/ and Pictures/, the parts
	// given the application context as the app gives it, and a new local database
	public static class Phone
	{
		public static async Task<string> StartAsync()
		{
			string home = Path.Combine(Path.GetTempPath(), "dorvemex-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(home, "Documents"));
			Directory.CreateDirectory(Path.Combine(home, "Pictures"));
			Environment.SetEnvironmentVariable("HOME", home);
			var context = new Android.App.Application();
			DatabaseUtility.AndroidContext.Instance.SetContext(context);
			CalbeRel.AndroidContext.Instance.SetContext(context);
			await DatabaseInterface.InitialiseDatabaseAsync();
			return home;
		}
	}
}
