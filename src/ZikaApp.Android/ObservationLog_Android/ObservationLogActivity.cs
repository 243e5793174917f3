/*
 * Shows ObservationLogFragment in the window content, built from the CASEREFERENCE string extra.
 * The fragment is added only on first creation, because after recreation the fragment manager
 * restores it itself.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;

namespace LanleLio.Droid
{
    [Activity(Label = "ObservationLogActivity", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class ObservationLogActivity : AppCompatActivity
    {
        public static string CASEREFERENCE = "casereference";
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (savedInstanceState == null)
            {
                var frag = ObservationLogFragment.NewInstance(this.Intent.GetStringExtra(CASEREFERENCE));

                this.SupportFragmentManager.BeginTransaction()
                       .Add(Android.Resource.Id.Content, frag)
                       .Commit();
            }
        }
    }

}
