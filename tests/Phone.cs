using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CalbeRel;
using DatabaseUtility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	// A fresh phone for each test: its own home folder with Documents/ and Pictures/, the parts
	// given the application context as the app gives it, and a new local database. The portal's
	// replacement runs in-process for the whole run, and the app is pointed at it by SYMETRO_ROOT.
	public static class Phone
	{
		public static readonly Portal.PortalServer Portal;

		static Phone()
		{
			Portal = new Portal.PortalServer(global::Portal.PortalServer.FreePort());
			Environment.SetEnvironmentVariable("SYMETRO_ROOT", Portal.Root);
		}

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

		// Logs in as the login screen does, keeping the session, and stores the user
		public static async Task<User> LoginAsync(string username = "assessor", string password = "site-visit-1")
		{
			var communicator = new XmlHttpCommunicator(null, URLConsts.LOGIN, 1);
			communicator.PostParameters = "{\"Application\":{\"username\":\"" + username + "\",\"password\":\"" + password + "\"}}";
			var args = await communicator.StartAsync(new CancellationTokenSource(), "User");
			var user = (User)User.CreateRecord(args.XmlDocumentRead);
			DatabaseInterface.InsertRecord(user);
			return user;
		}
	}
}
