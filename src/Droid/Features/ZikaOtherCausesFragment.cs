/*
 * Lists other possible causes to rule out and links each to its ICD detail screen. Two paragraphs
 * from string resources contain a marked region that is stripped of its markers and turned into a
 * clickable span, and three views act as direct links. Every route builds an ICDImage and reaches
 * goToNextStage, which opens ICDDetailView with its IDCode. When the current contributor is not
 * valid, the route goes through the ModalPinFragment callback first. The navigation id from the
 * arguments is forwarded, and the lifecycle overrides report under the "ZikaOtherCauses" tag.
 */
using System;
using System.Collections.Generic;
using AndroidX.Fragment.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Android.Text.Method;
using Android.Text.Style;
using Android.Text;
using Android.Graphics;

namespace LanleLio.Droid
{
	public class ZikaOtherCausesFragment : Fragment
	{
		public static readonly string NAVIGATIONID = "navigationid";
		private int navigationIdToPopBackTo;

		// References
		TextView mRubellaLink;
		TextView mSyphilisLink;
		TextView mMaternalInfectionLink;
		TextView mReferenceLbl;

		TextView mCzsText3;
		TextView mCzsText12;

		public static ZikaOtherCausesFragment newInstance(int navIdToPopback)
		{
			var bundle = new Bundle();
			bundle.PutInt(NAVIGATIONID, navIdToPopback);
			return new ZikaOtherCausesFragment
			{
				Arguments = bundle
			};
		}


		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// A null Arguments or a missing key yields 0.
			navigationIdToPopBackTo = Arguments?.GetInt(NAVIGATIONID) ?? 0;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			var view = inflater.Inflate(Resource.Layout.detail_czs_other_frag, container, false);

			mRubellaLink = view.FindViewById<TextView> (Resource.Id.rubellaLink);
			mSyphilisLink = view.FindViewById<TextView> (Resource.Id.syphilisLink);
			mMaternalInfectionLink = view.FindViewById<TextView>(Resource.Id.MaternalInfectionLink);
			mReferenceLbl = view.FindViewById<TextView>(Resource.Id.referenceLbl);

			mCzsText3 = view.FindViewById<TextView> (Resource.Id.czsText3);
			mCzsText12 = view.FindViewById<TextView> (Resource.Id.czsText12);


			// Marker parsing example: "See [#X#]Zika[#/X#] now" loses its brackets to become "See
			// #X#Zika#/X# now", giving start 4. Removing "#X#" leaves "See Zika#/X# now", giving
			// end 8, and the final text "See Zika now" spans 4..8, "Zika". If a marker is missing,
			// IndexOf returns -1 and SetSpan rejects the range.
			string czsText3 = Context.Resources.GetString(Resource.String.czs_OtherText3);
			mCzsText3.SetTextSize (ComplexUnitType.Dip, 16);
			// LinkMovementMethod is required for ClickableSpan taps to reach OnClick.
			mCzsText3.MovementMethod = LinkMovementMethod.Instance;

			// Every square bracket in the text is removed, not only those around the markers.
			string czsText3Adjusted = czsText3.Replace ("[", "").Replace ("]","");

			int czsText3Start = czsText3Adjusted.IndexOf ("#OTHERMATERNALINFECTIONS", StringComparison.CurrentCulture);
			string czsText3Adjusted2 = czsText3Adjusted.Replace ("#OTHERMATERNALINFECTIONS#", "");
			int czsText3End = czsText3Adjusted2.IndexOf ("#/OTHERMATERNALINFECTIONS", StringComparison.CurrentCulture);
			string finalCzsText3 = czsText3Adjusted2.Replace ("#/OTHERMATERNALINFECTIONS#", "");

