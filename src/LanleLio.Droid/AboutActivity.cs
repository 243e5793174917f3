/*
 * Shows a bundled HTML about page in a WebView and turns taps on certain links in that page into
 * app navigation. A nested WebViewClient checks each URL. It sends the syndromes link to the main
 * tab screen, after resetting the shared case and observation log. It sends the register link to a
 * PIN dialog, whose callback opens contributor registration. Every lifecycle change is reported to
 * GlobalClass under the activity's name, and OpenBrowser launches the system browser, silently
 * ignoring failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Plugin.Connectivity;
using Android.Webkit;
using Xamarin.Essentials;
using AndroidX.Fragment.App;

namespace LanleLio.Droid
{
    [Activity(Label = "AboutActivity")]
    public class AboutActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Create your application here

            SetContentView(Resource.Layout.activity_about);

            WebView browser = FindViewById<WebView>(Resource.Id.about_webview);
            browser.Settings.JavaScriptEnabled = true;
            // The client is given this activity so that intercepted links can call GotoSyndromeTab
            // and GotoRegisterTab on it.
            browser.SetWebViewClient(new MyWebViewClient(this));
            // Language id 3 selects the Portuguese asset; any other value falls back to the
            // English page.
            if (GlobalClass.LanguageId == 3)
            {
                browser.LoadUrl("file:///android_asset/html/Portuguese_about.html");
            } else
            {
                browser.LoadUrl("file:///android_asset/html/English_about.html");
            }



        }

        public class MyWebViewClient : WebViewClient
        {
            /// <summary>
            /// Back-reference to the hosting activity, kept for the client's lifetime so link taps
            /// can drive its navigation.
            /// </summary>
            AboutActivity aboutActivity;

            public MyWebViewClient(AboutActivity activity)
            {
                aboutActivity = activity;
            }

#pragma warning disable CS0618 // Type or member is obsolete
            /// <summary>
            /// Returning true tells the WebView the link is handled and must not load; false lets
            /// it load normally. Matching is a plain substring test anywhere in the URL, and
            /// SyndromesTab is tested first, so a URL containing both markers goes to the syndromes
            /// tab.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
#pragma warning restore CS0618 // Type or member is obsolete
            {
                if (url.Contains("SyndromesTab"))
                {
                    aboutActivity.GotoSyndromeTab();
                    return true;
                } else if (url.Contains("RegisterTab"))
                {
                    aboutActivity.GotoRegisterTab();
                    return true;
                }
                else {
                    return false;
                }
           }

            public override void OnPageStarted(WebView view, string url, Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);
            }

            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
            }

#pragma warning disable CS0618 // Type or member is obsolete
            /// <summary>
            /// Load errors get only the base behaviour; nothing is shown or retried here.
            /// </summary>
            public override void OnReceivedError(WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl)
#pragma warning restore CS0618 // Type or member is obsolete
            {
                base.OnReceivedError(view, errorCode, description, failingUrl);
            }
        }

        /// <summary>
        /// Opens the URI in the system-preferred browser; any exception, for instance when no
        /// browser can handle it, is swallowed so the user simply stays on this screen.
        /// </summary>
        public async System.Threading.Tasks.Task OpenBrowser(Uri uri)
        {
            try
            {
                await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
                // An unexpected error occured. No browser may be installed on the device.
            }
        }

        public void GotoSyndromeTab()
        {
            // The shared current case and editing log are replaced with fresh empty objects before
            // switching, so the syndromes tab starts from a blank case.
            GlobalClass.CurrentCase = new Cases();
            GlobalClass.EditingObservationLog = new ObservationLog();
            Intent i = new Intent(this, typeof(MainTabActivity));
            // The extra tells MainTabActivity which tab to select on arrival.
            i.PutExtra(MainTabActivity.TABRESOURCE, Resource.Id.syndromesTab);
            StartActivity(i);
        }

        public void GotoRegisterTab()
        {

            AndroidX.Fragment.App.FragmentTransaction tran = SupportFragmentManager.BeginTransaction();
            // An existing fragment tagged "dialog" is removed in the same transaction that shows
            // the new one, so only one PIN dialog carries that tag.
            AndroidX.Fragment.App.Fragment prev = SupportFragmentManager.FindFragmentByTag("dialog");

            if (prev != null)
            {
                tran.Remove(prev);
            }
            // Create and show the dialog.
            ModalPinFragment modalpin = ModalPinFragment.NewInstance();
            // The PIN fragment invokes this callback to continue to the next stage.
            modalpin.goToNextStageCallback = goToRegisterContributor;
            modalpin.Show(tran, "dialog");
        }

        /// <summary>
        /// Opens registration only when GlobalClass reports a valid current contributor, passing
        /// its local UUID; otherwise the call does nothing and obj is ignored.
        /// </summary>
        private void goToRegisterContributor(object obj)
        {
            if (GlobalClass.IsCurrentContributorValid)
            {
                Intent i = new Intent(this, typeof(RegisterLoginActivity));
                i.PutExtra(RegisterFragment.LOCALCONTRIBUTORUUID, GlobalClass.CurrentContributor.LocalContributorUUID);
                StartActivity(i);
            }
        }

        protected override void OnPause()
        {
            // Pause and stop both report false, so a normal exit sends two not-visible reports;
            // start and resume likewise both report true.
            GlobalClass.ResumedOrPaused(false, "AboutActivity");
            base.OnPause();
        }

        protected override void OnStop()
        {
            GlobalClass.ResumedOrPaused(false, "AboutActivity");
            base.OnStop();
        }
        protected override void OnStart()
        {
            base.OnStart();

            GlobalClass.ResumedOrPaused(true, "AboutActivity");
        }

        protected override void OnResume()
        {
            base.OnResume();
            GlobalClass.ResumedOrPaused(true, "AboutActivity");
        }

    }
}
