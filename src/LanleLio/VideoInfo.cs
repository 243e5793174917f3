using SQLite;

namespace LanleLio
{
    /// <summary>
    /// Represents the video info.
    /// </summary>
    [Table("Videos")]
    public class VideoInfo
    {
        /// <summary>
        /// Path and title strings default to empty rather than null.
        /// </summary>
        private string onlinePath = "";
        private string localFileName = "";
        /// <summary>
        /// VideoId is the primary key without AutoIncrement, so callers must assign it. Inserting a
        /// second row with the same id violates the key.
        /// </summary>
        private int videoId;
        private string title = "";
        /// <summary>
        /// Gets or sets the video id.
        /// </summary>
        [PrimaryKey, Indexed]
        public int VideoId { // is PK
            get
            {
                return videoId;
            }
            set
            {
                videoId = value;
            }
        }

        /// <summary>
        /// Stored as a column, so it holds the last value saved, not whether the file is present on
        /// disk now.
        /// </summary>
        private bool localFileExists;

        /// <summary>
        /// Gets or sets the online path of the video info class.
        /// </summary>
        public string OnlinePath
        {
            get
            {
                return onlinePath;
            }
            set
            {
                onlinePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the local file name of the video.
        /// </summary>
        /// <value>The local file name of the video.</value>
        public string LocalFileName
        {
            get
            {
                return localFileName;
            }
            set
            {
                localFileName = value;
            }
        }
        /// <summary>
        /// Gets or sets the title of the video info.
        /// </summary>
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the local file exists.
        /// </summary>
        public bool LocalFileExists
        {
            get
            {
                return localFileExists;
            }
            set
            {
                localFileExists = value;
            }
        }

        /// <summary>
        /// Defaults to 0, so videos saved without an order all share the same position.
        /// </summary>
        int order;

        /// <summary>
        /// Gets or sets the order of the video info.
        /// </summary>
        public int Order
        {
            get
            {
                return order;
            }
            set
            {
                order = value;
            }
        }

        /// <summary>
        /// Defaults to false, so a new VideoInfo is inactive until set.
        /// </summary>
        bool active;
        /// <summary>
        /// Gets or sets a value indicating whether the video info is active.
        /// </summary>
        public bool Active
        {
            get
            {
                return active;
            }
            set
            {
                active = value;
            }
        }
    }
}