			var czsText3String = new SpannableString (finalCzsText3);
			// ExclusiveExclusive keeps text inserted at either edge outside the span. A tap calls
			// SpanClick with "OMIS" and BodyPart.Body.
			czsText3String.SetSpan(new MyClickableSpan(this, "OMIS", (int)BodyPart.Body), czsText3Start, czsText3End, SpanTypes.ExclusiveExclusive);
			mCzsText3.TextFormatted = czsText3String;



			string czsText12 = Context.Resources.GetString(Resource.String.czs_CheckForOtherAbnormalitiesText12);

			mCzsText12.MovementMethod = LinkMovementMethod.Instance;

			string czsText12Adjusted = czsText12.Replace ("[", "").Replace ("]","");

			int czsText12Start = czsText12Adjusted.IndexOf ("#ID02", StringComparison.CurrentCulture);
			string czsText12Adjusted2 = czsText12Adjusted.Replace ("#ID02#", "");
			int czsText12End = czsText12Adjusted2.IndexOf ("#/ID02", StringComparison.CurrentCulture);
			string finalCzsText12 = czsText12Adjusted2.Replace ("#/ID02#", "");

			var czsText12String = new SpannableString (finalCzsText12);
			// The second paragraph links its marked region to "ID02" with BodyPart.Head.
			czsText12String.SetSpan(new MyClickableSpan(this, "ID02", (int)BodyPart.Head), czsText12Start, czsText12End, SpanTypes.ExclusiveExclusive);
			mCzsText12.TextFormatted = czsText12String;
			mCzsText12.MovementMethod = LinkMovementMethod.Instance;

			mRubellaLink.Click += (sender, e) => {
				ICDImage iCDImage = new ICDImage();
				// goToNextStage here uses only IDCode, so AnatomyId and ICDCode do not change
				// where these taps lead.
				iCDImage.AnatomyId = (int)BodyPart.BirthDefect;
				iCDImage.Caption = "";
				iCDImage.ICDCode = "P35.0";
				iCDImage.IDCode = "IDP35.0";
				iCDImage.ICDImageName = "";
				iCDImage.Reference = "";
				this.goToDetailsWithIcdCode(iCDImage);
			};

			mSyphilisLink.Click += (sender, e) => {
				ICDImage iCDImage = new ICDImage();
				iCDImage.AnatomyId = (int)BodyPart.Head;
				iCDImage.Caption = "";
				iCDImage.ICDCode = "A50.9";
				iCDImage.IDCode = "IDA50.9";
				iCDImage.ICDImageName = "";
				iCDImage.Reference = "";
				this.goToDetailsWithIcdCode(iCDImage);
			};

			mMaternalInfectionLink.Click += (sender, e) => {
				ICDImage iCDImage = new ICDImage();
				iCDImage.AnatomyId = (int)BodyPart.Head;
				iCDImage.Caption = "";
				iCDImage.ICDCode = "OMIS";
				iCDImage.IDCode = "OMIS";
				iCDImage.ICDImageName = "";
				iCDImage.Reference = "";
				this.goToDetailsWithIcdCode(iCDImage);
			};

			mReferenceLbl.Text = "Reference: Moore CA, Staples JE, Dobyns WB, Pessoa A, Ventura CV, Fonseca EB, Ribeiro EM, Ventura LO, Neto NN, Arena JF, Rasmussen SA. Characterizing the pattern of anomalies in congenital Zika syndrome for pediatric clinicians.  JAMA Pediatr. 2017;171(3):288-295. doi:10.1001/jamapediatrics.2016.3982 ";
			return view;
		}

		/// <summary>
		/// Holds the calling fragment and hands each click back to its SpanClick along with the
		/// link key and body part given at construction.
		/// </summary>
		private class MyClickableSpan : ClickableSpan 
		{
			ZikaOtherCausesFragment zikaFrag;
			int bodyPart;
			string link = "";
			public MyClickableSpan(ZikaOtherCausesFragment callingFrag, string linkText, int bodyPart){
				this.link = linkText;
				this.zikaFrag = callingFrag;
				this.bodyPart = bodyPart;
			}

