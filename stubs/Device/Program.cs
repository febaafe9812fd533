// Stands in for the phone: it plays the host's part and no more. It makes the phone's storage
// folders ($HOME/Documents and $HOME/Pictures), registers the Java bindings' types, starts the
// activity marked MainLauncher = true through the Android stand-in's activity host on its UI
// thread, then reads a person's commands from standard input, one a line (so a run can be
// scripted; the end of the input ends it). After each command it lets the UI thread settle and
// prints the screen as text. "help" lists the commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;

namespace Device
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string home = Environment.GetEnvironmentVariable("HOME") ?? Environment.CurrentDirectory;
			Directory.CreateDirectory(Path.Combine(home, "Documents"));
			Directory.CreateDirectory(Path.Combine(home, "Pictures"));
			List<Assembly> parts = LoadParts();
			foreach (Assembly part in parts)
			{
				part.GetType("Java.Interop.__TypeRegistrations")?.GetMethod("RegisterPackages", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(null, null);
			}
			Type launcher = parts.SelectMany(Types).FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			if (launcher == null)
			{
				Console.Error.WriteLine("No activity is marked MainLauncher = true.");
				return 1;
			}
			Context application = new Application();
			var screen = new Screen();
			var commands = new Commands(screen);
			Instrumentation.Instance.StartActivitySync(new Intent(application, launcher));
			Console.Out.Write(screen.Render());
			bool echo = Console.IsInputRedirected;
			string line;
			while (Prompt(echo) && (line = Console.In.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				if (echo)
				{
					Console.Out.WriteLine("> " + line);
				}
				if (line == "quit" || line == "exit")
				{
					break;
				}
				string message = commands.Run(line);
				if (message != null)
				{
					Console.Out.WriteLine(message);
				}
				if (commands.ShowsScreen(line))
				{
					Console.Out.Write(screen.Render());
				}
			}
			return 0;
		}

		// A prompt for a person typing; a script's commands are echoed instead
		private static bool Prompt(bool scripted)
		{
			if (!scripted)
			{
				Console.Out.Write("> ");
			}
			return true;
		}

		// The app's parts beside this program (every assembly that uses Mono.Android), loaded
		private static List<Assembly> LoadParts()
		{
			var loaded = new Dictionary<string, Assembly>();
			var queue = new Queue<Assembly>(new[] { Assembly.GetEntryAssembly() });
			foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
			{
				try
				{
					AssemblyName name = AssemblyName.GetAssemblyName(file);
					Assembly assembly = Assembly.Load(name);
					if (assembly.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android"))
					{
						queue.Enqueue(assembly);
					}
				}
				catch (Exception)
				{
				}
			}
			while (queue.Count > 0)
			{
				Assembly assembly = queue.Dequeue();
				if (!loaded.TryAdd(assembly.GetName().Name, assembly))
				{
					continue;
				}
				foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
				{
					if (!loaded.ContainsKey(reference.Name) && !reference.Name.StartsWith("System") && !reference.Name.StartsWith("Microsoft") && reference.Name != "netstandard" && reference.Name != "mscorlib")
					{
						try
						{
							queue.Enqueue(Assembly.Load(reference));
						}
						catch (Exception)
						{
						}
					}
				}
			}
			return loaded.Values.ToList();
		}

		private static IEnumerable<Type> Types(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null);
			}
		}
	}
}
