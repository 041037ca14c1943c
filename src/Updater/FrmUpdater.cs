/*
 * Shows update progress in a small window while an UpdateThread runs on a worker thread that
 * starts when the form loads. The public UpdateStatus, UpdateProgress, UpdateButtonText and
 * ShowConfirmDialog methods are meant for other threads and marshal onto the UI thread with
 * BeginInvoke, where the matching FromSameThread methods change the controls. syncObject and
 * IsClosing let FormClosing stop further posts before it waits for the worker, and closingEvent
 * releases a worker waiting on the confirmation dialog. A timer closes the window by itself once
 * the status is STATUS_NOT_MODIFIED, unless the form was opened from the configuration.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;

namespace Updater
{
	public class FrmUpdater : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ProgressBar ProgressBar;
		private System.Windows.Forms.Label PercentageLabel;
		private System.Windows.Forms.Label StatusLabel;
		private System.Windows.Forms.Button CancelBtn;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Timer CloseTimer;

		private UpdateStatusDelegate updateStatusDelegate;
		private UpdateProgressDelegate updateProgressDelegate;
		private ShowConfirmDialogDelegate showConfirmDialogDelegate;
		private UpdateButtonTextDelegate updateButtonTextDelegate;
		private UpdateThread updateThread;
		private System.Threading.Thread thread;
		private bool IsClosing = false;
		/// <summary>
		/// Manual-reset, so once set it stays set, and any later ShowConfirmDialog call returns
		/// false at once.
		/// </summary>
		private System.Threading.ManualResetEvent closingEvent = new System.Threading.ManualResetEvent(false);
		private readonly bool fromConfig;
		public FrmUpdater(string exePath, bool fromConfig)
		{
			// This setting is process-wide and limits every ServicePointManager connection in the
			// process to TLS 1.1 or 1.2.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
			this.fromConfig = fromConfig;
			this.updateThread = new UpdateThread( this, exePath, fromConfig );

			//
			// Windows フォーム デザイナ サポートに必要です
			//
			InitializeComponent();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			SingleAssemblyComponentResourceManager resources = new SingleAssemblyComponentResourceManager(typeof(FrmUpdater));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.ProgressBar = new System.Windows.Forms.ProgressBar();
			this.PercentageLabel = new System.Windows.Forms.Label();
			this.StatusLabel = new System.Windows.Forms.Label();
			this.CancelBtn = new System.Windows.Forms.Button();
			this.CloseTimer = new System.Windows.Forms.Timer(this.components);
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.AccessibleDescription = null;
			this.groupBox1.AccessibleName = null;
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.BackgroundImage = null;
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.ProgressBar);
			this.groupBox1.Controls.Add(this.PercentageLabel);
			this.groupBox1.Controls.Add(this.StatusLabel);
			this.groupBox1.Font = null;
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Font = null;
			this.label1.Name = "label1";
			// 
			// ProgressBar
			// 
			this.ProgressBar.AccessibleDescription = null;
			this.ProgressBar.AccessibleName = null;
			resources.ApplyResources(this.ProgressBar, "ProgressBar");
			this.ProgressBar.BackgroundImage = null;
			this.ProgressBar.Font = null;
			this.ProgressBar.Name = "ProgressBar";
			// 
			// PercentageLabel
			// 
			this.PercentageLabel.AccessibleDescription = null;
			this.PercentageLabel.AccessibleName = null;
			resources.ApplyResources(this.PercentageLabel, "PercentageLabel");
			this.PercentageLabel.Font = null;
			this.PercentageLabel.Name = "PercentageLabel";
			// 
			// StatusLabel
			// 
			this.StatusLabel.AccessibleDescription = null;
			this.StatusLabel.AccessibleName = null;
			resources.ApplyResources(this.StatusLabel, "StatusLabel");
			this.StatusLabel.AutoEllipsis = true;
			this.StatusLabel.Font = null;
			this.StatusLabel.MaximumSize = new System.Drawing.Size(330, 24);
			this.StatusLabel.Name = "StatusLabel";
			// 
			// CancelBtn
			// 
			this.CancelBtn.AccessibleDescription = null;
			this.CancelBtn.AccessibleName = null;
			resources.ApplyResources(this.CancelBtn, "CancelBtn");
			this.CancelBtn.BackgroundImage = null;
			this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBtn.Font = null;
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.UseVisualStyleBackColor = true;
			this.CancelBtn.Click += new System.EventHandler(this.CancelButton_Click);
			// 
			// CloseTimer
			// 
			this.CloseTimer.Enabled = true;
			this.CloseTimer.Tick += new System.EventHandler(this.CloseTimer_Tick);
			// 
			// FrmUpdater
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = null;
			this.CancelButton = this.CancelBtn;
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.CancelBtn);
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.Name = "FrmUpdater";
			this.Load += new System.EventHandler(this.FrmUpdater_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmUpdater_FormClosing);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Guards IsClosing together with each post to the UI thread, so no post is queued after
		/// FormClosing marks the form as closing.
		/// </summary>
		private object syncObject = new object();

		private void FrmUpdater_Load(object sender, System.EventArgs e)
		{
			this.thread = new System.Threading.Thread( new System.Threading.ThreadStart( this.updateThread.Run ) );
			// Copies both cultures so that text produced on the worker matches the UI language.
			this.thread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
			this.thread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
			this.thread.Start();
		}

		private void CancelButton_Click(object sender, System.EventArgs e)
		{
			if (this.updateThread.Status != UpdateThread.UpdateStatus.STATUS_NOT_MODIFIED)
			{
				Program.runRefRain = true;
			}
			this.Close();
		}

		private void FrmUpdater_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			lock( this.syncObject )
			{
				// This call runs inside the same lock on the same thread, which Monitor allows;
				// IsClosing is still false, so the abort message is still posted.
				this.UpdateStatus( Updater.Properties.Resources.AbortUpdate );
				this.updateThread.Stop();
				this.IsClosing = true;
				this.closingEvent.Set();
			}
			// The Join happens outside the lock, because a worker waiting on the lock inside
			// UpdateStatus could never finish while the lock was held.
			this.thread.Join();
		}


		/// <summary>
		/// 自分以外のスレッドから呼ぶなら必ずこっち
		/// </summary>
		public void UpdateStatus( string message)
		{
            Updater.Logger.Info(message);
            lock (this.syncObject)
			{
				if ( !this.IsClosing )
				{
					this.updateStatusDelegate = new UpdateStatusDelegate( this.UpdateStatusFromSameThread );
					// BeginInvoke does not wait, so the worker cannot deadlock against a UI thread
					// that is blocked in Join during FormClosing.
					this.BeginInvoke( this.updateStatusDelegate, new object[]{ message} );
				}
			}
		}

		/// <summary>
		/// 自分と同じスレッドから呼ぶなら BeginInvoke でやるとハングアップ
		/// </summary>
		public void UpdateStatusFromSameThread( string message)
		{
			this.StatusLabel.Text = message;
		}
		private delegate void UpdateStatusDelegate( string message);


		/// <summary>
		/// 自分以外のスレッドから呼ぶなら必ずこっち
		/// </summary>
		public void UpdateProgress( int percentage )
		{
			lock( this.syncObject )
			{
				if ( !this.IsClosing )
				{
					this.updateProgressDelegate = new UpdateProgressDelegate( this.UpdateProgressFromSameThread );
					this.BeginInvoke( this.updateProgressDelegate, new object[]{ percentage } );
				}
			}
		}


		/// <summary>
		/// 自分と同じスレッドから呼ぶなら BeginInvoke でやるとハングアップ
		/// </summary>
		public void UpdateProgressFromSameThread( int percentage)
		{
			this.ProgressBar.Value = percentage;
			// The format right-aligns the number to width 3, so 5 shows as "  5%" and 100 as
			// "100%".
			this.PercentageLabel.Text = string.Format( "{0, 3}%", percentage );
		}
		private delegate void UpdateProgressDelegate( int percentage );

		public bool ShowConfirmDialog( string version )
		{
			this.showConfirmDialogDelegate = new ShowConfirmDialogDelegate( this.ShowConfirmDialogFromSameThread );
			// The worker waits until the player answers, or until FormClosing, whose Join waits for
			// the worker. Any result but Yes, including closing the dialog or the window, counts as a
			// decline.
			IAsyncResult result = this.BeginInvoke( this.showConfirmDialogDelegate, new object[]{ version } );
			// WaitAny returns 0 when the dialog has finished, so EndInvoke below returns at once
			// instead of blocking.
			if ( System.Threading.WaitHandle.WaitAny( new System.Threading.WaitHandle[]{ result.AsyncWaitHandle, this.closingEvent } ) != 0 )
			{
				return false;
			}
			return (bool)this.EndInvoke( result );
		}

		public bool ShowConfirmDialogFromSameThread( string version )
		{
			FrmDialog d = new FrmDialog(version);
			return d.ShowDialog(this) == DialogResult.Yes;
		}

		private delegate bool ShowConfirmDialogDelegate( string version );


		public void UpdateButtonText(string text)
		{
			lock (this.syncObject)
			{
				if (!this.IsClosing)
				{
					this.updateButtonTextDelegate = new UpdateButtonTextDelegate(this.UpdateButtonTextFromSameThread);
					this.BeginInvoke(this.updateButtonTextDelegate, new object[] { text });
				}
			}
		}

		public void UpdateButtonTextFromSameThread(string text)
		{
			this.CancelBtn.Text = text;
		}

		private delegate void UpdateButtonTextDelegate(string text);
		private void CloseTimer_Tick(object sender, EventArgs e)
		{
			// The timer is enabled in InitializeComponent with no interval set, so it polls the
			// worker status at the default interval.
			if (this.updateThread.Status == UpdateThread.UpdateStatus.STATUS_NOT_MODIFIED && (!this.fromConfig))
			{
				Program.runRefRain = true;
				this.Close();
			}
		}
	}
}
