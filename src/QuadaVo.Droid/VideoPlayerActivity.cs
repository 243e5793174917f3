using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using Newtonsoft.Json;

namespace LanleLio.Droid
{
    [Activity(Label = "VideoPlayerActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class VideoPlayerActivity : AppCompatActivity
    {
        public static string OBSERVATIONVIDEOMODEL = "observationvideomodel";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.video_player);

            VideoInfo video = JsonConvert.DeserializeObject<VideoInfo>(Intent.GetStringExtra(OBSERVATIONVIDEOMODEL));
            VideoView videoView = FindViewById<VideoView>(Resource.Id.videoView);
            videoView.SetVideoPath(video.LocalFileName);
            videoView.Start();
        }
    }
}
