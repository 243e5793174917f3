/*
 * Shows a syndrome detail screen with a title, reference links, a resource paragraph whose three
 * marked phrases become clickable spans, and recording controls shown only when the current
 * contributor may record. Span taps and record controls build an ICDImage whose IDCode names the
 * target, then navigate at once or, for a contributor who is not valid, open a ModalPinFragment
 * given goToNextStage and that ICDImage. goToNextStage picks the next fragment from IDCode,
 * passing on the navigation id read in OnCreate, and records it on MainTabActivity.
 */
using System;

using AndroidX.Fragment.App;
using Android.OS;
using Android.Views;
using BetterLinkMovement;
using Android.Widget;
using Android.Text.Style;
using Android.Graphics;
using Android.Text;
using Android.Util;
using System.Net.Http;
using AndroidX.AppCompat.Widget;
using System.Collections.Generic;
using Android.Content;
using System.Text;
using Android.Media;
using Android.Net;
using Android.Runtime;
using static Android.Media.MediaPlayer;
using Newtonsoft.Json;
using static Plugin.Connectivity.CrossConnectivity;

namespace LanleLio.Droid
{
    public class ZikaDetailFragment : Fragment
    {
        public static readonly string NAVIGATIONID = "navigationid";
        TextView mCzsText2;
        TextView mWhoLink;
        TextView mcdcLink;
        TextView mRecordEvidenceMaternal;
        TextView mRecordPresenseOfAnomalies;
        TextView mReferenceLbl;
        TextView mMainHead;
        Button mRecordZikaEvidenceBtn;
        LinearLayout mRecordLayout;
        /// <summary>
        /// Navigation id handed to each next fragment; 0 when none was supplied.
        /// </summary>
        int navigationIdToPopBackTo = 0;

