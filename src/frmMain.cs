/*
 * Reconciles the iTunes library with media folders on disk. Library entries whose file is missing
 * are collected and can be deleted, and files under the chosen folders that the library lacks are
 * added. Start turns the controls into a ProfileSettings, and LaunchProfile runs worker_DoWork on
 * a BackgroundWorker while a modal progress form is open. The worker first records every library
 * file path in the shared iTunesData store. It then calls SearchFolder over each folder twice:
 * once only counting, to size the progress bar, and once adding. After a clean run,
 * worker_RunWorkerCompleted may start a five-second countdown worker that shuts the PC down or
 * exits, or it may close iTunes and restart this application. Settings are applied on Load, or in
 * Shown from a profile path given to the constructor, and are saved with the window geometry on
 * closing.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using iTunesLib;
using System.Diagnostics;
using System.Reflection;
using iTunesCleanList.Properties;

namespace iTunesCleanList
{
	/// <summary>
	/// Main window. Its fields are shared between the UI thread and the background workers: the
	/// worker writes itunes, playlist and exts, and reads the progress form's cancel flag.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		#region " Variables "

		private System.Windows.Forms.ListBox lbLocations;
		private System.Windows.Forms.Label lblLocations;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Label lblFileTypes;
		private System.Windows.Forms.TextBox txtFileTypes;
		private System.Windows.Forms.GroupBox gpOptions;
		private System.Windows.Forms.CheckBox chkShutdown;
        private System.Windows.Forms.CheckBox chkCloseiTunes;
		private System.Windows.Forms.CheckBox chkRemoveEntries;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.Button btnStart;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Button btnLoad;
		private System.Windows.Forms.CheckBox chkAutoStart;
		private System.Windows.Forms.Label lblSavedSettings;
		private System.Windows.Forms.CheckBox chkAutoExit;
        private System.Windows.Forms.LinkLabel lnkFreeMusic;
        private System.Windows.Forms.CheckBox chkStayOnTop;
        private System.Windows.Forms.CheckBox chkRemember;
        private System.Windows.Forms.Button btnPlaylists;
        private System.Windows.Forms.Button btnHelp;

        private System.ComponentModel.IContainer components;

		/// <summary>
		/// Win32 token and ExitWindowsEx flags. DoExitWindows opens the token with
		/// TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, and the shutdown countdown passes EWX_SHUTDOWN |
		/// EWX_FORCEIFHUNG.
		/// </summary>
		const int SE_PRIVILEGE_ENABLED = 0x00000002;
		const int TOKEN_QUERY = 0x00000008;
		const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
		const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
		const int EWX_LOGOFF = 0x00000000;
		const int EWX_SHUTDOWN = 0x00000001;
		const int EWX_REBOOT = 0x00000002;
		const int EWX_FORCE = 0x00000004;
		const int EWX_POWEROFF = 0x00000008;
		const int EWX_FORCEIFHUNG = 0x00000010;

		/// <summary>
		/// Created on the worker thread in worker_DoWork. SearchFolder later uses the playlist to
		/// add files.
		/// </summary>
		private IiTunes itunes;
		private IITLibraryPlaylist playlist;
		/// <summary>
		/// Assigned from settings.FileExtensions in worker_DoWork, and must be set before
		/// SearchFolder runs, because SearchFolder iterates it once per folder.
		/// </summary>
		private ArrayList exts;
		/// <summary>
		/// Holds the lowercased known paths, the deleted entries, the running total and a Cancel
		/// flag; it is cleared at the start of each run.
		/// </summary>
		private iTunesData data;
		/// <summary>
		/// A new progress form is made for each run. Its Cancelled flag is polled from the worker
		/// thread and copied into data.Cancel by worker_ProgressChanged.
		/// </summary>
		private frmProgress progresser;
		/// <summary>
		/// Countdown dialog. countdown_DoWork polls its IsCancelled once per second.
		/// </summary>
		private frmConfirm confirmer;
		private System.ComponentModel.BackgroundWorker worker;
		private System.ComponentModel.BackgroundWorker countdown;
		/// <summary>
		/// Empty means a normal start. Otherwise it holds a profile path, which is applied in Shown
		/// instead of restoring the remembered settings.
		/// </summary>
		private string autoprofile;
		/// <summary>
		/// Set just before Application.Restart so that FormClosing stores ForceRemember, which
		/// makes the next Load reapply the current settings.
		/// </summary>
		private bool apprestart;

		/// <summary>
		/// Mirrors a TOKEN_PRIVILEGES holding one LUID and its attributes. Pack = 1 keeps the
		/// 64-bit Luid directly after Count with no alignment padding.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, Pack = 1 )]
		internal struct TokenPrivilegesOneLuid
		{
			public int Count;
			public long Luid;
			public int Attr;
		}

		[DllImport( "kernel32.dll", ExactSpelling = true )]
		internal static extern IntPtr GetCurrentProcess();

		[DllImport( "advapi32.dll", ExactSpelling = true, SetLastError = true )]
		internal static extern bool OpenProcessToken( IntPtr handle, int access, ref IntPtr token );

		[DllImport( "advapi32.dll", SetLastError = true )]
		internal static extern bool LookupPrivilegeValue( string host, string name, ref long pluid );

		[DllImport( "advapi32.dll", ExactSpelling = true, SetLastError = true )]
		internal static extern bool AdjustTokenPrivileges( IntPtr token, bool disableall, ref TokenPrivilegesOneLuid newstate, int length, IntPtr prevstate, IntPtr returnlength );

		[DllImport( "user32.dll", ExactSpelling = true, SetLastError = true )]
		internal static extern bool ExitWindowsEx( int flag, int reason );

		#endregion

		#region " Constructors/Destructors "

		/// <summary>
		/// Standard designer dispose: releases the components container, then the base form.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null ) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region " Main Menu Events "

		/// <summary>
		/// Builds every control. The positions given here are later overridden by DoResize whenever
		/// the form resizes. The Playlists button starts hidden and disabled.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.lbLocations = new System.Windows.Forms.ListBox();
            this.lblLocations = new System.Windows.Forms.Label();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.lblFileTypes = new System.Windows.Forms.Label();
            this.txtFileTypes = new System.Windows.Forms.TextBox();
            this.gpOptions = new System.Windows.Forms.GroupBox();
            this.chkStayOnTop = new System.Windows.Forms.CheckBox();
            this.chkRemember = new System.Windows.Forms.CheckBox();
            this.chkAutoExit = new System.Windows.Forms.CheckBox();
            this.chkAutoStart = new System.Windows.Forms.CheckBox();
            this.lblSavedSettings = new System.Windows.Forms.Label();
            this.chkShutdown = new System.Windows.Forms.CheckBox();
            this.chkCloseiTunes = new System.Windows.Forms.CheckBox();
            this.chkRemoveEntries = new System.Windows.Forms.CheckBox();
            this.btnExit = new System.Windows.Forms.Button();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnLoad = new System.Windows.Forms.Button();
            this.btnPlaylists = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.lnkFreeMusic = new System.Windows.Forms.LinkLabel();
            this.gpOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbLocations
            // 
            this.lbLocations.AllowDrop = true;
            this.lbLocations.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lbLocations.FormattingEnabled = true;
            this.lbLocations.IntegralHeight = false;
            this.lbLocations.ItemHeight = 14;
            this.lbLocations.Location = new System.Drawing.Point(12, 73);
            this.lbLocations.Name = "lbLocations";
            this.lbLocations.Size = new System.Drawing.Size(495, 88);
            this.lbLocations.TabIndex = 0;
            this.lbLocations.DragDrop += new System.Windows.Forms.DragEventHandler(this.lbLocations_DragDrop);
            this.lbLocations.DragEnter += new System.Windows.Forms.DragEventHandler(this.lbLocations_DragEnter);
            // 
            // lblLocations
            // 
            this.lblLocations.AutoSize = true;
            this.lblLocations.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lblLocations.Location = new System.Drawing.Point(13, 56);
            this.lblLocations.Name = "lblLocations";
            this.lblLocations.Size = new System.Drawing.Size(97, 14);
            this.lblLocations.TabIndex = 1;
            this.lblLocations.Text = "Media Locations:";
            // 
            // btnRemove
            // 
            this.btnRemove.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnRemove.Location = new System.Drawing.Point(429, 167);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(80, 28);
            this.btnRemove.TabIndex = 2;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnAdd.Location = new System.Drawing.Point(343, 167);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(80, 28);
            this.btnAdd.TabIndex = 3;
            this.btnAdd.Text = "Add";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // lblFileTypes
            // 
            this.lblFileTypes.AutoSize = true;
            this.lblFileTypes.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lblFileTypes.Location = new System.Drawing.Point(14, 21);
            this.lblFileTypes.Name = "lblFileTypes";
            this.lblFileTypes.Size = new System.Drawing.Size(100, 14);
            this.lblFileTypes.TabIndex = 4;
            this.lblFileTypes.Text = "Media File Types:";
            // 
            // txtFileTypes
            // 
            this.txtFileTypes.Font = new System.Drawing.Font("Tahoma", 9F);
            this.txtFileTypes.Location = new System.Drawing.Point(14, 38);
            this.txtFileTypes.Name = "txtFileTypes";
            this.txtFileTypes.Size = new System.Drawing.Size(467, 22);
            this.txtFileTypes.TabIndex = 5;
            this.txtFileTypes.Text = ".mp3 .wav .mp4 .m4a .m4p .m4b .m4r .m4v .3gp .aac";
            // 
            // gpOptions
            // 
            this.gpOptions.Controls.Add(this.chkStayOnTop);
            this.gpOptions.Controls.Add(this.chkRemember);
            this.gpOptions.Controls.Add(this.chkAutoExit);
            this.gpOptions.Controls.Add(this.chkAutoStart);
            this.gpOptions.Controls.Add(this.lblSavedSettings);
            this.gpOptions.Controls.Add(this.chkShutdown);
            this.gpOptions.Controls.Add(this.chkCloseiTunes);
            this.gpOptions.Controls.Add(this.chkRemoveEntries);
            this.gpOptions.Controls.Add(this.lblFileTypes);
            this.gpOptions.Controls.Add(this.txtFileTypes);
            this.gpOptions.Font = new System.Drawing.Font("Tahoma", 9F);
            this.gpOptions.Location = new System.Drawing.Point(13, 207);
            this.gpOptions.Name = "gpOptions";
            this.gpOptions.Size = new System.Drawing.Size(495, 231);
            this.gpOptions.TabIndex = 6;
            this.gpOptions.TabStop = false;
            this.gpOptions.Text = "Options";
            // 
            // chkStayOnTop
            // 
            this.chkStayOnTop.AutoSize = true;
            this.chkStayOnTop.Location = new System.Drawing.Point(268, 94);
            this.chkStayOnTop.Name = "chkStayOnTop";
            this.chkStayOnTop.Size = new System.Drawing.Size(130, 18);
            this.chkStayOnTop.TabIndex = 13;
            this.chkStayOnTop.Text = "Always stay on top";
            this.chkStayOnTop.UseVisualStyleBackColor = true;
            this.chkStayOnTop.CheckedChanged += new System.EventHandler(this.chkStayOnTop_CheckedChanged);
            // 
            // chkRemember
            // 
            this.chkRemember.AutoSize = true;
            this.chkRemember.Location = new System.Drawing.Point(268, 69);
            this.chkRemember.Name = "chkRemember";
            this.chkRemember.Size = new System.Drawing.Size(154, 18);
            this.chkRemember.TabIndex = 12;
            this.chkRemember.Text = "Remember last settings";
            this.chkRemember.UseVisualStyleBackColor = true;
            // 
            // chkAutoExit
            // 
            this.chkAutoExit.AutoSize = true;
            this.chkAutoExit.Location = new System.Drawing.Point(17, 197);
            this.chkAutoExit.Name = "chkAutoExit";
            this.chkAutoExit.Size = new System.Drawing.Size(254, 18);
            this.chkAutoExit.TabIndex = 11;
            this.chkAutoExit.Text = "Automatically exit when finished updating";
            this.chkAutoExit.UseVisualStyleBackColor = true;
            // 
            // chkAutoStart
            // 
            this.chkAutoStart.AutoSize = true;
            this.chkAutoStart.Location = new System.Drawing.Point(17, 173);
            this.chkAutoStart.Name = "chkAutoStart";
            this.chkAutoStart.Size = new System.Drawing.Size(286, 18);
            this.chkAutoStart.TabIndex = 10;
            this.chkAutoStart.Text = "Automatically start when loading saved settings";
            this.chkAutoStart.UseVisualStyleBackColor = true;
            // 
            // lblSavedSettings
            // 
            this.lblSavedSettings.AutoSize = true;
            this.lblSavedSettings.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblSavedSettings.Location = new System.Drawing.Point(14, 147);
            this.lblSavedSettings.Name = "lblSavedSettings";
            this.lblSavedSettings.Size = new System.Drawing.Size(178, 14);
            this.lblSavedSettings.TabIndex = 9;
            this.lblSavedSettings.Text = "Options for Saved Settings:";
            // 
            // chkShutdown
            // 
            this.chkShutdown.AutoSize = true;
            this.chkShutdown.Location = new System.Drawing.Point(17, 119);
            this.chkShutdown.Name = "chkShutdown";
            this.chkShutdown.Size = new System.Drawing.Size(181, 18);
            this.chkShutdown.TabIndex = 8;
            this.chkShutdown.Text = "Shutdown PC when finished";
            this.chkShutdown.UseVisualStyleBackColor = true;
            // 
            // chkCloseiTunes
            // 
            this.chkCloseiTunes.AutoSize = true;
            this.chkCloseiTunes.Location = new System.Drawing.Point(17, 94);
            this.chkCloseiTunes.Name = "chkCloseiTunes";
            this.chkCloseiTunes.Size = new System.Drawing.Size(174, 18);
            this.chkCloseiTunes.TabIndex = 7;
            this.chkCloseiTunes.Text = "Close iTunes when finished";
            this.chkCloseiTunes.UseVisualStyleBackColor = true;
            // 
            // chkRemoveEntries
            // 
            this.chkRemoveEntries.AutoSize = true;
            this.chkRemoveEntries.Checked = true;
            this.chkRemoveEntries.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkRemoveEntries.Location = new System.Drawing.Point(17, 69);
            this.chkRemoveEntries.Name = "chkRemoveEntries";
            this.chkRemoveEntries.Size = new System.Drawing.Size(223, 18);
            this.chkRemoveEntries.TabIndex = 6;
            this.chkRemoveEntries.Text = "Remove entries that no longer exist";
            this.chkRemoveEntries.UseVisualStyleBackColor = true;
            // 
            // btnExit
            // 
            this.btnExit.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnExit.Location = new System.Drawing.Point(429, 447);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(80, 28);
            this.btnExit.TabIndex = 7;
            this.btnExit.Text = "E&xit";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // btnStart
            // 
            this.btnStart.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnStart.Location = new System.Drawing.Point(343, 447);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(80, 28);
            this.btnStart.TabIndex = 8;
            this.btnStart.Text = "&Start";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnSave
            // 
            this.btnSave.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnSave.Location = new System.Drawing.Point(388, 12);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(120, 28);
            this.btnSave.TabIndex = 9;
            this.btnSave.Text = "Save Settings...";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnLoad
            // 
            this.btnLoad.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnLoad.Location = new System.Drawing.Point(262, 12);
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new System.Drawing.Size(120, 28);
            this.btnLoad.TabIndex = 10;
            this.btnLoad.Text = "Load Settings...";
            this.btnLoad.UseVisualStyleBackColor = true;
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // btnPlaylists
            // 
            this.btnPlaylists.Enabled = false;
            this.btnPlaylists.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnPlaylists.Location = new System.Drawing.Point(99, 448);
            this.btnPlaylists.Name = "btnPlaylists";
            this.btnPlaylists.Size = new System.Drawing.Size(144, 27);
            this.btnPlaylists.TabIndex = 12;
            this.btnPlaylists.Text = "Playlists...";
            this.btnPlaylists.UseVisualStyleBackColor = true;
            this.btnPlaylists.Visible = false;
            this.btnPlaylists.Click += new System.EventHandler(this.btnPlaylists_Click);
            // 
            // btnHelp
            // 
            this.btnHelp.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnHelp.Image = iTunesCleanList.Properties.Resources.itunes_help;
            this.btnHelp.Location = new System.Drawing.Point(12, 446);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(31, 31);
            this.btnHelp.TabIndex = 13;
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // lnkFreeMusic
            // 
            this.lnkFreeMusic.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lnkFreeMusic.Image = iTunesCleanList.Properties.Resources.itunes_music;
            this.lnkFreeMusic.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lnkFreeMusic.LinkColor = System.Drawing.Color.RoyalBlue;
            this.lnkFreeMusic.Location = new System.Drawing.Point(13, 12);
            this.lnkFreeMusic.Name = "lnkFreeMusic";
            this.lnkFreeMusic.Size = new System.Drawing.Size(135, 28);
            this.lnkFreeMusic.TabIndex = 11;
            this.lnkFreeMusic.TabStop = true;
            this.lnkFreeMusic.Text = "Get Free Music...";
            this.lnkFreeMusic.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lnkFreeMusic.VisitedLinkColor = System.Drawing.Color.RoyalBlue;
            this.lnkFreeMusic.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkFreeMusic_LinkClicked);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(520, 485);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnPlaylists);
            this.Controls.Add(this.lnkFreeMusic);
            this.Controls.Add(this.btnLoad);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.gpOptions);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.lblLocations);
            this.Controls.Add(this.lbLocations);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(536, 523);
            this.Name = "frmMain";
            this.Text = "iTunes CleanList 1.1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.Shown += new System.EventHandler(this.frmMain_Shown);
            this.Resize += new System.EventHandler(this.frmMain_Resize);
            this.gpOptions.ResumeLayout(false);
            this.gpOptions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		public frmMain()
		{
			//
			// Required for Windows Form Designer support
			//
            InitializeComponent();
            // The data store must exist before any run, because worker_DoWork calls ClearAll on it
            // rather than creating it.
            data = new iTunesData();
            this.autoprofile = "";
            this.apprestart = false;
        }

        /// <summary>
        /// Used when a profile path is supplied. Window placement is not restored; the form is
        /// centered and the profile is applied in Shown.
        /// </summary>
        public frmMain(string filename)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            data = new iTunesData();
            this.autoprofile = filename;
            this.apprestart = false;
        }

		private void frmMain_Load ( object sender, System.EventArgs e )
		{
            // The remembered settings and window geometry are used only on a normal start, never
            // when a profile path was passed in.
            if (this.autoprofile == "")
            {
                // load settings
                ProfileSettings settings = new ProfileSettings();

                // force load since it might be stored
                settings.HardLoad();

                // load window state
                if (settings.WindowLeft >= 0)
                {
                    // Geometry is restored only when the stored left edge is zero or more; a
                    // negative value keeps the designer position and size.
                    this.Left = settings.WindowLeft;
                    this.Top = settings.WindowTop;
                    this.Width = settings.WindowWidth;
                    this.Height = settings.WindowHeight;
                }

                // apply settings, if necessary
                if (settings.RememberSettings || settings.ForceRemember)
                {
                    // RememberSettings is the user's choice. ForceRemember is set by FormClosing
                    // when the app restarted itself after closing iTunes.
                    ApplyProfile(settings);
                    // Clears the flag in the loaded object only; the next FormClosing writes it
                    // again from apprestart.
                    settings.ForceRemember = false;
                }
            }
            else
            {
                this.StartPosition = FormStartPosition.CenterScreen;
            }
		}

        /// <summary>
        /// Runs once the window is visible, so the countdown dialog can be owned by it and shown
        /// modally over it.
        /// </summary>
        private void frmMain_Shown(object sender, System.EventArgs e)
        {
            // has a profile name been passed in?
            if (this.autoprofile != "")
            {
                // set the profile
                ProfileSettings settings = new ProfileSettings(this.autoprofile);
                // The file's values fill the controls. Auto-start additionally requires that the
                // file exists and that its AutoStart flag is set.
                ApplyProfile(settings);

                // automatically start?
                if (settings.AutoStart && File.Exists(this.autoprofile))
                {
                    // setup confirmation window
                    this.confirmer = new frmConfirm();
                    this.confirmer.SetMessage("Your update profile will start in 5 seconds...");
                    this.confirmer.SetTitle("Auto-start iTunesManager update");

                    // start countdown thread
                    this.countdown = new BackgroundWorker();
                    this.countdown.WorkerReportsProgress = true;
                    this.countdown.WorkerSupportsCancellation = true;
                    this.countdown.DoWork += new DoWorkEventHandler(countdown_DoWork);
                    this.countdown.RunWorkerCompleted += new RunWorkerCompletedEventHandler(countdown_RunWorkerCompleted);
                    this.countdown.ProgressChanged += new ProgressChangedEventHandler(countdown_ProgressChanged);
                    // Five-second "autostart" countdown. When it ends uncancelled,
                    // countdown_RunWorkerCompleted launches a run from the controls just filled by
                    // ApplyProfile.
                    this.countdown.RunWorkerAsync(new ConfirmInfo("autostart", 5));

                    // display confirmation
                    this.confirmer.ShowDialog(this);
                    // ShowDialog returns only after the completion handler closes the dialog.
                    // Because that handler runs the whole update modally, disposal waits for the
                    // update to finish.
                    this.countdown.Dispose();
                }
            }
        }

		private void btnExit_Click ( object sender, System.EventArgs e )
		{
            Application.ExitThread();
		}

		private void btnStart_Click ( object sender, System.EventArgs e )
		{
			// Runs with whatever the controls currently hold, not a saved file.
			LaunchProfile ( this.GenerateProfile() );
		}

		/// <summary>
		/// Opens a saved profile and copies its values into the controls; nothing runs until Start
		/// is pressed.
		/// </summary>
		private void btnLoad_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();

			dlg.Multiselect = false;
			dlg.DefaultExt = ".itpx";
			dlg.Filter = "iTunesManager Profile (*.itpx)|*.itpx";
			dlg.FilterIndex = 0;
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			dlg.RestoreDirectory = true;

			if ( dlg.ShowDialog ( this ) == DialogResult.OK )
			{
				// A missing file leaves the controls unchanged.
				if ( File.Exists ( dlg.FileName ) )
				{
					ProfileSettings settings = new ProfileSettings ( dlg.FileName );
					this.ApplyProfile ( settings );
				}
			}
		}

		/// <summary>
		/// Inverse of ApplyProfile: snapshots the controls into a new ProfileSettings. Start, Save,
		/// auto-start and FormClosing all use it.
		/// </summary>
		private ProfileSettings GenerateProfile ()
		{
			ProfileSettings settings = new ProfileSettings ();

			// add music locations
			foreach ( string folder in this.lbLocations.Items )
			{
				settings.MusicLocations.Add ( folder );
			}

			// add file types
			{
				// Extensions may be separated by spaces, semicolons or commas. Each non-empty piece
				// becomes a search pattern "*" + piece in SearchFolder.
				string[] temp = this.txtFileTypes.Text.Split( new char[] {' ', ';', ','}, StringSplitOptions.RemoveEmptyEntries );
				foreach( string ext in temp )
				{
					// For example ".mp3;.wav, .m4a" gives three entries. A piece without a dot,
					// such as "mp3", becomes the pattern "*mp3".
					settings.FileExtensions.Add ( ext );
				}
			}

			// add settings
			settings.RemoveEntries = this.chkRemoveEntries.Checked;
			settings.CloseiTunes = this.chkCloseiTunes.Checked;
			settings.Shutdown = this.chkShutdown.Checked;
			settings.AutoStart = this.chkAutoStart.Checked;
			settings.AutoExit = this.chkAutoExit.Checked;
            settings.RememberSettings = this.chkRemember.Checked;
            settings.StayOnTop = this.chkStayOnTop.Checked;

			return settings;
		}

		/// <summary>
		/// Replaces the location list entirely and sets every option from the profile.
		/// </summary>
		private void ApplyProfile ( ProfileSettings settings )
		{
			// load music locations
			this.lbLocations.Items.Clear ();
			foreach ( string item in settings.MusicLocations )
			{
				this.lbLocations.Items.Add ( item );
			}

			// load file extensions
			this.txtFileTypes.Text = settings.FileExtensionsToString ( " " );

			// load options
			this.chkRemoveEntries.Checked = settings.RemoveEntries;
			this.chkCloseiTunes.Checked = settings.CloseiTunes;
			this.chkShutdown.Checked = settings.Shutdown;
			this.chkAutoStart.Checked = settings.AutoStart;
			this.chkAutoExit.Checked = settings.AutoExit;
            this.chkStayOnTop.Checked = settings.StayOnTop;
            this.chkRemember.Checked = settings.RememberSettings;
            // Set directly because assigning Checked its current value raises no CheckedChanged,
            // so the handler alone could leave TopMost stale.
            this.TopMost = settings.StayOnTop;
		}

		/// <summary>
		/// The progress form must exist before RunWorkerAsync, because the worker reads
		/// progresser.Cancelled. ShowDialog blocks the UI until worker_RunWorkerCompleted closes
		/// it.
		/// </summary>
		private void LaunchProfile(ProfileSettings settings)
		{
			this.Cursor = Cursors.WaitCursor;
			this.progresser = new frmProgress();
			this.progresser.SetMessage("Initializing iTunes Library...");

			// start background thread
			this.worker = new System.ComponentModel.BackgroundWorker();
			this.worker.WorkerReportsProgress = true;
			this.worker.WorkerSupportsCancellation = true;
			this.worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.worker_DoWork);
			this.worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
			this.worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.worker_ProgressChanged);
			this.worker.RunWorkerAsync(settings);

			// display progress
			this.progresser.ShowDialog(this);
		}

        /// <summary>
        /// Runs on the UI thread. It builds the text from the action and CurrentSecond; an unknown
        /// action sets an empty message.
        /// </summary>
        private void countdown_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ConfirmInfo info = (ConfirmInfo)e.UserState;
            string message = "";
            switch (info.Action)
            {
                case "shutdown":
                    message = "Your computer will shutdown in " + info.CurrentSecond + " seconds...";
                    break;

                case "autostart":
                    message = "Your update profile will start in " + info.CurrentSecond + " seconds...";
                    break;

                case "autoexit":
                    message = "The application will close in " + info.CurrentSecond + " seconds...";
                    break;
            }

            this.confirmer.SetMessage(message);
        }

        /// <summary>
        /// Closes the dialog, which releases the ShowDialog call that started this countdown, then
        /// acts on the action.
        /// </summary>
        private void countdown_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // close it
            this.confirmer.Close();
            this.confirmer.Dispose();

            // did it complete normally?
            if (!e.Cancelled)
            {
                // how to proceed?
                ConfirmInfo info = (ConfirmInfo)e.Result;
                switch (info.Action)
                {
                    case "shutdown":
                        // The shutdown request goes first, then the message loop ends.
                        this.DoExitWindows(EWX_SHUTDOWN | EWX_FORCEIFHUNG);
                        Application.ExitThread();
                        break;

                    case "autostart":
                        LaunchProfile(this.GenerateProfile());
                        break;

                    case "autoexit":
                        Application.ExitThread();
                        break;
                }
            }
        }

        /// <summary>
        /// With Seconds = 5 the loop runs for x = 5 down to 1. Each pass sleeps one second, lowers
        /// CurrentSecond by one and reports, giving five updates over about five seconds.
        /// </summary>
        private void countdown_DoWork(object sender, DoWorkEventArgs e)
        {
            ConfirmInfo info = (ConfirmInfo)e.Argument;

            for (int x = info.Seconds; x >= 1; x--)
            {
                // should we cancel?
                if (this.confirmer.IsCancelled)
                {
                    // The cancel flag is checked before each sleep, so a cancel is noticed within
                    // about a second. The Result set here is not read, because the completion
                    // handler skips cancelled runs.
                    e.Cancel = true;
                    e.Result = info;
                    return;
                }
                else
                {
                    // slow it down a tad
                    System.Threading.Thread.Sleep(1000);

                    // set current second and paint it to screen
                    info.CurrentSecond = info.CurrentSecond - 1;
                    this.countdown.ReportProgress(0, info);
                }
            }

            // return info
            e.Result = info;
        }

        /// <summary>
        /// ProgressPercentage is ignored. A CurrentCount of 1 advances the bar one step, and a
        /// positive TotalCount is passed to ProgressValues once, before the adding or removing
        /// begins.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressInfo info = (ProgressInfo)e.UserState;

            if (info.CurrentCount == 1) this.progresser.PerformStep();
            if (info.TotalCount > 0) this.progresser.ProgressValues(info.TotalCount);
            // Carries the progress form's cancel into data.Cancel, which the worker copies into
            // e.Cancel after the removal step.
            if (this.progresser.Cancelled) this.data.Cancel = true;

            this.progresser.SetMessage(info.Message);
        }

        /// <summary>
        /// Runs on the UI thread when the worker ends. It reports any exception, closes the
        /// progress form, and then follows at most one branch: shutdown, else auto-exit, else
        /// closing iTunes.
        /// </summary>
        private void worker_RunWorkerCompleted ( object sender, RunWorkerCompletedEventArgs e )
		{
			// did it fail?
			if (e.Error != null) MessageBox.Show(e.Error.Message, "Update Profile", MessageBoxButtons.OK, MessageBoxIcon.Error);

			// close progress
			this.progresser.Close();
			this.progresser.Dispose();
			this.Cursor = Cursors.Default;

			// did it complete OK?
			if (e.Error == null && e.Cancelled == false && this.worker.CancellationPending == false)
			{
				// shutdown when done?
				if (this.chkShutdown.Checked)
				{
					// setup confirmation window
					this.confirmer = new frmConfirm();
					this.confirmer.SetMessage("Your computer will shutdown in 5 seconds...");
					this.confirmer.SetTitle("Shutting down your computer");

					// start countdown thread
					this.countdown = new BackgroundWorker();
					this.countdown.WorkerReportsProgress = true;
					this.countdown.WorkerSupportsCancellation = true;
					this.countdown.DoWork += new DoWorkEventHandler(countdown_DoWork);
					this.countdown.RunWorkerCompleted += new RunWorkerCompletedEventHandler(countdown_RunWorkerCompleted);
					this.countdown.ProgressChanged += new ProgressChangedEventHandler(countdown_ProgressChanged);
					this.countdown.RunWorkerAsync(new ConfirmInfo("shutdown", 5));

					// display confirmation
					confirmer.ShowDialog(this);
					this.countdown.Dispose();
				}
				else if (this.chkAutoExit.Checked == true)
				{
					// setup confirmation window
					this.confirmer = new frmConfirm();
					this.confirmer.SetMessage("The application will close in 5 seconds...");
					this.confirmer.SetTitle("Exiting iTunesManager");

					// start countdown thread
					this.countdown = new BackgroundWorker();
					this.countdown.WorkerReportsProgress = true;
					this.countdown.WorkerSupportsCancellation = true;
					this.countdown.DoWork += new DoWorkEventHandler(countdown_DoWork);
					this.countdown.RunWorkerCompleted += new RunWorkerCompletedEventHandler(countdown_RunWorkerCompleted);
					this.countdown.ProgressChanged += new ProgressChangedEventHandler(countdown_ProgressChanged);
					this.countdown.RunWorkerAsync(new ConfirmInfo("autoexit", 5));

					// display confirmation
					confirmer.ShowDialog(this);
					this.countdown.Dispose();
				}
				else if (this.chkCloseiTunes.Checked == true)
				{
					// close iTunes
					foreach (Process proc in Process.GetProcesses())
					{
						// Process names are compared in lower case, so "iTunes" matches. Only the
						// first match is handled.
						string name = proc.ProcessName.ToLower();
						if (name == "itunes")
						{
							proc.CloseMainWindow();
							System.Threading.Thread.Sleep(250);
							// Asks iTunes to close its main window, waits briefly, then restarts
							// this app. apprestart makes FormClosing store ForceRemember, so the
							// restarted instance reloads these settings.
							this.apprestart = true;
                            Application.Restart();
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Linear scan over every running process, comparing ids.
		/// </summary>
		private bool ProcessExists ( int id )
		{
			foreach( Process p in Process.GetProcesses() )
			{
				if ( p.Id == id ) return true;
			}

			return false;
		}

		/// <summary>
		/// Runs on the background thread and creates the iTunes COM object here. The progress sent
		/// through ReportProgress is applied on the UI thread.
		/// </summary>
		private void worker_DoWork( object sender, DoWorkEventArgs e )
		{
			// start vars
			ProfileSettings settings = (ProfileSettings)e.Argument;

			// connect to iTunes
			this.itunes = new iTunesAppClass();
			this.playlist = this.itunes.LibraryPlaylist;

			// get tracks
			IITTrackCollection tracks = this.playlist.Tracks;

			// keep track of deleted tracks
			ArrayList dtracks = new ArrayList();

			// save extensions
			this.exts = settings.FileExtensions;

			// reset names
			this.data.ClearAll();
			this.worker.ReportProgress(50, new ProgressInfo("Gathering information...", 0, 0));

			// scan all existing tracks
			foreach( IITTrack track in tracks )
			{
				// make sure it's a file
				if ( track.Kind == ITTrackKind.ITTrackKindFile )
				{
					// Only file-kind tracks carry a disk location; other kinds are ignored.
					string fn = ((IITFileOrCDTrack)track).Location;

					// make sure it exists, if not, delete it
					if ((fn == null) || (File.Exists(fn) == false))
					{
                        // A null location is recorded under a numbered placeholder. For example,
                        // with two entries already deleted, it becomes "(No File Name [3])".
                        this.data.DeleteTrack(fn == null ? "(No File Name [" + (this.data.DeletedTracks.Count + 1) + "])" : fn);
						dtracks.Add ( track );
					}
					else
					{
						// Paths are stored lowercased so that TrackExists lookups in SearchFolder
						// ignore case.
						this.data.ExistingTrack ( fn.ToLower() );
					}
				}
			}

			// scan folders
			this.worker.ReportProgress(50, new ProgressInfo("Scanning through the file locations...", 0, 0));

			foreach( string folder in settings.MusicLocations )
			{
				if ( Directory.Exists ( folder ) )
				{
					// Counting pass: nothing is added yet. The returned count of unknown files
					// feeds TotalCounted, which sizes the progress bar. A return of -1 means the
					// user cancelled.
					int val = this.SearchFolder ( folder, true );
					if ( val == -1 )
					{
						e.Cancel = true;
						return;
					}
					else
					{
						this.data.TotalCounted = this.data.TotalCounted + val;
					}
				}
			}

			// delete tracks
			if ( settings.RemoveEntries )
			{
				// The removals are added to the total so the bar covers both the deletions and the
				// later additions.
				this.data.TotalCounted = this.data.TotalCounted + dtracks.Count;
				this.worker.ReportProgress(50, new ProgressInfo("Removing non-existent entries:\n", this.data.TotalCounted, 0));

				foreach( IITFileOrCDTrack dtrack in dtracks )
				{
					if ( this.progresser.Cancelled )
					{
						e.Cancel = true;
						return;
					}

					this.worker.ReportProgress(50, new ProgressInfo("Removing non-existent entries:\n" + dtrack.Name, 0, 1));
					// Deletes the library entry; the missing file itself is untouched.
					dtrack.Delete();
				}
			}
			else
			{
				this.worker.ReportProgress(50, new ProgressInfo("Adding new track:\n", this.data.TotalCounted, 0));
			}

			// empty tracks
			dtracks.Clear();

			// check cancel
			e.Cancel = this.data.Cancel;

			// scan folders again
			foreach( string folder in settings.MusicLocations )
			{
				if ( Directory.Exists ( folder ) )
				{
					// Adding pass: files that are not known are added to the library, one step
					// each.
					int val = this.SearchFolder ( folder, false );
					if ( val == -1 )
					{
						e.Cancel = true;
						return;
					}
				}
			}

			// done
			this.worker.ReportProgress(100, new ProgressInfo("Cleaning up...", 0, 0));
        }

		/// <summary>
		/// Recursively walks a folder. It returns the number of matching files whose lowercased
		/// path is not known, or -1 as soon as the progress form is cancelled. In counting mode it
		/// only reports; otherwise it adds each file to the store and the playlist.
		/// </summary>
		private int SearchFolder ( string folder, bool countonly )
		{ 
			// make directory info
			DirectoryInfo fold = new DirectoryInfo	( folder + "\\" );
			int count = 0;
            int tries = 0;
            FileInfo[] files = null;

			// search files in folder
			foreach( string ext in this.exts )
			{
                files = null;
                tries = 0;
                // Each extension gets up to 201 attempts (tries 0 through 200), 100 ms apart, so
                // about 20 seconds. If every attempt throws, that extension is skipped for this
                // folder without error.
                while (tries <= 200)
                {
                    try
                    {
                        files = fold.GetFiles("*" + ext);
                        foreach (FileInfo file in files)
                        {
                            // handle cancel
                            if (this.progresser.Cancelled) return -1;

                            // add track if it doesn't exist already
                            string fn = file.FullName;
                            if (this.data.TrackExists(fn.ToLower()) == false)
                            {
                                if (countonly == false)
                                {
                                    this.worker.ReportProgress(50, new ProgressInfo("Adding new track:\n" + Path.GetFileNameWithoutExtension(fn), 0, 1));
                                    this.data.AddTrack(fn);
                                    this.playlist.AddFile(fn);
                                }
                                else
                                {
                                    this.worker.ReportProgress(50, new ProgressInfo("Scanning through the file locations...", 0, 0));
                                }

                                count++;
                            }
                        }

                        // Leaves the retry loop after the files were listed and processed without
                        // an exception.
                        break;
                    }
                    catch {
                        System.Threading.Thread.Sleep(100);
                        tries++;
                    }
                }
            }

            DirectoryInfo[] fols = null;
            tries = 0;

            // search sub folders
            while (tries <= 200)
            {
                try
                {
                    fols = fold.GetDirectories();
                    foreach (DirectoryInfo fol in fols)
                    {
                        if (fol.Name != "." && fol.Name != "..")
                        {
                            int num = this.SearchFolder(fol.FullName, countonly);
                            // Propagates a cancel from any depth straight up to worker_DoWork.
                            if (num == -1) return num;
                            count = count + num;
                        }
                    }
                }
                catch
                {
                    System.Threading.Thread.Sleep(100);
                    tries++;
                    continue;
                }

                break;
            }

			// return count
			return count;
		}

		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			// Does nothing when no location is selected.
			if( this.lbLocations.SelectedIndex >= 0)
			{
				this.lbLocations.Items.RemoveAt ( this.lbLocations.SelectedIndex );
			}
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();

			dlg.ShowNewFolderButton = false;
			dlg.SelectedPath = Environment.GetFolderPath ( Environment.SpecialFolder.MyComputer );
			dlg.RootFolder = Environment.SpecialFolder.Desktop;

			if( dlg.ShowDialog ( this ) == DialogResult.OK )
			{
				// The duplicate check compares exact path strings only.
				if ( this.lbLocations.Items.Contains ( dlg.SelectedPath ) )
				{
                    MessageBox.Show("That music location is already in your list.", "Add Location", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
				}
				else
				{
					this.lbLocations.Items.Add ( dlg.SelectedPath );
				}
			}
		}

		/// <summary>
		/// The shutdown privilege must be enabled on this process token before ExitWindowsEx, which
		/// otherwise refuses a shutdown request. The call order is: open the token, look up the
		/// LUID, enable it, then exit.
		/// </summary>
		private void DoExitWindows(int flag)
		{
			TokenPrivilegesOneLuid tp;
			IntPtr hproc = GetCurrentProcess();
			IntPtr htok = IntPtr.Zero;

			OpenProcessToken(hproc,TOKEN_ADJUST_PRIVILEGES| TOKEN_QUERY,ref htok);
			tp.Count = 1; 
			tp.Luid = 0;
			tp.Attr = SE_PRIVILEGE_ENABLED;
			// Fills the Luid field in place with the local LUID for SeShutdownPrivilege.
			LookupPrivilegeValue( null, SE_SHUTDOWN_NAME, ref tp.Luid );
			AdjustTokenPrivileges( htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero );
			ExitWindowsEx( flag, 0 );
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{
			// check to see if we have a music location
			if ( this.lbLocations.Items.Count == 0 )
			{
                MessageBox.Show("You must specify at least one location in order to save a profile.", "Save Profile", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
			}
			
			// save profile
			SaveFileDialog dlg = new SaveFileDialog();

			dlg.DefaultExt = ".itpx";
			dlg.Filter = "iTunesManager Profile (*.itpx)|*.itpx";
			dlg.FilterIndex = 0;
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			dlg.RestoreDirectory = true;

			if ( dlg.ShowDialog ( this ) == DialogResult.OK )
			{
				ProfileSettings settings = this.GenerateProfile();
				// Writes the current controls, not the last loaded profile.
				settings.SaveSettings ( dlg.FileName );
			}
		}

        private void frmMain_Resize(object sender, EventArgs e)
        {
            this.DoResize();
        }

        /// <summary>
        /// Keeps controls pinned to the right and bottom edges by subtracting fixed offsets. At the
        /// minimum size of 536 by 523, btnStart lands at left 343 and top 447, and lbLocations gets
        /// height 88, matching the designer.
        /// </summary>
        private void DoResize()
        {
            // buttons
            btnStart.Left = this.Width - 193;
            btnStart.Top = this.Height - 76;
            btnExit.Left = this.Width - 107;
            btnExit.Top = this.Height - 76;

            // options box
            gpOptions.Width = this.Width - 40;
            gpOptions.Top = this.Height - 316;

            // add and remove
            btnAdd.Left = this.Width - 193;
            btnAdd.Top = this.Height - 356;
            btnRemove.Left = this.Width - 107;
            btnRemove.Top = this.Height - 356;

            // list
            lbLocations.Height = this.Height - 435;
            lbLocations.Width = this.Width - 40;

            // load, save
            btnLoad.Left = this.Width - 274;
            btnSave.Left = this.Width - 148;
        }

        /// <summary>
        /// Opens the link through the shell's default handler.
        /// </summary>
        private void lnkFreeMusic_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // launch website
            Process.Start("http://www.free-music.example/free-music/");
        }

        private void lbLocations_DragEnter(object sender, DragEventArgs e)
        {
            // Only file-system drops are accepted; any other data shows the no-drop cursor.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
            {
                e.Effect = DragDropEffects.All;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void lbLocations_DragDrop(object sender, DragEventArgs e)
        {
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, false);
            foreach (string file in files)
            {
                // Only directories are added from a drop; files are ignored. Unlike the Add
                // button, there is no duplicate check.
                if (Directory.Exists(file))
                {
                    this.lbLocations.Items.Add(file);
                }
            }
        }

        private void chkStayOnTop_CheckedChanged(object sender, EventArgs e)
        {
            this.TopMost = this.chkStayOnTop.Checked;
        }

        /// <summary>
        /// Always saves the controls and window geometry, whatever the remember option says. Load
        /// decides later whether to apply them.
        /// </summary>
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // generate profile
            ProfileSettings settings = this.GenerateProfile();

            // save window state
            settings.ForceRemember = false;
            if (this.apprestart) settings.ForceRemember = true;
            settings.WindowLeft = this.Left;
            settings.WindowTop = this.Top;
            settings.WindowWidth = this.Width;
            settings.WindowHeight = this.Height;
            settings.HardSave();
        }

        private void btnPlaylists_Click(object sender, EventArgs e)
        {
            frmPlayLists playlists = new frmPlayLists();
            playlists.StartPosition = FormStartPosition.CenterParent;
            // The dialog inherits the main window's always-on-top state so it does not open behind
            // it.
            playlists.TopMost = this.TopMost;
            playlists.ShowDialog();
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            // Looks for ichelp.html next to the executable and opens it through the shell.
            string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Process.Start(path + "\\ichelp.html");
        }
    }

    #endregion
}
