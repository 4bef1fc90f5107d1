// Stands in for the music player's COM library iTunesLib. The library is a plain text file, one
// track's file location a line: ITUNES_LIBRARY names it, else "iTunes Library.txt" in the user's
// Personal folder. Every change is written to the file at once. When the file's folder is missing,
// the player cannot be reached and connecting fails as the COM class does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace iTunesLib
{
    public class iTunesAppClass : IiTunes
    {
        private readonly Library library;

        public iTunesAppClass()
        {
            string path = Environment.GetEnvironmentVariable("ITUNES_LIBRARY");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "iTunes Library.txt");
            if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(path))))
                throw new COMException("The player cannot be reached: " + path);
            library = new Library(path);
        }

        public IITLibraryPlaylist LibraryPlaylist
        {
            get { return library; }
        }
    }

    internal class Library : IITLibraryPlaylist, IITTrackCollection
    {
        private readonly string path;
        private readonly List<Track> tracks = new List<Track>();

        public Library(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                    tracks.Add(new Track(this, line == "" ? null : line));
            }
        }

        public IITTrackCollection Tracks
        {
            get { return this; }
        }

        public IEnumerator GetEnumerator()
        {
            return tracks.ToArray().GetEnumerator();
        }

        public void AddFile(string file)
        {
            tracks.Add(new Track(this, file));
            Save();
        }

        internal void Delete(Track track)
        {
            tracks.Remove(track);
            Save();
        }

        private void Save()
        {
            File.WriteAllLines(path, tracks.ConvertAll(t => t.Location));
        }
    }

    internal class Track : IITFileOrCDTrack
    {
        private readonly Library library;

        public Track(Library library, string location)
        {
            this.library = library;
            Location = location;
        }

        public string Location { get; private set; }

        public ITTrackKind Kind
        {
            get { return ITTrackKind.ITTrackKindFile; }
        }

        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(Location); }
        }

        public void Delete()
        {
            library.Delete(this);
        }
    }
}
