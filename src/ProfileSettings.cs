/*
 * Holds one set of preferences and moves it between memory and two stores: a per-user registry key
 * (HardLoad/HardSave) and a plain-text file of Key:Value lines (LoadSettings/SaveSettings). Every
 * constructor runs Initialize first, so any value a store does not supply keeps its default. The
 * two lists are joined with '|' and then Base64-encoded from UTF-16 bytes before storing, and
 * DecodeSetting reverses both steps on load. ForceRemember and the window bounds go only to the
 * registry store.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using Microsoft.Win32;

namespace iTunesCleanList
{
    public class ProfileSettings
    {
        /// <summary>
        /// Both lists hold strings, and the properties below hand out these same list objects, so a
        /// caller that edits them edits the settings.
        /// </summary>
        private ArrayList locations;
        private ArrayList filetypes;

        private bool removeentries;
        private bool closeitunes;
        private bool shutdown;

        //setting versions for possible settings updates
        private int version;

        //run on system startup?
        private bool autostart;

        //if autostart, should the app close immediately when complete
        private bool autoexit;

        //keep on top of other windows
        private bool stayontop;
        //should it remember the last settings at next startup
        private bool remember;
        //if remember, should it calculate a profile name based on the locations, or just remember the last settings
        private bool forceremember;


        //Main window preferred coordinates for startup
        private int winx;
        /// <summary>
        /// These, with winx, are not set by Initialize, so they stay 0 until HardLoad runs;
        /// HardLoad puts -1 in any that has no stored value.
        /// </summary>
        private int winy;
        private int winw;
        private int winh;
        


        public ProfileSettings()
        {
            Initialize();
        }

        /// <summary>
        /// File values override the Initialize defaults, and any key missing from the file keeps
        /// its default.
        /// </summary>
        public ProfileSettings(string filename)
        {
            Initialize();
            LoadSettings(filename);
        }

        /// <summary>
        /// The lists are kept by reference, not copied, so the caller's later changes to them show
        /// up here; autostart, autoexit and version keep their Initialize values.
        /// </summary>
        public ProfileSettings(ArrayList paths, ArrayList extensions, bool remove, bool close, bool shutdownpc, bool lastsettings, bool topmost)
        {
            Initialize();

            locations = paths;
            filetypes = extensions;
            removeentries = remove;
            closeitunes = close;
            shutdown = shutdownpc;
            remember = lastsettings;
            stayontop = topmost;
            forceremember = false;
        }

        /// <summary>
        /// Defaults shared by every constructor; HardLoad's own fallbacks differ for some keys,
        /// e.g. RemoveEntries and ForceRemember fall back to true there but are false here.
        /// </summary>
        private void Initialize()
        {
            locations = new ArrayList();
            filetypes = new ArrayList();
            removeentries = false;
            closeitunes = false;
            shutdown = false;
            version = 1;
            autostart = false;
            autoexit = false;
            remember = true;
            stayontop = true;
            forceremember = false;
        }


        public void HardLoad()
        {
            // CreateSubKey opens the key or creates it, so on a first run every GetValue below
            // returns its fallback.
            RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\QuataNo\iTunesApp");
            // This fallback goes through DecodeSetting like a stored value, so it must be in the
            // form EncodeValue produces.
            string defaultext = "LgBtAHAAMwB8AC4AdwBhAHYAfAAuAG0AcAA0AHwALgBtADQAYQB8AC4AbQA0AHAAfAAuAG0ANABiAHwALgBtADQAcgB8AC4AbQA0AHYAfAAuADMAZwBwAHwALgBhAGEAYwA=";
            // A missing value gives "", which DecodeSetting turns into an empty list.
            locations = DecodeSetting((string)key.GetValue("MusicLocations", ""));
            filetypes = DecodeSetting((string)key.GetValue("FileExtensions", defaultext));

            // HardSave stores the flags as the strings "True"/"False", which Convert.ToBoolean
            // parses back; any other text makes it throw FormatException.
            removeentries = Convert.ToBoolean(key.GetValue("RemoveEntries", true));
            closeitunes = Convert.ToBoolean(key.GetValue("CloseiTunes", false));
            shutdown = Convert.ToBoolean(key.GetValue("ShutdownPC", false));
            autostart = Convert.ToBoolean(key.GetValue("AutoStart", false));
            autoexit = Convert.ToBoolean(key.GetValue("AutoExit", false));
            remember = Convert.ToBoolean(key.GetValue("RememberSettings", true));
            forceremember = Convert.ToBoolean(key.GetValue("ForceRemember", true));
            stayontop = Convert.ToBoolean(key.GetValue("StayOnTop", true));

            // Version is stored as a number; a missing value falls back to the field's current
            // value, 1 after Initialize.
            version = Convert.ToInt32(key.GetValue("Version", version));

            //Define default window width and height values to prevent startup issues with older settings and corrupted data
            winx = Convert.ToInt32(key.GetValue("WinX", -1));
            winy = Convert.ToInt32(key.GetValue("WinY", -1));
            winw = Convert.ToInt32(key.GetValue("WinW", -1));
            winh = Convert.ToInt32(key.GetValue("WinH", -1));

            key.Close();
        }

        /// <summary>
        /// Flags are written as strings and Version and the window values as integers, matching how
        /// HardLoad reads them back.
        /// </summary>
        public void HardSave()
        {
            RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\QuataNo\iTunesApp");
            // An empty list joins to "", and the Base64 of zero bytes is also "", so it reads back
            // as an empty list rather than one empty entry.
            key.SetValue("MusicLocations", EncodeValue(MusicLocationsToString()));
            key.SetValue("FileExtensions", EncodeValue(FileExtensionsToString()));
            key.SetValue("RemoveEntries", removeentries.ToString());
            key.SetValue("CloseiTunes", closeitunes.ToString());
            key.SetValue("ShutdownPC", shutdown.ToString());
            key.SetValue("AutoStart", autostart.ToString());
            key.SetValue("AutoExit", autoexit.ToString());
            key.SetValue("RememberSettings", remember.ToString());
            key.SetValue("ForceRemember", forceremember.ToString());
            key.SetValue("StayOnTop", stayontop.ToString());
            key.SetValue("Version", version);
            
            key.SetValue("WinX", winx);
            key.SetValue("WinY", winy);
            key.SetValue("WinW", winw);
            key.SetValue("WinH", winh);

            key.Close();
        }

        /// <summary>
        /// Reverses EncodeValue and the '|' join: the stored form of "a|b" decodes to "a|b" and
        /// gives the list ["a", "b"]. An entry that itself held '|' comes back as several entries,
        /// and text that is not valid Base64 throws FormatException.
        /// </summary>
        private ArrayList DecodeSetting(string s)
        {
            ArrayList arr = new ArrayList();

            // Without this check, "" would decode to "" and Split would return one empty entry.
            if (s != "")
            {
                string[] values = DecodeValue(s).Split(new char[] { '|' });

                foreach(string value in values)
                {
                    arr.Add(value);
                }
            }

            return arr;
        }

        /// <summary>
        /// Keys match case-insensitively, blank lines and unknown keys are skipped, and a later
        /// line for a key overwrites an earlier one. The value is the text between the first ':'
        /// and any second one, which is enough for the stored forms because Base64 and True/False
        /// hold no ':'.
        /// </summary>
        public void LoadSettings(string filename)
        {
            using (StreamReader reader = new StreamReader(filename))
            {
                string line = "";
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim() != "")
                    {
                        string s = line.Trim();
                        string[] parts = s.Split(new char[] { ':' });

                        switch (parts[0].ToLower())
                        {
                            case "musiclocations":
                                locations = DecodeSetting(parts[1]);
                                break;
                            case "fileextensions":
                                filetypes = DecodeSetting(parts[1]);
                                break;
                            case "removeentries":
                                removeentries = Convert.ToBoolean(parts[1]);
                                break;
                            case "closeitunes":
                                closeitunes = Convert.ToBoolean(parts[1]);
                                break;
                            case "shutdownpc":
                                shutdown = Convert.ToBoolean(parts[1]);
                                break;
                            case "autostart":
                                autostart = Convert.ToBoolean(parts[1]);
                                break;
                            case "autoexit":
                                autoexit = Convert.ToBoolean(parts[1]);
                                break;
                            case "remembersettings":
                                remember = Convert.ToBoolean(parts[1]);
                                break;
                            case "stayontop":
                                stayontop = Convert.ToBoolean(parts[1]);
                                break;
                            case "version":
                                version = Convert.ToInt32(parts[1]);
                                break;
                            default:
                                break;
                        }

                        
                    }
                }
            }
        }

        /// <summary>
        /// StreamWriter replaces any existing file; each line is written in the Key:Value form that
        /// LoadSettings reads.
        /// </summary>
        public void SaveSettings(string filename)
        {

            using (StreamWriter writer = new StreamWriter(filename))
            {
                writer.WriteLine("Version:" + version);
                writer.WriteLine("MusicLocations:" + EncodeValue(MusicLocationsToString()));
                writer.WriteLine("FileExtensions:" + EncodeValue(FileExtensionsToString()));
                writer.WriteLine("RemoveEntries:" + removeentries.ToString());
                writer.WriteLine("CloseiTunes:" + closeitunes.ToString());
                writer.WriteLine("ShutdownPC:" + shutdown.ToString());
                writer.WriteLine("AutoStart:" + autostart.ToString());
                writer.WriteLine("AutoExit:" + autoexit.ToString());
                writer.WriteLine("RememberSettings:" + remember.ToString());
                writer.WriteLine("StayOnTop:" + stayontop.ToString());
            }
        }

        public string FileExtensionsToString()
        {
            return FileExtensionsToString(@"|");
        }

        /// <summary>
        /// Puts the delimiter before each entry and then drops the first character: ["mp3", "wav"]
        /// gives "|mp3|wav" and then "mp3|wav". Substring(1) removes one character, so the whole
        /// leading delimiter goes only when it is one character long; an empty list gives "".
        /// </summary>
        public string FileExtensionsToString(string delimiter)
        {
            string retval = "";

            foreach (string s in filetypes)
                retval += delimiter + s;

            if (retval.Length > 0)
                retval = retval.Substring(1);

            return retval;
        }

        /// <summary>
        /// By C# overload rules a call with no argument binds here rather than to the
        /// optional-parameter overload below.
        /// </summary>
        public string MusicLocationsToString()
        {
            return MusicLocationsToString(@"|");
        }

        public string MusicLocationsToString(string delimiter = @"|")
        {
            string retval = "";

            foreach (string s in locations)
                retval += delimiter + s;

            if (retval.Length > 0)
                retval = retval.Substring(1);

            return retval;
        }

        /// <summary>
        /// Encoding.Unicode gives UTF-16 little-endian bytes, so "a" becomes 61 00 and then "YQA=";
        /// the result never contains '|' or ':'.
        /// </summary>
        private string EncodeValue(string data)
        {
            byte[] b = System.Text.Encoding.Unicode.GetBytes(data);
            return Convert.ToBase64String(b);
        }

        private string DecodeValue(string data)
        {
            byte[] b = Convert.FromBase64String(data);
            return System.Text.Encoding.Unicode.GetString(b);
        }

        /// <summary>
        /// The getter returns the live list, so adding to it changes what HardSave and SaveSettings
        /// write.
        /// </summary>
        public ArrayList MusicLocations
        {
            set { locations = value; }
            get { return locations; }
        }

        public ArrayList FileExtensions
        {
            set { filetypes = value; }
            get { return filetypes; }
        }

        public bool RemoveEntries
        {
            set { removeentries = value; }
            get { return removeentries; }
        }

        public bool CloseiTunes
        {
            get { return closeitunes; }
            set { closeitunes = value; }
        }

        public bool Shutdown
        {
            get { return shutdown; }
            set { shutdown = value; }
        }

        public bool AutoStart
        {
            get { return autostart; }
            set { autostart = value; }
        }

        public bool AutoExit
        {
            get { return autoexit; }
            set { autoexit = value; }
        }

        public bool RememberSettings
        {
            get { return remember; }
            set { remember = value; }
        }

        public bool ForceRemember
        {
            get { return forceremember; }
            set { forceremember = value; }
        }

        public bool StayOnTop
        {
            get { return stayontop; }
            set { stayontop = value; }
        }

        public int Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// The window values reach a store only through HardSave, and -1 means HardLoad found
        /// nothing stored.
        /// </summary>
        public int WindowLeft
        {
            get { return winx; }
            set { winx = value; }
        }

        public int WindowTop
        {
            get { return winy; }
            set { winy = value; }
        }

        public int WindowWidth
        {
            get { return winw; }
            set { winw = value; }
        }

        public int WindowHeight
        {
            get { return winh; }
            set { winh = value; }
        }
    }
}
