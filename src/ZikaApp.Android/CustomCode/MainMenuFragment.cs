/*
 * Main menu screen. It shows the tagline and logo variant chosen from the contributor's
 * institution and wires five buttons to activities or to a PIN dialog. Building the view clears
 * GlobalClass's current case and observation log. The observation-log and register buttons go
 * through ModalPinFragment when needed, and its callback runs goToCasesLog or
 * goToRegisterContributor, which check the contributor again. The lifecycle overrides report to
 * GlobalClass.ResumedOrPaused, so a long absence ends the contributor session. When the
 * PromptDownloadVideo flag is set, the screen may offer, at most once, to download videos.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.App;

using System.ComponentModel;
using AndroidX.Fragment.App;
using AndroidX.AppCompat.App;

namespace LanleLio.Droid
{
    public class MainMenuFragment : AndroidX.Fragment.App.Fragment
    {
        private static readonly int NOTIFICATION_ID = 1000;
        /// <summary>
        /// Channel id used by the NotificationChannel built in CreateNotificationChannel.
        /// </summary>
        private static readonly string CHANNEL_ID = "location_notification";
        internal static readonly string COUNT_KEY = "count";

        Button mBirthDefectsBtn;
        Button mHowToUseAppBtn;
        Button mObservationLogBtn;
        Button mRegisterLoginBtn;
        Button mAboutBtn;
        TextView mAppVersion;
        TextView mAppTagLine;
        ImageView mLogoImage;

        /// <summary>
        /// The fragment takes no parameters, so the argument bundle stays empty.
        /// </summary>
        public static MainMenuFragment NewInstance()
        {
            var bundle = new Bundle();
            var fragment = new MainMenuFragment() { Arguments = bundle };
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = inflater.Inflate(Resource.Layout.MainMenuView, container, false);

            mBirthDefectsBtn = (Button)view.FindViewById(Resource.Id.birthdefectsbtn);
            mHowToUseAppBtn = (Button)view.FindViewById(Resource.Id.howtouse);
            mObservationLogBtn = (Button)view.FindViewById(Resource.Id.observationlogbtn);
            mRegisterLoginBtn = (Button)view.FindViewById(Resource.Id.registerlogin);
            mAboutBtn = (Button)view.FindViewById(Resource.Id.about);
            mAppVersion = (TextView)view.FindViewById(Resource.Id.appversion);
            mAppTagLine = (TextView)view.FindViewById(Resource.Id.apptagline);
            mLogoImage = (ImageView)view.FindViewById(Resource.Id.imageView1);

            // Set when the contributor's institution uses extra case fields. Together with
            // BuildUbomi it picks tagline2 with a visible logo, or tagline with the logo hidden.
            // OnStart repeats this choice so the screen updates after a login changes the
            // contributor.
            var buildUbomi = false;

            if (GlobalClass.CurrentContributor != null)
            {
                if (GlobalClass.UsesExtraCaseFields(GlobalClass.CurrentContributor.InstitutionCode))
                {
                    buildUbomi = true;
                }
            }

            if (GlobalClass.BuildUbomi || buildUbomi)
            {
                mAppTagLine.SetText(Resource.String.tagline2);
                mLogoImage.Visibility = ViewStates.Visible;
            }
            else
            {
                mAppTagLine.SetText(Resource.String.tagline);
                mLogoImage.Visibility = ViewStates.Gone;
            }

            string versionStr = Context.Resources.GetString(Resource.String.version);
            string appVersion = Context.PackageManager.GetPackageInfo(Context.PackageName, 0).VersionName;
            // Joins the localized version label, the package VersionName and the fixed year
            // literal with spaces; for example a label "Version" and VersionName "3.1" are shown
            // as "Version 3.1" followed by the year.
            mAppVersion.Text = versionStr + " " + appVersion + " 2024";

            // Drops any case or log left over from an earlier visit, so every return to the menu
            // starts from empty editing state.
            GlobalClass.EditingObservationLog = new ObservationLog();
            GlobalClass.CurrentCase = new Cases();

            // Starts a new case marked as an initial recording with a fresh log. MainTabActivity
            // then opens on its default babies tab, because no TABRESOURCE extra is passed.
            mBirthDefectsBtn.Click += delegate
            {
                var contributor = GlobalClass.CurrentContributor;
                GlobalClass.CurrentCase = new Cases();
                GlobalClass.CurrentCase.InitialCaseRecording = true;


                GlobalClass.EditingObservationLog = new ObservationLog();
                Intent intent = new Intent(Activity, typeof(MainTabActivity));
                this.StartActivity(intent);
            };

            mHowToUseAppBtn.Click += delegate
            {
                Intent intent = new Intent(Activity, typeof(HowToUseTheAppActivity));
                this.StartActivity(intent);
            };

            // A valid contributor goes straight to the cases log. Otherwise the PIN dialog is
            // shown, and its callback goToCasesLog checks validity again before opening anything.
            mObservationLogBtn.Click += delegate
            {
                if (GlobalClass.IsCurrentContributorValid)
                {
                    goToCasesLog(null);
                }
                else
                {
                    // Removing any earlier "dialog"-tagged fragment in the same transaction leaves
                    // only one PIN dialog on screen.
                    var fragmentTransaction = FragmentManager.BeginTransaction();
                    var prev = FragmentManager.FindFragmentByTag("dialog");
                    if (prev != null)
                    {
                        fragmentTransaction.Remove(prev);
                    }
                    var modalFragment = ModalPinFragment.NewInstance();
                    modalFragment.goToNextStageCallback = goToCasesLog;
                    modalFragment.Show(fragmentTransaction, "dialog");
                }
            };

            // Unlike the observation-log button, this always asks for the PIN and puts the
            // transaction on the back stack; after login the callback opens registration for the
            // contributor.
            mRegisterLoginBtn.Click += delegate
            {
                var fragmentTransaction = FragmentManager.BeginTransaction();
                var prev = FragmentManager.FindFragmentByTag("dialog");
                if (prev != null)
                {
                    fragmentTransaction.Remove(prev);
                }
                fragmentTransaction.AddToBackStack(null);
                var modalFragment = ModalPinFragment.NewInstance();
                modalFragment.goToNextStageCallback = goToRegisterContributor;
                modalFragment.Show(fragmentTransaction, "dialog");
            };

            mAboutBtn.Click += delegate
            {
                Intent intent = new Intent(Activity, typeof(AboutActivity));
                this.StartActivity(intent);
            };

            // DownloadPrompted is saved before the dialog is built, so the offer appears at most
            // once per database, even if the user cancels or no videos are missing.
            if (GlobalClass.PromptDownloadVideo)
            {
                GlobalClass.FinishedLaunching = false;
                var appdata = MainActivity.Database.GetAppInfo();
                if (!appdata.DownloadPrompted)
                {
                    appdata.DownloadPrompted = true;
                    MainActivity.Database.UpdateAppInfo(appdata);

                    // Becomes true as soon as any active video has no local file; inactive videos
                    // are ignored.
                    bool anyVideos = false;
                    var videos = MainActivity.Database.ManageStorageVids();
                    foreach (var vid in videos)
                    {
                        if (!vid.LocalFileExists && vid.Active)
                        {
                            anyVideos = true;
                        }
                    }

                    if (anyVideos)
                    {
                        AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                        alert.SetTitle(Resources.GetText(Resource.String.important));
                        alert.SetMessage(Resources.GetText(Resource.String.videoinstructions));
                        // Download opens MainTabActivity on the navigation_activity tab, the video
                        // list, with a fresh initial-recording case.
                        alert.SetPositiveButton(Resources.GetText(Resource.String.download), (senderAlert, args) =>
                        {
                            var contributor = GlobalClass.CurrentContributor;
                            GlobalClass.CurrentCase = new Cases();
                            GlobalClass.CurrentCase.InitialCaseRecording = true;
                            Intent intent = new Intent(Activity, typeof(MainTabActivity));
                            intent.PutExtra(MainTabActivity.TABRESOURCE, Resource.Id.navigation_activity);
                            this.StartActivity(intent);
                        });

                        alert.SetNegativeButton(Resources.GetText(Resource.String.cancel), (senderAlert, args) =>
                        {
                        });

                        alert.Create().Show();
                    }
                }
            }

            // The dp values are only logged. For example, 1080 px at density 2.625 gives 411.43,
            // which is truncated to 411 dp.
            var metrics = Resources.DisplayMetrics;
            var widthDp = ConvertPixelsToDp(metrics.WidthPixels);
            var heightDp = ConvertPixelsToDp(metrics.HeightPixels);

            System.Console.WriteLine("pixel width: " + metrics.WidthPixels.ToString() + "     pixel height: " + metrics.HeightPixels.ToString());
            System.Console.WriteLine("dp width: " + widthDp.ToString() + "     dp height: " + heightDp.ToString());

            return view;
        }

        /// <summary>
        /// Logs any error and whether the operation was cancelled, then calls ManageStorageVids
        /// again and discards its result.
        /// </summary>
        void Completed(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Console.WriteLine("ERROR: " + e.Error.Message);
            }
            Console.WriteLine("Cancelled: " + e.Cancelled);

            MainActivity.Database.ManageStorageVids();
        }

        /// <summary>
        /// The (string) cast expects UserState to be a string or null; any other object throws
        /// InvalidCastException.
        /// </summary>
        static void UploadProgressCallback(object sender, UploadProgressChangedEventArgs e)
        {
            // This method will be called when the upload makes progress
            Console.WriteLine("{0}    uploaded {1} of {2} bytes. {3} % complete...",
                (string)e.UserState,
                e.BytesSent,
                e.TotalBytesToSend,
                e.ProgressPercentage);

        }

        static void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            // This method will be called when the download makes progress
            Console.WriteLine("{0}    downloaded {1} of {2} bytes. {3} % complete...",
                (string)e.UserState,
                e.BytesReceived,
                e.TotalBytesToReceive,
                e.ProgressPercentage);

        }

        /// <summary>
        /// Builds a NotificationChannel for CHANNEL_ID at default importance, but only on API 26
        /// and above.
        /// </summary>
        void CreateNotificationChannel()
        {
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification 
                // channel on older versions of Android.
                return;
            }

            var channelName = "channel name";
            var channelDescription = "channel description";
            var channel = new NotificationChannel(CHANNEL_ID, channelName, NotificationImportance.Default)
            {
                Description = channelDescription
            };
        }

        /// <summary>
        /// The object argument is ignored. Nothing happens when the contributor is invalid, for
        /// example when the PIN dialog closes without a login. A contributor who may record gets
        /// CasesActivity with their LocalContributorUUID; any other contributor gets an alert
        /// explaining they cannot access the data.
        /// </summary>
        private void goToCasesLog(object obj)
        {
            if (GlobalClass.IsCurrentContributorValid)
            {
                if (GlobalClass.CurrentContributor.AllowRecording)
                {
                    Intent i = new Intent(Activity, typeof(CasesActivity));
                    i.PutExtra(CasesFragment.LOCALCONTRIBUTORUUID, GlobalClass.CurrentContributor.LocalContributorUUID);
                    this.StartActivity(i);
                }
                else
                {
                    AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                    alert.SetTitle(Resources.GetText(Resource.String.cannotaccessdata));
                    alert.SetMessage(Resources.GetText(Resource.String.cannotaccessdatainformation));
                    alert.SetPositiveButton(Resources.GetText(Resource.String.ok), (senderAlert, args) =>
                    {
                    });
                    alert.Create().Show();
                }
            }
        }

        /// <summary>
        /// Opens RegisterLoginActivity for the current contributor only when one is valid;
        /// otherwise the call does nothing.
        /// </summary>
        private void goToRegisterContributor(object obj)
        {
            if (GlobalClass.IsCurrentContributorValid)
            {
                Intent intent = new Intent(Activity, typeof(RegisterLoginActivity));
                intent.PutExtra(RegisterFragment.LOCALCONTRIBUTORUUID, GlobalClass.CurrentContributor.LocalContributorUUID);
                this.StartActivity(intent);
            }
        }

        private int ConvertPixelsToDp(float pixelValue)
        {
            // Divides by the screen density and truncates toward zero.
            var dp = (int)((pixelValue) / Resources.DisplayMetrics.Density);
            return dp;
        }

        /// <summary>
        /// Pause and stop both report a pause, so the session clock ends up counting from the later
        /// of the two, the stop.
        /// </summary>
        public override void OnPause()
        {
            GlobalClass.ResumedOrPaused(false, "MainMenuFragment");
            base.OnPause(); 
        }

        public override void OnStop()
        {
            GlobalClass.ResumedOrPaused(false, "MainMenuFragment");
            base.OnStop();
        }

        /// <summary>
        /// OnStart checks for a reset first: it may replace the contributor after more than 600 s
        /// away. It then refreshes the tagline, with the null check covering a view that was never
        /// built. Because ResumedOrPaused records the time, the OnResume call that follows sees
        /// almost no gap and cannot reset the contributor again.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            var buildUbomi = false;

            if (GlobalClass.CurrentContributor != null)
            {
                if (GlobalClass.UsesExtraCaseFields(GlobalClass.CurrentContributor.InstitutionCode))
                {
                    buildUbomi = true;
                }
            }

            if (GlobalClass.BuildUbomi || buildUbomi)
            {
                if (mAppTagLine != null)
                {
                    mAppTagLine.SetText(Resource.String.tagline2);
                    mLogoImage.Visibility = ViewStates.Visible;
                }
            }
            else
            {
                if (mAppTagLine != null)
                {
                    mAppTagLine.SetText(Resource.String.tagline);
                    mLogoImage.Visibility = ViewStates.Gone;
                }
            }

            GlobalClass.ResumedOrPaused(true, "MainMenuFragment");
        }

        public override void OnResume()
        {
            base.OnResume();
            GlobalClass.ResumedOrPaused(true, "MainMenuFragment");
        }
    }

}
