using Android.App;
using Android.OS;
using Android.Webkit;
using AndroidX.AppCompat.App;

namespace LanleLio.Droid
{
    [Activity(Label = "LocalWebviewActivity")]
    public class LocalWebviewActivity : AppCompatActivity
    {
        public static string PAGETOOPEN = "pagetoopen";
        public static string PAGETITLE = "pagetitle";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_localwebview);

            string title = Intent.GetStringExtra(PAGETITLE);
            if (!string.IsNullOrEmpty(title))
            {
                Title = title;
            }

            WebView browser = FindViewById<WebView>(Resource.Id.localwebview);
            browser.Settings.JavaScriptEnabled = true;
            browser.LoadUrl(Intent.GetStringExtra(PAGETOOPEN));
        }
    }
}
