/*
 * Builds a screen for recording head circumference, gestational age and related findings, and
 * turns those inputs into a severity choice on a spinner. OnCreateView finds the views and wires
 * the handlers, turns marker-tagged resource strings into tappable spans, and adds a strip of
 * reference images. Every text change in the measurement or age fields and every sex selection
 * calls calcHeadIndicates, which picks a severity from fixed thresholds for each week and moves
 * the indicates spinner to it. Link taps, span taps and the register button all build an ICDImage
 * whose IDCode drives navigation. They go through the same check: if the current contributor is
 * valid they go straight to goToNextStage, otherwise a PIN dialog is shown with goToNextStage as
 * its callback. goToNextStage either swaps in a detail fragment or, for the head record, starts
 * ObservationDetailActivity with JSON extras.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Newtonsoft.Json;
using LanleLio.Droid;

namespace LanleLio.Droid
{
    /// <summary>
    /// Hosted inside MainTabActivity: OnCreateView, goToNextStage and the other navigation code
    /// cast Activity to that type, so hosting it elsewhere throws InvalidCastException.
    /// </summary>
    public class MicrocephalyMainFragment : AndroidX.Fragment.App.Fragment
    {
        private TextView mHowToMeasureHeadLink;
        private TextView mHeadCircThreshLink;
        private LinearLayout mImageCollectionView;
        private TextView mReferenceTitleLabel;
        private TextView mReferenceLabel;
        private HorizontalScrollView mHsv;
        private TextView mMicroText3;
        private LinearLayout mRecordLinearLayoutView;
        /// <summary>
        /// Head circumference is typed in two parts: the whole number goes here and the digits
        /// after the decimal point go in mHeadMeasurement2. calcHeadIndicates and the ID02 summary
        /// both join the two parts.
        /// </summary>
        private EditText mHeadMeasurement1;
        private EditText mHeadMeasurement2;
        private EditText mAgeInWeeks;
        private Spinner mSexOfBaby;
        /// <summary>
        /// Filled in by calcHeadIndicates, which sets its position from a MicrocephalySeverity
        /// value. The user can still change it afterwards, and its text is copied into the
        /// observation note.
        /// </summary>
        private Spinner mIndicatesMicrocephaly;
        private Spinner mBirthweight;
        private Spinner mHeadDisproportioantelySmall;
        private EditText mDescribeNeurological;
        private TextView mhaveYouConsideredText;
        private Button mRegisterDefectBtn;
        /// <summary>
        /// Shown only while an observation is being edited; showHideEditingMessage sets its
        /// visibility on every resume.
        /// </summary>
        private LinearLayout mEditingMessageWrapper;
        private TextView mEditingMessage;
        /// <summary>
        /// Bundle key that newInstance uses to store the navigation id and that OnCreate uses to
        /// read it back.
        /// </summary>
        public static readonly string NAVIGATIONID = "navigationid";
        /// <summary>
        /// Passed on to the detail fragments opened from goToNextStage. It is 0 when the fragment
        /// was created without arguments.
        /// </summary>
        private int navigationIdToPopBackTo;

        /// <summary>
        /// Taken from the sex spinner text: "M" maps to Male, "F" to Female, and any other text to
        /// Indeterminate.
        /// </summary>
        private enum Gender
        {
            Indeterminate, Male, Female
        }

        /// <summary>
        /// The numeric values are used directly as positions in the indicates spinner, so position
        /// 0 of that spinner is never chosen by calcHeadIndicates. Changing these numbers or
        /// reordering the IndicatesMicrocephaly array changes which item is shown.
        /// </summary>
        private enum MicrocephalySeverity
        {
            SevereMicrocephaly = 1, Microcephaly = 2, NOMicrocephaly = 3, InsufficientData = 4
        }

        /// <summary>
        /// Stores the navigation id in the arguments Bundle rather than a field, so Android can
        /// recreate the fragment with it and OnCreate reads it back.
        /// </summary>
        public static MicrocephalyMainFragment newInstance(int navIdToPopback)
        {
            var args = new Bundle();
            args.PutInt(MicrocephalyMainFragment.NAVIGATIONID, navIdToPopback);
            var frag = new MicrocephalyMainFragment();
            frag.Arguments = args;

            return frag;
        }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // With no Arguments the null-conditional yields null and the id falls back to 0. A
            // Bundle without the key also returns 0 from GetInt.
            navigationIdToPopBackTo = Arguments?.GetInt(NAVIGATIONID) ?? 0;

        }

        /// <summary>
        /// Runs in a fixed order: find the views and hook up recalculation, fill the spinners,
        /// build the two linked texts, wire the link and register buttons, set record visibility
        /// and the title, then add the images and the reference text. The spinner adapters are set
        /// after the handlers are attached, so a selection event raised by the adapter also runs
        /// calcHeadIndicates.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var returnView = inflater.Inflate(Resource.Layout.fragment_microcephalymain, container, false);
            mHowToMeasureHeadLink = returnView.FindViewById<TextView>(Resource.Id.howtomeasurehead_link);
            mHeadCircThreshLink = returnView.FindViewById<TextView>(Resource.Id.measureheadcirc_link);
            mImageCollectionView = returnView.FindViewById<LinearLayout>(Resource.Id.imagecollectionview);
            mReferenceTitleLabel = returnView.FindViewById<TextView>(Resource.Id.referencetitlelabel);
            mReferenceLabel = returnView.FindViewById<TextView>(Resource.Id.referencelabel);
            mHsv = returnView.FindViewById<HorizontalScrollView>(Resource.Id.horizscrollview);

            mMicroText3 = returnView.FindViewById<TextView>(Resource.Id.microtext3);
            mRecordLinearLayoutView = returnView.FindViewById<LinearLayout>(Resource.Id.recordlinearlayoutview);
            mHeadMeasurement1 = returnView.FindViewById<EditText>(Resource.Id.headmeasurement_1);
            mHeadMeasurement2 = returnView.FindViewById<EditText>(Resource.Id.headmeasurement_2);
            mAgeInWeeks = returnView.FindViewById<EditText>(Resource.Id.agegestationatbirth_1);
            mSexOfBaby = returnView.FindViewById<Spinner>(Resource.Id.sexofbaby);
            // A change of sex changes which threshold set applies, so the severity is recalculated
            // whenever the selection changes.
            mSexOfBaby.ItemSelected += (semder, ev) =>
            {
                calcHeadIndicates();
            };
            // All three text fields share one handler because any of them can change the result;
            // each keystroke recalculates the severity.
            mHeadMeasurement1.TextChanged += MHeadMeasurement1_TextChanged;
            mHeadMeasurement2.TextChanged += MHeadMeasurement1_TextChanged;
            mAgeInWeeks.TextChanged += MHeadMeasurement1_TextChanged;
            mIndicatesMicrocephaly = returnView.FindViewById<Spinner>(Resource.Id.indicatesmicrocephaly);
            mBirthweight = returnView.FindViewById<Spinner>(Resource.Id.birthweight);
            mHeadDisproportioantelySmall = returnView.FindViewById<Spinner>(Resource.Id.headdisproportionatelysmall);
            mDescribeNeurological = returnView.FindViewById<EditText>(Resource.Id.describeneurological);
            mhaveYouConsideredText = returnView.FindViewById<TextView>(Resource.Id.haveyouconsidered);
            mRegisterDefectBtn = returnView.FindViewById<Button>(Resource.Id.registerdefectbtn);
            mEditingMessageWrapper = returnView.FindViewById<LinearLayout>(Resource.Id.editingmessagewrapper);
            mEditingMessage = returnView.FindViewById<TextView>(Resource.Id.editingmessage);

            // Each spinner gets its items from a string-array resource, using the platform's
            // simple item and drop-down layouts.
            var adapter = ArrayAdapter.CreateFromResource(
              this.Activity, Resource.Array.SexOfBaby, Android.Resource.Layout.SimpleSpinnerItem);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            mSexOfBaby.Adapter = adapter;

            var resIndicates = this.Resources.GetStringArray(Resource.Array.IndicatesMicrocephaly);

            var adapterIndicates = ArrayAdapter.CreateFromResource(
              this.Activity, Resource.Array.IndicatesMicrocephaly, Android.Resource.Layout.SimpleSpinnerItem);
            adapterIndicates.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            mIndicatesMicrocephaly.Adapter = adapterIndicates;


            var adapterBirthWeight = ArrayAdapter.CreateFromResource(
              this.Activity, Resource.Array.BirthWeight, Android.Resource.Layout.SimpleSpinnerItem);
            adapterBirthWeight.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            mBirthweight.Adapter = adapterBirthWeight;

            var adapterHeadDisPropSmall = ArrayAdapter.CreateFromResource(
              this.Activity, Resource.Array.HeadDisproportionatelySmall, Android.Resource.Layout.SimpleSpinnerItem);
            adapterHeadDisPropSmall.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            mHeadDisproportioantelySmall.Adapter = adapterHeadDisPropSmall;

            // LinkMovementMethod is required for the ClickableSpans added below to receive taps;
            // without it the text is shown but taps do nothing.
            var mainMicroStr = Context.Resources.GetString(Resource.String.microcephaly_text_3);
            mMicroText3.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
            mMicroText3.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;

            // Square brackets are removed first. Each link is then marked in the resource string
            // as #NAME#text#/NAME#, and both markers are dropped from the visible text.
            var resultText = mainMicroStr.Replace("[", "").Replace("]", "");

            // The start index is read before the opening marker is removed, so it lands where the
            // link text begins once the marker is gone. The end index is read after that removal
            // but before the closing marker is removed. Example: "See #SYNDROMES#list#/SYNDROMES#"
            // gives start 4; after the first removal "See list#/SYNDROMES#" gives end 8; the final
            // text "See list" gets a span over 4..8, which is "list".
            var start1Position = resultText.IndexOf("#SYNDROMES", StringComparison.Ordinal);
            var newText = resultText.Replace("#SYNDROMES#", "");
            var end1Position = newText.IndexOf("#/SYNDROMES", StringComparison.Ordinal);
            var newText2 = newText.Replace("#/SYNDROMES#", "");

            var start2Position = newText2.IndexOf("#ZIKASYNDROME", StringComparison.Ordinal);
            var newText3 = newText2.Replace("#ZIKASYNDROME#", "");
            var end2Position = newText3.IndexOf("#/ZIKASYNDROME", StringComparison.Ordinal);
            var newText4 = newText3.Replace("#/ZIKASYNDROME#", "");

            var start3Position = newText4.IndexOf("#RUBELLASYNDROME", StringComparison.Ordinal);
            var newText5 = newText4.Replace("#RUBELLASYNDROME#", "");
            var end3Position = newText5.IndexOf("#/RUBELLASYNDROME", StringComparison.Ordinal);
            var newText6 = newText5.Replace("#/RUBELLASYNDROME#", "");

            var start4Position = newText6.IndexOf("#OTHERMATERNALINFECTIONS", StringComparison.Ordinal);
            var newText7 = newText6.Replace("#OTHERMATERNALINFECTIONS#", "");
            var end4Position = newText7.IndexOf("#/OTHERMATERNALINFECTIONS", StringComparison.Ordinal);
            var newText8 = newText7.Replace("#/OTHERMATERNALINFECTIONS#", "");


            // Each marker pair is removed after the earlier pairs' indices were taken. The earlier
            // indices stay correct only if the pairs appear in the resource text in the same order
            // they are processed here. A missing marker gives -1 from IndexOf, and SetSpan rejects
            // that range.
            var start5Position = newText8.IndexOf("#DOWNSYNDROME", StringComparison.Ordinal);
            var newText9 = newText8.Replace("#DOWNSYNDROME#", "");
            var end5Position = newText9.IndexOf("#/DOWNSYNDROME", StringComparison.Ordinal);
            var newText10 = newText9.Replace("#/DOWNSYNDROME#", "");

            var start6Position = newText10.IndexOf("#FETALALCOHOL", StringComparison.Ordinal);
            var newText11 = newText10.Replace("#FETALALCOHOL#", "");
            var end6Position = newText11.IndexOf("#/FETALALCOHOL", StringComparison.Ordinal);
            var newText12 = newText11.Replace("#/FETALALCOHOL#", "");

            var start7Position = newText12.IndexOf("#CONGENITALTOXOPLASMOSIS", StringComparison.Ordinal);
            var newText13 = newText12.Replace("#CONGENITALTOXOPLASMOSIS#", "");
            var end7Position = newText13.IndexOf("#/CONGENITALTOXOPLASMOSIS", StringComparison.Ordinal);
            var newText14 = newText13.Replace("#/CONGENITALTOXOPLASMOSIS#", "");

            var start8Position = newText14.IndexOf("#CONGENITALCYTOMEGALOVIRUS", StringComparison.Ordinal);
            var newText15 = newText14.Replace("#CONGENITALCYTOMEGALOVIRUS#", "");
            var end8Position = newText15.IndexOf("#/CONGENITALCYTOMEGALOVIRUS", StringComparison.Ordinal);
            var newText16 = newText15.Replace("#/CONGENITALCYTOMEGALOVIRUS#", "");

            // Each span carries the IDCode that SpanClick passes on; goToNextStage routes
            // "SYNDROMES" and "IDZikaSyndrome" to their own fragments and sends the other codes to
            // ICDDetailView.
            var rfrencesSpannable = new Android.Text.SpannableString(newText16);
            rfrencesSpannable.SetSpan(new MyClickableSpan(this, "SYNDROMES"), start1Position, end1Position, Android.Text.SpanTypes.ExclusiveExclusive);
            rfrencesSpannable.SetSpan(new MyClickableSpan(this, "IDZikaSyndrome"), start2Position, end2Position, Android.Text.SpanTypes.ExclusiveExclusive);
            rfrencesSpannable.SetSpan(new MyClickableSpan(this, "IDP35.0"), start3Position, end3Position, Android.Text.SpanTypes.ExclusiveExclusive);
            rfrencesSpannable.SetSpan(new MyClickableSpan(this, "IDP35.8-P37.8"), start4Position, end4Position, Android.Text.SpanTypes.ExclusiveExclusive);
            rfrencesSpannable.SetSpan(new MyClickableSpan(this, "ID90"), start5Position, end5Position, Android.Text.SpanTypes.ExclusiveExclusive);
            rfrencesSpannable.SetSpan(new MyClickableSpan(this, "ID86.0"), start6Position, end6Position, Android.Text.SpanTypes.ExclusiveExclusive);
            rfrencesSpannable.SetSpan(new MyClickableSpan(this, "IDP37.1"), start7Position, end7Position, Android.Text.SpanTypes.ExclusiveExclusive);
            rfrencesSpannable.SetSpan(new MyClickableSpan(this, "IDP35.1"), start8Position, end8Position, Android.Text.SpanTypes.ExclusiveExclusive);

            mMicroText3.TextFormatted = rfrencesSpannable;

            // Same marker handling as above, applied to a second string that has only the
            // SYNDROMES link.
            var haveYouConsideredStr = Context.Resources.GetString(Resource.String.micro_haveyouconsidered);
            mhaveYouConsideredText.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
            mhaveYouConsideredText.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;

            var resutlText = haveYouConsideredStr.Replace("[", "").Replace("]", "");

            var start9Position = resutlText.IndexOf("#SYNDROMES", StringComparison.Ordinal);
            var consideredText1 = resutlText.Replace("#SYNDROMES#", "");
            var end9Position = consideredText1.IndexOf("#/SYNDROMES", StringComparison.Ordinal);
            var consideredText2 = consideredText1.Replace("#/SYNDROMES#", "");

            var consideredSpannable = new Android.Text.SpannableString(consideredText2);
            consideredSpannable.SetSpan(new MyClickableSpan(this, "SYNDROMES"), start9Position, end9Position, Android.Text.SpanTypes.ExclusiveExclusive);

            mhaveYouConsideredText.TextFormatted = consideredSpannable;

            // Builds an ICDImage with empty fields except IDCode, which goToNextStage matches to
            // open the how-to-measure fragment. When the contributor is not valid, any existing
            // dialog tagged "dialog" is removed in the same transaction before the PIN dialog is
            // shown, so two PIN dialogs are never stacked.
            mHowToMeasureHeadLink.Click += (a, c) =>
            {
                var iCDImage = new ICDImage();
                iCDImage.AnatomyId = 0;
                iCDImage.Caption = "";
                iCDImage.ICDCode = "";
                iCDImage.IDCode = "HOWTOMEASUREHEAD";
                iCDImage.ICDImageName = "";
                iCDImage.Reference = "";
                if (GlobalClass.IsCurrentContributorValid)
                {
                    goToDetailsWithIcdCode(iCDImage);
                }
                else
                {
                    var fragTrans = FragmentManager.BeginTransaction();
                    var prev = FragmentManager.FindFragmentByTag("dialog");
                    if (prev != null)
                    {
                        fragTrans.Remove(prev);
                    }

                    var pinModal = ModalPinFragment.NewInstance();
                    pinModal.goToNextStageCallback = goToNextStage;
                    pinModal.PassedInObject = iCDImage;
                    pinModal.Show(fragTrans, "dialog");
                }
            };
            // Same flow as the how-to-measure link; the IDCode "HEADCIRCUMFERENCE" makes
            // goToNextStage open the thresholds fragment instead.
            mHeadCircThreshLink.Click += (a, c) =>
            {
                var iCDImage = new ICDImage();
                iCDImage.AnatomyId = 0;
                iCDImage.Caption = "";
                iCDImage.ICDCode = "";
                iCDImage.IDCode = "HEADCIRCUMFERENCE";
                iCDImage.ICDImageName = "";
                iCDImage.Reference = "";
                if (GlobalClass.IsCurrentContributorValid)
                {
                    goToDetailsWithIcdCode(iCDImage);
                }
                else
                {
                    var fragTrans = FragmentManager.BeginTransaction();
                    var prev = FragmentManager.FindFragmentByTag("dialog");
                    if (prev != null)
                    {
                        fragTrans.Remove(prev);
                    }

                    var pinModal = ModalPinFragment.NewInstance();
                    pinModal.goToNextStageCallback = goToNextStage;
                    pinModal.PassedInObject = iCDImage;
                    pinModal.Show(fragTrans, "dialog");
                }
            };
            var contrib = GlobalClass.CurrentContributor;

            // The recording section is shown only when the contributor has a non-empty institution
            // code that differs, ignoring case, from the basic app institution code. ToUpper is
            // called on both codes, so neither may be null.
            if (GlobalClass.CurrentContributor.InstitutionCode.ToUpper() != GlobalClass.BasicAppInsitutionCode.ToUpper() && GlobalClass.CurrentContributor.InstitutionCode != "")
            {
                mRecordLinearLayoutView.Visibility = ViewStates.Visible;
            }
            else
            {
                mRecordLinearLayoutView.Visibility = ViewStates.Gone;
            }

            //also register button action:
            mRegisterDefectBtn.Click += (a, c) =>
            {
                // The whole and decimal parts must be both empty or both filled in. Exactly one
                // filled gives the same notice in either order; both empty is allowed and produces
                // a record without a measurement.
                bool dataAdditionIsValid = true;

                string message = "";
                if (mHeadMeasurement1.Text != "" && mHeadMeasurement2.Text == "")
                {
                    dataAdditionIsValid = false;
                    message = this.Context.Resources.GetString(Resource.String.microcephaly_datavalidnotice_1);
                }
                else if (mHeadMeasurement1.Text == "" && mHeadMeasurement2.Text != "")
                {
                    dataAdditionIsValid = false;
                    message = this.Context.Resources.GetString(Resource.String.microcephaly_datavalidnotice_1);
                }

                // A valid entry is sent as IDCode "ID02", which goToNextStage turns into an
                // observation record instead of a fragment.
                if (dataAdditionIsValid)
                {
                    var iCDImage = new ICDImage();
                    iCDImage.IDCode = "ID02";
                    iCDImage.ICDCode = "Q02";
                    iCDImage.AnatomyId = (int)BodyPart.Head;

                    goToDetailsWithIcdCode(iCDImage);
                }
                else
                {
                    // The OK button's handler is empty; tapping it just dismisses the alert so the
                    // user can fix the fields.
                    var intentAlert = new AndroidX.AppCompat.App.AlertDialog.Builder(this.Activity);
                    intentAlert.SetTitle("Data");
                    intentAlert.SetMessage(message);

                    intentAlert.SetPositiveButton(Resource.String.ok, (senderAlert, args) =>
                    {
                    });

                    var alert = intentAlert.Create();
                    alert.Show();
                }
            };

            ((MainTabActivity)this.Activity).Title = GetString(Resource.String.microcephaly);
            // refMappings is keyed by trimmed reference text so each reference appears once in the
            // combined label, even when several images share it.
            string refText = "";
            Dictionary<string, string> refMappings = new Dictionary<string, string>();
            // Starting id for the dynamically created ImageViews. It goes up by one only when an
            // image's drawable is found, so ids stay consecutive across the images that are shown.
            int i = 9001;
            // Width in dp of each image tile, caption and container; ConvertDpToPixels turns it
            // into pixels for the current screen.
            int imageWidth = 300;
            //**IMAGES Section///
            List<ICDImage> iCDImages = new List<ICDImage>();
            // The images are defined in code here, not loaded from the database; ICDImageName must
            // match a drawable resource name.
            var iCDImage1 = new ICDImage();
            iCDImage1.AnatomyId = (int)BodyPart.Head;
            iCDImage1.Caption = "Fig 1: Baby with severe Microcephaly";
            iCDImage1.ICDCode = "Q02";
            iCDImage1.IDCode = "ID02";
            iCDImage1.ICDImageName = "head_23_id02";
            iCDImage1.Reference = "Fig 1, 2: Centers for Disease Control and Prevention.  Homepage - https://www.cdc.gov/zika/pdfs/microcephaly_measuring.pdf ";
            iCDImages.Add(iCDImage1);

            // This second image has an empty Reference, so it adds no new text to the reference
            // label (see the dedupe step below).
            var iCDImage2 = new ICDImage();
            iCDImage2.AnatomyId = (int)BodyPart.Head;
            iCDImage2.Caption = "   Fig2:";
            iCDImage2.ICDCode = "Q02";
            iCDImage2.IDCode = "ID02";
            iCDImage2.ICDImageName = "head_24_id02";
            iCDImage2.Reference = "";
            iCDImages.Add(iCDImage2);

            // Each image is shown only if a drawable with that name exists. GetIdentifier returns
            // 0 when it does not, and then the image is skipped completely: no view, no reference
            // text and no id increment.
            foreach (var iCDImage in iCDImages)
            {
                var image = new ImageView(Context) { Id = i };
                var imageId = Resources.GetIdentifier(iCDImage.ICDImageName + "_thumb", "drawable", Context.PackageName);
                imageId = Resources.GetIdentifier(iCDImage.ICDImageName, "drawable", Context.PackageName);

                // The horizontal scroll view starts out hidden and is made visible as soon as one
                // image resolves.
                if (imageId > 0)
                {
                    mHsv.Visibility = ViewStates.Visible;
                    image.SetImageResource(imageId);
                    // Layout per image: the ImageView sits in a padded LinearLayout, and both that
                    // and a caption TextView go into a RelativeLayout. The caption is aligned to
                    // the parent bottom with a white background, so it sits over the area below
                    // the image.
                    var rl = new RelativeLayout(Context) { Id = View.GenerateViewId() };
                    var ll = new LinearLayout(Context) { Id = View.GenerateViewId() };
                    var textV = new TextView(Context) { Id = View.GenerateViewId() };
                    textV.Text = iCDImage.Caption;
                    textV.SetBackgroundColor(Android.Graphics.Color.White);

                    // All three sets of parameters use the same pixel width, so the image, its
                    // wrapper and the caption line up in one 300dp column; only the heights
                    // differ.
                    var relparams = new RelativeLayout.LayoutParams(ConvertDpToPixels(imageWidth), ViewGroup.LayoutParams.WrapContent);// width/height
                    relparams.AddRule(LayoutRules.AlignParentBottom);
                    var absParams = new ViewGroup.LayoutParams(ConvertDpToPixels(imageWidth), ViewGroup.LayoutParams.WrapContent);// width/height
                    var llparams = new LinearLayout.LayoutParams(ConvertDpToPixels(imageWidth), ViewGroup.LayoutParams.MatchParent);// width/height

                    // Padding is in raw pixels except the bottom, which is 10dp, leaving space at
                    // the bottom for the caption.
                    ll.SetPadding(2, 2, 2, ConvertDpToPixels(10));
                    ll.AddView(image, absParams);
                    rl.AddView(ll, llparams);
                    rl.AddView(textV, relparams);

                    // Each tile is appended to the horizontal collection, so images appear left to
                    // right in list order.
                    var paramsRL = new RelativeLayout.LayoutParams(ConvertDpToPixels(imageWidth), ViewGroup.LayoutParams.MatchParent);
                    paramsRL.AddRule(LayoutRules.CenterHorizontal);
                    mImageCollectionView.AddView(rl, paramsRL);
                    ll.ForceLayout();
                    rl.ForceLayout();
                    textV.ForceLayout();
                    image.ForceLayout();
                    mImageCollectionView.ForceLayout();



                    // Trace with the two images here: the first adds its reference, and refText
                    // has no leading newline because it was empty. The second's trimmed "" is not
                    // yet a key, so a newline and then "" are appended, and "" is recorded as a
                    // key.
                    if (!refMappings.ContainsKey(iCDImage.Reference.Trim()))
                    {
                        if (refText != "")
                        {
                            refText = refText + "\n";
                        }
                        refText = refText + iCDImage.Reference;
                        refMappings.Add(iCDImage.Reference.Trim(), iCDImage.Reference.Trim());
                    }

                    i++;
                    image.Click += (sender, e) =>
                    {
                    };
                }
            }

            // The reference title and text stay in their default layout visibility unless at least
            // one reference string was collected.
            if (refText != "")
            {
                mReferenceTitleLabel.Visibility = ViewStates.Visible;
                mReferenceLabel.Visibility = ViewStates.Visible;
                mReferenceLabel.SetText(refText, TextView.BufferType.Normal);
            }
            return returnView;
        }

        /// <summary>
        /// Shared by both head fields and the age field; the event arguments are ignored because
        /// the calculation reads all inputs again.
        /// </summary>
        private void MHeadMeasurement1_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            calcHeadIndicates();
        }

        /// <summary>
        /// Called from MyClickableSpan with the span's IDCode. The placeholder ICDImage carries
        /// only that code and BodyPart.Other, which is enough for goToNextStage's routing.
        /// </summary>
        public void SpanClick(string link)
        {
            //create a fake iCDImg obj to hold the IDCode
            var iCDImage = new ICDImage();
            iCDImage.AnatomyId = (int)BodyPart.Other;
            iCDImage.Caption = "";
            iCDImage.ICDCode = "";
            iCDImage.IDCode = link;
            iCDImage.ICDImageName = "";
            iCDImage.Reference = "";

            // When the contributor is valid this goes through goToDetailsWithIcdCode, which checks
            // the same flag again and then calls goToNextStage. Otherwise the PIN dialog holds the
            // ICDImage and calls goToNextStage through its callback.
            if (GlobalClass.IsCurrentContributorValid)
            {
                goToDetailsWithIcdCode(iCDImage);
            }
            else
            {
                var fragTrans = FragmentManager.BeginTransaction();
                var prev = FragmentManager.FindFragmentByTag("dialog");
                if (prev != null)
                {
                    fragTrans.Remove(prev);
                }

                var pinModal = ModalPinFragment.NewInstance();

                pinModal.goToNextStageCallback = goToNextStage;
                pinModal.PassedInObject = iCDImage;
                pinModal.Show(fragTrans, "dialog");
            }


        }


        /// <summary>
        /// Holds a reference to the fragment so a tap can call back into SpanClick with the IDCode
        /// given at construction.
        /// </summary>
        private class MyClickableSpan : Android.Text.Style.ClickableSpan
        {
            MicrocephalyMainFragment microFrag = null;
            string link = "";
            public MyClickableSpan(MicrocephalyMainFragment callingFrag, string linkText)
            {
                link = linkText;
                microFrag = callingFrag;
            }

            /// <summary>
            /// Only does something when the TextView uses LinkMovementMethod, which OnCreateView
            /// sets on both linked texts.
            /// </summary>
            public override void OnClick(View widget)
            {
                microFrag.SpanClick(link);
            }

            /// <summary>
            /// The base call sets the default link style first; the colour and underline are then
            /// overridden so the links show blue without an underline.
            /// </summary>
            public override void UpdateDrawState(Android.Text.TextPaint drawState)
            {
                base.UpdateDrawState(drawState);
                drawState.Color = Android.Graphics.Color.Blue;
                drawState.UnderlineText = false;
            }

        }

        /// <summary>
        /// Divides pixels by the display density and truncates: 450 px at density 1.5 gives 300 dp.
        /// </summary>
        private int ConvertPixelsToDp(float pixelValue)
        {
            var dp = (int)((pixelValue) / Resources.DisplayMetrics.Density);
            return dp;
        }

        /// <summary>
        /// Multiplies dp by the display density and truncates toward zero: 300 dp gives 600 px at
        /// density 2.0 and 450 px at density 1.5.
        /// </summary>
        private int ConvertDpToPixels(float dpValue)
        {
            var pixel = (int)(dpValue * Resources.DisplayMetrics.Density);
            return pixel;
        }

        /// <summary>
        /// A valid contributor goes straight to goToNextStage; otherwise the same PIN dialog flow
        /// as the link handlers runs, with goToNextStage as the callback.
        /// </summary>
        private void goToDetailsWithIcdCode(ICDImage iCDImage)
        {
            if (GlobalClass.IsCurrentContributorValid)
            {
                goToNextStage(iCDImage);
            }
            else
            {
                var fragTrans = FragmentManager.BeginTransaction();
                var prev = FragmentManager.FindFragmentByTag("dialog");
                if (prev != null)
                {
                    fragTrans.Remove(prev);
                }

                var pinModal = ModalPinFragment.NewInstance();
                pinModal.goToNextStageCallback = goToNextStage;
                pinModal.PassedInObject = iCDImage;
                pinModal.Show(fragTrans, "dialog");
            }
        }

        /// <summary>
        /// Router for every navigation path on this screen: the IDCode picks the target. The four
        /// named codes each get their own screen, "ID02" starts the observation activity, and any
        /// other code opens ICDDetailView.
        /// </summary>
        private void goToNextStage(object obj)
        {
            // The callback receives an object, so the PIN dialog must hand back the ICDImage it
            // was given; any other type throws InvalidCastException.
            var iCDImage = (ICDImage)obj;

            // The transaction is created up front for every branch, but only the fragment branches
            // call Replace and Commit on it.
            var ft = FragmentManager.BeginTransaction();
            ft.AddToBackStack(null);
            // Each fragment branch also stores the new fragment on MainTabActivity, in
            // syndromeInstance for the syndrome screens and in birthDefectInstance for the others.
            if (iCDImage.IDCode == "IDZikaSyndrome")
            {
                var frag = ZikaDetailFragment.newInstance(0);
                ft.Replace(Resource.Id.fragmentcontainer, frag);

                ((MainTabActivity)this.Activity).syndromeInstance = frag;
                ft.AddToBackStack(null);
                ft.Commit();


            }
            else if (iCDImage.IDCode == "SYNDROMES")
            {
                var frag = SyndromesView.NewInstance();
                ft.Replace(Resource.Id.fragmentcontainer, frag);

                ((MainTabActivity)this.Activity).syndromeInstance = frag;
                ft.AddToBackStack(null);
                ft.Commit();
            }
            else if (iCDImage.IDCode == "HOWTOMEASUREHEAD")
            {
                // The stored navigation id is passed on so the next fragment can pop back to the
                // same point.
                var frag = HowToMeasureHeadFragment.newInstance(navigationIdToPopBackTo);
                ft.Replace(Resource.Id.fragmentcontainer, frag);

                ((MainTabActivity)this.Activity).birthDefectInstance = frag;
                ft.AddToBackStack(null);
                ft.Commit();
            }

            else if (iCDImage.IDCode == "HEADCIRCUMFERENCE")
            {
                var frag = HeadCircumferenceThresholdsFragment.newInstance(navigationIdToPopBackTo);
                ft.Replace(Resource.Id.fragmentcontainer, frag);

                ((MainTabActivity)this.Activity).birthDefectInstance = frag;
                ft.AddToBackStack(null);
                ft.Commit();
            }
            else if (iCDImage.IDCode == "ID02")
            {
                //pic button on head measurement:
                string details = "";
                    // Builds the observation note from whatever fields are filled in. Example:
                    // whole part "31", decimal "5", age "38" and sex "F" give "Head circumference:
                    // 31.5\nGestational Age: 38 weeks\nSex: F". The text spinners are then added
                    // on new lines.
                    if (mHeadMeasurement1.Text != "" && mHeadMeasurement2.Text != "")
                    {
                        details = details + "Head circumference: " + mHeadMeasurement1.Text + "." + mHeadMeasurement2.Text;
                    }
                    if (mAgeInWeeks.Text != "")
                    {
                        details = details + "\n" + "Gestational Age: " + mAgeInWeeks.Text + " weeks\n";
                    }
                    // SelectedItem is used without a null check, so each spinner must have a
                    // selection when the record is built.
                    if (mSexOfBaby.SelectedItem.ToString() != "")
                    {
                        details = details + "Sex: " + mSexOfBaby.SelectedItem.ToString();
                    }
                    if (mIndicatesMicrocephaly.SelectedItem.ToString() != "")
                    {
                        details = details + "\n" + "Head circumference indicates: " + mIndicatesMicrocephaly.SelectedItem.ToString();
                    }
                    if (mBirthweight.SelectedItem.ToString() != "")
                    {
                        details = details + "\n" + "Birthweight: " + mBirthweight.SelectedItem.ToString();
                    }
                    // The head-proportion spinner only adds a line for the exact texts "Yes" or
                    // "No"; any other selection adds nothing.
                    if (mHeadDisproportioantelySmall.SelectedItem.ToString() == "Yes")
                    {
                        details = details + "\n" + "head disproportionately small";
                    }
                    else if (mHeadDisproportioantelySmall.SelectedItem.ToString() == "No")
                    {
                        details = details + "\n" + "head not disproportionately small";
                    }
                    // The free-text neurological description always goes last, after a newline
                    // only when earlier details exist, so it never starts with a blank line.
                    if (details != "" && mDescribeNeurological.Text != "")
                    {
                        details = details + "\n";
                    }
                    details = details + mDescribeNeurological.Text;

                // Title, codes and parent anatomy come from the database row for "ID02" in the
                // current language; the fields read from it assume that row exists.
                var observationLog = new ObservationLog();
                // Only the note comes from this screen; everything else in the log is taken from
                // the stored ICD code.
                var icdCode = MainActivity.Database.GetICDCode("ID02", GlobalClass.LanguageId);
                observationLog.ICDCode = icdCode.ICDCode;
                observationLog.IDCode = icdCode.IDCode;
                observationLog.ParentAnatomyId = icdCode.AnatomyId;
                observationLog.ObservationTitle = icdCode.TitleText;
                observationLog.ObservationNote = details;
                var observationLogJSonString = JsonConvert.SerializeObject(observationLog);

                var intent = new Android.Content.Intent(this.Activity, typeof(ObservationDetailActivity));
                intent.PutExtra(ObservationDetailActivity.OBSERVATIONLOGMODEL, observationLogJSonString);

                // A case whose CaseGUID equals new Guid(), which is Guid.Empty, gets the current
                // contributor's GUID assigned before it is serialized, but only if the contributor
                // is valid.
                if (GlobalClass.CurrentCase != null)
                {
                    if (GlobalClass.IsCurrentContributorValid && GlobalClass.CurrentCase.CaseGUID == new Guid())
                    {
                        //case needs contributor id:
                        GlobalClass.CurrentCase.LocalContributorGuid = GlobalClass.CurrentContributor.LocalContributorGUID;
                    }
                }
                // The current case is serialized even when it is null, and is passed to the
                // activity next to the observation JSON under the keys defined on
                // ObservationDetailActivity.
                var caseJSonString = JsonConvert.SerializeObject(GlobalClass.CurrentCase);
                intent.PutExtra(ObservationDetailActivity.CASEMODEL, caseJSonString);
                StartActivity(intent);
            }
            else
            {
                // Fallback for every other code, including the ID-prefixed codes from the text
                // spans and any IDCode not matched above.
                var frag = ICDDetailView.newInstance(iCDImage.IDCode, navigationIdToPopBackTo);
                ft.Replace(Resource.Id.fragmentcontainer, frag);
                ((MainTabActivity)this.Activity).birthDefectInstance = frag;
                ft.AddToBackStack(null);
                ft.Commit();
            }
        }

        /// <summary>
        /// Turns the current inputs into a severity and selects it on the indicates spinner. Any
        /// missing or non-numeric input leaves the result as InsufficientData, which is still
        /// written to the spinner, so clearing a field resets the selection.
        /// </summary>
        private void calcHeadIndicates()
        {
            // Default result when the age or either head part is empty or fails to parse, or when
            // the age is under 33 weeks.
            MicrocephalySeverity severity = MicrocephalySeverity.InsufficientData;
            // Age must be a whole number of weeks; a value such as "38.5" fails int.TryParse and
            // leaves InsufficientData.
            if (mAgeInWeeks.Text != "")
            {
                int ageInWeeks = 0;

                if (int.TryParse(mAgeInWeeks.Text, out ageInWeeks))
                {
                    //WHO data:
                    if (mHeadMeasurement1.Text != "" && mHeadMeasurement2.Text != "")
                    {

                        int mainPart = 0;
                        int decimalPart = 0;
                        double headCircumference = 0.0;
                        // The decimal part is parsed as an integer too, so it must be digits only;
                        // "5a" or an empty string leaves InsufficientData.
                        if (int.TryParse(mHeadMeasurement1.Text, out mainPart) && int.TryParse(mHeadMeasurement2.Text, out decimalPart))
                        {
                            // The decimal digits are scaled by their own count, so leading zeros
                            // count: "31" and "5" give 31 + 5/10 = 31.5, while "31" and "05" give
                            // 31 + 5/100 = 31.05.
                            headCircumference = mainPart + decimalPart / Math.Pow(10, mHeadMeasurement2.Text.Length);

                            string sex = "";
                            if (mSexOfBaby.SelectedItem != null)
                            {
                                sex = mSexOfBaby.SelectedItem.ToString();
                            }

                            // The comparison is exact, so the spinner's item text must be exactly
                            // "M" or "F" for a sex-specific threshold set to apply.
                            Gender currentGender = Gender.Indeterminate;
                            if (sex == "M")
                            {
                                currentGender = Gender.Male;
                            }
                            else if (sex == "F")
                            {
                                currentGender = Gender.Female;
                            }
                            // For a known sex at 33 weeks or more the baseline becomes
                            // NOMicrocephaly, and only a measurement at or below a threshold moves
                            // it to a worse value. With Indeterminate sex the baseline stays
                            // InsufficientData, so a measurement that matches neither
                            // indeterminate band keeps InsufficientData.
                            if (ageInWeeks >= 33 && currentGender != Gender.Indeterminate)
                            {
                                severity = MicrocephalySeverity.NOMicrocephaly;
                            }
                            // Ages over 40 all use one threshold set and ages 33 to 40 each have
                            // their own; ages under 33 match no branch. Within each age, the
                            // severe threshold is checked first, so a value at or below it never
                            // reaches the Microcephaly check. Example: male at 38 weeks with 30.0
                            // is above 29.7 and at or below 31.1, so the result is Microcephaly
                            // (2).
                            if (ageInWeeks > 40)
                            {

                                // The indeterminate branches use the female severe threshold, and
                                // a Microcephaly band that needs the value above a separate lower
                                // bound as well as at or below the female Microcephaly threshold.
                                // Example at 40 weeks: 30.5 is above 30.3 but not above 30.7, so
                                // it stays InsufficientData; 31.0 gives Microcephaly.
                                if (currentGender == Gender.Male)
                                {
                                    if (headCircumference <= 30.7)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 31.9)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                                else if (currentGender == Gender.Female)
                                {
                                    if (headCircumference <= 30.3)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 31.5)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                                else
                                {
                                    //indeterminate
                                    if (headCircumference <= 30.3)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 31.6 && headCircumference > 30.7)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                            }
                            else if (ageInWeeks == 40)
                            {
                                if (currentGender == Gender.Male)
                                {

                                    if (headCircumference <= 30.7)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 32)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                                else if (currentGender == Gender.Female)
                                {

                                    if (headCircumference <= 30.3)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 31.6)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                                else
                                {
                                    //indeterminate
                                    if (headCircumference <= 30.3)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 31.6 && headCircumference > 30.7)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                            }
                            else if (ageInWeeks == 39)
                            {
                                if (currentGender == Gender.Male)
                                {


                                    if (headCircumference <= 30.2)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 31.5)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                                else if (currentGender == Gender.Female)
                                {

                                    if (headCircumference <= 29.9)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 31.2)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                                else
                                {
                                    //indeterminate
                                    if (headCircumference <= 29.9)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 31.2 && headCircumference > 30.2)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                            }
                            else if (ageInWeeks == 38)
                            {
                                if (currentGender == Gender.Male)
                                {



                                    if (headCircumference <= 29.7)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 31.1)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                                else if (currentGender == Gender.Female)
                                {

                                    if (headCircumference <= 29.4)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 30.7)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                                else
                                {
                                    //indeterminate
                                    if (headCircumference <= 29.4)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 30.7 && headCircumference > 29.7)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                            }
                            else if (ageInWeeks == 37)
                            {
                                if (currentGender == Gender.Male)
                                {



                                    if (headCircumference <= 29.1)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 30.5)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                                else if (currentGender == Gender.Female)
                                {

                                    if (headCircumference <= 28.9)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 30.2)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                                else
                                {
                                    //indeterminate
                                    if (headCircumference <= 28.9)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 30.2 && headCircumference > 29.1)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                            }
                            else if (ageInWeeks == 36)
                            {
                                if (currentGender == Gender.Male)
                                {

                                    if (headCircumference <= 28.5)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 30)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                                else if (currentGender == Gender.Female)
                                {


                                    if (headCircumference <= 28.3)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 29.7)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                                else
                                {
                                    //indeterminate
                                    if (headCircumference <= 28.3)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 29.7 && headCircumference > 28.5)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                            }
                            else if (ageInWeeks == 35)
                            {
                                if (currentGender == Gender.Male)
                                {

                                    if (headCircumference <= 27.9)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 29.4)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                                else if (currentGender == Gender.Female)
                                {

                                    if (headCircumference <= 27.6)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 29.1)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                                else
                                {
                                    //indeterminate
                                    if (headCircumference <= 27.6)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 29.1 && headCircumference > 27.6)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                            }
                            else if (ageInWeeks == 34)
                            {
                                if (currentGender == Gender.Male)
                                {

                                    if (headCircumference <= 27.2)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 28.8)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                                else if (currentGender == Gender.Female)
                                {

                                    if (headCircumference <= 26.9)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 28.5)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                                else
                                {
                                    //indeterminate
                                    if (headCircumference <= 26.9)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 28.5 && headCircumference > 27.2)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                            }
                            else if (ageInWeeks == 33)
                            {
                                if (currentGender == Gender.Male)
                                {

                                    if (headCircumference <= 26.2)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 28.1)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                                else if (currentGender == Gender.Female)
                                {

                                    if (headCircumference <= 26.2)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 27.8)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                                else
                                {
                                    //indeterminate
                                    if (headCircumference <= 26.2)
                                    {
                                        severity = MicrocephalySeverity.SevereMicrocephaly;
                                    }
                                    else if (headCircumference <= 27.8 && headCircumference > 26.5)
                                    {
                                        severity = MicrocephalySeverity.Microcephaly;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The result is applied only when the array has exactly five entries, so enum values 1
            // to 4 map to positions 1 to 4. Example: female at 36 weeks with 30.0 passes neither
            // 28.3 nor 29.7, so it stays NOMicrocephaly and position 3 is selected.
            var resIndicates = this.Resources.GetStringArray(Resource.Array.IndicatesMicrocephaly);
            if (resIndicates.Length == 5)
            {
                mIndicatesMicrocephaly.SetSelection((int)severity);
            }
        }

        /// <summary>
        /// Pause and stop both report the screen as inactive under the same tag, and start and
        /// resume report it active, so GlobalClass gets a matching pair at each lifecycle step.
        /// </summary>
        public override void OnPause()
        {
            GlobalClass.ResumedOrPaused(false, "MicrocephalyMain");
            base.OnPause();
        }

        public override void OnStop()
        {
            GlobalClass.ResumedOrPaused(false, "MicrocephalyMain");
            base.OnStop();

        }

        public override void OnStart()
        {
            base.OnStart();
            GlobalClass.ResumedOrPaused(true, "MicrocephalyMain");
        }

        /// <summary>
        /// The editing banner is refreshed on every resume because editing state in GlobalClass can
        /// change while another screen is in front.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            showHideEditingMessage();
            GlobalClass.ResumedOrPaused(true, "MicrocephalyMain");
        }

        /// <summary>
        /// The banner shows only when an observation log is being edited and its EditingIcdCode
        /// flag is true; a null log counts as not editing.
        /// </summary>
        private void showHideEditingMessage()
        {
            bool showObservationEditingMessage = false;
            if (GlobalClass.EditingObservationLog != null)
            {
                if (GlobalClass.EditingObservationLog.EditingIcdCode == true)
                {
                    showObservationEditingMessage = true;
                }
            }

            // Hidden with Invisible rather than Gone, so the banner keeps its space in the layout
            // and the content below does not shift when it toggles.
            if (showObservationEditingMessage == true)
            {
                mEditingMessageWrapper.Visibility = ViewStates.Visible;
            }
            else
            {
                mEditingMessageWrapper.Visibility = ViewStates.Invisible;
            }
        }

    }
}
