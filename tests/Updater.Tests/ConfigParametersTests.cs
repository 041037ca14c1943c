/*
 * Round-trips config.txt through ConfigParameters: it saves edited values, reads them back through
 * a second instance, and checks that a missing file yields defaults.
 */
using System.IO;
using System.Text;
using Xunit;

namespace Updater.Tests
{
	/// <summary>
	/// config.txt written and read through ConfigParameters, over the kernel32 stand-in.
	/// </summary>
	public class ConfigParametersTests
	{
		[Fact]
		public void SavedSettingsLoadBackFromTheTemplateOfTheirLanguage()
		{
			// The test runs inside a fresh temp folder as the current directory, which finally
			// restores before deleting the folder.
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			string current = Directory.GetCurrentDirectory();
			Directory.CreateDirectory(folder);
			Directory.SetCurrentDirectory(folder);
			try
			{
				ConfigParameters saved = new ConfigParameters(Path.Combine(folder, "config.txt"), "Config");
				saved.resetParameters();
				saved.setParameter("Language", 1);
				saved.setParameter("EnableBGM", false);
				saved.setParameter("BGMVolume", 40);
				saved.setParameter("ScoreName", "プレイヤー, longer than sixteen");
				saved.saveParameters();
				// The file is read as Shift_JIS so the Japanese score name and the header compare
				// correctly.
				string text = File.ReadAllText("config.txt", Encoding.GetEncoding("Shift_JIS"));
				Assert.StartsWith("; Game settings", text);
				Assert.DoesNotContain("%{", text);
				// A false boolean is written as off.
				Assert.Contains("EnableBGM = off", text);

				ConfigParameters loaded = new ConfigParameters(Path.Combine(folder, "config.txt"), "Config");
				loaded.loadParameters();
				foreach (string key in new[] { "Language", "EnableBGM", "BGMVolume", "ScoreName", "WndMode" })
				{
					// Values are compared with saved's getParameter, not the literals, so any
					// change setParameter made to the long name still matches. WndMode checks an
					// unset default.
					Assert.Equal(saved.getParameter(key), loaded.getParameter(key));
				}
			}
			finally
			{
				Directory.SetCurrentDirectory(current);
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void AMissingFileGivesTheDefaults()
		{
			// The random path is never created, so loading finds no file.
			ConfigParameters config = new ConfigParameters(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), "Config");
			config.loadParameters();
			foreach (string key in new[] { "WndMode", "FPS", "ScoreName" })
			{
				Assert.Equal(config.getDefault(key), config.getParameter(key));
			}
		}
	}
}
