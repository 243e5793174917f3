/*
 * Hosts RegisterFragment for the contributor GUID passed in the launching intent. The fragment is
 * added only on first creation; after recreation the restored fragment is kept.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Newtonsoft.Json;
using Android.Content;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;

namespace LanleLio.Droid
{
    [Activity(Label = "RegisterLoginActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class RegisterLoginActivity : AppCompatActivity
    {
        public static string MODALPIN = "modalpin";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (savedInstanceState == null)
            {
                AndroidX.Fragment.App.Fragment fragment;
                // new Guid throws if the LOCALCONTRIBUTORUUID extra is missing or is not a valid
                // GUID string.
                fragment = RegisterFragment.NewInstance(new Guid(Intent.GetStringExtra(RegisterFragment.LOCALCONTRIBUTORUUID)));


                SupportFragmentManager.BeginTransaction()
                                .Add(Android.Resource.Id.Content, fragment)
                                .Commit();
            }

        }

    }
}
