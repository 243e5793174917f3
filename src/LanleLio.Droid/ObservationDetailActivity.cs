/*
 * Hosts ObservationDetailFragment as the whole screen. It reads an observation log and a case as
 * JSON intent extras, deserializes them, and adds the fragment on first creation along with a
 * navigation id and a from-observation-log flag. The lifecycle overrides only write log lines. The
 * back button pops fragment back stacks before letting the activity close.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;

using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;

using Newtonsoft.Json;

namespace LanleLio.Droid
{
    [Activity(Label = "ObservationDetailActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ObservationDetailActivity : AppCompatActivity
    {
        /// <summary>
        /// Intent extra keys; callers place the JSON-serialized objects and the flag under these
        /// names.
        /// </summary>
        public static string OBSERVATIONLOGMODEL = "observationlogmodel";
        public static string CASEMODEL = "casemodel";
        public static string FROMOBSERVATIONLOG = "from_observation_log";

        /// <summary>
        /// Log tag shared by every flow message in this activity.
        /// </summary>
        private string LOGFLOW = "flow";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Log.Info(LOGFLOW, "ObservationDetailActivity OnCreate ");
            ObservationLog observationLog = new ObservationLog();
            Cases caseTemp = new Cases();

            string jsonObservationLog = Intent.GetStringExtra(OBSERVATIONLOGMODEL);
            // An empty string keeps the default object constructed above; otherwise the JSON
            // replaces it, and JSON "null" yields null, which the check below rejects.
            if (jsonObservationLog != "")
            {
                observationLog = JsonConvert.DeserializeObject<ObservationLog>(jsonObservationLog);
            }
            string jsonCase = Intent.GetStringExtra(CASEMODEL);
            if(jsonCase != "")
            {
                caseTemp = JsonConvert.DeserializeObject<Cases>(jsonCase);
            }
            // Read under an empty-string key with a default of 0; it is narrowed to int for the
            // fragment, so only values within int range pass through unchanged.
            long navIdToPopback = Intent.GetLongExtra("", 0);
            bool fromObservationLog = Intent.GetBooleanExtra(FROMOBSERVATIONLOG, false);
            // A null savedInstanceState means first creation; on recreation the fragment manager
            // restores the existing fragment, so adding another would duplicate it. Both objects
            // must also be non-null.
            if (savedInstanceState == null && observationLog != null && caseTemp != null)
            {
                // Given the outer test, the fragment is added only when ICDCode is not the empty
                // string; a null ICDCode also passes.
                if (observationLog == null || observationLog.ICDCode != "")
                {
                    Log.Info(LOGFLOW, "ObservationDetailActivity OnCreate load the fragment ");
                    AndroidX.Fragment.App.Fragment newFragment = ObservationDetailFragment.NewInstance(observationLog, caseTemp, (int)navIdToPopback, fromObservationLog);

                    // No layout is set, so the fragment goes into the activity's root content
                    // view, and it is not added to the back stack.
                    SupportFragmentManager.BeginTransaction()
                    .Add(Android.Resource.Id.Content, newFragment)
                    .Commit();

                }
            }
        }

        /// <summary>
        /// Each lifecycle override calls base first and then only logs.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
            Log.Info(LOGFLOW, "OObservation Detail Activity onstop");
        }
        protected override void OnStart()
        {
            base.OnStart();
            Log.Info(LOGFLOW, "OObservation Detail Activity on start");
        }
        protected override void OnPause()
        {
            base.OnPause();
            Log.Info(LOGFLOW, "OObservation Detail Activity onpause");
        }
        protected override void OnResume()
        {
            base.OnResume();
            Log.Info(LOGFLOW, "OObservation Detail Activity On resume");
        }
        protected override void OnRestart()
        {
            base.OnRestart();
            Log.Info(LOGFLOW, "OObservation Detail Activity on restart");
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Log.Info(LOGFLOW, "OObservation Detail Activity On destroy");
        }
        public override void OnLowMemory()
        {
            base.OnLowMemory();
            Log.Info(LOGFLOW, "OObservation Detail Activity on low memory");
        }

        /// <summary>
        /// One pop per press: the support back stack first, then the platform FragmentManager
        /// stack; only when both are empty does the default behaviour finish the activity.
        /// </summary>
        public override void OnBackPressed()
        {
            if (SupportFragmentManager.BackStackEntryCount > 0)
            {
                SupportFragmentManager.PopBackStack();
            }
            else if (FragmentManager.BackStackEntryCount > 0)
            {
                FragmentManager.PopBackStack();
            }
            else
            {
                base.OnBackPressed();
            }
        }
    }



}
