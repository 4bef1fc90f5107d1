/*
 * Three state holders. iTunesData keeps paths in three lists (added, deleted and existing),
 * lowercasing them in its add methods so TrackExists matches without regard to case, along with
 * two counters and a cancel flag that ClearAll resets together. ConfirmInfo pairs an action text
 * with a number of seconds and a current second that starts equal to it. ProgressInfo carries a
 * message, a total and a current count, plus a cancel flag.
 */
using System;
using System.Collections;

namespace iTunesCleanList
{
    public class iTunesData
    {
        private ArrayList addedtracks;
        private ArrayList deletedtracks;
        private ArrayList existingtracks;
        private int totalcounted = 0;
        private int current = 0;

        private bool cancel;

        public iTunesData()
        {
            addedtracks = new ArrayList();
            deletedtracks = new ArrayList();
            existingtracks = new ArrayList();
            totalcounted = 0;
            current = 0;
            cancel = false;
        }

        /// <summary>
        /// Clears in place, so the list objects stay the same and any references already handed out
        /// by the properties also see them emptied.
        /// </summary>
        public void ClearAll()
        {
            addedtracks.Clear();
            deletedtracks.Clear();
            existingtracks.Clear();
            totalcounted = 0;
            current = 0;
            cancel = false;
        }

        /// <summary>
        /// ToLower uses the current culture, a null path throws NullReferenceException, and
        /// duplicates are kept.
        /// </summary>
        public void AddTrack(string path)
        {
            addedtracks.Add(path.ToLower());
        }

        public void DeleteTrack(string path)
        {
            deletedtracks.Add(path.ToLower());
        }

        public void ExistingTrack(string path)
        {
            existingtracks.Add(path.ToLower());
        }

        /// <summary>
        /// ArrayList.Contains scans the whole list with ordinal string equality, so the cost grows
        /// with the list; paths put in through the ExistingTracks setter match only if they are
        /// already lowercase.
        /// </summary>
        public bool TrackExists(string path)
        {
            return existingtracks.Contains(path.ToLower());
        }

        public ArrayList DeletedTracks
        {
            set { deletedtracks = value; }
            get { return deletedtracks; }
        }

        public ArrayList AddedTracks
        {
            set { addedtracks = value; }
            get { return addedtracks; }
        }

        public ArrayList ExistingTracks
        {
            set { existingtracks = value; }
            get { return existingtracks; }
        }

        public int TotalCounted
        {
            set { totalcounted = value; }
            get { return totalcounted; }
        }

        public int CurrentTotal
        {
            set { current = value; }
            get { return current; }
        }

        public bool Cancel
        {
            set { cancel = value; }
            get { return cancel; }
        }
    }

    public class ConfirmInfo
    {
        private string action;
        private int seconds;
        private int currsec;

        /// <summary>
        /// The countdown starts full, e.g. new ConfirmInfo(x, 10) sets both Seconds and
        /// CurrentSecond to 10.
        /// </summary>
        public ConfirmInfo(string theaction, int secs)
        {
            action = theaction;
            seconds = secs;
            currsec = secs;
        }

        public string Action
        {
            get { return action; }
            set { action = value; }
        }

        public int Seconds
        {
            get { return seconds; }
            set { seconds = value; }
        }

        public int CurrentSecond
        {
            get { return currsec; }
            set { currsec = value; }
        }


    }

    public class ProgressInfo
    {
        private string message;
        private int totalcount;
        private int currentcount;

        private bool cancel;

        /// <summary>
        /// Cancel starts false whatever the arguments are.
        /// </summary>
        public ProgressInfo(string msg, int total, int curr)
        {
            message = msg;
            totalcount = total;
            currentcount = curr;
            cancel = false;
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public int TotalCount
        {
            get { return totalcount; }
            set { totalcount = value; }
        }

        public int CurrentCount
        {
            get { return currentcount; }
            set { currentcount = value; }
        }

        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }
    }
}
