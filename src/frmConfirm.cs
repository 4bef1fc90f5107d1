/*
 * Fixed dialog with a message label and a Cancel button, no control box, centred on its parent.
 * Cancel only sets a flag, which another thread polls through IsCancelled; no code here closes the
 * dialog.
 */
using System;
using System.Windows.Forms;

namespace iTunesCleanList
{
	/// <summary>
	/// The modal countdown shown before auto-start, shutdown and auto-exit. frmMain closes and
	/// disposes it when the countdown ends.
	/// </summary>
	public class frmConfirm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.Button btnCancel;
		private bool cancelled;

		public frmConfirm()
		{
			InitializeComponent();
			this.cancelled = false;
		}

		private void InitializeComponent()
		{
            this.lblMessage = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lblMessage.Location = new System.Drawing.Point(12, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(316, 36);
            this.lblMessage.TabIndex = 0;
            // 
            // btnCancel
            // 
            this.btnCancel.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnCancel.Location = new System.Drawing.Point(248, 54);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 28);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // frmConfirm
            // 
            this.ClientSize = new System.Drawing.Size(340, 92);
            this.ControlBox = false;
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.btnCancel);
            this.Font = new System.Drawing.Font("Tahoma", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "frmConfirm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);

		}

		public void SetMessage(string message)
		{
			this.lblMessage.Text = message;
		}

		public void SetTitle(string title)
		{
			this.Text = title;
		}

		// Read by frmMain's countdown thread.
		public bool IsCancelled
		{
			get { return this.cancelled; }
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// The flag is never reset, so it stays true from the first press for the rest of this
			// instance's life.
			this.cancelled = true;
		}
	}
}
