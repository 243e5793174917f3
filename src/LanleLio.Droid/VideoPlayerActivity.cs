/*
 * Portrait screen that decodes a VideoInfo from its intent and plays it through a
 * VideoPlayerFragment in the content view.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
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

            if (savedInstanceState == null)
            {
                // The extra under OBSERVATIONVIDEOMODEL must hold VideoInfo JSON. It is decoded
                // here only to be handed to the fragment, which encodes it again into its
                // arguments bundle.
                VideoInfo video = JsonConvert.DeserializeObject<VideoInfo>(Intent.GetStringExtra(OBSERVATIONVIDEOMODEL));
                SupportFragmentManager.BeginTransaction()
                    .Add(Android.Resource.Id.Content, VideoPlayerFragment.newInstance(video, 0))
                    .Commit();
            }
        }
    }
}
