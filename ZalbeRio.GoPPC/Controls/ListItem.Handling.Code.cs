/*
 * Holds the data for one row of a task list (identifier, read and enabled state, media download
 * state, titles, description, date, progress and thumbnail) and orders such rows newest first.
 * TaskListItem is a plain property bag: its two constructors fill in every field except Url, and
 * the full constructor also leaves ThumbnailUrl unset. MyItemComparer casts both arguments to
 * TaskListItem and compares their Date values in reverse.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using ZalbeRio.NewsGatorAPI;

namespace ZalbeRio.GoPPC.Controls
{
    /// <summary>
    /// Sorts TaskListItem objects by Date, newest first; any other object type, or null, throws
    /// when it is cast or read.
    /// </summary>
    public class MyItemComparer : IComparer
    {
        int IComparer.Compare(Object x, Object y)
        {
            TaskListItem c1 = (TaskListItem)x;
            TaskListItem c2 = (TaskListItem)y;

            // The arguments are passed as (y, x), which reverses the order: when x is from an
            // earlier day than y, the result is positive, so x sorts after y. Dates are not
            // strings, so the case-insensitive comparer falls back to the ordinary date
            // comparison.
            return new System.Collections.CaseInsensitiveComparer().Compare(c2.Date, c1.Date);
        }
    }

    public class TaskListItem
    {
        /// <summary>
        /// In the first four values, bit 0 is set for the unread ones and bit 1 for the disabled
        /// ones; FOLDER uses its own bit.
        /// </summary>
        public enum state : uint
        {
            READ_ENABLED = 0x00,
            UNREAD_ENABLED = 0x01,
            READ_DISABLED = 0x02,
            UNREAD_DISABLED = 0x03,
            FOLDER = 0x04
        };

        private string m_taskID;
        private state m_state;
        private ngMediaFetch.MediaState m_mediaState;
        private string m_title;
        private string m_fullTitle;
        private string m_description;
        private DateTime m_date;
        private string m_byteProgress;
        private bool m_hasMedia;
        private bool m_separator;
        private int m_progress;
		private string m_thumbnailUrl;
        private string url;

        private bool m_clipped;

        public bool Clipped
        {
            get { return m_clipped; }
            set { m_clipped = value; }
        }
        public bool Separator
        {
            get { return m_separator; }
            set { m_separator = value; }
        }
        public string TaskID
        {
            get { return m_taskID; }
            set { m_taskID = value; }
        }
        public state State
        {
            get { return m_state; }
            set { m_state = value; }
        }
        public ngMediaFetch.MediaState MediaState
        {
            get { return m_mediaState; }
            set { m_mediaState = value; }
        }
        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }
        public string FullTitle
        {
            get { return m_fullTitle; }
            set { m_fullTitle = value; }
        }
        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }
        public DateTime Date
        {
            get { return m_date; }
            set { m_date = value; }
        }
        public string ByteProgress
        {
            get { return m_byteProgress; }
            set { m_byteProgress = value; }
        }
        public int Progress
        {
            get { return m_progress; }
            set { m_progress = value; }
        }
        public bool HasMedia
        {
            get { return m_hasMedia; }
            set { m_hasMedia = value; }
        }
		public string ThumbnailUrl
		{
			get { return m_thumbnailUrl; }
			set { m_thumbnailUrl = value; }
		}

        public string Url
        {
            get { return url; }
            set { url = value; }
        }


        /// <summary>
        /// Title and FullTitle both start from the same title. ThumbnailUrl and Url are not set
        /// here, so they stay null.
        /// </summary>
        public TaskListItem(string taskID, state state, ngMediaFetch.MediaState mediaState, string title, string description, DateTime date, string byteProgress, int progress, bool hasMedia, bool separator, bool clipped)
        {
            TaskID = taskID;
            State = state;
            MediaState = mediaState;
            Title = title;
            FullTitle = title;
            Description = description;
            Date = date;
            ByteProgress = byteProgress;
            Progress = progress;
            HasMedia = hasMedia;
            Separator = separator;
            Clipped = clipped;
        }

        /// <summary>
        /// A blank item starts as unread and disabled, with no media, Date set to
        /// DateTime.MinValue, and empty strings rather than nulls. Url is still left null.
        /// </summary>
        public TaskListItem()
        {
            TaskID = String.Empty;
            State = state.UNREAD_DISABLED;
            MediaState = ngMediaFetch.MediaState.NOMEDIA;
            Title = String.Empty;
            FullTitle = String.Empty;
            Description = String.Empty;
            Date = DateTime.MinValue;
            ByteProgress = String.Empty;
            Progress = 0;
            HasMedia = false;
            // A fixed default thumbnail address, used until a caller sets its own.
            ThumbnailUrl = "http://a1494.g.akamai.net/f/1494/23830/v0001/msnuuv1.download.akamai.com/23830/thumbs/prod/34/c6/65/01ea2017-0043-4a95-8d31-acb62665c634.jpg";
			Separator = false;
            Clipped = false;
        }
    }
}
