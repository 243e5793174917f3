/*
 * Fragment that plays one local video. The VideoInfo travels as JSON in the arguments bundle, and
 * on creation the view shows the video's title and starts playing its file.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;

namespace LanleLio.Droid
{
    public class VideoPlayerFragment : AndroidX.Fragment.App.Fragment
    {
        static readonly string VIDEOMODEL = "videomodel";

        public static AndroidX.Fragment.App.Fragment newInstance(VideoInfo video, int navIdToPopBack)
        {
            // Stored as a JSON string so that the arguments bundle, which the framework keeps
            // across recreation, can carry the whole VideoInfo.
            var videoPlayerFragment = new VideoPlayerFragment { Arguments = new Bundle() };
            videoPlayerFragment.Arguments.PutString(VIDEOMODEL, JsonConvert.SerializeObject(video));
            return videoPlayerFragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.video_player, container, false);

            VideoInfo video = JsonConvert.DeserializeObject<VideoInfo>(Arguments.GetString(VIDEOMODEL));
            view.FindViewById<TextView>(Resource.Id.videoTitle).Text = video.Title;
            VideoView videoView = view.FindViewById<VideoView>(Resource.Id.videoView);
            // The path joins SharedDB.VideoLocation with the video's LocalFileName, and playback
            // starts at once.
            videoView.SetVideoPath(System.IO.Path.Combine(SharedDB.VideoLocation, video.LocalFileName));
            videoView.Start();

            return view;
        }
    }
}
