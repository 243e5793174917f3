/*
 * Shows a screen with two tappable references: one HTML anchor and one resource paragraph in which
 * two marked phrases become clickable spans. OnCreateView strips the markers from the resource
 * text, notes where each phrase lands in the cleaned string and attaches a MyClickableSpan
 * carrying the marker name. A tap on a span calls SpanClick, which maps that name to a fixed
 * document address and opens it through a chooser. The lifecycle overrides report the screen as
 * active or inactive to GlobalClass under one tag.
 */
using System;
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
using static Plugin.Connectivity.CrossConnectivity;

namespace LanleLio.Droid
{
    public class HeadCircumferenceThresholdsFragment : Fragment
    {
        public static readonly string NAVIGATIONID = "navigationid";
        TextView mThresholdsWhoStandardsLink;
        TextView mThresholdsIntergrowthLink;
        int navigationIdToPopBackTo = 0;

        /// <summary>
        /// Puts the caller's navigation id in the Arguments bundle under NAVIGATIONID, which
        /// Android keeps when it recreates the fragment.
        /// </summary>
        public static HeadCircumferenceThresholdsFragment newInstance(int navIdToPopback)
        {
            var args = new Bundle();
            args.PutInt(NAVIGATIONID, navIdToPopback);
            HeadCircumferenceThresholdsFragment frag = new HeadCircumferenceThresholdsFragment();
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
            var view = inflater.Inflate(Resource.Layout.fragment_head_circumference_thresholds, container, false);
            mThresholdsWhoStandardsLink = (TextView)view.FindViewById(Resource.Id.thresholdsWhoStandardsLink);
            mThresholdsIntergrowthLink = (TextView)view.FindViewById(Resource.Id.thresholdsIntergrowthLink);
            // Html.FromHtml turns the anchor into a URL span; the LinkMovementMethod set below is
            // what makes that span respond to taps.
            mThresholdsWhoStandardsLink.TextFormatted = Android.Text.Html.FromHtml("<a style=\"background-color:#0054FF\" href=\"https://www.who.int/childgrowth/standards/hc_for_age/en/\"> https://www.who.int/childgrowth/standards/hc_for_age/en/</a>");
            mThresholdsWhoStandardsLink.SetTextSize(ComplexUnitType.Dip, 16);
            mThresholdsWhoStandardsLink.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;

            // The resource text is expected to hold #INTERGROWTHGIRLS#...#/INTERGROWTHGIRLS# and
            // the same pair for boys, possibly inside square brackets, which are stripped first.
            string strXml = Context.Resources.GetString(Resource.String.headCircumferenceThresholdsText);
            mThresholdsIntergrowthLink.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
            string resultedStr = strXml.Replace("[", "").Replace("]", "");
            // Each start index is read before its opening marker is removed and each end index
            // after, so both point into marker-free text. Example: in "See #X#girls#/X# table" the
            // start is 4; removing "#X#" leaves "See girls#/X# table", where the closing marker
            // sits at 9, so the span covers 4 to 9, "girls".
            int resultStartIndex1 = resultedStr.IndexOf("#INTERGROWTHGIRLS", StringComparison.CurrentCulture); //find index of string
            resultedStr = resultedStr.Replace("#INTERGROWTHGIRLS#", "");
            int resultEndIndex1 = resultedStr.IndexOf("#/INTERGROWTHGIRLS", StringComparison.CurrentCulture);
            resultedStr = resultedStr.Replace("#/INTERGROWTHGIRLS#", "");
            // The girls indices are not adjusted for the boys markers removed later, so the girls
            // pair must come first in the text; a missing marker gives -1 and an invalid span
            // range.
            int resultStartIndex2 = resultedStr.IndexOf("#INTERGROWTHBOYS", StringComparison.CurrentCulture);
            resultedStr = resultedStr.Replace("#INTERGROWTHBOYS#", "");
            int resultEndIndex2 = resultedStr.IndexOf("#/INTERGROWTHBOYS", StringComparison.CurrentCulture);
            resultedStr = resultedStr.Replace("#/INTERGROWTHBOYS#", "");

            SpannableString ss = new SpannableString(resultedStr);

            // The tag string given to each span is the value SpanClick later compares against.
            ss.SetSpan(new MyClickableSpan(this, "INTERGROWTHGIRLS"), resultStartIndex1, resultEndIndex1, SpanTypes.ExclusiveExclusive);
            ss.SetSpan(new MyClickableSpan(this, "INTERGROWTHBOYS"), resultStartIndex2, resultEndIndex2, SpanTypes.ExclusiveExclusive);

            mThresholdsIntergrowthLink.TextFormatted = ss;
            mThresholdsIntergrowthLink.SetTextSize(ComplexUnitType.Dip, 16);
            mThresholdsIntergrowthLink.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;

            return view;
        }

        /// <summary>
        /// Forwards a tap to the owning fragment's SpanClick with its stored tag, and draws its
        /// text blue without an underline.
        /// </summary>
        private class MyClickableSpan : ClickableSpan
        {
            HeadCircumferenceThresholdsFragment thresholdsFrag;
            string link = "";
            public MyClickableSpan(HeadCircumferenceThresholdsFragment callingFrag,string linkText)
            {
                link = linkText;
                thresholdsFrag = callingFrag;
            }
            public override void OnClick(View widget)
            {
                thresholdsFrag.SpanClick(link);
            }
            public override void UpdateDrawState(TextPaint ds)
            {
                base.UpdateDrawState(ds);
                ds.Color = Color.Blue;
                ds.UnderlineText = false;
            }
        }

        /// <summary>
        /// Leaving states are reported before the base call and entering states after it, each with
        /// the same tag.
        /// </summary>
        public override void OnPause()
        {
            GlobalClass.ResumedOrPaused(false, "HeadCircumferenceThresholds");
            base.OnPause();
        }

        public override void OnStop()
        {
            GlobalClass.ResumedOrPaused(false, "HeadCircumferenceThresholds");
            base.OnStop();
        }

        public override void OnStart()
        {
            base.OnStart();
            GlobalClass.ResumedOrPaused(true, "HeadCircumferenceThresholds");
        }

        public override void OnResume()
        {
            base.OnResume();
            GlobalClass.ResumedOrPaused(true, "HeadCircumferenceThresholds");
        }

        /// <summary>
        /// Maps a span tag to a fixed document address and opens it with an ACTION_VIEW intent
        /// wrapped in a chooser, so the user picks the app; any other tag does nothing.
        /// </summary>
        public void SpanClick(string link)
        {
            if (link == "INTERGROWTHGIRLS")
            {
                Android.Net.Uri uri = Android.Net.Uri.Parse("https://intergrowth21.tghn.org/site_media/media/medialibrary/2017/03/GROW_Newborn-zs-girls_hc_Table.pdf");

                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(uri);

                Intent chooserIntent = Intent.CreateChooser(intent, "Open with");
                StartActivity(chooserIntent);
            }
            else if (link == "INTERGROWTHBOYS")
            {
                Android.Net.Uri uri = Android.Net.Uri.Parse("https://intergrowth21.tghn.org/site_media/media/medialibrary/2017/03/GROW_Newborn-zs-boys_hc_Table.pdf");

                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(uri);

                Intent chooserIntent = Intent.CreateChooser(intent, "Open with");
                StartActivity(chooserIntent);

            }
        }
    }
}
