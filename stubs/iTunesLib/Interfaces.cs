// Stands in for the music player's COM library iTunesLib: the members that frmMain calls.
using System.Collections;

namespace iTunesLib
{
    public enum ITTrackKind
    {
        ITTrackKindFile
    }

    public interface IiTunes
    {
        IITLibraryPlaylist LibraryPlaylist { get; }
    }

    public interface IITLibraryPlaylist
    {
        IITTrackCollection Tracks { get; }
        void AddFile(string path);
    }

    public interface IITTrackCollection : IEnumerable
    {
    }

    public interface IITTrack
    {
        ITTrackKind Kind { get; }
        string Name { get; }
        void Delete();
    }

    public interface IITFileOrCDTrack : IITTrack
    {
        string Location { get; }
    }
}
