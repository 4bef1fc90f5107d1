/*
 * Fixed 400 by 300 dialog titled Playlists that holds no controls, so showing it opens an empty
 * window.
 */
using System;
using System.Windows.Forms;

namespace iTunesCleanList
{
	/// <summary>
	/// The dialog of the hidden "Playlists..." button: an empty dialog.
	/// </summary>
	public class frmPlayLists : System.Windows.Forms.Form
	{
		public frmPlayLists()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
            this.SuspendLayout();
            // 
            // frmPlayLists
            // 
            this.ClientSize = new System.Drawing.Size(400, 300);
            this.Font = new System.Drawing.Font("Tahoma", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "frmPlayLists";
            this.ShowInTaskbar = false;
            this.Text = "Playlists";
            this.ResumeLayout(false);

		}
	}
}