        /// <summary>
        /// Puts the caller's navigation id in Arguments, which OnCreate reads back.
        /// </summary>
        public static ZikaDetailFragment newInstance(int navIdToPopback)
        {
            var args = new Bundle();
            args.PutInt(NAVIGATIONID, navIdToPopback);
            ZikaDetailFragment fragment = new ZikaDetailFragment();
            fragment.Arguments = args;
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Falls back to 0 when the fragment has no Arguments, for example when built with the
            // bare constructor.
            navigationIdToPopBackTo = Arguments?.GetInt(NAVIGATIONID) ?? 0;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = inflater.Inflate(Resource.Layout.fragment_zika_detail, container, false);

            mMainHead = view.FindViewById<TextView>(Resource.Id.detailZikaHeadtinyLbl);

            mCzsText2 = (TextView)view.FindViewById(Resource.Id.czsText2);
            mWhoLink = (TextView)view.FindViewById(Resource.Id.whoLink);
            mcdcLink = (TextView)view.FindViewById(Resource.Id.cdcLink);
            mRecordEvidenceMaternal = (TextView)view.FindViewById(Resource.Id.recordEvidenceMaternal);
            mRecordPresenseOfAnomalies = (TextView)view.FindViewById(Resource.Id.recordPresenseOfAnomalies);
            mRecordLayout = (LinearLayout)view.FindViewById(Resource.Id.recordZikaEvidenceFetalLayout);
            mReferenceLbl = (TextView)view.FindViewById(Resource.Id.referenceLbl);
            mRecordZikaEvidenceBtn = (Button)view.FindViewById(Resource.Id.recordZikaEvidenceBtn);
            // The title is the resource text with a fixed suffix appended in code.
            mMainHead.Text = Context.Resources.GetString(Resource.String.czsTitle) + "(CZS) P35.4";



            string linkStr = "<a href=\"http://apps.who.int/iris/bitstream/handle/10665/255718/9789241512718-eng.pdf?sequence=1\">http://apps.who.int/iris/bitstream/handle/10665/255718/9789241512718-eng.pdf?sequence=1</a>";
            mWhoLink.Text = linkStr;  //set as string not in strings.xml so doesn't get overwritten by translation service
            mcdcLink.Text = "<a href=\"https://wwwn.cdc.gov/nndss/conditions/zika/case-definition/2016/06\">https://wwwn.cdc.gov/nndss/conditions/zika/case-definition/2016/06</a>";


            // The resource is expected to hold three marker pairs, #NAME#...#/NAME#, possibly
            // inside square brackets that are stripped first, in the order anomalies, evidence,
            // exclude: each pair is measured after earlier markers are removed but before later
            // ones are, so a later pair placed earlier in the text would shift spans already
            // measured.
            string strXml = Context.Resources.GetString(Resource.String.czsText2);
            mCzsText2.SetTextSize(ComplexUnitType.Dip, 16);
            mCzsText2.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
            string resultedStr = strXml.Replace("[", "").Replace("]", "");
            // Start is read before the opening marker is removed and end after, so both index
            // marker-free text. Example: "A #N#word#/N# B" gives start 2; without "#N#" it reads
            // "A word#/N# B", where the closing marker is at 6, so the span covers 2 to 6, "word".
            int resultStartIndex1 = resultedStr.IndexOf("#ANOMALIESASSOCIATEDWITHZIKAINFECTION", StringComparison.CurrentCulture); //find index of string
            resultedStr = resultedStr.Replace("#ANOMALIESASSOCIATEDWITHZIKAINFECTION#", "");
            int resultEndIndex1 = resultedStr.IndexOf("#/ANOMALIESASSOCIATEDWITHZIKAINFECTION", StringComparison.CurrentCulture);
            resultedStr = resultedStr.Replace("#/ANOMALIESASSOCIATEDWITHZIKAINFECTION#", "");
            int resultStartIndex2 = resultedStr.IndexOf("#EVIDENCEOFZIKAINFECTION", StringComparison.CurrentCulture);
            resultedStr = resultedStr.Replace("#EVIDENCEOFZIKAINFECTION#", "");
            int resultEndIndex2 = resultedStr.IndexOf("#/EVIDENCEOFZIKAINFECTION", StringComparison.CurrentCulture);
            resultedStr = resultedStr.Replace("#/EVIDENCEOFZIKAINFECTION#", "");
            int resultStartIndex3 = resultedStr.IndexOf("#EXCLUDEOTHERPOTENTIALCAUSESZIKA", StringComparison.CurrentCulture);
            resultedStr = resultedStr.Replace("#EXCLUDEOTHERPOTENTIALCAUSESZIKA#", "");
            int resultEndIndex3 = resultedStr.IndexOf("#/EXCLUDEOTHERPOTENTIALCAUSESZIKA", StringComparison.CurrentCulture);
            resultedStr = resultedStr.Replace("#/EXCLUDEOTHERPOTENTIALCAUSESZIKA#", "");
            SpannableString ss = new SpannableString(resultedStr);

            // Each span carries the marker name, which SpanClick copies into IDCode and
            // goToNextStage matches; a missing marker leaves an index of -1 and an invalid range.
            ss.SetSpan(new MyClickableSpan(this, "ANOMALIESASSOCIATEDWITHZIKAINFECTION"), resultStartIndex1, resultEndIndex1, SpanTypes.ExclusiveExclusive);
            ss.SetSpan(new MyClickableSpan(this, "EVIDENCEOFZIKAINFECTION"), resultStartIndex2, resultEndIndex2, SpanTypes.ExclusiveExclusive);
            ss.SetSpan(new MyClickableSpan(this, "EXCLUDEOTHERPOTENTIALCAUSESZIKA"), resultStartIndex3, resultEndIndex3, SpanTypes.ExclusiveExclusive);

            mCzsText2.TextFormatted = ss;
            // TextFormatted replaces the raw HTML set above with the parsed anchor, and
            // LinkMovementMethod lets the resulting URL span react to taps.
            mWhoLink.TextFormatted = Android.Text.Html.FromHtml(linkStr);
            mWhoLink.SetTextSize(ComplexUnitType.Dip, 16);
            mWhoLink.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
            mcdcLink.TextFormatted = Android.Text.Html.FromHtml("<a href=\"https://wwwn.cdc.gov/nndss/conditions/zika/case-definition/2016/06\">https://wwwn.cdc.gov/nndss/conditions/zika/case-definition/2016/06</a>");
            mcdcLink.SetTextSize(ComplexUnitType.Dip, 16);
            mcdcLink.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;

            // Unless AllowRecording is exactly true, the layout and button are set to Gone, so
            // they also take no space.
            if (GlobalClass.CurrentContributor.AllowRecording == true)
            {
                mRecordLayout.Visibility = ViewStates.Visible;
                mRecordZikaEvidenceBtn.Visibility = ViewStates.Visible;

            }
            else
            {
                mRecordLayout.Visibility = ViewStates.Gone;
                mRecordZikaEvidenceBtn.Visibility = ViewStates.Gone;
            }


            // The button and the maternal label both lead to EVIDENCEOFZIKAINFECTION; only IDCode
            // is read downstream, the other ICDImage fields are blanks.
            mRecordZikaEvidenceBtn.Click += delegate
            {
                ICDImage iCDImage = new ICDImage();
                iCDImage.AnatomyId = 0;
                iCDImage.Caption = "";
                iCDImage.ICDCode = "";
                iCDImage.IDCode = "EVIDENCEOFZIKAINFECTION";
                iCDImage.ICDImageName = "";
                iCDImage.Reference = "";

                if (GlobalClass.IsCurrentContributorValid)
                {
                    goToDetailsWithIcdCode(iCDImage);

                }
                else
                {

                    // Any fragment already tagged "dialog" is removed in the same transaction that
                    // shows the PIN dialog, so the new dialog replaces it under that tag.
                    FragmentTransaction ft = FragmentManager.BeginTransaction();
                    Fragment prev = FragmentManager.FindFragmentByTag("dialog");
                    if (prev != null)
                    {
                        ft.Remove(prev);
                    }
                    ModalPinFragment modalPinFrag = ModalPinFragment.NewInstance();
                    modalPinFrag.goToNextStageCallback = goToNextStage;
                    modalPinFrag.PassedInObject = iCDImage;
                    modalPinFrag.Show(ft, "dialog");

                }
            };


            mRecordEvidenceMaternal.Click += delegate
            {
                ICDImage iCDImage = new ICDImage();
                iCDImage.AnatomyId = 0;
                iCDImage.Caption = "";
                iCDImage.ICDCode = "";
                iCDImage.IDCode = "EVIDENCEOFZIKAINFECTION";
                iCDImage.ICDImageName = "";
                iCDImage.Reference = "";
                if (GlobalClass.IsCurrentContributorValid)
                {
                    goToDetailsWithIcdCode(iCDImage);

                }
                else
                {

                    FragmentTransaction ft = FragmentManager.BeginTransaction();
                    Fragment prev = FragmentManager.FindFragmentByTag("dialog");
                    if (prev != null)
                    {
                        ft.Remove(prev);
                    }
                    ModalPinFragment modalPinFrag = ModalPinFragment.NewInstance();
                    modalPinFrag.goToNextStageCallback = goToNextStage;
                    modalPinFrag.PassedInObject = iCDImage;
                    modalPinFrag.Show(ft, "dialog");

                }
            };
            // The anomalies label routes to ANOMALIESASSOCIATEDWITHZIKAINFECTION through the same
            // contributor check.
            mRecordPresenseOfAnomalies.Click += delegate
            {
                ICDImage iCDImage = new ICDImage();
                iCDImage.AnatomyId = 0;
                iCDImage.Caption = "";
                iCDImage.ICDCode = "";
                iCDImage.IDCode = "ANOMALIESASSOCIATEDWITHZIKAINFECTION";
                iCDImage.ICDImageName = "";
                iCDImage.Reference = "";

                if (GlobalClass.IsCurrentContributorValid)
                {
                    goToDetailsWithIcdCode(iCDImage);

                }
                else
                {

                    FragmentTransaction ft = FragmentManager.BeginTransaction();
                    Fragment prev = FragmentManager.FindFragmentByTag("dialog");
                    if (prev != null)
                    {
                        ft.Remove(prev);
                    }
                    ModalPinFragment modalPinFrag = ModalPinFragment.NewInstance();
                    modalPinFrag.goToNextStageCallback = goToNextStage;
                    modalPinFrag.PassedInObject = iCDImage;
                    modalPinFrag.Show(ft, "dialog");
                }
            };

            // The reference text is a literal rather than a resource, so it does not change with
            // the loaded string resources.
            mReferenceLbl.Text = "References: Moore CA, Staples JE, Dobyns WB, Pessoa A, Ventura CV, Fonseca EB, Ribeiro EM, Ventura LO, Neto NN, Arena JF, Rasmussen SA. Characterizing the pattern of anomalies in congenital Zika syndrome for pediatric clinicians.  JAMA Pediatr. 2017;171(3):288-295. doi:10.1001/jamapediatrics.2016.3982 . National Center on Birth Defects and Developmental Disabilities, Centers for Disease Control and Prevention." + "\n\n" + "https://www.cdc.gov/pregnancy/zika/testing-follow-up/zika-syndrome-birth-defects.html";

            return view;
        }



