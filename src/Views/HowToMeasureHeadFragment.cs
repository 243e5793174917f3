/*
 * Shows two tappable training-video links, a fixed one and a second whose target depends on
 * GlobalClass.LanguageId, with LinkMovementMethod making each HTML anchor respond to taps. The
 * lifecycle overrides report the screen to GlobalClass as active on start and resume and inactive
 * on pause and stop.
 */
using Android.Content;
using Android.Graphics;
using Android.Net;
using AndroidX.Fragment.App;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using static Plugin.Connectivity.CrossConnectivity;

namespace LanleLio.Droid
{
    public class HowToMeasureHeadFragment : Fragment
    {
        public static readonly string NAVIGATIONID = "navigationid";
        TextView mIntergrowthHeadTrainingVideoLink;
        TextView mCdcHeadCircumferenceTrainingVideoLink;
        int navigationIdToPopBackTo = 0;

        /// <summary>
        /// Puts the caller's navigation id in the Arguments bundle under NAVIGATIONID, which
        /// Android keeps when it recreates the fragment.
        /// </summary>
        public static HowToMeasureHeadFragment newInstance(int navIdToPopback)
        {
            var args = new Bundle();
            args.PutInt(NAVIGATIONID, navIdToPopback);
            HowToMeasureHeadFragment frag = new HowToMeasureHeadFragment();
            frag.Arguments = args;
            return frag;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = inflater.Inflate(Resource.Layout.fragment_how_to_measure_head, container, false);
            mIntergrowthHeadTrainingVideoLink = (TextView)view.FindViewById(Resource.Id.intergrowthHeadTrainingVideoLink);
            mCdcHeadCircumferenceTrainingVideoLink = (TextView)view.FindViewById(Resource.Id.cdcHeadCircumferenceTrainingVideoLink);
            // Html.FromHtml parses the anchor into a URL span whose visible text is the address
            // itself.
            mIntergrowthHeadTrainingVideoLink.TextFormatted = Android.Text.Html.FromHtml("<a style=\"background-color:#0054FF\" href=\"https://www.youtube.com/watch?v=HjOxS0hkPBU\">https://www.youtube.com/watch?v=HjOxS0hkPBU </a>");
            mIntergrowthHeadTrainingVideoLink.SetTextSize(ComplexUnitType.Dip, 16);
            mIntergrowthHeadTrainingVideoLink.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
            // Only a LanguageId of exactly 2 selects the first address; every other value falls to
            // the else branch.
            if (GlobalClass.LanguageId == 2)
            {
                mCdcHeadCircumferenceTrainingVideoLink.TextFormatted = Android.Text.Html.FromHtml("<a style=\"color:#0054FF\" href=\"https://www.youtube.com/watch?v=tPBxXkIIjt0\">https://www.youtube.com/watch?v=tPBxXkIIjt0</a>");
            }
            else
            {
                mCdcHeadCircumferenceTrainingVideoLink.TextFormatted = Android.Text.Html.FromHtml("<a style=\"color:#0054FF\" href=\"https://www.youtube.com/watch?v=HWV1JdAhsSo\">https://www.youtube.com/watch?v=HWV1JdAhsSo</a>");
            }
            mCdcHeadCircumferenceTrainingVideoLink.SetTextSize(ComplexUnitType.Dip, 16);
            mCdcHeadCircumferenceTrainingVideoLink.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;

            return view;
        }

        /// <summary>
        /// Leaving states are reported before the base call and entering states after it, each with
        /// the same tag string.
        /// </summary>
        public override void OnPause()
        {
            GlobalClass.ResumedOrPaused(false, "HowToMeasureHEad");
            base.OnPause();
        }

        public override void OnStop()
        {
            GlobalClass.ResumedOrPaused(false, "HowToMeasureHEad");
            base.OnStop();
        }

        public override void OnStart()
        {
            base.OnStart();
            GlobalClass.ResumedOrPaused(true, "HowToMeasureHEad");
        }

        public override void OnResume()
        {
            base.OnResume();
            GlobalClass.ResumedOrPaused(true, "HowToMeasureHEad");
        }
    }
}
