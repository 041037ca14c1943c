using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Updater
{
	/// <summary>
	/// Updater.exe GAME_EXE [/config]. /config means the updater was opened from the game's
	/// settings. Shows the updater window in the game's folder, then starts the game if the window
	/// asked for it.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// Set by the window: start the game once it has closed.
		/// </summary>
		public static bool runRefRain = false;

		[STAThread]
		private static void Main(string[] args)
		{
			string exePath = Path.GetFullPath(args[0]);
			bool fromConfig = args.Length > 1 && args[1] == "/config";
			Directory.SetCurrentDirectory(Path.GetDirectoryName(exePath));
			ConfigParameters config = new ConfigParameters(Path.GetFullPath("config.txt"), "Config");
			config.loadParameters();
			CultureInfo culture = new CultureInfo((int)config.getParameter("Language") == 1 ? "en-US" : "ja-JP");
			Thread.CurrentThread.CurrentCulture = culture;
			Thread.CurrentThread.CurrentUICulture = culture;
			Application.EnableVisualStyles();
			Application.Run(new FrmUpdater(exePath, fromConfig));
			if (runRefRain)
			{
				Process.Start(exePath);
			}
		}
	}
}
