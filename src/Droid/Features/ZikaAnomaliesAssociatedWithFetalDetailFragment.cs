/*
 * Shows a list of congenital Zika anomaly links and routes each tap to the matching detail screen.
 * Each link handler builds an ICDImage and hands it to goToDetailsWithIcdCode. That method either
 * calls goToNextStage at once, when the current contributor is valid, or shows a ModalPinFragment
 * whose callback later calls goToNextStage with the same object. goToNextStage picks the next
 * fragment by IDCode, swaps it into content_frame, records it on MainTabActivity and forwards the
 * navigation id that OnCreate read from the arguments. The lifecycle overrides report this screen
 * to GlobalClass under the "ZikaAnomalies" tag, and OnResume refreshes the editing banner.
 */
using System;
using AndroidX.Fragment.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Text;

namespace LanleLio.Droid
{
	public class ZikaAnomaliesAssociatedWithFetalDetailFragment : Fragment
	{
		/// <summary>
		/// Bundle key that newInstance writes and OnCreate reads the navigation id under.
		/// </summary>
		public static readonly string NAVIGATIONID = "navigationid";
		/// <summary>
		/// Forwarded unchanged to every fragment goToNextStage opens; stays 0 when the fragment was
		/// created without arguments.
		/// </summary>
		private int navigationIdToPopBackTo;

		TextView mReferenceLbl;
		TextView mMicrocephalyLink;
		TextView mOtherBrainLink;
		TextView mCataractsLink;
		TextView mAnophthalmiaLink;
		TextView mMicrophthalmiaLink;
		TextView mOtherEyeLink;
		TextView mClubfootLink;
		TextView mArthrogyposis;


		LinearLayout mEditingMessageWrapper;
		TextView mEditingMessage;


		/// <summary>
		/// Use this factory rather than the constructor, because only the arguments bundle carries
		/// navIdToPopBackTo into OnCreate.
		/// </summary>
		public static ZikaAnomaliesAssociatedWithFetalDetailFragment newInstance(int navIdToPopback)
		{
			var bundle = new Bundle();
			bundle.PutInt(NAVIGATIONID, navIdToPopback);
			return new ZikaAnomaliesAssociatedWithFetalDetailFragment
			{
				Arguments = bundle
			};
		}


		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// A null Arguments gives 0 through the ?? operator, and Bundle.GetInt also returns 0
			// for a missing key.
			navigationIdToPopBackTo = Arguments?.GetInt(NAVIGATIONID) ?? 0;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			// attachToRoot is false because the fragment manager attaches the returned view to
			// container itself.
			var view = inflater.Inflate(Resource.Layout.detail_czs_anomalies_frag, container, false);


			// The click handlers below dereference these views, so each id must exist in
			// detail_czs_anomalies_frag.
			mMicrocephalyLink = view.FindViewById<TextView>(Resource.Id.microcephalyLink);
			mOtherBrainLink = view.FindViewById<TextView>(Resource.Id.otherBrainLink);
			mCataractsLink = view.FindViewById<TextView>(Resource.Id.cataractsLink);
			mAnophthalmiaLink = view.FindViewById<TextView>(Resource.Id.anophthalmiaLink);
			mMicrophthalmiaLink = view.FindViewById<TextView>(Resource.Id.microphthalmiaLink);
			mOtherEyeLink = view.FindViewById<TextView>(Resource.Id.otherEyeLink);
			mClubfootLink = view.FindViewById<TextView>(Resource.Id.clubfootLink);
			mArthrogyposis = view.FindViewById<TextView>(Resource.Id.arthrogryposis);


			mReferenceLbl = view.FindViewById<TextView>(Resource.Id.referenceLbl);

			mEditingMessageWrapper = view.FindViewById<LinearLayout>(Resource.Id.editingMessageWrapper);
			mEditingMessage = view.FindViewById<TextView>(Resource.Id.editingMessage);

			// Each handler builds a fresh ICDImage in which only AnatomyId and the two codes vary.
			// IDCode is what goToNextStage routes on: "ID02" here opens the microcephaly screen.
			mMicrocephalyLink.Click += (sender, e) => {
				var icdImage = new ICDImage();
				icdImage.AnatomyId = (int)BodyPart.Head;
				icdImage.Caption = "";
				icdImage.ICDCode = "Q02";
				icdImage.IDCode = "ID02";
				icdImage.ICDImageName = "";
				icdImage.Reference = "";
				this.goToDetailsWithIcdCode(icdImage);
			};