        /// <summary>
        /// Entry point for span taps: wraps the marker name in an ICDImage and applies the same
        /// contributor check as the record controls.
        /// </summary>
        public void SpanClick(string link)
        {
            ICDImage iCDImage = new ICDImage();
            iCDImage.AnatomyId = 0;
            iCDImage.Caption = "";
            iCDImage.ICDCode = "";
            iCDImage.IDCode = link;
            iCDImage.ICDImageName = "";
            iCDImage.Reference = "";

            if (GlobalClass.IsCurrentContributorValid)
            {
                goToDetailsWithIcdCode(iCDImage);

            }
            else
            {


                FragmentTransaction ft = FragmentManager.BeginTransaction();
                Fragment prev = FragmentManager.FindFragmentByTag("dialog");
                if (prev != null)
                {
                    ft.Remove(prev);
                }
                ModalPinFragment modalPinFrag = ModalPinFragment.NewInstance();
                modalPinFrag.goToNextStageCallback = goToNextStage;
                modalPinFrag.PassedInObject = iCDImage;
                modalPinFrag.Show(ft, "dialog");
            }
        }

        /// <summary>
        /// Checks IsCurrentContributorValid again before navigating, so a caller that skipped the
        /// check still gets the PIN dialog when the contributor is not valid.
        /// </summary>
        private void goToDetailsWithIcdCode(ICDImage iCDImage)
        {
            if (GlobalClass.IsCurrentContributorValid)
            {
                goToNextStage(iCDImage);

            }
            else
            {

                FragmentTransaction ft = FragmentManager.BeginTransaction();
                Fragment prev = FragmentManager.FindFragmentByTag("dialog");
                if (prev != null)
                {
                    ft.Remove(prev);
                }
                ModalPinFragment modalPinFrag = ModalPinFragment.NewInstance();
                modalPinFrag.goToNextStageCallback = goToNextStage;
                modalPinFrag.PassedInObject = iCDImage;
                modalPinFrag.Show(ft, "dialog");
            }
        }

