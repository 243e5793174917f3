/*
 * Shows a page in a WebView, taking its URL and an optional title from the starting intent's
 * extras under the two keys. Each time a page finishes loading, the activity's title is set again.
 */
using Android.App;
using Android.OS;
using Android.Webkit;
using AndroidX.AppCompat.App;

namespace LanleLio.Droid
{
    [Activity(Label = "LocalWebviewActivity")]
    public class LocalWebviewActivity : AppCompatActivity
    {
        /// <summary>
        /// Extra keys that the starting activity must use with PutExtra for this screen to find the
        /// page and title.
        /// </summary>
        public static string PAGETOOPEN = "pagetoopen";
        public static string PAGETITLE = "pagetitle";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_localwebview);

            WebView browser = FindViewById<WebView>(Resource.Id.localwebview);
            browser.Settings.JavaScriptEnabled = true;
            // The client is attached before LoadUrl, so the first page's finish already sets the
            // title.
            browser.SetWebViewClient(new TitleWebViewClient(this, Intent.GetStringExtra(PAGETITLE)));
            browser.LoadUrl(Intent.GetStringExtra(PAGETOOPEN));
        }

        // The title the caller gave, else the page's own title
        class TitleWebViewClient : WebViewClient
        {
            readonly LocalWebviewActivity activity;
            readonly string title;

            public TitleWebViewClient(LocalWebviewActivity activity, string title)
            {
                this.activity = activity;
                this.title = title;
            }

            public override void OnPageFinished(WebView view, string url)
            {
                activity.Title = string.IsNullOrEmpty(title) ? view.Title : title;
            }
        }
    }
}
