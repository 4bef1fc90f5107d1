/*
 * Tests the main window end to end against a throwaway library. Each test gets its own temp
 * folder, points ITUNES_LIBRARY at a library.txt inside it, and deletes the stored registry
 * settings before and after. Every window is created and driven on a single shared STA thread fed
 * from a queue, and private controls and methods are reached by reflection. The library file holds
 * one track location per line, so the tests assert its exact lines.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using iTunesCleanList;
using Microsoft.Win32;
using Xunit;

namespace iTunesCleanList.Tests
{
    // Drives the main window as Program starts it: no stored settings, a temporary library file.
    public class FrmMainTests : IDisposable
    {
        /// <summary>
        /// A window started with no stored settings shows this list, and the tests compare against
        /// it.
        /// </summary>
        private const string DefaultTypes = ".mp3 .wav .mp4 .m4a .m4p .m4b .m4r .m4v .3gp .aac";
        private readonly string dir;
        private readonly string library;
        private readonly string music;

        public FrmMainTests()
        {
            // Settings left by an earlier test would otherwise load into every new window.
            ForgetSettings();
            // xunit builds a new instance for each test, so each test gets a fresh uniquely named
            // folder.
            dir = Path.Combine(Path.GetTempPath(), "cleanlist-" + Guid.NewGuid().ToString("N"));
            music = Path.Combine(dir, "music");
            // Creating music\sub also creates music, and sub lets tests check that files in nested
            // folders are found.
            Directory.CreateDirectory(Path.Combine(music, "sub"));
            library = Path.Combine(dir, "library.txt");
            // This is process-wide and is read on each connect. The library file itself is not
            // created here, so a test that never writes it can check that it stays absent.
            Environment.SetEnvironmentVariable("ITUNES_LIBRARY", library);
        }

        private static void ForgetSettings()
        {
            // Passing false means a missing key raises no error.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\QuataNo\iTunesApp", false);
        }

        public void Dispose()
        {
            ForgetSettings();
            // Deleting recursively also removes the music files and the library.
            Directory.Delete(dir, true);
        }

        // Mono's Windows Forms marshals to the first thread that made a control, so every test
        // runs its windows on one thread of their own, free of xunit's synchronization context.
        private static readonly BlockingCollection<Action> uiWork = new BlockingCollection<Action>();

        /// <summary>
        /// One background STA thread serves every test, so it never keeps the test process alive.
        /// </summary>
        static FrmMainTests()
        {
            Thread thread = new Thread(() =>
            {
                // The loop blocks until work arrives, then runs the queued actions one at a time
                // in order.
                foreach (Action action in uiWork.GetConsumingEnumerable()) action();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Queues body on the UI thread and blocks until it ends. An exception or failed assert
        /// inside it is rethrown here, wrapped, so xunit reports it.
        /// </summary>
        private static void OnUiThread(Action body)
        {
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            uiWork.Add(() =>
            {
                try { body(); }
                catch (Exception e) { error = e; }
                // This runs after the catch, so the waiting test is released even when body fails.
                done.Set();
            });
            // A job that runs on instead of ending fails here rather than hanging the run.
            if (!done.Wait(TimeSpan.FromSeconds(30))) throw new TimeoutException("The window did not finish.");
            if (error != null) throw new Exception("UI thread failed", error);
        }

        private static T Get<T>(Form form, string name)
        {
            // The field is read by name, so renaming a control makes GetField return null and this
            // call throw.
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static frmMain Open(frmMain form)
        {
            form.Show();
            // Pending messages run so the window's load and show handlers finish before the test
            // inspects it.
            Application.DoEvents();
            return form;
        }

        private void SetUp(frmMain form, string types, bool remove)
        {
            ListBox locations = Get<ListBox>(form, "lbLocations");
            // Locations loaded from settings or profiles are dropped, so only the temp music
            // folder is scanned.
            locations.Items.Clear();
            locations.Items.Add(music);
            Get<TextBox>(form, "txtFileTypes").Text = types;
            Get<CheckBox>(form, "chkRemoveEntries").Checked = remove;
        }

        // Runs the window's message loop as Program does, calling step on each tick until it
        // returns true.
        private static void Run(frmMain form, Func<bool> step)
        {
            // The timer ticks on the UI thread's message loop every 100 ms. ExitThread ends
            // Application.Run, and if step never returns true, OnUiThread's 30 second wait fails
            // the test.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    if (!step()) return;
                    timer.Stop();
                    Application.ExitThread();
                };
                timer.Start();
                Application.Run(form);
            }
        }

        // What btnSave_Click writes once its file dialog is answered.
        private static void SaveProfile(frmMain form, string profile)
        {
            // GenerateProfile is private, so it is invoked by reflection to build settings from
            // the current controls.
            ProfileSettings settings = (ProfileSettings)typeof(frmMain)
                .GetMethod("GenerateProfile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
            settings.SaveSettings(profile);
        }

        private string Touch(string name)
        {
            string path = Path.Combine(music, name);
            // This writes an empty file; the returned full path is the form in which the library
            // stores entries.
            File.WriteAllText(path, "");
            return path;
        }

        [Fact]
        public void StartShowsIconImagesAndHardLoadDefaults()
        {
            OnUiThread(() =>
            {
                frmMain form = Open(new frmMain());
                Assert.Equal(16, form.Icon.Width);
                Assert.NotNull(Get<Button>(form, "btnHelp").Image);
                Assert.NotNull(Get<LinkLabel>(form, "lnkFreeMusic").Image);
                Assert.Equal(DefaultTypes, Get<TextBox>(form, "txtFileTypes").Text);
                Assert.True(Get<CheckBox>(form, "chkRemoveEntries").Checked);
                Assert.True(Get<CheckBox>(form, "chkRemember").Checked);
                form.Close();
            });
        }

        [Fact]
        public void SavedProfileIsAppliedWhenTheProgramStartsWithIt()
        {
            string profile = Path.Combine(dir, "profile.itpx");
            OnUiThread(() =>
            {
                frmMain form = Open(new frmMain());
                // Types ".mp3 .ogg", remove unchecked, auto-exit on and stay-on-top off are all
                // values that differ from the defaults.
                SetUp(form, ".mp3 .ogg", false);
                Get<CheckBox>(form, "chkAutoExit").Checked = true;
                Get<CheckBox>(form, "chkStayOnTop").Checked = false;
                SaveProfile(form, profile);
                form.Close();

                // This constructor takes a profile path and must apply its contents in place of
                // the defaults.
                frmMain loaded = Open(new frmMain(profile));
                // Exactly one location is expected: the music folder saved above.
                Assert.Equal(new object[] { music }, Get<ListBox>(loaded, "lbLocations").Items.Cast<object>());
                Assert.Equal(".mp3 .ogg", Get<TextBox>(loaded, "txtFileTypes").Text);
                Assert.False(Get<CheckBox>(loaded, "chkRemoveEntries").Checked);
                Assert.True(Get<CheckBox>(loaded, "chkAutoExit").Checked);
                Assert.False(loaded.TopMost);
                loaded.Close();
            });
        }

        // Closing stores the settings; the next start applies them when "Remember last settings"
        // is checked, or once after the close-the-player restart (apprestart) even when it is not.
        [Theory]
        [InlineData(true, false, ".flac")]
        [InlineData(false, false, DefaultTypes)]
        [InlineData(false, true, ".flac")]
        public void ClosingStoresSettingsForTheNextStart(bool remember, bool apprestart, string expected)
        {
            OnUiThread(() =>
            {
                frmMain form = Open(new frmMain());
                SetUp(form, ".flac", true);
                Get<CheckBox>(form, "chkRemember").Checked = remember;
                // The private restart flag is set by reflection to act like a window closed for a
                // player restart.
                typeof(frmMain).GetField("apprestart", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, apprestart);
                form.Close();

                frmMain next = Open(new frmMain());
                // With remember and apprestart both false, the stored ".flac" is ignored and the
                // defaults return; if either is true, ".flac" is loaded.
                Assert.Equal(expected, Get<TextBox>(next, "txtFileTypes").Text);
                next.Close();
            });
        }

        private void Cleanup(bool remove, string types = ".mp3")
        {
            OnUiThread(() =>
            {
                frmMain form = Open(new frmMain());
                SetUp(form, types, remove);
                Get<Button>(form, "btnStart").PerformClick();
                // When PerformClick returns, the progress dialog must already be closed and
                // disposed, so the cleanup has fully run.
                Assert.True(Get<Form>(form, "progresser").IsDisposed);
                form.Close();
            });
        }

        [Fact]
        public void StartRemovesMissingEntriesAndAddsNewFiles()
        {
            string kept = Touch("a.mp3");
            string added = Touch(Path.Combine("sub", "b.mp3"));
            Touch("c.txt");
            // The library starts with a real file, a missing file and an empty line, which the
            // library reads as a null location.
            File.WriteAllLines(library, new[] { kept, Path.Combine(dir, "gone.mp3"), "" });

            Cleanup(true);
            // The missing entry and the empty line are removed, c.txt is skipped by type, and
            // sub\b.mp3 is appended.
            Assert.Equal(new[] { kept, added }, File.ReadAllLines(library));
            Cleanup(true);
            // A second run changes nothing, so existing entries are not added twice.
            Assert.Equal(new[] { kept, added }, File.ReadAllLines(library));
            // Commas and doubled spaces between types still match .mp3, so the result is the same.
            Cleanup(true, ".wav, .mp3  .m4a");
            Assert.Equal(new[] { kept, added }, File.ReadAllLines(library));
        }

        [Fact]
        public void StartThatFailsShowsTheErrorAndDoesNotShutDown()
        {
            Touch("a.mp3");
            // The folder does not exist, so connecting to the library throws and the cleanup
            // fails.
            Environment.SetEnvironmentVariable("ITUNES_LIBRARY", Path.Combine(dir, "missing", "library.txt"));
            string shown = null;
            bool confirmed = false;
            OnUiThread(() =>
            {
                frmMain form = Open(new frmMain());
                SetUp(form, ".mp3", true);
                Get<CheckBox>(form, "chkShutdown").Checked = true;
                // Ticks fire only while a message loop runs, so they answer the modal windows the
                // click opens.
                using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    // Answers whatever window the finished cleanup opens over the main window.
                    timer.Tick += (s, e) =>
                    {
                        foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                        {
                            if (open is frmConfirm)
                            {
                                confirmed = true;
                                ((Button)open.Controls.Find("btnCancel", true)[0]).PerformClick();
                            }
                            else if (!(open is frmMain) && !(open is frmProgress))
                            {
                                shown = open.Text;
                                open.Close();
                            }
                        }
                    };
                    timer.Start();
                    Get<Button>(form, "btnStart").PerformClick();
                }
                form.Close();
            });

            Assert.False(confirmed);
            // The only other window expected is the error box titled "Update Profile", with no
            // countdown after it.
            Assert.Equal("Update Profile", shown);
        }

        [Fact]
        public void StartKeepsMissingEntriesWhenRemoveIsUnchecked()
        {
            string gone = Path.Combine(dir, "gone.mp3");
            string added = Touch("b.mp3");
            // The only entry points to a file that does not exist.
            File.WriteAllLines(library, new[] { gone });

            Cleanup(false);
            // With remove unchecked the missing entry stays, and the new file is appended after
            // it.
            Assert.Equal(new[] { gone, added }, File.ReadAllLines(library));
        }

        [Fact]
        public void CancelDuringAutoStartCountdownLeavesTheLibraryUntouched()
        {
            Touch("a.mp3");
            string profile = Path.Combine(dir, "auto.itpx");
            OnUiThread(() =>
            {
                frmMain form = Open(new frmMain());
                SetUp(form, ".mp3", true);
                // With auto-start saved in the profile, a window opened with it begins a countdown
                // before cleaning.
                Get<CheckBox>(form, "chkAutoStart").Checked = true;
                SaveProfile(form, profile);
                form.Close();
            });

            bool pressed = false;
            OnUiThread(() =>
            {
                // Cancel is pressed once, as soon as the countdown opens; the loop ends on the
                // first later tick that finds no countdown open.
                Run(new frmMain(profile), () =>
                {
                    Form confirm = Application.OpenForms.OfType<frmConfirm>().FirstOrDefault();
                    if (!pressed && confirm != null)
                    {
                        ((Button)confirm.Controls.Find("btnCancel", true)[0]).PerformClick();
                        pressed = true;
                    }
                    return pressed && confirm == null;
                });
            });

            Assert.True(pressed);
            // The library writes its file only when a track is added or deleted, so its absence
            // shows the cleanup never ran.
            Assert.False(File.Exists(library));
        }
    }
}