			// "Head" is a routing key that goToNextStage matches in order to open the pathway
			// collection filtered to BodyPart.Head.
			mOtherBrainLink.Click += (sender, e) => {
				var icdImage = new ICDImage();
				icdImage.AnatomyId = (int)BodyPart.Head;
				icdImage.Caption = "";
				icdImage.ICDCode = "Head";
				icdImage.IDCode = "Head";
				icdImage.ICDImageName = "";
				icdImage.Reference = "";
				this.goToDetailsWithIcdCode(icdImage);
			};
			// Codes that match no special branch fall through to ICDDetailView, so this tap opens
			// ICDDetailView for "ID12.0".
			mCataractsLink.Click += (sender, e) => {
				var icdImage = new ICDImage();
				icdImage.AnatomyId = (int)BodyPart.Eye;
				icdImage.Caption = "";
				icdImage.ICDCode = "Q12.0";
				icdImage.IDCode = "ID12.0";
				icdImage.ICDImageName = "";
				icdImage.Reference = "";
				this.goToDetailsWithIcdCode(icdImage);
			};
			mAnophthalmiaLink.Click += (sender, e) => {
				var icdImage = new ICDImage();
				icdImage.AnatomyId = (int)BodyPart.Eye;
				icdImage.Caption = "";
				icdImage.ICDCode = "Q11.1";
				icdImage.IDCode = "ID11.1";
				icdImage.ICDImageName = "";
				icdImage.Reference = "";
				this.goToDetailsWithIcdCode(icdImage);
			};
			mMicrophthalmiaLink.Click += (sender, e) => {
				var icdImage = new ICDImage();
				icdImage.AnatomyId = (int)BodyPart.Eye;
				icdImage.Caption = "";
				icdImage.ICDCode = "Q11.2";
				// This IDCode has an "a" suffix that its ICDCode lacks, and ICDDetailView receives
				// exactly this string.
				icdImage.IDCode = "ID11.2a";
				icdImage.ICDImageName = "";
				icdImage.Reference = "";
				this.goToDetailsWithIcdCode(icdImage);
			};
			mOtherEyeLink.Click += (sender, e) => {
				var icdImage = new ICDImage();
				icdImage.AnatomyId = (int)BodyPart.Eye;
				icdImage.Caption = "";
				// Both codes are set to the same key, which reaches ICDDetailView through the
				// fallback branch.
				icdImage.ICDCode = "IDEyesOther";
				icdImage.IDCode = "IDEyesOther";
				icdImage.ICDImageName = "";
				icdImage.Reference = "";
				this.goToDetailsWithIcdCode(icdImage);
			};

			mClubfootLink.Click += (sender, e) => {
				var icdImage = new ICDImage();
				icdImage.AnatomyId = (int)BodyPart.RightFoot;
				icdImage.Caption = "";
				icdImage.ICDCode = "Q66.0";
				icdImage.IDCode = "ID66.0";
				icdImage.ICDImageName = "";
				icdImage.Reference = "";
				this.goToDetailsWithIcdCode(icdImage);
			};

			mArthrogyposis.Click += (sender, e) => {
				var icdImage = new ICDImage();
				icdImage.AnatomyId = (int)BodyPart.RightFoot;
				icdImage.Caption = "";
				icdImage.ICDCode = "Q74.3";
				icdImage.IDCode = "ID74.3";
				icdImage.ICDImageName = "";
				icdImage.Reference = "";
				this.goToDetailsWithIcdCode(icdImage);
			};

			// Hard-coded English rather than a string resource, so the text is not localized.
			mReferenceLbl.Text = "References: Moore CA, Staples JE, Dobyns WB, Pessoa A, Ventura CV, Fonseca EB, Ribeiro EM, Ventura LO, Neto NN, Arena JF, Rasmussen SA. Characterizing the pattern of anomalies in congenital Zika syndrome for pediatric clinicians.  JAMA Pediatr. 2017;171(3):288-295. doi:10.1001/jamapediatrics.2016.3982 . National Center on Birth Defects and Developmental Disabilities, Centers for Disease Control and Prevention.\n\nhttps://www.cdc.gov/pregnancy/zika/testing-follow-up/zika-syndrome-birth-defects.html";
			return view;
		}
		/// <summary>
		/// Gate in front of navigation: a valid contributor goes straight on, otherwise the PIN
		/// dialog must succeed first.
		/// </summary>
		void goToDetailsWithIcdCode(ICDImage iCDImage)
		{
			if (GlobalClass.IsCurrentContributorValid)
			{
				goToNextStage(iCDImage);
			}
			else
			{
				// Any fragment already tagged "dialog" is removed in the same transaction that
				// shows the new one, so only one fragment under that tag is kept.
				var ft = this.FragmentManager.BeginTransaction();
				var prev = this.FragmentManager.FindFragmentByTag("dialog");
				if (prev != null)
				{
					ft.Remove(prev);
				}
				ModalPinFragment md = ModalPinFragment.NewInstance();
				// goToNextStage casts its argument to ICDImage, so PassedInObject must hold the
				// ICDImage that the callback will receive.
				md.goToNextStageCallback += goToNextStage;
				md.PassedInObject = iCDImage;
				md.Show(ft, "dialog");
			}
		}

