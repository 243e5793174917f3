/*
 * Portrait screen showing a CaseExtrasFragment in the content view, built from the intent's
 * CASEMODEL string extra.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;

namespace LanleLio.Droid
{
	[Activity(Label = "CaseExtrasActivity", ScreenOrientation = ScreenOrientation.Portrait)]
	public class CaseExtrasActivity : AppCompatActivity
	{
		public static string CASEMODEL = "casemodel";

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// After recreation the fragment manager restores the earlier fragment, so adding one
			// again would stack a second copy.
			if (savedInstanceState == null)
			{
				SupportFragmentManager.BeginTransaction()
					.Add(Android.Resource.Id.Content, CaseExtrasFragment.NewInstance(Intent.GetStringExtra(CASEMODEL)))
					.Commit();
			}
		}
	}
}
