using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
	// replacement runs in-process for the whole run, and the app is pointed at it by SYMETRO_ROOT;
	// its store is seeded afresh for each test, so one test's uploads never reach another.
	public static class Phone
	{
		public static Portal.PortalServer Portal;

		static Phone()
		{
			Portal = new Portal.PortalServer(global::Portal.PortalServer.FreePort());
			Environment.SetEnvironmentVariable("SYMETRO_ROOT", Portal.Root);
		}

		public static async Task<string> StartAsync()
		{
			// The last phone's app is closed, and what its pages still have in flight ends before its
			// database is replaced: the pool runs no more than the test host's own few items a while
			var host = Android.App.Instrumentation.Instance;
			host.RunOnMainSync(() => host.Activities.ToList().ForEach(a => a.Finish()));
			host.WaitForIdleSync();
			long lDone = ThreadPool.CompletedWorkItemCount;
			for (int i = 0, iQuiet = 0; i < 50 && iQuiet < 3; i++)
			{
				Thread.Sleep(200);
				iQuiet = ThreadPool.CompletedWorkItemCount - lDone <= 3 && ThreadPool.PendingWorkItemCount == 0 ? iQuiet + 1 : 0;
				lDone = ThreadPool.CompletedWorkItemCount;
			}
			// What crashed in the last phone's app is not this phone's
			Android.App.Instrumentation.Crashes.Clear();
			Portal.Reset();
			string home = HomeFolder = Path.Combine(Path.GetTempPath(), "dorvemex-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(home, "Documents"));
			Directory.CreateDirectory(Path.Combine(home, "Pictures"));
			Environment.SetEnvironmentVariable("HOME", home);
			// As the app's first start sets up its parts
			Context = new Android.App.Application();
			DorveMexController.Controllers.CreateControllers(Context);
			DatabaseUtility.AndroidContext.Instance.SetContext(Context);
			DorveMexController.AndroidContext.Instance.SetContext(Context);
			CalbeRel.AndroidContext.Instance.SetContext(Context);
			await DorveMexController.Controllers.UserAccountController.InitialiseDatabase();
			return home;
		}

		public static Android.Content.Context Context { get; private set; }

		public static string HomeFolder { get; private set; }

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

	// Collects what a download, upload or login reports, and waits for its end
	public class Reports
	{
		public readonly List<(int Code, object Data)> All = new List<(int, object)>();
		private readonly TaskCompletionSource<int> m_end = new TaskCompletionSource<int>();

		public void Return(int iCode, object oData)
		{
			lock (All)
			{
				All.Add((iCode, oData));
			}
			if (iCode != (int)SymetroServerInterface.eOperation.VERBOSE)
			{
				m_end.TrySetResult(iCode);
			}
		}

		public Task<int> End
		{
			get { return m_end.Task.WaitAsync(TimeSpan.FromSeconds(60)); }
		}

		public bool Said(string sText)
		{
			lock (All)
			{
				return All.Exists(r => (r.Data as string)?.Contains(sText) == true);
			}
		}
	}
}
