/*
 * Fixed dialog with a message, a progress bar and a Cancel button, centred on its parent and
 * without a control box. A worker calls ProgressValues once, then PerformStep per item, and polls
 * Cancelled. Cancel only sets that flag and never closes the dialog.
 */
using System;
using System.Windows.Forms;

namespace iTunesCleanList
{
	/// <summary>
	/// The modal dialog shown while a cleanup runs. frmMain closes and disposes it when the work ends.
	/// </summary>
	public class frmProgress : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.ProgressBar pbProgress;
		private System.Windows.Forms.Button btnCancel;
		private bool cancelled;

		public frmProgress()
		{
			InitializeComponent();
			this.cancelled = false;
		}

		private void InitializeComponent()
		{
            this.lblMessage = new System.Windows.Forms.Label();
            this.pbProgress = new System.Windows.Forms.ProgressBar();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lblMessage.Location = new System.Drawing.Point(12, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(396, 36);
            this.lblMessage.TabIndex = 0;
            // 
            // pbProgress
            // 
            this.pbProgress.Location = new System.Drawing.Point(12, 54);
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.Size = new System.Drawing.Size(396, 20);
            this.pbProgress.Step = 1;
            this.pbProgress.TabIndex = 1;
            // 
            // btnCancel
            // 
            this.btnCancel.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnCancel.Location = new System.Drawing.Point(328, 84);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 28);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // frmProgress
            // 
            this.ClientSize = new System.Drawing.Size(420, 122);
            this.ControlBox = false;
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.pbProgress);
            this.Controls.Add(this.btnCancel);
            this.Font = new System.Drawing.Font("Tahoma", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "frmProgress";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Progress";
            this.ResumeLayout(false);

		}

		public void SetMessage(string message)
		{
			this.lblMessage.Text = message;
		}

		public void ProgressValues(int total)
		{
			// Value returns to 0 after Maximum is set; with Step 1, total calls to PerformStep
			// fill the bar, so total 40 means 40 steps.
			this.pbProgress.Minimum = 0;
			this.pbProgress.Maximum = total;
			this.pbProgress.Value = 0;
		}

		public void PerformStep()
		{
			this.pbProgress.PerformStep();
		}

		// Read by frmMain's worker thread.
		public bool Cancelled
		{
			get { return this.cancelled; }
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.cancelled = true;
		}
	}
}
