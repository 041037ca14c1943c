/*
 * Yes/no prompt built in code: the constructor puts the version into the UpdateConfirm text, Enter
 * clicks Yes as the accept button, and Esc clicks No as the cancel button, so the caller reads the
 * choice from the dialog result.
 */
namespace Updater
{
	/// <summary>
	/// Asks whether to update to the version found on the server: Yes gives DialogResult.Yes and
	/// No gives DialogResult.No.
	/// </summary>
	public class FrmDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label MessageLabel;
		private System.Windows.Forms.Button YesBtn;
		private System.Windows.Forms.Button NoBtn;

		public FrmDialog(string version)
		{
			//
			// Windows フォーム デザイナ サポートに必要です
			//
			InitializeComponent();
			this.MessageLabel.Text = string.Format(Updater.Properties.Resources.UpdateConfirm, version);
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.MessageLabel = new System.Windows.Forms.Label();
			this.YesBtn = new System.Windows.Forms.Button();
			this.NoBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// MessageLabel
			// 
			this.MessageLabel.Location = new System.Drawing.Point(12, 12);
			this.MessageLabel.Name = "MessageLabel";
			this.MessageLabel.Size = new System.Drawing.Size(260, 40);
			// 
			// YesBtn
			// 
			this.YesBtn.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.YesBtn.Location = new System.Drawing.Point(116, 60);
			this.YesBtn.Name = "YesBtn";
			this.YesBtn.Size = new System.Drawing.Size(75, 24);
			this.YesBtn.Text = Updater.Properties.Resources.Yes;
			this.YesBtn.UseVisualStyleBackColor = true;
			// 
			// NoBtn
			// 
			this.NoBtn.DialogResult = System.Windows.Forms.DialogResult.No;
			this.NoBtn.Location = new System.Drawing.Point(197, 60);
			this.NoBtn.Name = "NoBtn";
			this.NoBtn.Size = new System.Drawing.Size(75, 24);
			this.NoBtn.Text = Updater.Properties.Resources.No;
			this.NoBtn.UseVisualStyleBackColor = true;
			// 
			// FrmDialog
			// 
			this.AcceptButton = this.YesBtn;
			this.CancelButton = this.NoBtn;
			this.ClientSize = new System.Drawing.Size(284, 96);
			this.Controls.Add(this.MessageLabel);
			this.Controls.Add(this.YesBtn);
			this.Controls.Add(this.NoBtn);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = Updater.Properties.Resources.ConfirmTitle;
			this.ResumeLayout(false);

		}
		#endregion
	}
}
