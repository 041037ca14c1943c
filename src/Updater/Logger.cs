using System;
using System.IO;

namespace Updater
{
	/// <summary>
	/// Appends time-stamped lines to Updater.log in the current directory, from either thread.
	/// </summary>
	internal static class Logger
	{
		private static readonly object syncObject = new object();

		public static void Info(string message)
		{
			lock (syncObject)
			{
				File.AppendAllText("Updater.log", string.Format("{0:yyyy/MM/dd HH:mm:ss} {1}{2}", DateTime.Now, message, Environment.NewLine));
			}
		}
	}
}
