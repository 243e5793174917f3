/*
 * Shows the in-app usage guide as a local HTML page in a WebView and turns taps on special links
 * in that page into app navigation. OnCreate loads the English or Portuguese guide based on
 * GlobalClass.LanguageId and attaches MyWebViewClient, which holds a reference back to this
 * activity. The client matches keywords in each tapped URL and calls one of the Goto methods,
 * which open tabs, the cases screen or another local guide page. Opening the observation log or
 * registration can go through a PIN dialog whose callback re-checks
 * GlobalClass.IsCurrentContributorValid before moving on. Lifecycle overrides report this screen's
 * state to GlobalClass.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.AppCompat.App;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;

namespace LanleLio.Droid
{
    [Activity(Label = "HowToUseTheAppActivity")]
    public class HowToUseTheAppActivity :  AppCompatActivity
    { 
        // Activity lifecycle management
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Set our view from main resource file
            SetContentView(Resource.Layout.activity_howtousetheapp);

            WebView webView = FindViewById<WebView>(Resource.Id.webview);

            // JavaScript is enabled, and the client is attached before any page loads, so the
            // first page's links already go through MyWebViewClient.
            webView.Settings.JavaScriptEnabled = true;
            webView.SetWebViewClient(new MyWebViewClient(this));

            // Only id 3 picks the Portuguese page; id 1 and every other value, for example 2, load
            // the English page.
            if (GlobalClass.LanguageId == 1)
            {
                webView.LoadUrl("file:///android_asset/html/English_howtousethisapp.html");
            }
            else if(GlobalClass.LanguageId == 3)
            {
                webView.LoadUrl("file:///android_asset/html/Portuguese_howtousethisapp.html");
            }
            else
            {
                webView.LoadUrl("file:///android_asset/html/English_howtousethisapp.html");
            }


            // Zoom settings are applied to the same WebView after LoadUrl is called, so they take
            // effect on the loaded guide.
            webView.Settings.BuiltInZoomControls = true;
            webView.Settings.SetSupportZoom(true);

        }

        /// <summary>
        /// Reopens MainTabActivity with the TABRESOURCE extra set to the fragment id of the tab to
        /// select; GotoVideoTab works the same way with the videos tab id.
        /// </summary>
        public void GotoSyndromeTab()
        {
            Intent intent = new Intent(this, typeof(MainTabActivity));
            intent.PutExtra(MainTabActivity.TABRESOURCE, Resource.Id.syndromesFragment);
            StartActivity(intent);
        }
        public void GotoVideoTab()
        {
            Intent intent = new Intent(this, typeof(MainTabActivity));
            intent.PutExtra(MainTabActivity.TABRESOURCE, Resource.Id.videosFragment);
            StartActivity(intent);
        }
        /// <summary>
        /// A valid current contributor goes straight to CasesActivity; otherwise the PIN dialog
        /// runs first and goToNextStage decides afterwards.
        /// </summary>
        public void GotoObservationLog()
        {
            if (GlobalClass.IsCurrentContributorValid)
            {
                Intent intent = new Intent(this, typeof(CasesActivity));
                intent.PutExtra(CasesFragment.LOCALCONTRIBUTORUUID, GlobalClass.CurrentContributor.LocalContributorUUID);
                StartActivity(intent);
            }
            else
            {
                // Any fragment already shown under the "dialog" tag is removed in the same
                // transaction, so a repeated tap leaves one PIN dialog on screen, not two.
                var transaction = SupportFragmentManager.BeginTransaction();
                var prev = SupportFragmentManager.FindFragmentByTag("dialog");
                if (prev != null)
                {
                    transaction.Remove(prev);
                }
                ModalPinFragment newFragment = ModalPinFragment.NewInstance();
                // The PIN dialog calls this delegate after it finishes; goToNextStage checks the
                // contributor again rather than trusting the dialog.
                newFragment.goToNextStageCallback = goToNextStage;
                newFragment.Show(transaction, "dialog");
            }

        }

        /// <summary>
        /// Unlike GotoObservationLog, the PIN dialog is shown even when a contributor is already
        /// valid; goToRegisterContributor then opens registration.
        /// </summary>
        public void GotoRegisterTab()
        {
            var transaction = SupportFragmentManager.BeginTransaction();
            var prev = SupportFragmentManager.FindFragmentByTag("dialog");
            if (prev != null)
            {
                transaction.Remove(prev);
            }
            ModalPinFragment newFragment = ModalPinFragment.NewInstance();
            newFragment.goToNextStageCallback = goToRegisterContributor;
            newFragment.Show(transaction, "dialog");
        }

        public void GotoLocalWebviewActivity(string pagename)
        {
            Intent intent = new Intent(this, typeof(LocalWebviewActivity));

            var language = "English";
            language = GlobalClass.LanguageStringNameForFiles;
            var pagenameAndLanguage = "file:///android_asset/html/" + language + "_" + pagename;

            var checkForExistenceOfFile = System.IO.File.Exists("file:///android_asset/html/English_" + pagename);

            var showHowtosInEnglish = true;

            // Brazil has these guides in its own language
            if (language == "Portuguese")
            {
                // Only these eight page names have a Portuguese version;
                // "howtodocumentchecklist.html", for example, is not listed and stays English.
                if(pagename == "about.html" || pagename == "communicatingwithfamily.html" || pagename == "goodpractice.html" || pagename == "howtonavigate.html" || pagename == "howtorecord.html" || pagename == "howtoregister.html" || pagename == "howtousethisapp.html" || pagename == "suggestionphotographs.html")
                {
                    showHowtosInEnglish = false;
                }
                
            }


            // Any language other than Portuguese leaves showHowtosInEnglish true, so its page name
            // is never used.
            if (showHowtosInEnglish)
            {
                pagenameAndLanguage = "file:///android_asset/html/English_" + pagename;
            }

            // LocalWebviewActivity receives the full asset URL rather than a bare page name.
            intent.PutExtra(LocalWebviewActivity.PAGETOOPEN, pagenameAndLanguage);
            StartActivity(intent);
        }

        /// <summary>
        /// Runs as the PIN dialog callback; if the contributor is still not valid nothing happens,
        /// and no message is shown.
        /// </summary>
        private void goToRegisterContributor(object obj)
        {
            if (GlobalClass.IsCurrentContributorValid)
            {
                Intent intent = new Intent(this, typeof(RegisterLoginActivity));
                intent.PutExtra(RegisterFragment.LOCALCONTRIBUTORUUID, GlobalClass.CurrentContributor.LocalContributorUUID);
                StartActivity(intent);
            }
        }

        /// <summary>
        /// Runs as the PIN dialog callback from GotoObservationLog: a valid contributor opens
        /// CasesActivity and returns, otherwise an alert built from the invalid-PIN string
        /// resources is shown.
        /// </summary>
        private void goToNextStage(object obj)
        {
            if (GlobalClass.IsCurrentContributorValid)
            {
                Intent intent = new Intent(this, typeof(CasesActivity));
                intent.PutExtra(CasesFragment.LOCALCONTRIBUTORUUID, GlobalClass.CurrentContributor.LocalContributorUUID);
                StartActivity(intent);
                return;
            }

            var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            dialog.SetTitle(Resources.GetText(Resource.String.modalpin_invalidtitle));
            dialog.SetMessage(Resources.GetText(Resource.String.modalpin_invalidmessage));
            // The OK button only closes the alert; the user stays on the guide.
            dialog.SetPositiveButton("Ok", (senderAlert, args) =>
            {
            });
            dialog.Create().Show();
        }


        /// <summary>
        /// Intercepts link taps in the guide; returning true tells the WebView the app handled the
        /// URL and it must not load it, while false lets the WebView navigate normally.
        /// </summary>
        public class MyWebViewClient : WebViewClient
        {
            HowToUseTheAppActivity howToUseTheAppActivity;

            public MyWebViewClient(HowToUseTheAppActivity activity)
            {
                howToUseTheAppActivity = activity;
            }

            /// <summary>
            /// Overload used by older Android versions; it checks the whole URL string, not just
            /// its path.
            /// </summary>
            [Obsolete]
            public override bool ShouldOverrideUrlLoading(WebView view, String url)
            {
                // Checks run in order and the first match wins, so a URL holding both
                // "SyndromesTab" and "VideoTab" opens the syndromes tab.
                if (url.Contains("SyndromesTab"))
                {
                    howToUseTheAppActivity.GotoSyndromeTab();
                    return true;
                }
                else if (url.Contains("VideoTab") || url.Contains("ExaminationTab"))
                {
                    howToUseTheAppActivity.GotoVideoTab();
                    return true;
                }
                else if (url.Contains("ObservationLog"))
                {
                    howToUseTheAppActivity.GotoObservationLog();
                    return true;
                }
                else if (url.Contains("RegisterTab"))
                {
                    howToUseTheAppActivity.GotoRegisterTab();
                    return true;
                }
                else if (url.Contains("howtoregister"))
                {
                    howToUseTheAppActivity.GotoLocalWebviewActivity("howtoregister.html");
                    return true;
                }
                else if (url.Contains("howtonavigate"))
                {
                    howToUseTheAppActivity.GotoLocalWebviewActivity("howtonavigate.html");
                    return true;
                }
                else if (url.Contains("howtorecord"))
                {
                    howToUseTheAppActivity.GotoLocalWebviewActivity("howtorecord.html");
                    return true;
                }
                else if (url.Contains("documentchecklist"))
                {
                    // The "documentchecklist" keyword maps to the file named
                    // howtodocumentchecklist.html, not documentchecklist.html.
                    howToUseTheAppActivity.GotoLocalWebviewActivity("howtodocumentchecklist.html");
                    return true;
                }
                else if (url.Contains("goodpractice"))
                {
                    howToUseTheAppActivity.GotoLocalWebviewActivity("goodpractice.html");
                    return true;
                }
                else if (url.Contains("communicatingwithfamily"))
                {
                    howToUseTheAppActivity.GotoLocalWebviewActivity("communicatingwithfamily.html");
                    return true;
                }
                // URLs with none of the keywords are loaded inside the WebView as ordinary links.
                return false;
            }

            /// <summary>
            /// Overload used by newer Android versions; it matches on the URL path only and also
            /// accepts "VideosTab", which the string overload does not match.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                if (request.Url.Path.Contains("SyndromesTab"))
                {
                    howToUseTheAppActivity.GotoSyndromeTab();
                    return true;
                }
                else if (request.Url.Path.Contains("VideosTab") || request.Url.Path.Contains("VideoTab") || request.Url.Path.Contains("ExaminationTab"))
                {
                    howToUseTheAppActivity.GotoVideoTab();
                    return true;
                }
                else if (request.Url.Path.Contains("ObservationLog"))
                {
                    howToUseTheAppActivity.GotoObservationLog();
                    return true;
                }
                else if (request.Url.Path.Contains("RegisterTab"))
                {
                    howToUseTheAppActivity.GotoRegisterTab();
                    return true;
                }
                else if (request.Url.Path.Contains("howtoregister"))
                {
                    howToUseTheAppActivity.GotoLocalWebviewActivity("howtoregister.html");
                    return true;
                }
                else if (request.Url.Path.Contains("howtonavigate"))
                {
                    howToUseTheAppActivity.GotoLocalWebviewActivity("howtonavigate.html");
                    return true;
                }
                else if (request.Url.Path.Contains("howtorecord"))
                {
                    howToUseTheAppActivity.GotoLocalWebviewActivity("howtorecord.html");
                    return true;
                }
                else if (request.Url.Path.Contains("documentchecklist"))
                {
                    howToUseTheAppActivity.GotoLocalWebviewActivity("howtodocumentchecklist.html");
                    return true;
                }
                else if (request.Url.Path.Contains("goodpractice"))
                {
                    howToUseTheAppActivity.GotoLocalWebviewActivity("goodpractice.html");
                    return true;
                }
                else if (request.Url.Path.Contains("communicatingwithfamily"))
                {
                    howToUseTheAppActivity.GotoLocalWebviewActivity("communicatingwithfamily.html");
                    return true;
                }
                return false;
            }


            /// <summary>
            /// These overrides only forward to the base WebViewClient and add no behavior.
            /// </summary>
            public override void OnPageStarted(WebView view, String url, Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);
            }

            public override void OnPageFinished(WebView view, String url)
            {
                base.OnPageFinished(view, url);
            }

            [Obsolete]
            public override void OnReceivedError(WebView view, [Android.Runtime.GeneratedEnum] ClientError errorCode, string description, string failingUrl)
            {
                base.OnReceivedError(view, errorCode, description, failingUrl);
            }

        }



        // Activity lifecycle management
        protected override void OnPause()
        {
            // Pause and stop report false and start and resume report true to GlobalClass under
            // this screen's name; the true calls come after the base call, the false calls before
            // it.
            GlobalClass.ResumedOrPaused(false,"HowToUSeTheAppActivity");
            base.OnPause();
        }
        protected override void OnStop()
        {
            GlobalClass.ResumedOrPaused(false, "HowToUSeTheAppActivity");
            base.OnStop();
        }
        protected override void OnStart()
        {
            base.OnStart();
            GlobalClass.ResumedOrPaused(true, "HowToUSeTheAppActivity");
        }
        protected override void OnResume()
        {
            base.OnResume();
            GlobalClass.ResumedOrPaused(true, "HowToUSeTheAppActivity");
        }
    }
}
