/*
 * Parses a UUID string from the launching intent and, on first creation only, shows a
 * CasesFragment built from it in the window's root content view.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;


namespace LanleLio.Droid
{
    [Activity(Label = "CasesActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CasesActivity : AppCompatActivity
    {

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // On recreation the fragment manager restores the earlier fragment, so adding another
            // would duplicate it.
            if (savedInstanceState == null)
            {
                // The Guid constructor throws if the extra is missing or malformed.
                AndroidX.Fragment.App.Fragment fragment = CasesFragment.NewInstance(new Guid(Intent.GetStringExtra(CasesFragment.LOCALCONTRIBUTORUUID)));
                SupportFragmentManager.BeginTransaction().Add(Android.Resource.Id.Content, fragment).Commit();
            }
        }
    }
}