		/// <summary>
		/// A null obj passes the cast and then throws at IDCode, and any non-ICDImage throws
		/// InvalidCastException. Every branch replaces content_frame and stores the fragment on
		/// MainTabActivity. The Head branch stores it as birthDefectInstance and every other branch
		/// as syndromeInstance.
		/// </summary>
		void goToNextStage(object obj)
		{
			ICDImage icdImage = (ICDImage)obj;

			var transaction = this.FragmentManager.BeginTransaction();
			// Adding to the back stack lets Back return to this list.
			transaction.AddToBackStack(null);

			Fragment fragment;
			if (icdImage.IDCode == "ID02") {
				fragment = MicrocephalyMainFragment.newInstance(this.navigationIdToPopBackTo);
				transaction.Replace(Resource.Id.content_frame, fragment);
				((MainTabActivity)this.Activity).syndromeInstance = fragment;
				transaction.AddToBackStack (null);
				transaction.Commit ();
			} else if (icdImage.IDCode == "Head") {
				fragment = PathwayCollectionViewFragment.newInstance(new AnatomyFeature { BodyPart = BodyPart.Head }, this.navigationIdToPopBackTo);
				transaction.Replace(Resource.Id.content_frame, fragment);
				((MainTabActivity)this.Activity).birthDefectInstance = fragment;
				transaction.AddToBackStack (null);
				transaction.Commit ();
			} else if (icdImage.IDCode == "ANOMALIESASSOCIATEDWITHZIKAINFECTION") {
				fragment = ZikaAnomaliesAssociatedWithFetalDetailFragment.newInstance (this.navigationIdToPopBackTo);
				transaction.Replace (Resource.Id.content_frame, fragment);
				((MainTabActivity)this.Activity).syndromeInstance = fragment;
				transaction.AddToBackStack (null);
				transaction.Commit ();
			} else if (icdImage.IDCode == "EVIDENCEOFZIKAINFECTION") {
				fragment = ZikaMaternalOrFetalDetailFragment.newInstance (this.navigationIdToPopBackTo);
				transaction.Replace (Resource.Id.content_frame, fragment);
				((MainTabActivity)this.Activity).syndromeInstance = fragment;
				transaction.AddToBackStack (null);
				transaction.Commit ();
			} else if (icdImage.IDCode == "EXCLUDEOTHERPOTENTIALCAUSESZIKA") {
				fragment = ZikaOtherCausesFragment.newInstance (this.navigationIdToPopBackTo);
				transaction.Replace (Resource.Id.content_frame, fragment);
				((MainTabActivity)this.Activity).syndromeInstance = fragment;
				transaction.AddToBackStack (null);
				transaction.Commit ();
			} else {
				fragment = ICDDetailView.newInstance(icdImage.IDCode, this.navigationIdToPopBackTo);
				transaction.Replace(Resource.Id.content_frame, fragment);
				((MainTabActivity)this.Activity).syndromeInstance = fragment;
				transaction.AddToBackStack (null);
				transaction.Commit ();
			}
		}



		/// <summary>
		/// Pause and Stop both report false and Start and Resume both report true, so GlobalClass
		/// gets two reports per transition.
		/// </summary>
		public override void OnPause()
		{
			GlobalClass.ResumedOrPaused(false, "ZikaAnomalies");
			base.OnPause();
		}

		public override void OnStop()
		{
			GlobalClass.ResumedOrPaused(false, "ZikaAnomalies");
			base.OnStop();
		}

		public override void OnStart()
		{
			base.OnStart();
			GlobalClass.ResumedOrPaused(true, "ZikaAnomalies");
		}

		public override void OnResume()
		{
			base.OnResume();
			// Re-evaluated on each resume so the banner matches GlobalClass.EditingObservationLog
			// at that moment.
			showHideEditingMessage();
			GlobalClass.ResumedOrPaused(true, "ZikaAnomalies");
		}

		/// <summary>
		/// Shown only when EditingObservationLog is non-null and EditingIcdCode is true. Invisible
		/// keeps the banner's layout space, whereas Gone would not.
		/// </summary>
		void showHideEditingMessage(){
			bool show = false;
			if(GlobalClass.EditingObservationLog != null && GlobalClass.EditingObservationLog.EditingIcdCode){
				show = true;
			}
			mEditingMessageWrapper.Visibility = show ? ViewStates.Visible : ViewStates.Invisible;
		}
	}
}
