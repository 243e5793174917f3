/*
 * Lists examination videos from the local database with their download state, and lets the user
 * play one, download one, or download every missing one. OnCreateView counts the downloaded videos
 * for the "(n/m)" label and binds the list to VideoCustomListAdapter. A tap goes through
 * ShowVideo, which either opens VideoPlayerFragment or offers a download. Downloads run through
 * setWebClientDownload on a WebClient. Its Completed handler updates the database flag, refreshes
 * the list and counts, and in download-all mode starts the next missing video. The adapter's item
 * list is shared by the click, completion and counting code, so its VideoInfo objects hold the
 * current flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Java.Lang;

using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;


namespace LanleLio.Droid
{
    public class VideoListFragment : Fragment
    {
        public static readonly string NAVIGATIONID = "navigationid";
        /// <summary>
        /// Passed to VideoPlayerFragment in gotoVideo.
        /// </summary>
        int navigationIdToPopBackTo;

        // List ids
        VideoCustomListAdapter adapterList;
        ListView mListView;

        // Buttons
        Button mDownloadAllBtn;

        TextView mVideoCountLbl;

        TextView mVideoExcerptPortuguese;

        /// <summary>
        /// Downloaded and total counts behind the "(n/m)" label. They are recomputed in
        /// OnCreateView and Completed and read by the progress callback.
        /// </summary>
        int homanyDownloaded = 0;
        int outOfHowMany     = 0;

        // Fires when the this fragment is created
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        // Method that creates new Instance of the Videolist fragment
        public static VideoListFragment NewInstance()
        {
            return new VideoListFragment { Arguments = new Bundle() };
        }

        // Fires when the fragment is created in the view
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.videofragmentlayout, container, false);

            mListView = (ListView)view.FindViewById(Resource.Id.videoList);

            mVideoCountLbl = (TextView)view.FindViewById(Resource.Id.videoCountLbl);

            mDownloadAllBtn = (Button)view.FindViewById(Resource.Id.downloadAllBtn);

            mVideoExcerptPortuguese = view.FindViewById<TextView>(Resource.Id.videoExcerptPortugueseLink);

            // The link text comes from a string resource and is wrapped in an HTML anchor.
            // LinkMovementMethod makes the anchor respond to taps.
            var PortugueBrazilVideoLink = Context.Resources.GetString(Resource.String.PortugueBrazilVideoLink);
            var HtmlExctractPortugue    = @"<font color=""#3366CC""> <a href=""https://www.youtube.com/watch?v=x1BfIfB5_ak""   style=""color:#3366CC"">" + PortugueBrazilVideoLink +"</a></font>";
            mVideoExcerptPortuguese.TextFormatted = Android.Text.Html.FromHtml(HtmlExctractPortugue);
            mVideoExcerptPortuguese.SetTextSize(ComplexUnitType.Sp, 16);
            mVideoExcerptPortuguese.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;

            // A null result from the database is treated as an empty list.
            var videos = MainActivity.Database.GetVideos(true);
            if (videos == null)
                videos = new List<VideoInfo>();

            // The counts are assigned inside the loop, so an empty list leaves both at zero; 0
            // equals 0, and the download-all button is then hidden. Example: 5 videos with 2
            // missing give "(3/5) ".
            int notDownloadedCount = 0;
            foreach (var video in videos)
            {
                if (!video.LocalFileExists)
                {
                    notDownloadedCount++;
                }
                homanyDownloaded = videos.Count - notDownloadedCount;
                outOfHowMany = videos.Count;
            }

            if(homanyDownloaded == outOfHowMany)
            {
                mDownloadAllBtn.Visibility = ViewStates.Gone;
            }

            mVideoCountLbl.Text = "(" + homanyDownloaded.ToString() + "/" + outOfHowMany.ToString() + ") ";

            // Starts download-all mode with the first list item that is missing both by its flag
            // and on disk; an exception while checking the file counts as missing. If no item
            // qualifies, videoId stays 0 and nothing starts.
            mDownloadAllBtn.Click += delegate (object a, EventArgs c)
            {
                // Only one video is downloaded at once currently
                int videoId = 0;
                foreach (VideoInfo vid in adapterList.Items)
                {
                    if (!vid.LocalFileExists)
                    {
                        string path = System.IO.Path.Combine(SharedDB.VideoLocation, vid.LocalFileName);
                        try
                        {
                            if (!System.IO.File.Exists(path))
                            {
                                videoId = vid.VideoId;
                                break;
                            }
                        }
                        catch(System.Exception e)
                        {
                            videoId = vid.VideoId;
                            break;
                        }
                    }
                }
                if (videoId > 0)
                {
                    // The button stays disabled until the chain of downloads ends in Completed.
                    mDownloadAllBtn.Enabled = false;
                    setWebClientDownload(videoId, "true");
                }
            };

            // for the grid
            adapterList = new VideoCustomListAdapter(this.Activity, videos);
            mListView.Adapter = adapterList;
            mListView.ItemClick += OnListItemClick;

            return view;
        }

        // Event called when the user clicks one of the videos
        void OnListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The position indexes the adapter's shared list, which is the order the rows are
            // drawn in.
            var video = adapterList.Items[e.Position];

            ShowVideo(video.VideoId);
        }

        // Method that shows the video after it has been downloaded
        void ShowVideo(int videoId)
        {
            // An id of zero or less keeps a fresh VideoInfo instead of a database record.
            var video = new VideoInfo();
            if (videoId > 0)
            {
                video = MainActivity.Database.GetVideo(videoId);
            }

            // double check the video exists
            if (video.LocalFileExists)
            {
                // A record can claim a local file that has since been deleted. The flag is then
                // reset and saved, so the list and later checks agree with the disk.
                if (!System.IO.File.Exists(System.IO.Path.Combine(SharedDB.VideoLocation, video.LocalFileName)))
                {
                    video.LocalFileExists = false;
                    MainActivity.Database.SaveVideoInfo(video);
                }
            }

            if (!video.LocalFileExists)
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(Activity);
                alert.SetTitle(Resources.GetText(Resource.String.download_error_localized));
                alert.SetMessage(Resources.GetText(Resource.String.download_video_confirmation_localized));
                // Confirming starts a single download with downloadall set to "false", so
                // Completed updates this item but does not chain to others.
                alert.SetPositiveButton(Resources.GetText(Resource.String.yes_localized), (senderAlert, args) =>
                {
                    setWebClientDownload(videoId, "false");
                });
                alert.SetNegativeButton(Resources.GetText(Resource.String.cancel_localized), (senderAlert, args) =>
                {
                });

                Dialog dialog = alert.Create();
                dialog.Show();
                return;
            }

            // Go to the video player fragment view
            gotoVideo(video);
        }

        void setWebClientDownload(int videoId, string downloadall)
        {
            var video = new VideoInfo();
            if (videoId > 0)
            {
                video = MainActivity.Database.GetVideo(videoId);
            }

            // Each download gets a new WebClient. The video id and mode are stored in its
            // QueryString, so the shared Completed handler can tell which item finished and
            // whether to continue.
            var client = new WebClient();
            client.DownloadFileCompleted += Completed;
            client.DownloadProgressChanged += DownloadProgressCallback;

            // Pass the id so that we know which listview item to update on complete
            client.QueryString.Add("videoid", videoId.ToString());
            client.QueryString.Add("downloadall", downloadall);
            // Downloads from the record's online path straight into the shared video folder under
            // the record's local file name.
            client.DownloadFileAsync(new System.Uri(video.OnlinePath), System.IO.Path.Combine(SharedDB.VideoLocation, video.LocalFileName));
        }

        /// <summary>
        /// Changes the current fragment to the video player
        /// </summary>
        /// <param name="videoInfo">The video info.</param>
        void gotoVideo(VideoInfo videoInfo)
        {
            FragmentTransaction transaction = FragmentManager.BeginTransaction();

            //Adds to the back stack so that when user navigates back they go back to the right page

            transaction.AddToBackStack(null);

            // Get instance of the video player but pass it the video info so that it can get details about the
            // video it needs to play
            var videoPlayerInstance = VideoPlayerFragment.newInstance(videoInfo, navigationIdToPopBackTo);

            // Replaces the list in the content frame and stores the player on MainTabActivity as
            // videoInstance.
            transaction.Replace(Resource.Id.content_frame, videoPlayerInstance);
            ((MainTabActivity)Activity).videoInstance = videoPlayerInstance;
            transaction.AddToBackStack(null);
            transaction.Commit();
        }

        // Event handler for web client download completed
        private void Completed(object sender, AsyncCompletedEventArgs e)
        {
            string downloadid   = ((WebClient)sender).QueryString["videoid"];
            string downloadall  = ((WebClient)sender).QueryString["downloadall"];

            // On an error or a cancellation no flag changes. On success, the flag is set only for
            // the matching item whose file now exists on disk, and that item is saved.
            if (e.Error != null)
            {
                System.Console.WriteLine("ERROR: " + e.Error.Message);
            }
            else
            {
                System.Console.WriteLine("Cancelled: " + e.Cancelled);

                if (!e.Cancelled)
                {
                    int vidId = Convert.ToInt32(downloadid);

                    // Update the core VideoInfo table values
                    foreach (VideoInfo vid in adapterList.Items)
                    {
                        if (vid.VideoId == vidId && File.Exists(System.IO.Path.Combine(SharedDB.VideoLocation, vid.LocalFileName)))
                        {
                            vid.LocalFileExists = true;
                            MainActivity.Database.SaveVideoInfo(vid);
                        }
                    }
                }
            }
            // Update the list and items of the page data
            adapterList.NotifyDataSetChanged();

            // After the list is redrawn, the counts are rebuilt and the next download-all target
            // is chosen. nextVideoId is overwritten on each missing item, so it ends as the last
            // missing one in list order. Example: with A downloaded and B and C missing, the label
            // reads "(1/3) " and C comes next.
            bool foundnext = false;
            int nextVideoId = 0;

            int notDownloadedCount = 0;
            foreach (VideoInfo video in adapterList.Items)
            {
                if (!video.LocalFileExists)
                {
                    nextVideoId = video.VideoId;
                    foundnext = true;
                    notDownloadedCount++;
                }
                homanyDownloaded = adapterList.Items.Count - notDownloadedCount;
                outOfHowMany     = adapterList.Items.Count;
            }

            if (homanyDownloaded == outOfHowMany)
            {
                mDownloadAllBtn.Visibility = ViewStates.Gone;
            }

            // In download-all mode, another download starts only if the last one succeeded and a
            // missing video remains. Otherwise the button is re-enabled, which ends the chain.
            if (downloadall == "true")
            {
                // Onto the next video then
                if (foundnext && nextVideoId > 0 && e.Error == null && !e.Cancelled)
                    setWebClientDownload(nextVideoId, downloadall);
                else
                    mDownloadAllBtn.Enabled = true;
            }

            mVideoCountLbl.Text = "(" + homanyDownloaded.ToString() + "/" + outOfHowMany.ToString() + ") ";
        }

        private void updateDownloadLbl()
        {
        }

        private void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            // The label shows the counts plus the current file's percentage, for example "(1/3)
            // 45%".
            Console.WriteLine("{0}    downloaded {1} of {2} bytes. {3} % complete...",
                (string)e.UserState,
                e.BytesReceived,
                e.TotalBytesToReceive,
                e.ProgressPercentage);
                mVideoCountLbl.Text = "(" + homanyDownloaded.ToString() + "/" + outOfHowMany.ToString() + ") " + e.ProgressPercentage.ToString() + "%";
        }

        void enterFullScreen()
        {
            // Forces landscape orientation on the hosting activity.
            Activity.RequestedOrientation = ScreenOrientation.Landscape;
        }

        /// <summary>
        /// Reports a pause in both OnPause and OnStop, and a resume in both OnStart and OnResume,
        /// under the same name.
        /// </summary>
        public override void OnPause()
        {

            GlobalClass.ResumedOrPaused(false, "VideoListFragment");

            base.OnPause();
        }

        public override void OnStop()
        {

            GlobalClass.ResumedOrPaused(false, "VideoListFragment");

            base.OnStop();
        }

        public override void OnStart()
        {
            base.OnStart();
            GlobalClass.ResumedOrPaused(true, "VideoListFragment");
        }


        /// <summary>
        /// Each resume marks the examination tab as current on MainTabActivity and retitles the
        /// activity.
        /// </summary>
        public override void OnResume()
        {

            // Change the tab that is currently selected
            ((MainTabActivity)Activity).currentTabResourceId = Resource.Id.examinationTab1;

            // Change title on the top menu bar
            Activity.Title = "Examination Video";

            GlobalClass.ResumedOrPaused(true, "VideoListFragment");
            base.OnResume();
        }

        /// <summary>
        /// Keeps the list it is given as a reference, so the fragment's changes to VideoInfo flags
        /// appear after NotifyDataSetChanged.
        /// </summary>
        public class VideoCustomListAdapter : BaseAdapter<VideoInfo>
        {
            List<VideoInfo> items;
            Context context;

            public VideoCustomListAdapter(Context context, List<VideoInfo> items) : base()
            {
                this.context = context;
                this.items = items;
            }

            public VideoCustomListAdapter(List<VideoInfo> videos)
            {
                items = videos;
            }

            public List<VideoInfo> Items
            {
                get { return items; }
            }

            public override VideoInfo this[int position]
            {
                get { return items[position]; }
            }

            public override int Count
            {
                get { return items.Count; }
            }

            /// <summary>
            /// Ids are simply positions, so an item's id changes if the list order changes.
            /// </summary>
            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View view = convertView;
                // Recycled rows reuse the holder stored in Tag, so FindViewById runs only when a
                // row is first inflated.
                if (view == null) // no view to re-use, create new
                {
                    view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.videocustomlistitem, parent, false);

                    var videoTitle = view.FindViewById<TextView>(Resource.Id.videoTitle);
                    var downloadState = view.FindViewById<TextView>(Resource.Id.downloadState);

                    var holder = new VideoViewHolder { VideoTitle = videoTitle, DownloadState = downloadState };
                    view.Tag = holder;
                }
                var viewHolder = (VideoViewHolder)view.Tag;

                // Both labels come from the context passed to the constructor, and the row text
                // switches on the item's LocalFileExists flag.
                string notDownloadedText = context.GetString(Resource.String.video_not_downloaded_localized);
                string downloadedText    = context.GetString(Resource.String.video_downloaded_localized);

                viewHolder.VideoTitle.Text = items[position].Title;
                viewHolder.DownloadState.Text = items[position].LocalFileExists ? downloadedText : notDownloadedText;

                return view;
            }
        }

        /// <summary>
        /// Derives from Java.Lang.Object so that it can be stored in the Java-side View.Tag.
        /// </summary>
        public class VideoViewHolder : Java.Lang.Object
        {
            public TextView VideoTitle { get; set; }
            public TextView DownloadState { get; set; }
        }
    }
}
