/*
 * Drives the real updater window on the UI thread against a loopback HttpListener. Each test sets
 * up the temp game folder and the server switches. Run then shows the window while a timer answers
 * any confirm dialog and clicks the window's button once a condition holds. Assertions check the
 * status text, the files left in the folder, and Program.runRefRain. Parallel runs are disabled
 * because the tests share that static flag and the single UpdateUrl prefix.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Updater.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Updater.Tests
{
	/// <summary>
	/// Runs the updater window against a loopback server that serves version 2.0 and an
	/// update.zip holding data/level1.dat.
	/// </summary>
	public class FrmUpdaterTests : IDisposable
	{
		/// <summary>
		/// The game executable path is game\game, so the worker treats this folder as the game
		/// folder; Dispose deletes it.
		/// </summary>
		private readonly string game = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		/// <summary>
		/// Filled from a fixed seed, so the extracted file can be compared byte for byte.
		/// </summary>
		private readonly byte[] level = new byte[65536];
		private readonly byte[] zip;
		private readonly HttpListener listener = new HttpListener();
		private readonly ManualResetEvent released = new ManualResetEvent(false);
		/// <summary>
		/// Starts set so replies go out at once; Reset holds each reply until a test sets it again.
		/// </summary>
		private readonly ManualResetEvent answer = new ManualResetEvent(true);
		/// <summary>
		/// When stall is set, zip replies send half the body and then wait on released, keeping the
		/// download open.
		/// </summary>
		private bool stall = false;
		private bool accept = true;
		/// <summary>
		/// The server thread increments requests, and the UI thread reads it in the done callbacks.
		/// </summary>
		private int requests = 0;
		private string status;
		private string percentage;

		public FrmUpdaterTests()
		{
			Directory.CreateDirectory(this.game);
			// Reset for each test because the flag is static.
			Program.runRefRain = false;
			new Random(1).NextBytes(this.level);
			using (MemoryStream memory = new MemoryStream())
			{
				using (ZipArchive archive = new ZipArchive(memory, ZipArchiveMode.Create))
				using (Stream entry = archive.CreateEntry("data/level1.dat").Open())
				{
					entry.Write(this.level, 0, this.level.Length);
				}
				this.zip = memory.ToArray();
			}
			// The listener uses the same UpdateUrl the worker reads, so the worker's requests
			// arrive here.
			this.listener.Prefixes.Add(ConfigurationManager.AppSettings["UpdateUrl"]);
			this.listener.Start();
			new Thread(this.Serve) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			// released is set before the listener closes, so a stalled reply can finish; closing
			// then makes GetContext throw, which ends Serve.
			this.released.Set();
			this.listener.Close();
			Directory.Delete(this.game, true);
		}

		private void Serve()
		{
			try
			{
				while (true)
				{
					HttpListenerContext context = this.listener.GetContext();
					this.requests++;
					bool version = context.Request.Url.AbsolutePath == "/version.txt";
					// The trailing CRLF is removed by the worker's Trim.
					byte[] body = version ? Encoding.ASCII.GetBytes("2.0\r\n") : this.zip;
					this.answer.WaitOne();
					context.Response.ContentLength64 = body.Length;
					// Content-Length announces the full body. A stall sends half, so progress
					// stops below 100 and the worker's Read blocks.
					context.Response.OutputStream.Write(body, 0, this.stall && !version ? body.Length / 2 : body.Length);
					// A timeout of -1 waits until Dispose sets released; 0 returns at once.
					this.released.WaitOne(this.stall && !version ? -1 : 0);
					context.Response.Close();
				}
			}
			catch (Exception)
			{
			}
		}

		private static Control Find(Form form, string name)
		{
			// Searches nested controls; [0] throws if no control has that name.
			return form.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// Runs the window as Program does and answers the confirm dialog; once done holds, it
		/// keeps the status and percentage texts and clicks the window's button.
		/// </summary>
		private void Run(bool fromConfig, Func<FrmUpdater, bool> done)
		{
			FrmUpdater form = new FrmUpdater(Path.Combine(this.game, "game"), fromConfig);
			// A Forms timer ticks on the UI thread inside Application.Run, so it can click dialog
			// and window buttons safely between messages.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += delegate
			{
				foreach (Form dialog in Application.OpenForms)
				{
					// accept picks Yes or No through the dialog's AcceptButton and CancelButton.
					if (dialog is FrmDialog)
					{
						(this.accept ? dialog.AcceptButton : dialog.CancelButton).PerformClick();
						break;
					}
				}
				if (done(form))
				{
					timer.Stop();
					this.status = Find(form, "StatusLabel").Text;
					this.percentage = Find(form, "PercentageLabel").Text;
					// The texts are captured before the click closes the window.
					form.CancelButton.PerformClick();
				}
			};
			timer.Start();
			Application.Run(form);
			timer.Dispose();
		}

		private static bool ShowsStart(FrmUpdater form)
		{
			return Find(form, "CancelBtn").Text == Resources.Start;
		}

		[Fact]
		public void UpToDateClosesItselfAndStartsTheGameUnlessOpenedFromConfig()
		{
			File.WriteAllText(Path.Combine(this.game, "version.txt"), "2.0");
			// done never holds, so the window must close by itself once local 2.0 matches the
			// server.
			this.Run(false, form => false);
			Assert.True(Program.runRefRain);

			Program.runRefRain = false;
			// Opened from the settings, the window waits on Close, and closing it does not start
			// the game.
			this.Run(true, form => Find(form, "CancelBtn").Text == Resources.Close);
			Assert.Equal(Resources.UpToDate, this.status);
			Assert.False(Program.runRefRain);
		}

		[Fact]
		public void AutoUpdateOffClosesWithoutAskingTheServer()
		{
			File.WriteAllText(Path.Combine(this.game, "config.txt"), "[Config]\nEnableAutoUpdate = off\n");
			this.Run(false, form => false);
			Assert.True(Program.runRefRain);
			// Zero requests shows the version check never reached the server.
			Assert.Equal(0, this.requests);
		}

		[Fact]
		public void UpdateConfirmOffInstallsWithoutTheDialog()
		{
			File.WriteAllText(Path.Combine(this.game, "config.txt"), "[Config]\nEnableUpdateConfirm = off\n");
			// Declining would cancel, so the installed version proves no dialog was shown.
			this.accept = false;
			this.Run(false, ShowsStart);
			Assert.Equal("2.0", File.ReadAllText(Path.Combine(this.game, "version.txt")));
		}

		[Fact]
		public void AcceptedUpdateIsUnpackedOverTheGameFolder()
		{
			Directory.CreateDirectory(Path.Combine(this.game, "data"));
			// The old content must be replaced by the 64 KiB entry from the zip.
			File.WriteAllText(Path.Combine(this.game, "data", "level1.dat"), "old");
			this.Run(false, ShowsStart);
			Assert.Equal(Resources.UpdateCompleted, this.status);
			Assert.Equal("100%", this.percentage);
			Assert.Equal(this.level, File.ReadAllBytes(Path.Combine(this.game, "data", "level1.dat")));
			Assert.Equal("2.0", File.ReadAllText(Path.Combine(this.game, "version.txt")));
			Assert.True(Program.runRefRain);
		}

		[Fact]
		public void DeclinedUpdateDownloadsNothing()
		{
			this.accept = false;
			this.Run(false, ShowsStart);
			Assert.Equal(Resources.UpdateCanceled, this.status);
			// With no config.txt, the question is asked, and after No not even version.txt is
			// written.
			Assert.Empty(Directory.GetFileSystemEntries(this.game));
			Assert.True(Program.runRefRain);
		}

		[Fact]
		public void UnreachableServerShowsTheFailure()
		{
			// Closing the listener first makes the worker's first request fail.
			this.listener.Close();
			this.Run(false, ShowsStart);
			// Formatting UpdateFailed with an empty message leaves its fixed part, which the
			// status must start with.
			Assert.StartsWith(string.Format(Resources.UpdateFailed, ""), this.status);
			Assert.Empty(Directory.GetFileSystemEntries(this.game));
		}

		[Fact]
		public void ClosingBeforeTheQuestionOrDuringTheDownloadInstallsNothing()
		{
			// The server answers only once the UI thread is busy, so the worker asks just before
			// the window closes.
			this.answer.Reset();
			this.Run(false, delegate
			{
				if (this.requests == 0)
				{
					return false;
				}
				this.answer.Set();
				// Sleeping keeps the UI thread busy while the worker receives the version, so the
				// close click lands just before the question.
				Thread.Sleep(500);
				return true;
			});
			Assert.Empty(Directory.GetFileSystemEntries(this.game));

			// answer is still set from the first run, so only the zip reply stalls.
			this.stall = true;
			// A nonzero bar means bytes are arriving when the window is closed.
			this.Run(false, form => ((ProgressBar)Find(form, "ProgressBar")).Value > 0);
			// The temp zip lives outside the game folder, and a stopped run writes nothing there.
			Assert.Empty(Directory.GetFileSystemEntries(this.game));
		}

		[Fact]
		public void EnglishCultureShowsEnglishTexts()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
			// Only the UI culture changes, which is enough for the resource lookups that choose
			// the texts.
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
			try
			{
				using (FrmUpdater form = new FrmUpdater(Path.Combine(this.game, "game"), false))
				{
					Assert.Equal("Updater", form.Text);
					Assert.Equal("Cancel", Find(form, "CancelBtn").Text);
					Assert.Equal(new System.Drawing.Size(75, 24), Find(form, "CancelBtn").Size);
				}
				Assert.Equal("Update aborted.", Resources.AbortUpdate);
			}
			finally
			{
				Thread.CurrentThread.CurrentUICulture = culture;
			}
		}
	}
}