        /// <summary>
        /// obj must be an ICDImage or the cast throws, and Activity must be a MainTabActivity. Only
        /// the three known IDCode values commit the transaction; for any other value it is built
        /// but never committed, so the screen stays as it is.
        /// </summary>
        void goToNextStage(object obj)
        {
            ICDImage iCDImage = (ICDImage)obj;
            FragmentTransaction fragTransaction = FragmentManager.BeginTransaction();
            fragTransaction.AddToBackStack(null);

            if (iCDImage.IDCode == "ANOMALIESASSOCIATEDWITHZIKAINFECTION")
            {
                // The new fragment replaces whatever fills fragmentContainer and is also kept as
                // syndromeInstance on the activity; the back stack entry lets Back return to this
                // screen.
                Fragment zikaFragment = ZikaAnomaliesAssociatedWithFetalDetailFragment.newInstance(navigationIdToPopBackTo);
                fragTransaction.Replace(Resource.Id.fragmentContainer, zikaFragment);
                ((MainTabActivity)Activity).syndromeInstance = zikaFragment;
                fragTransaction.AddToBackStack(null);
                fragTransaction.Commit();
            }
            else if (iCDImage.IDCode == "EVIDENCEOFZIKAINFECTION")
            {
                Fragment zikaFragment = ZikaMaternalOrFetalDetailFragment.newInstance(navigationIdToPopBackTo);
                fragTransaction.Replace(Resource.Id.fragmentContainer, zikaFragment);
                ((MainTabActivity)Activity).syndromeInstance = zikaFragment;
                fragTransaction.AddToBackStack(null);
                fragTransaction.Commit();
            }
            else if (iCDImage.IDCode == "EXCLUDEOTHERPOTENTIALCAUSESZIKA")
            {
                Fragment zikaFragment = ZikaOtherCausesFragment.newInstance(navigationIdToPopBackTo);
                fragTransaction.Replace(Resource.Id.fragmentContainer, zikaFragment);
                ((MainTabActivity)Activity).syndromeInstance = zikaFragment;
                fragTransaction.AddToBackStack(null);
                fragTransaction.Commit();
            }
        }

        /// <summary>
        /// Forwards a tap to SpanClick with its marker name and draws its text blue without an
        /// underline.
        /// </summary>
        private class MyClickableSpan : ClickableSpan
        {
            ZikaDetailFragment zikaFrag;
            string link = "";
            public MyClickableSpan(ZikaDetailFragment callingFrag, string linkText)
            {
                link = linkText;
                zikaFrag = callingFrag;
            }
            public override void OnClick(View widget)
            {
                    zikaFrag.SpanClick(link);
            }
            public override void UpdateDrawState(TextPaint ds)
            {
                base.UpdateDrawState(ds);
                ds.Color = Color.Blue;
                ds.UnderlineText = false;
            }
        }

        /// <summary>
        /// Returns true for every URL without reading it.
        /// </summary>
        private class MyClickListener : BetterLinkMovementMethod.IOnLinkClickListener
        {
            public bool OnClick(TextView textView, string url)
            {
                return true;
            }
        }

        /// <summary>
        /// Pause and stop report false before the base call; start and resume report true after it.
        /// </summary>
        public override void OnPause()
        {
            GlobalClass.ResumedOrPaused(false, "zikadetailfragment");
            base.OnPause();
        }

        public override void OnStop()
        {
            GlobalClass.ResumedOrPaused(false, "zikadetailfragment");
            base.OnStop();
        }

        public override void OnStart()
        {
            base.OnStart();
            GlobalClass.ResumedOrPaused(true, "zikadetailfragment");
        }

        public override void OnResume()
        {
            base.OnResume();
            showHideEditingMessage();
            GlobalClass.ResumedOrPaused(true, "zikadetailfragment");
        }

        private void showHideEditingMessage()
        {
        }
    }
}