			public override void OnClick (Android.Views.View widget)
			{
				zikaFrag.SpanClick (this.link, this.bodyPart);
			}

			public override void UpdateDrawState (TextPaint ds)
			{
				// The base call sets the default link styling first; the colour and underline are
				// then overridden to plain blue.
				base.UpdateDrawState (ds);
				ds.Color = Color.Blue;
				ds.UnderlineText = false;
			}
		}

		/// <summary>
		/// Builds an ICDImage whose IDCode is the span's key and whose ICDCode is empty. A valid
		/// contributor goes to goToDetailsWithIcdCode, which checks validity again and continues;
		/// otherwise the PIN dialog carries the image to goToNextStage.
		/// </summary>
		public void SpanClick(string link, int bodyPart){
			ICDImage iCDImage = new ICDImage();
			iCDImage.AnatomyId = bodyPart;
			iCDImage.Caption = "";
			iCDImage.ICDCode = "";
			iCDImage.IDCode = link;
			iCDImage.ICDImageName = "";
			iCDImage.Reference = "";

			if (GlobalClass.IsCurrentContributorValid) {
				this.goToDetailsWithIcdCode(iCDImage);
			} else {
				var ft = this.FragmentManager.BeginTransaction();
				var prev = this.FragmentManager.FindFragmentByTag("dialog");
				if (prev != null)
				{
					ft.Remove(prev);
				}
				ModalPinFragment md = ModalPinFragment.NewInstance();
				md.goToNextStageCallback += goToNextStage;
				md.PassedInObject = iCDImage;
				md.Show(ft, "dialog");
			}
		}

		void goToDetailsWithIcdCode(ICDImage iCDImage)
		{
			if (GlobalClass.IsCurrentContributorValid)
			{
				goToNextStage(iCDImage);
			}
			else
			{
				// Removing any earlier "dialog" fragment in the same transaction keeps a single
				// PIN dialog under that tag.
				var ft = this.FragmentManager.BeginTransaction();
				var prev = this.FragmentManager.FindFragmentByTag("dialog");
				if (prev != null)
				{
					ft.Remove(prev);
				}
				ModalPinFragment md = ModalPinFragment.NewInstance();
				md.goToNextStageCallback += goToNextStage;
				md.PassedInObject = iCDImage;
				md.Show(ft, "dialog");
			}
		}

		/// <summary>
		/// For example, the syphilis tap opens ICDDetailView.newInstance("IDA50.9",
		/// navigationIdToPopBackTo). A null obj throws at IDCode, and any non-ICDImage throws
		/// InvalidCastException.
		/// </summary>
		void goToNextStage(object obj)
		{
			Fragment fragment = ICDDetailView.newInstance(((ICDImage)obj).IDCode, this.navigationIdToPopBackTo);
			var transaction = this.FragmentManager.BeginTransaction();
			transaction.Replace(Resource.Id.content_frame, fragment);
			((MainTabActivity)this.Activity).syndromeInstance = fragment;
			// The back stack entry lets Back return to this screen.
			transaction.AddToBackStack(null);
			transaction.Commit();
		}

		/// <summary>
		/// Pause and Stop report false and Start and Resume report true under the "ZikaOtherCauses"
		/// tag; this screen has no editing banner.
		/// </summary>
		public override void OnPause()
		{
			GlobalClass.ResumedOrPaused(false, "ZikaOtherCauses");
			base.OnPause();
		}

		public override void OnStop()
		{
			GlobalClass.ResumedOrPaused(false, "ZikaOtherCauses");
			base.OnStop();
		}

		public override void OnStart()
		{
			base.OnStart();
			GlobalClass.ResumedOrPaused(true, "ZikaOtherCauses");
		}

		public override void OnResume()
		{
			base.OnResume();
			GlobalClass.ResumedOrPaused(true, "ZikaOtherCauses");
		}
	}
}
