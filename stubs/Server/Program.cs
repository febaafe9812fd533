// Part of the stand-in for the maker's portal, which can't be had here: runs it as a program
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace Portal
{
	public static class Program
	{
		// Server PORT: serves http://127.0.0.1:PORT/ from the Data folder beside the program until
		// Ctrl+C or a stop signal. Standard input is not read, so it runs in the background too.
		public static int Main(string[] args)
		{
			int iPort;
			if (args.Length < 1 || !int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out iPort) || iPort < 1 || iPort > 65535)
			{
				Console.Error.WriteLine("Usage: Server PORT");
				return 2;
			}

			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				stop.Set();
			};
			// A stop signal (kill) also ends Main normally, so the server's file folder is removed
			using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
			{
				context.Cancel = true;
				stop.Set();
			}))
			using (PortalServer server = new PortalServer(iPort, PortalServer.DefaultDataFolder))
			{
				server.Log = Console.WriteLine;
				Console.WriteLine("Portal stand-in listening on " + server.Root);
				stop.WaitOne();
			}
			return 0;
		}
	}
}
