/*
 * Each log line gets the time, a one-letter level and a fixed tag, so Info, Warning and Error
 * differ only in the letter.
 */
using System;

namespace DatabaseUtility
{
	// Writes the app's log lines to standard error
	public static class Logger
	{
		public static void Info(string sMessage)
		{
			Write("I", sMessage);
		}

		public static void Warning(string sMessage)
		{
			Write("W", sMessage);
		}

		public static void Warning(Exception e)
		{
			Write("W", e.ToString());
		}

		public static void Error(string sMessage)
		{
			Write("E", sMessage);
		}

		private static void Write(string sLevel, string sMessage)
		{
			// The time is local and has no date, e.g. "14:05:09 W/DorveMex: …".
			Console.Error.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + sLevel + "/DorveMex: " + sMessage);
		}
	}
}
