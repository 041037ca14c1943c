/*
 * Checks for an update and installs it on a worker thread. Run reads config.txt, fetches the first
 * line of the server's version.txt, and compares it with the local version.txt. It may ask the
 * player through the form, then streams update.zip to a temp file and unpacks it into the game
 * folder. Only after that does it record the new version. The UI thread reads Status while the
 * worker writes it. Stop and Open share syncObject, so a request created at any moment can still
 * be aborted.
 */
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Net;
using Updater.Properties;

namespace Updater
{
	/// <summary>
	/// Update worker. Run compares the server's version.txt with the one in the game's folder and,
	/// once the player agrees, downloads update.zip and unpacks it over that folder. It reports
	/// through the form; Stop, from the UI thread, ends it.
	/// </summary>
	public class UpdateThread
	{
		/// <summary>
		/// STATUS_CHECKING is the starting value; each other value is set once, where Run ends or
		/// starts the download.
		/// </summary>
		public enum UpdateStatus
		{
			STATUS_CHECKING,
			STATUS_NOT_MODIFIED,
			STATUS_CANCELED,
			STATUS_DOWNLOADING,
			STATUS_COMPLETED,
			STATUS_FAILED,
		}

		private readonly FrmUpdater form;
		private readonly string gameFolder;
		private readonly bool fromConfig;
		/// <summary>
		/// Both flags are volatile because one thread writes them and the other reads them without
		/// a lock: Status is read on the UI thread, and stopped is set by Stop.
		/// </summary>
		private volatile UpdateStatus status = UpdateStatus.STATUS_CHECKING;
		private volatile bool stopped = false;
		/// <summary>
		/// Holds the request currently in flight. It is only replaced under syncObject, so Stop
		/// aborts whichever request is current.
		/// </summary>
		private WebRequest request;
		private readonly object syncObject = new object();

		public UpdateThread(FrmUpdater form, string exePath, bool fromConfig)
		{
			this.form = form;
			// The game executable's folder holds config.txt and version.txt and is the root the
			// zip is unpacked into.
			this.gameFolder = Path.GetDirectoryName(Path.GetFullPath(exePath));
			this.fromConfig = fromConfig;
		}

		public UpdateStatus Status
		{
			get
			{
				return this.status;
			}
		}

		public void Run()
		{
			// The file names are appended directly, so UpdateUrl must end with a slash.
			string url = ConfigurationManager.AppSettings["UpdateUrl"];
			string versionPath = Path.Combine(this.gameFolder, "version.txt");
			string zipPath = null;
			try
			{
				ConfigParameters config = new ConfigParameters(Path.Combine(this.gameFolder, "config.txt"), "Config");
				config.loadParameters();
				// With auto update off, the check is skipped unless the player opened the updater
				// from the settings, and no message is shown.
				if (!(bool)config.getParameter("EnableAutoUpdate") && !this.fromConfig)
				{
					this.status = UpdateStatus.STATUS_NOT_MODIFIED;
					return;
				}
				this.form.UpdateStatus(Resources.Checking);
				string version;
				using (WebResponse response = this.Open(url + "version.txt"))
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				{
					version = reader.ReadLine().Trim();
				}
				// A missing local version.txt counts as out of date, so a fresh install always
				// downloads.
				if (File.Exists(versionPath) && File.ReadAllText(versionPath).Trim() == version)
				{
					this.status = UpdateStatus.STATUS_NOT_MODIFIED;
					this.form.UpdateStatus(Resources.UpToDate);
					this.form.UpdateButtonText(Resources.Close);
					return;
				}
				// This check stops a window closed during the version check from still raising the
				// question.
				if (this.stopped)
				{
					return;
				}
				// When confirmation is off, the && skips the dialog and the download starts at
				// once.
				if ((bool)config.getParameter("EnableUpdateConfirm") && !this.form.ShowConfirmDialog(version))
				{
					this.status = UpdateStatus.STATUS_CANCELED;
					this.form.UpdateStatus(Resources.UpdateCanceled);
					this.form.UpdateButtonText(Resources.Start);
					return;
				}
				this.status = UpdateStatus.STATUS_DOWNLOADING;
				this.form.UpdateStatus(Resources.Downloading);
				// The temp file is deleted in finally, whether the update succeeded, failed or was
				// stopped.
				zipPath = Path.GetTempFileName();
				using (WebResponse response = this.Open(url + "update.zip"))
				using (Stream input = response.GetResponseStream())
				using (FileStream output = File.Create(zipPath))
				{
					byte[] buffer = new byte[8192];
					long total = 0;
					int count;
					// stopped is tested before every read, and Stop also aborts the request, so a
					// Read blocked on the network throws instead of waiting.
					while (!this.stopped && (count = input.Read(buffer, 0, buffer.Length)) > 0)
					{
						output.Write(buffer, 0, count);
						total += count;
						if (response.ContentLength > 0)
						{
							// The long product avoids overflow; for example, 32768 of 65536 bytes
							// gives 3276800 / 65536 = 50. An unknown length of -1 skips progress.
							this.form.UpdateProgress((int)(total * 100 / response.ContentLength));
						}
					}
				}
				if (this.stopped)
				{
					return;
				}
				using (ZipArchive archive = ZipFile.OpenRead(zipPath))
				{
					foreach (ZipArchiveEntry entry in archive.Entries)
					{
						string path = Path.Combine(this.gameFolder, entry.FullName);
						Directory.CreateDirectory(Path.GetDirectoryName(path));
						// Folder entries have an empty Name and only need the CreateDirectory
						// above. File entries overwrite existing files.
						if (entry.Name != "")
						{
							entry.ExtractToFile(path, true);
						}
					}
				}
				// version.txt is written last, so a failed unpack leaves the old version and the
				// next run downloads again.
				File.WriteAllText(versionPath, version);
				this.status = UpdateStatus.STATUS_COMPLETED;
				this.form.UpdateProgress(100);
				this.form.UpdateStatus(Resources.UpdateCompleted);
				this.form.UpdateButtonText(Resources.Start);
			}
			catch (Exception e)
			{
				// Errors caused by Stop's abort are ignored; any other error shows the failure and
				// offers Start.
				if (!this.stopped)
				{
					this.status = UpdateStatus.STATUS_FAILED;
					this.form.UpdateStatus(string.Format(Resources.UpdateFailed, e.Message));
					this.form.UpdateButtonText(Resources.Start);
				}
			}
			finally
			{
				// zipPath is still null if Run ended before the download.
				if (zipPath != null)
				{
					File.Delete(zipPath);
				}
			}
		}

		/// <summary>
		/// Called on the UI thread: aborts the request in flight, and Run returns at its next check.
		/// </summary>
		public void Stop()
		{
			// Because Open holds the same lock, either Stop sees the new request and aborts it, or
			// Open sees stopped and aborts the request itself.
			lock (this.syncObject)
			{
				this.stopped = true;
				if (this.request != null)
				{
					this.request.Abort();
				}
			}
		}

		private WebResponse Open(string url)
		{
			lock (this.syncObject)
			{
				this.request = WebRequest.Create(url);
				if (this.stopped)
				{
					this.request.Abort();
				}
			}
			// An aborted request throws here, and Run's catch handles the throw.
			return this.request.GetResponse();
		}
	}
}
