/*
 * Shows and edits the extra details of one case: facility, maternal history, birth outcome,
 * referrals, counselling, prenatal and postnatal investigations, and notes. The case arrives as
 * JSON in the fragment arguments and is deserialised into currentCase in OnCreate. OnCreateView
 * fills every widget from it and wires handlers that keep the repeatable row sections in step with
 * the case's lists. A single overlay date picker is shared by all date fields, and each field
 * swaps its own handler onto the Select button. Update validates the screen and copies it into the
 * case, after a PIN prompt if the contributor is not yet valid, then saves the case and its child
 * rows and navigates back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Android;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using Android.Provider;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Database;
using System.IO;
using Java.IO;
using Android.Util;
using System.Diagnostics;
using Android.Content.PM;
using Com.Github.Chrisbanes.Photoview;
using Java.Lang;
using Newtonsoft.Json;
using System.Globalization;
using static Android.Widget.AdapterView;
using static Android.Views.View;
using Java.Util.Zip;
using Plugin.Connectivity;

namespace LanleLio.Droid
{
	/// <summary>
	/// The fragment registers itself as the touch listener for the three section headers and their
	/// arrows. OnTouch then toggles the collapsible sections when the finger is lifted.
	/// </summary>
	public class CaseExtrasFragment : Fragment, IOnTouchListener
	{
		//references:
		//1. https://code.tutsplus.com/articles/partii-creating-multiscreen-applications-using-the-android-fragment-class--mobile-3597
		//2. https://developer.android.com/training/basics/fragments/creating
		//3. https://developer.android.com/training/basics/fragments/communicating.html

		public static readonly string CASEMODEL = "casemodel";

		/// <summary>
		/// Starts as an empty case so fields can be read even when no arguments arrive. OnCreate
		/// replaces it with the deserialised case, and the save path replaces it again with what
		/// the database returns.
		/// </summary>
		private Cases currentCase = new Cases();

		//Views

		private EditText mAge;
		private EditText mReference;
		//Facility
		private LinearLayout mFacilityLayout;
		private Spinner mFacilitySpinner;
		/// <summary>
		/// Built from the facilities asset filtered to the contributor's centre. It is kept as a
		/// field so the facility spinner selection can be matched by name.
		/// </summary>
		private ArrayAdapter<string> facilityAdapter;
		private EditText mFacilityOtherET;

		private LinearLayout mUbomiWrapperDetailOfBabyLower;
		private LinearLayout mEthnicityOtherWrapper;
		private LinearLayout mUbomiWrapperDetailOfBabyLower2;
		private LinearLayout mUbomiWrapperDetailOfBabyLower3;

		private LinearLayout mHistoryOfGeneticConditionDetailsWrapper;
		private LinearLayout mReferredDetailsWrapper;
		private LinearLayout mDischargedDetailsWrapper;
		private LinearLayout mDeceasedDetailsWrapper;
		private LinearLayout mCounsellingDetailsWrapper;
		private LinearLayout mInvestigationsPrenatalDetailsWrapper;
		private LinearLayout mInvestigationsPostnatalDetailsWrapper;
		private LinearLayout mFacilityOtherWrapper;


		//baby details
		private EditText mMaternalIdET;
		private Button mMaternalDOBButton;
		private EditText mMaternalDOBET;
		private Spinner mEthnicitySpinner;
		private EditText mEthnicityOtherET;
		private Spinner mPreviousPregnanciesLiveSpinner;
		private Spinner mPreviousPregnanciesMiscarriageSpinner;
		private Spinner mPreviousPregnanciesStillBirthSpinner;
		private Spinner mPreviousPregnanciesFetalAnomalyTOPSpinner;
		private Spinner mPreviousPregnanciesTOPOtherSpinner;
		private Spinner mHistoryOfGeneticConditionSpinner;
		private EditText mHistoryOfGeneticConditionDetailsET;
		private Spinner mCurrentPregnancySpinner;

		private EditText mPatientDOBET;
		private Button mPatientDOBButton;

		//birth outcomes
		private Spinner mOutcomeOfBirthSpinner;
		private Spinner mGenderSpinner;
		private Spinner mGestationalAgeSpinner;
		private Spinner mBirthWeightRangeSpinner;
		private EditText mBirthWeight;
		private EditText mBirthLength;
		private EditText mHeadCircumference;
		private Spinner mBANCVisitsSpinner;
		private Spinner mReferredSpinner;
		private Button mAddReferredBtn;
		private Spinner mDischargedSpinner;
		private EditText mDischargedDateET;
		private Button mDischargedDateButton;

		private Spinner mDeceasedSpinner;
		private EditText mDeceasedDateET;
		private Button mDeceasedDateButton;
		private EditText mDeceasedDetailsET;

		private Button mAddCounsellingButton;

		private Button mAddInvestigationsPrenatalButton;
		private Button mAddInvestigationsPostnatalButton;

		private EditText mInvestigationsPrenatalOtherET;
		private EditText mInvestigationsPostnatalOtherET;

		//notes
		private EditText mCasesAdditionalNotesET;




		private Button mCaseExtrasUpdateButton;
		private Button mCaseExtrasCancelButton;

		//date picker preview
		private RelativeLayout mPreviewView;//preview photo pop up layout
		private Button mClosePreviewButton;
		private Button mSelectButton;
		private TextView mPreviewDatePopupTitle;
		private DatePicker mPreviewDatePopupDP;

		//sections
		private TextView mRegisterDetailsChildTitle;
		private ImageView mRegisterDetailsChildArrow;
		private LinearLayout mMaternalDetailsSectionTitleWrapper;
		private TextView mMaternalDetailsSectionTitle;
		private ImageView mMaternalDetailsSectionArrow;
		private LinearLayout mClinicalOutcomeHeaderWrapper;
		private TextView mClinicalOutcomeHeader;
		private ImageView mClinicalOutcomeHeaderArrow;

		/// <summary>
		/// The case reference as it stood when the view was built. After saving, it is compared
		/// with the saved reference to decide whether the case's observation logs must be rewritten
		/// with the new reference.
		/// </summary>
		private string caseRefAsArrived = "";





		/// <summary>
		/// The one handler currently attached to the shared Select button of the date overlay. Each
		/// date field removes the previous handler before adding its own, so a Select press writes
		/// only to the field that last opened the picker.
		/// </summary>
		EventHandler selectDelegate;
		/// <summary>
		/// Shared by every row spinner in their section. Each load method rebuilds the rows but
		/// keeps reusing these adapters, so row selections can be matched by name with GetPosition.
		/// </summary>
		ArrayAdapter councellingAdapter, investigationsPrenatalAdapter, investigationsPostnatalAdapter;

		//info buttons
		private Button mGenstationalAgeInfoBtn;
		private Button mGenderInfoBtn;
		private Button mEthnicityInfoBtn;
		private Button mHistoryOfGeneticConditionInfoBtn;
		private Button mReferredInfoBtn;
		private Button mDischargedInfoBtn;
		private Button mCounsellingInfoBtn;
		private Button mInvestigationsPrenatalInfoBtn;
		private Button mInvestigationsPostnatalInfoBtn;
		private TextView mInvestigationsPostnatalOtherTitle;
		private TextView mNotesIncludeICDTitle;

		/// <summary>
		/// Packs the serialised case string into the fragment arguments under CASEMODEL. The string
		/// is then read back in OnCreate, which lets the case survive fragment recreation.
		/// </summary>
		public static CaseExtrasFragment NewInstance(string casemodelstr)
		{
			var extrafragment = new CaseExtrasFragment
			{
				Arguments = new Bundle()
			};

			extrafragment.Arguments.PutString(CASEMODEL, casemodelstr);

			return extrafragment;
		}

		/// <summary>
		/// Reads the case JSON from the arguments. When the argument string is empty, currentCase
		/// stays as the empty default instance.
		/// </summary>
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);


			var arguments = this.Arguments;

			if (arguments != null)
			{
				var incomingCurrentCaseModel = arguments.GetString(CASEMODEL);

				if (incomingCurrentCaseModel != "")
				{
					currentCase = JsonConvert.DeserializeObject<Cases>(incomingCurrentCaseModel);//use to view on return to case details on back button
				}
			}
		}

		/// <summary>
		/// Inflates the layout, binds every widget and fills it from currentCase, then wires the
		/// handlers. Many handlers refer to fields bound further down in this method, such as the
		/// deceased widgets used by the discharged spinner handler. They rely on this whole method
		/// having finished before any of them runs.
		/// </summary>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			var view = inflater.Inflate(Resource.Layout.case_extras, container, false);

			// Captured before any edit so the save step can tell whether the reference changed.
			caseRefAsArrived = currentCase.CaseReference;

			//preview date
			mPreviewView = (RelativeLayout)view.FindViewById(Resource.Id.previewForPopUP);
			mClosePreviewButton = (Button)view.FindViewById(Resource.Id.closePreviewButton);
			mSelectButton = (Button)view.FindViewById(Resource.Id.selectButton);
			mPreviewDatePopupTitle = view.FindViewById<TextView>(Resource.Id.previewDatePopupctitle);
			mPreviewDatePopupDP = view.FindViewById<DatePicker>(Resource.Id.previewDatePopupDatePicker);

			// Dismisses the date overlay without running selectDelegate, so the bound field keeps
			// its old value.
			mClosePreviewButton.Click += (a, c) =>
			{
				closePreview();
			};
			//end preview date

			mReference = (EditText)view.FindViewById(Resource.Id.reference);
			mAge = (EditText)view.FindViewById(Resource.Id.age);

			mNotesIncludeICDTitle = view.FindViewById<TextView>(Resource.Id.notesIncludeICDTitle);

			mReference.Text = currentCase.CaseReference;
			// Age in days is shown only when the case already has a reference. A new case with no
			// reference starts with an empty age box instead of a zero.
			mAge.Text = !string.IsNullOrEmpty(currentCase.CaseReference) ? currentCase.AgeInDays.ToString() : "";

			//facility
			mFacilityOtherWrapper = (LinearLayout)view.FindViewById(Resource.Id.registerFacilityOtherWrapper);
			mFacilityLayout = (LinearLayout)view.FindViewById(Resource.Id.registerFacilityWrapper);
			mFacilitySpinner = (Spinner)view.FindViewById(Resource.Id.registerFacility);
			mFacilityOtherET = view.FindViewById<EditText>(Resource.Id.registerFacilityOther);

			mUbomiWrapperDetailOfBabyLower = (LinearLayout)view.FindViewById(Resource.Id.ubomiWrapperDetailOfBabyLower);
			mRegisterDetailsChildTitle = view.FindViewById<TextView>(Resource.Id.registerDetailsChildTitle);
			mRegisterDetailsChildArrow = view.FindViewById<ImageView>(Resource.Id.registerDetailsChildArrow);
			
			mMaternalDetailsSectionTitleWrapper = view.FindViewById<LinearLayout>(Resource.Id.caseMaternalDetailsSectionTitleWrapper);
			mMaternalDetailsSectionArrow = view.FindViewById<ImageView>(Resource.Id.caseMaternalDetailsSectionArrow);
			mMaternalDetailsSectionTitle = view.FindViewById<TextView>(Resource.Id.caseMaternalDetailsSectionTitle);

			mClinicalOutcomeHeaderWrapper = view.FindViewById<LinearLayout>(Resource.Id.caseClinicalOutcomeHeaderWrapper);
			mClinicalOutcomeHeader = view.FindViewById<TextView>(Resource.Id.caseClinicalOutcomeHeader);
			mClinicalOutcomeHeaderArrow = view.FindViewById<ImageView>(Resource.Id.caseClinicalOutcomeHeaderArrow);

			mUbomiWrapperDetailOfBabyLower2 = (LinearLayout)view.FindViewById(Resource.Id.ubomiWrapperDetailOfBabyLower2);
			mUbomiWrapperDetailOfBabyLower3 = (LinearLayout)view.FindViewById(Resource.Id.ubomiWrapperDetailOfBabyLower3);

			mGenstationalAgeInfoBtn = view.FindViewById<Button>(Resource.Id.casesFragGestationalAgeInfoBtn);
			mGenderInfoBtn = view.FindViewById<Button>(Resource.Id.casesFragGenderInfoBtn);
			mEthnicityInfoBtn = view.FindViewById<Button>(Resource.Id.casesFragEthnicityInfoBtn);
			mHistoryOfGeneticConditionInfoBtn = view.FindViewById<Button>(Resource.Id.casesFragGeneticConditionInfoBtn);
			mReferredInfoBtn = view.FindViewById<Button>(Resource.Id.casesFragReferredInfoBtn);
			mDischargedInfoBtn = view.FindViewById<Button>(Resource.Id.casesFragDischargedInfoBtn);
			mCounsellingInfoBtn = view.FindViewById<Button>(Resource.Id.casesFragCounsellingInfoBtn);
			mInvestigationsPrenatalInfoBtn = view.FindViewById<Button>(Resource.Id.casesFragInvestigationsPrenatalInfoBtn);
			mInvestigationsPostnatalInfoBtn = view.FindViewById<Button>(Resource.Id.casesFragInvestigationsPostnatalInfoBtn);
			mInvestigationsPostnatalOtherTitle = view.FindViewById<TextView>(Resource.Id.investigationsPostnatalOtherTitle);
		
			mMaternalDetailsSectionTitleWrapper.Visibility = ViewStates.Visible;
			mRegisterDetailsChildTitle.Visibility = ViewStates.Visible;
			mClinicalOutcomeHeaderWrapper.Visibility = ViewStates.Visible;

			// Title and arrow both route to OnTouch, so tapping either one toggles the same
			// section.
			mRegisterDetailsChildTitle.SetOnTouchListener(this);
			mRegisterDetailsChildArrow.SetOnTouchListener(this);

			mMaternalDetailsSectionTitle.SetOnTouchListener(this);
			mMaternalDetailsSectionArrow.SetOnTouchListener(this);

			mClinicalOutcomeHeader.SetOnTouchListener(this);
			mClinicalOutcomeHeaderArrow.SetOnTouchListener(this);

			//facility
			mFacilityLayout.Visibility = ViewStates.Visible;
			// The contributor's centre name picks which facilities are offered. This looks up the
			// contributor by the case's local contributor UUID, then that contributor's centre.
			Contributor currentContributor = MainActivity.Database.GetContributorByUUID(currentCase.LocalContributorUUID);
			Centre contributorCentre = MainActivity.Database.Centre(currentContributor.ContributorCentreGuid);

			// The facilities list is read from a bundled JSON asset each time the view is built.
			// The using declaration disposes the reader when OnCreateView returns.
			using var facilityReader = new StreamReader(Activity.Assets.Open("facilities.json"));
			var facilityjson = facilityReader.ReadToEnd();
			var facilitylist = JsonConvert.DeserializeObject<List<Facility>>(facilityjson);
			// Only facilities whose ResearchPartner equals the centre name exactly are kept. The
			// spinner then shows their DeliveryFacility strings in asset order.
			var facilitylistforcentre = facilitylist.Where(x => x.ResearchPartner == contributorCentre.CentreName);


			// Each spinner's Touch handler first hides the keyboard and clears focus from any text
			// box. It leaves Handled false so the spinner still opens its dropdown.
			mFacilitySpinner.Touch += (s, e) => { clearFocus(); e.Handled = false; };
			var facilitylistforcentreArray = facilitylistforcentre.Select(x => x.DeliveryFacility).ToArray();
			facilityAdapter = new ArrayAdapter<string>(this.Context, Android.Resource.Layout.SimpleSpinnerItem, facilitylistforcentreArray);
			facilityAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			mFacilitySpinner.Adapter = facilityAdapter;

			mFacilitySpinner.ItemSelected += delegate (object sender, ItemSelectedEventArgs ev)
			{
				// Choosing an item whose text is "other", in any letter case, reveals the
				// free-text facility box. Any other choice hides it.
				if (mFacilitySpinner.SelectedItem.ToString().ToLower() == "other")
				{
					mFacilityOtherWrapper.Visibility = ViewStates.Visible;
				}
				else
				{
					mFacilityOtherWrapper.Visibility = ViewStates.Gone;
				}
			};

			// Restores the saved facility by matching its name in the adapter.
			mFacilitySpinner.SetSelection(facilityAdapter.GetPosition(currentCase.Facility));

			// The stored free-text facility is shown only when the saved facility is "other". A
			// null FacilityOther shows as empty.
			if (currentCase.Facility != null && currentCase.Facility.ToLower() == "other")
			{
				mFacilityOtherET.Text = currentCase.FacilityOther != null ? currentCase.FacilityOther : "";
			}

			// Each info button builds a fresh alert with a fixed title and guidance text. Its OK
			// button only dismisses the alert.
			mGenstationalAgeInfoBtn.Click += (a, c) =>
			{
				AndroidX.AppCompat.App.AlertDialog.Builder dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
				dialog.SetTitle("Gestational Age");
				dialog.SetMessage("Be as specific as possible, use ranges and unknown options sparingly");
				dialog.SetPositiveButton(Resource.String.okButtonTitle, (senderAlert, args) =>
				{

				});

				var popup = dialog.Create();
				popup.Show();
			};

			mGenderInfoBtn.Click += (a, c) =>
			{
				AndroidX.AppCompat.App.AlertDialog.Builder dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
				dialog.SetTitle("Sex");
				dialog.SetMessage("Disorders of sex development = external genitalia could be male or female");
				dialog.SetPositiveButton(Resource.String.okButtonTitle, (senderAlert, args) =>
				{

				});

				var popup = dialog.Create();
				popup.Show();
			};

			mEthnicityInfoBtn.Click += (a, c) =>
			{
				AndroidX.AppCompat.App.AlertDialog.Builder dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
				dialog.SetTitle("Ethnicity");
				dialog.SetMessage("if other, please specify");
				dialog.SetPositiveButton(Resource.String.okButtonTitle, (senderAlert, args) =>
				{

				});

				var popup = dialog.Create();
				popup.Show();
			};

			mHistoryOfGeneticConditionInfoBtn.Click += (a, c) =>
			{
				AndroidX.AppCompat.App.AlertDialog.Builder dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
				dialog.SetTitle("History of Genetic Condition");
				dialog.SetMessage("Include relationship to the patient and type of genetic condition/birth defect");
				dialog.SetPositiveButton(Resource.String.okButtonTitle, (senderAlert, args) =>
				{

				});

				var popup = dialog.Create();
				popup.Show();
			};

			mReferredInfoBtn.Click += (a, c) =>
			{
				AndroidX.AppCompat.App.AlertDialog.Builder dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
				dialog.SetTitle("Referral");
				dialog.SetMessage("Outpatient and inpatient referrals. If more than one birth defect is registered for a baby, please add all referrals to the first case entry");

				dialog.SetPositiveButton(Resource.String.okButtonTitle, (senderAlert, args) =>
				{

				});

				var popup = dialog.Create();
				popup.Show();
			};

			mDischargedInfoBtn.Click += (a, c) =>
			{
				AndroidX.AppCompat.App.AlertDialog.Builder dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
				dialog.SetTitle("Discharged");
				dialog.SetMessage("Discharged from the medical facility where the notification is made.");
				dialog.SetPositiveButton(Resource.String.okButtonTitle, (senderAlert, args) =>
				{

				});

				var popup = dialog.Create();
				popup.Show();
			};

			mCounsellingInfoBtn.Click += (a, c) =>
			{
				AndroidX.AppCompat.App.AlertDialog.Builder dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
				dialog.SetTitle("Postnatal counselling");
				dialog.SetMessage("Option to select more than one.");
				dialog.SetPositiveButton(Resource.String.okButtonTitle, (senderAlert, args) =>
				{

				});

				var popup = dialog.Create();
				popup.Show();
			};

			mInvestigationsPrenatalInfoBtn.Click += (a, c) =>
			{
				AndroidX.AppCompat.App.AlertDialog.Builder dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
				dialog.SetTitle("Prenatal Investigation");
				dialog.SetMessage("Option to select more than one \n\nRisk Screening = any assessment by healthcare service to identify babies at higher risk of birth defects eg.\n1. Advanced Maternal Age referral for screening for chromosome abnormality\n2. Referral after teratogen exposure.\n\nEven if investigations declined by patient, the pregnancy was assessed as higher risk.");
				dialog.SetPositiveButton(Resource.String.okButtonTitle, (senderAlert, args) =>
				{

				});

				var popup = dialog.Create();
				popup.Show();
			};

			mInvestigationsPostnatalInfoBtn.Click += (a, c) =>
			{
				AndroidX.AppCompat.App.AlertDialog.Builder dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
				dialog.SetTitle("Postnatal Investigation");
				dialog.SetMessage("Option to select more than one.\nOther = includes radiography, biochemical tests");
				dialog.SetPositiveButton(Resource.String.okButtonTitle, (senderAlert, args) =>
				{

				});

				var popup = dialog.Create();
				popup.Show();
			};

			//baby details

			mMaternalIdET = view.FindViewById<EditText>(Resource.Id.maternalId);
			mMaternalIdET.Text = currentCase.MaternalId;

			mMaternalDOBET = view.FindViewById<EditText>(Resource.Id.maternalDOB);
			if (currentCase.MaternalDOB != null)
			{
				// Dates are shown with the device's short date format. The case keeps the full
				// DateTime.
				mMaternalDOBET.Text = ((DateTime)currentCase.MaternalDOB).ToShortDateString();
			}

			mMaternalDOBButton = view.FindViewById<Button>(Resource.Id.maternalDOBButton);
			// Opens the shared date overlay titled for maternal date of birth. The picker is
			// seeded from the stored date, or from now when none is stored.
			mMaternalDOBButton.Click += (a, c) =>
			{
				mPreviewDatePopupTitle.Text = "Maternal DOB";
				if (currentCase.MaternalDOB != null)
				{
					mPreviewDatePopupDP.DateTime = currentCase.MaternalDOB.Value;
				}
				else
				{
					mPreviewDatePopupDP.DateTime = DateTime.Now;
				}

				mPreviewView.Visibility = ViewStates.Visible;

				// Detaching the previous field's handler is what stops one Select press from
				// writing the date into several fields at once.
				if (selectDelegate != null)
				{
					mSelectButton.Click -= selectDelegate;
				}

				// On Select, this hides the overlay, stores the picked date in the case
				// immediately and mirrors it into the read-only text box. Because the value goes
				// straight into currentCase, it is kept even if Update is never pressed in this
				// session.
				selectDelegate = (sender2, e2) =>
				{
					mPreviewView.Visibility = ViewStates.Gone;
					mPreviewDatePopupTitle.Text = "";

					// A new DateTime is built from the picker's ticks, so the stored value carries
					// the picker's date and time of day.
					currentCase.MaternalDOB = new DateTime(mPreviewDatePopupDP.DateTime.Ticks);
					mMaternalDOBET.Text = currentCase.MaternalDOB.Value.ToShortDateString();
				};


				mSelectButton.Click += selectDelegate;
			};

			//baby details - ethnicity
			mEthnicityOtherWrapper = (LinearLayout)view.FindViewById(Resource.Id.maternalDetailsEthnicityOtherWrapper);
			mEthnicitySpinner = view.FindViewById<Spinner>(Resource.Id.maternalDetailsEthnicity);
			mEthnicitySpinner.Touch += (s, e) => { clearFocus(); e.Handled = false; };
			var adapterEthnicity = ArrayAdapter.CreateFromResource(
					 Activity, Resource.Array.ethnicity_array,
					 Android.Resource.Layout.SimpleSpinnerItem);

			adapterEthnicity.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

			mEthnicitySpinner.Adapter = adapterEthnicity;

			mEthnicitySpinner.ItemSelected += delegate (object sender, ItemSelectedEventArgs ev)
			{
				if (mEthnicitySpinner.SelectedItem.ToString().ToLower() == "other")
				{
					mEthnicityOtherWrapper.Visibility = ViewStates.Visible;
				}
				else
				{
					mEthnicityOtherWrapper.Visibility = ViewStates.Gone;
				}
			};

			// The saved ethnicity is matched by its text in the resource array adapter.
			mEthnicitySpinner.SetSelection(adapterEthnicity.GetPosition(currentCase.Ethnicity));

			mEthnicityOtherET = view.FindViewById<EditText>(Resource.Id.maternalDetailsEthnicityOther);

			// Only for an "other" ethnicity is the free-text value put back into the box. This
			// line calls ToLower on Ethnicity, so the case is expected to carry a non-null value.
			if (currentCase.Ethnicity.ToLower() == "other")
			{
				mEthnicityOtherET.Text = currentCase.EthnicityOther;
			}
			//end ethnicity

			//baby details - pregnancies
			var adapterPregYesNo = ArrayAdapter.CreateFromResource(
					 Activity, Resource.Array.yes_no_array,
					 Android.Resource.Layout.SimpleSpinnerItem);

			adapterPregYesNo.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

			mPreviousPregnanciesLiveSpinner = view.FindViewById<Spinner>(Resource.Id.maternalDetailsPreviousPregnanciesLive);
			mPreviousPregnanciesLiveSpinner.Touch += (s, e) => { clearFocus(); e.Handled = false; };
			mPreviousPregnanciesLiveSpinner.Adapter = adapterPregYesNo;

			mPreviousPregnanciesMiscarriageSpinner = view.FindViewById<Spinner>(Resource.Id.maternalDetailsPreviousPregnanciesMiscarriage);
			mPreviousPregnanciesMiscarriageSpinner.Touch += (s, e) => { clearFocus(); e.Handled = false; };
			mPreviousPregnanciesMiscarriageSpinner.Adapter = adapterPregYesNo;

			mPreviousPregnanciesStillBirthSpinner = view.FindViewById<Spinner>(Resource.Id.maternalDetailsPreviousPregnanciesStillBirth);
			mPreviousPregnanciesStillBirthSpinner.Touch += (s, e) => { clearFocus(); e.Handled = false; };
			mPreviousPregnanciesStillBirthSpinner.Adapter = adapterPregYesNo;

			mPreviousPregnanciesFetalAnomalyTOPSpinner = view.FindViewById<Spinner>(Resource.Id.maternalDetailsPreviousPregnanciesFetalAnomalyTOP);
			mPreviousPregnanciesFetalAnomalyTOPSpinner.Touch += (s, e) => { clearFocus(); e.Handled = false; };
			mPreviousPregnanciesFetalAnomalyTOPSpinner.Adapter = adapterPregYesNo;

			mPreviousPregnanciesTOPOtherSpinner = view.FindViewById<Spinner>(Resource.Id.maternalDetailsPreviousPregnanciesTOPOther);
			mPreviousPregnanciesTOPOtherSpinner.Touch += (s, e) => { clearFocus(); e.Handled = false; };
			mPreviousPregnanciesTOPOtherSpinner.Adapter = adapterPregYesNo;

			// All five previous-pregnancy spinners share one yes/no adapter and are each restored
			// by matching their stored text.
			mPreviousPregnanciesLiveSpinner.SetSelection(adapterPregYesNo.GetPosition(currentCase.PreviousPregnancies_Live));
			mPreviousPregnanciesMiscarriageSpinner.SetSelection(adapterPregYesNo.GetPosition(currentCase.PreviousPregnancies_Miscarriage));
			mPreviousPregnanciesStillBirthSpinner.SetSelection(adapterPregYesNo.GetPosition(currentCase.PreviousPregnancies_StillBirth));
			mPreviousPregnanciesFetalAnomalyTOPSpinner.SetSelection(adapterPregYesNo.GetPosition(currentCase.PreviousPregnancies_FetalAnomalyTop));
			mPreviousPregnanciesTOPOtherSpinner.SetSelection(adapterPregYesNo.GetPosition(currentCase.PreviousPregnancies_OtherTOP));
			//end pregnancies

			//baby details - genetic condition

			mHistoryOfGeneticConditionDetailsWrapper = (LinearLayout)view.FindViewById(Resource.Id.maternalDetailsHistoryOfGeneticConditionDetailsWrapper);
			mHistoryOfGeneticConditionSpinner = view.FindViewById<Spinner>(Resource.Id.maternalDetailsHistoryOfGeneticCondition);
			mHistoryOfGeneticConditionSpinner.Touch += (s, e) => { clearFocus(); e.Handled = false; };
			var adapterHistoryOfGeneticCondition = ArrayAdapter.CreateFromResource(
					 Activity, Resource.Array.yes_no_question_array,
					 Android.Resource.Layout.SimpleSpinnerItem);

			adapterHistoryOfGeneticCondition.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			mHistoryOfGeneticConditionSpinner.Adapter = adapterHistoryOfGeneticCondition;

			// Answering "yes" reveals the details box for the genetic-condition history. Any other
			// answer hides it.
			mHistoryOfGeneticConditionSpinner.ItemSelected += delegate (object sender, ItemSelectedEventArgs ev)
			{
				if (mHistoryOfGeneticConditionSpinner.SelectedItem.ToString().ToLower() == "yes")
				{
					mHistoryOfGeneticConditionDetailsWrapper.Visibility = ViewStates.Visible;
				}
				else
				{
					mHistoryOfGeneticConditionDetailsWrapper.Visibility = ViewStates.Gone;
				}
			};

			mHistoryOfGeneticConditionDetailsET = view.FindViewById<EditText>(Resource.Id.maternalDetailsHistoryOfGeneticConditionDetails);

			mHistoryOfGeneticConditionSpinner.SetSelection(adapterHistoryOfGeneticCondition.GetPosition(currentCase.HistoryOfGeneticCondition));

			// Besides restoring the text, this shows the details wrapper straight away for a saved
			// "yes". The screen then opens in the expanded state without waiting for the spinner
			// callback.
			if (currentCase.HistoryOfGeneticCondition.ToLower() == "yes")
			{
				mHistoryOfGeneticConditionDetailsET.Text = currentCase.HistoryOfGeneticConditionDetails;
				mHistoryOfGeneticConditionDetailsWrapper.Visibility = ViewStates.Visible;
			}

			//end genetic condition

			//current pregnancy
			mCurrentPregnancySpinner = view.FindViewById<Spinner>(Resource.Id.caseCurrentPregnancy);
			mCurrentPregnancySpinner.Touch += (s, e) => { clearFocus(); e.Handled = false; };
			var adapterCurrentPregnancy = ArrayAdapter.CreateFromResource(
				  Activity, Resource.Array.normal_array,
				  Android.Resource.Layout.SimpleSpinnerItem);

			adapterCurrentPregnancy.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			mCurrentPregnancySpinner.Adapter = adapterCurrentPregnancy;

			// Current pregnancy has no dependent widgets, so it is restored by name only.
			mCurrentPregnancySpinner.SetSelection(adapterCurrentPregnancy.GetPosition(currentCase.CurrentPregnancy));
			//end current pregnancy


			//baby details - mother details

			mPatientDOBET = view.FindViewById<EditText>(Resource.Id.patientDetailsPatientDOB);
			mPatientDOBButton = view.FindViewById<Button>(Resource.Id.patientDetailsPatientDOBButton);
			mPatientDOBButton.Click += (a, c) =>
			{
				mPreviewDatePopupTitle.Text = "Patient DOB";
				if (currentCase.PatientDOB != null)
				{
					mPreviewDatePopupDP.DateTime = currentCase.PatientDOB.Value;
				}
				else
				{
					mPreviewDatePopupDP.DateTime = DateTime.Now;
				}

				mPreviewView.Visibility = ViewStates.Visible;

				if (selectDelegate != null)
				{
					mSelectButton.Click -= selectDelegate;
				}

				selectDelegate = (sender2, e2) =>
				{
					mPreviewView.Visibility = ViewStates.Gone;
					mPreviewDatePopupTitle.Text = "";

					currentCase.PatientDOB = new DateTime(mPreviewDatePopupDP.DateTime.Ticks);
					mPatientDOBET.Text = currentCase.PatientDOB.Value.ToShortDateString();
				};


				mSelectButton.Click += selectDelegate;
			};

			if (currentCase.PatientDOB != null)
			{
				mPatientDOBET.Text = ((DateTime)currentCase.PatientDOB).ToShortDateString();
			}

			//birth outcome
			mOutcomeOfBirthSpinner = view.FindViewById<Spinner>(Resource.Id.caseOutcomeOfBirth);
			mOutcomeOfBirthSpinner.Touch += (s, e) => { clearFocus(); e.Handled = false; };
			var adapterOutcomeOfBirthSpinner = ArrayAdapter.CreateFromResource(
					 Activity, Resource.Array.outcome_of_birth_array,
					 Android.Resource.Layout.SimpleSpinnerItem);

			adapterOutcomeOfBirthSpinner.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			mOutcomeOfBirthSpinner.Adapter = adapterOutcomeOfBirthSpinner;

			mOutcomeOfBirthSpinner.SetSelection(adapterOutcomeOfBirthSpinner.GetPosition(currentCase.OutcomeOfBirth));

			mGenderSpinner = view.FindViewById<Spinner>(Resource.Id.outcomeGender);
			mGenderSpinner.Touch += (s, e) => { clearFocus(); e.Handled = false; };
			var adapterGenderSpinner = ArrayAdapter.CreateFromResource(
					 Activity, Resource.Array.gender_array,
					 Android.Resource.Layout.SimpleSpinnerItem);

			adapterGenderSpinner.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			mGenderSpinner.Adapter = adapterGenderSpinner;

			mGenderSpinner.SetSelection(adapterGenderSpinner.GetPosition(currentCase.Gender));

			mGestationalAgeSpinner = view.FindViewById<Spinner>(Resource.Id.outcomeGestationalAge);
			mGestationalAgeSpinner.Touch += (s, e) => { clearFocus(); e.Handled = false; };
			var adapterGestAge = ArrayAdapter.CreateFromResource(
					 Activity, Resource.Array.gestational_age_array,
					 Android.Resource.Layout.SimpleSpinnerItem);

			adapterGestAge.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			mGestationalAgeSpinner.Adapter = adapterGestAge;

			mGestationalAgeSpinner.SetSelection(adapterGestAge.GetPosition(currentCase.GestationalAge));
			//end gestational age

			//birth weight range
			//check weight and set spinner positions

			mBirthWeightRangeSpinner = view.FindViewById<Spinner>(Resource.Id.outcomeBirthWeightRange);
			mBirthWeightRangeSpinner.Touch += (s, e) => { clearFocus(); e.Handled = false; };
			var adapterBirthWeightRange = ArrayAdapter.CreateFromResource(
					 Activity, Resource.Array.birthweight_range_array,
					 Android.Resource.Layout.SimpleSpinnerItem);

			adapterBirthWeightRange.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			mBirthWeightRangeSpinner.Adapter = adapterBirthWeightRange;

			//end birth weight range
			mBirthWeight = view.FindViewById<EditText>(Resource.Id.outcomeBirthWeight);
			// Records whether the stored weight in grams already chose a range. Bands: under 500
			// is index 0, under 1000 is 1, under 1500 is 2, under 2000 is 3, under 2500 is 4, and
			// anything else is 5, each only if the adapter has that many items. For example, 1200
			// fails the first two tests and passes the third, so index 2 is selected. A weight of
			// 0 or less leaves the box empty and selects nothing here.
			bool selectionSet = false;
			if(currentCase.Weight > 0 ){
				mBirthWeight.Text = currentCase.Weight.ToString();

				//set birthweight spinner position according to birth weight input
				if (currentCase.Weight < 500 && adapterBirthWeightRange.Count > 0 )
				{
					mBirthWeightRangeSpinner.SetSelection(0);
					selectionSet = true;
				}
				else if (currentCase.Weight < 1000 && adapterBirthWeightRange.Count > 1)
				{
					mBirthWeightRangeSpinner.SetSelection(1);
					selectionSet = true;
				}
				else if (currentCase.Weight < 1500 && adapterBirthWeightRange.Count > 2)
				{
					mBirthWeightRangeSpinner.SetSelection(2);
					selectionSet = true;
				}
				else if (currentCase.Weight < 2000 && adapterBirthWeightRange.Count > 3)
				{
					mBirthWeightRangeSpinner.SetSelection(3);
					selectionSet = true;
				}
				else if (currentCase.Weight < 2500 && adapterBirthWeightRange.Count > 4)
				{
					mBirthWeightRangeSpinner.SetSelection(4);
					selectionSet = true;
				}
				else if (adapterBirthWeightRange.Count > 5)
				{
					mBirthWeightRangeSpinner.SetSelection(5);
					selectionSet = true;
				}
			}

			// A stored range name, when not empty, overrides the weight-derived band. The name is
			// also used when no band was chosen above, as with a missing weight.
			if (currentCase.BirthWeightRange != "" || !selectionSet)
			{
				mBirthWeightRangeSpinner.SetSelection(adapterBirthWeightRange.GetPosition(currentCase.BirthWeightRange));
			}

			mBirthLength = view.FindViewById<EditText>(Resource.Id.outcomeBirthLength);

			//birth length
			if (currentCase.Length > 0)
			{
				// Length goes through decimal and has commas turned into dots. Under a
				// comma-decimal culture, 48.5 therefore shows as "48.5", which the save path can
				// parse back with the en-US culture.
				mBirthLength.Text = ((decimal)currentCase.Length).ToString().Replace(',', '.');
			}
			//end birth length

			//birth head circumference
			mHeadCircumference = view.FindViewById<EditText>(Resource.Id.outcomeHeadCircumference);
			if (currentCase.HeadCircumference > 0)
			{
				mHeadCircumference.Text = ((decimal)currentCase.HeadCircumference).ToString().Replace(',', '.');
			}
			//end head circumference

			//BANCVisits
			mBANCVisitsSpinner = view.FindViewById<Spinner>(Resource.Id.outcomeBANCVisits);
			mBANCVisitsSpinner.Touch += (s, e) => { clearFocus(); e.Handled = false; };
			var adapterBANCVisits = ArrayAdapter.CreateFromResource(
					 Activity, Resource.Array.none_notyet_yes_1_3_4_array,
					 Android.Resource.Layout.SimpleSpinnerItem);

			adapterBANCVisits.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			mBANCVisitsSpinner.Adapter = adapterBANCVisits;

			mBANCVisitsSpinner.SetSelection(adapterBANCVisits.GetPosition(currentCase.BANCVisits));
			//end BANCVisits

			//Referred
			mReferredDetailsWrapper = view.FindViewById<LinearLayout>(Resource.Id.outcomeReferredDetailsWrapper);
			mAddReferredBtn = view.FindViewById<Button>(Resource.Id.caseExtrasAddOutcome);
			// Adding a referral first copies the typed row text into the model, because
			// loadReferrals rebuilds every row from the model. Without that step, unsaved edits in
			// existing rows would be lost.
			mAddReferredBtn.Click += (a, c) =>
			{
				// Copies the typed row text into the model before the new row is appended and the
				// list is redrawn.
				this.populateReferralsScreenToModel();

				LayoutInflater vi = LayoutInflater.From(this.Context);
				View v = vi.Inflate(Resource.Layout.referral_row_layout, mReferredDetailsWrapper, false);

				currentCase.Referrals.Add(new Referral());

				this.loadReferrals();
			};

			mReferredSpinner = view.FindViewById<Spinner>(Resource.Id.outcomeReferred);
			mReferredSpinner.Touch += (s, e) => { clearFocus(); e.Handled = false; };
			var adapterReferred = ArrayAdapter.CreateFromResource(
					 Activity, Resource.Array.refer_array,
					 Android.Resource.Layout.SimpleSpinnerItem);

			adapterReferred.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			mReferredSpinner.Adapter = adapterReferred;

			// A "yes" makes sure at least one referral row exists, then redraws the rows and shows
			// them with the add button. Any other answer only hides them and leaves the list as it
			// is; the list is emptied on Update.
			mReferredSpinner.ItemSelected += delegate (object sender, ItemSelectedEventArgs ev)
			{
				if (mReferredSpinner.SelectedItem.ToString().ToLower() == "yes")
				{
					if (currentCase.Referrals.Count == 0)
					{
						currentCase.Referrals.Add(new Referral());
					}

					this.loadReferrals();

					mReferredDetailsWrapper.Visibility = ViewStates.Visible;
					mAddReferredBtn.Visibility = ViewStates.Visible;
				}
				else
				{
					mReferredDetailsWrapper.Visibility = ViewStates.Gone;
					mAddReferredBtn.Visibility = ViewStates.Gone;
				}
			};

			mReferredSpinner.SetSelection(adapterReferred.GetPosition(currentCase.Referral));

			// Covers a saved "yes" at load time in the same way: at least one row is guaranteed,
			// then the rows are drawn.
			if (currentCase.Referral.ToLower() == "yes")
			{
				bool addRowToReferrals = true;
				if(currentCase.Referrals != null && currentCase.Referrals.Count > 0)
				{
					addRowToReferrals = false;
				}

				if (addRowToReferrals)
				{
					currentCase.Referrals.Add(new Referral());
				}
				
				this.loadReferrals();
			}

			//Discharged
			mDischargedDetailsWrapper = view.FindViewById<LinearLayout>(Resource.Id.outcomeDischargedDetailsWrapper);
			mDischargedSpinner = view.FindViewById<Spinner>(Resource.Id.outcomeDischarged);
			mDischargedSpinner.Touch += (s, e) => { clearFocus(); e.Handled = false; };
			var adapterDischarged = ArrayAdapter.CreateFromResource(
					 Activity, Resource.Array.discharge_array,
					 Android.Resource.Layout.SimpleSpinnerItem);

			adapterDischarged.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			mDischargedSpinner.Adapter = adapterDischarged;

			// Discharged and deceased are kept exclusive. A "yes" here wipes the stored deceased
			// values, resets the deceased spinner to its first item and disables all deceased
			// inputs. Any other answer re-enables them.
			mDischargedSpinner.ItemSelected += delegate (object sender, ItemSelectedEventArgs ev)
			{
				if (mDischargedSpinner.SelectedItem.ToString().ToLower() == "yes")
				{
					mDischargedDetailsWrapper.Visibility = ViewStates.Visible;
					// These clears write into currentCase at once, so the deceased data is gone
					// even if the user later switches discharged back.
					currentCase.Deceased = "";
					currentCase.DeceasedDate = null;
					currentCase.DeceasedDetails = "";
					mDeceasedDateET.Text = "";
					mDeceasedDetailsET.Text = "";
					mDeceasedSpinner.SetSelection(0);

					this.mDeceasedDateET.Enabled = false;
					this.mDeceasedDateButton.Enabled = false;
					this.mDeceasedSpinner.Enabled = false;
					this.mDeceasedDetailsET.Enabled = false;
				}
				else
				{
					// Re-enables the deceased inputs but does not restore any values cleared
					// earlier.
					this.mDeceasedDateET.Enabled = true;
					this.mDeceasedDateButton.Enabled = true;
					this.mDeceasedSpinner.Enabled = true;
					this.mDeceasedDetailsET.Enabled = true;

					mDischargedDetailsWrapper.Visibility = ViewStates.Gone;
				}
			};

			// The saved discharge answer is restored by name. A saved "yes" also locks the
			// deceased fields through the handler above.
			mDischargedSpinner.SetSelection(adapterDischarged.GetPosition(currentCase.Discharged));

			mDischargedDateET = view.FindViewById<EditText>(Resource.Id.outcomeDischargedDateTime);

			if (currentCase.Discharged.ToLower() == "yes")
			{
				if (currentCase.DischargedDate != null)
				{
					mDischargedDateET.Text = ((DateTime)currentCase.DischargedDate).ToShortDateString();
				}
			}

			mDischargedDateButton = view.FindViewById<Button>(Resource.Id.outcomeDischargedDavieButton);
			mDischargedDateButton.Click += (a, c) =>
			{
				mPreviewDatePopupTitle.Text = "Discharge Date";
				if (currentCase.DischargedDate != null)
				{
					mPreviewDatePopupDP.DateTime = currentCase.DischargedDate.Value;
				}
				else
				{
					mPreviewDatePopupDP.DateTime = DateTime.Now;
				}

				mPreviewView.Visibility = ViewStates.Visible;

				if (selectDelegate != null)
				{
					mSelectButton.Click -= selectDelegate;
				}

				selectDelegate = (sender2, e2) =>
				{
					mPreviewView.Visibility = ViewStates.Gone;
					mPreviewDatePopupTitle.Text = "";

					currentCase.DischargedDate = new DateTime(mPreviewDatePopupDP.DateTime.Ticks);
					mDischargedDateET.Text = currentCase.DischargedDate.Value.ToShortDateString();
				};


				mSelectButton.Click += selectDelegate;
			};

			//Deceased
			mDeceasedDetailsWrapper = view.FindViewById<LinearLayout>(Resource.Id.outcomeDeceasedDetailsWrapper);
			mDeceasedSpinner = view.FindViewById<Spinner>(Resource.Id.outcomeDeceased);
			mDeceasedSpinner.Touch += (s, e) => { clearFocus(); e.Handled = false; };
			var adapterDeceased = ArrayAdapter.CreateFromResource(
					 Activity, Resource.Array.deceased_array,
					 Android.Resource.Layout.SimpleSpinnerItem);

			adapterDeceased.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			mDeceasedSpinner.Adapter = adapterDeceased;

			// Mirror of the discharged rule: a "yes" here clears the stored discharge answer and
			// date and disables the discharge inputs. Any other answer re-enables them and hides
			// the deceased details.
			mDeceasedSpinner.ItemSelected += delegate (object sender, ItemSelectedEventArgs ev)
			{
				if (mDeceasedSpinner.SelectedItem.ToString().ToLower() == "yes")
				{
					// Setting the discharged spinner back to its first item also fires that
					// spinner's handler, which then re-enables the deceased inputs.
					currentCase.Discharged = "";
					currentCase.DischargedDate = null;
					mDischargedDateET.Text = "";
					mDischargedSpinner.SetSelection(0);

					this.mDischargedDateET.Enabled = false;
					this.mDischargedSpinner.Enabled = false;
					this.mDischargedDateButton.Enabled = false;

					mDeceasedDetailsWrapper.Visibility = ViewStates.Visible;
				}
				else
				{
					this.mDischargedDateET.Enabled = true;
					this.mDischargedSpinner.Enabled = true;
					this.mDischargedDateButton.Enabled = true;

					mDeceasedDetailsWrapper.Visibility = ViewStates.Gone;
				}
			};


			mDeceasedSpinner.SetSelection(adapterDeceased.GetPosition(currentCase.Deceased));

			mDeceasedDateET = view.FindViewById<EditText>(Resource.Id.outcomeDeceasedDateTime);

			if (currentCase.Deceased.ToLower() == "yes")
			{
				if (currentCase.DeceasedDate != null)
				{
					mDeceasedDateET.Text = ((DateTime)currentCase.DeceasedDate).ToShortDateString();
				}
			}

			mDeceasedDateButton = view.FindViewById<Button>(Resource.Id.outcomeDeceasedDavieButton);
			mDeceasedDateButton.Click += (a, c) =>
			{
				mPreviewDatePopupTitle.Text = "Deceased Date";
				if (currentCase.DeceasedDate != null)
				{
					mPreviewDatePopupDP.DateTime = currentCase.DeceasedDate.Value;
				}
				else
				{
					mPreviewDatePopupDP.DateTime = DateTime.Now;
				}

				mPreviewView.Visibility = ViewStates.Visible;

				if (selectDelegate != null)
				{
					mSelectButton.Click -= selectDelegate;
				}

				selectDelegate = (sender2, e2) =>
				{
					mPreviewView.Visibility = ViewStates.Gone;
					mPreviewDatePopupTitle.Text = "";

					currentCase.DeceasedDate = new DateTime(mPreviewDatePopupDP.DateTime.Ticks);
					mDeceasedDateET.Text = currentCase.DeceasedDate.Value.ToShortDateString();
				};


				mSelectButton.Click += selectDelegate;
			};


			mDeceasedDetailsET = view.FindViewById<EditText>(Resource.Id.outcomeDeceasedDetails);

			if (currentCase.Deceased.ToLower() == "yes")
			{
				mDeceasedDetailsET.Text = currentCase.DeceasedDetails;
			}

			//Counselling
			this.mCounsellingDetailsWrapper = view.FindViewById<LinearLayout>(Resource.Id.counsellingGivenByDetailsWrapper);
			mAddCounsellingButton = view.FindViewById<Button>(Resource.Id.caseExtrasAddCounselling);
			// Works like the referral add: it copies the current row choices into the model,
			// appends an empty entry and rebuilds every counselling row.
			mAddCounsellingButton.Click += (a, c) =>
			{
				this.populateCounsellingScreenToModel();

				LayoutInflater vi = LayoutInflater.From(this.Context);
				View v = vi.Inflate(Resource.Layout.counsellinggiven_row_layout, this.mCounsellingDetailsWrapper, false);

				currentCase.CounsellingGivenBy.Add(new CounsellingGiven());

				this.loadCounselling();
			};


			councellingAdapter = ArrayAdapter.CreateFromResource(
					 Activity, Resource.Array.health_personnel_array,
					 Android.Resource.Layout.SimpleSpinnerItem);

			councellingAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

			// Counselling always shows at least one row, even when none is stored. On save, that
			// blank entry is written like any other.
			bool addRowToCounselling = true;
			if (currentCase.CounsellingGivenBy != null && currentCase.CounsellingGivenBy.Count > 0)
			{
				addRowToCounselling = false;
			}

			if (addRowToCounselling)
			{
				currentCase.CounsellingGivenBy.Add(new CounsellingGiven());
			}

			this.loadCounselling();
			
			//End Counselling


			//investigations

			mInvestigationsPrenatalOtherET = view.FindViewById<EditText>(Resource.Id.investigationsPrenatalOther);
			// Fills the prenatal "other" text when any stored prenatal investigation contains
			// "other" in any letter case.
			if (currentCase.InvestigationsPrenatals != null)
			{
				foreach (InvestigationsPrenatal i in currentCase.InvestigationsPrenatals)
				{
					if (i.InvestigationPrenatal != null)
					{
						if (i.InvestigationPrenatal.ToLower().Contains("other"))
						{
							mInvestigationsPrenatalOtherET.Text = currentCase.InvestigationsPrenatalOther;
						}
					}
				}
			}

			//prenatal
			mInvestigationsPrenatalDetailsWrapper = view.FindViewById<LinearLayout>(Resource.Id.investigationsPrenatalDetailsWrapper);
			mAddInvestigationsPrenatalButton = view.FindViewById<Button>(Resource.Id.caseExtrasAddInvestigationPrenatal);
			mAddInvestigationsPrenatalButton.Click += (a, c) =>
			{
				this.populateInvestigationsPrenatalScreenToModel();

				LayoutInflater vi = LayoutInflater.From(this.Context);
				View v = vi.Inflate(Resource.Layout.investigation_prenatal_row_layout, this.mInvestigationsPrenatalDetailsWrapper, false);

				currentCase.InvestigationsPrenatals.Add(new InvestigationsPrenatal());

				this.loadInvestigationsPrenatal();
			};


			investigationsPrenatalAdapter = ArrayAdapter.CreateFromResource(
					 Activity, Resource.Array.investigation_prenatal_array,
					 Android.Resource.Layout.SimpleSpinnerItem);

			investigationsPrenatalAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

			bool addRowToInvestigationsPrenatal = true;
			if (currentCase.InvestigationsPrenatals != null && currentCase.InvestigationsPrenatals.Count > 0)
			{
				addRowToInvestigationsPrenatal = false;
			}

			if (addRowToInvestigationsPrenatal)
			{
				currentCase.InvestigationsPrenatals.Add(new InvestigationsPrenatal());
			}

			this.loadInvestigationsPrenatal();

			//postnatal

			mInvestigationsPostnatalOtherET = view.FindViewById<EditText>(Resource.Id.investigationsPostnatalOther);
			// Fills the postnatal "other" text from the case when any stored postnatal
			// investigation mentions "other".
			if (currentCase.InvestigationsPrenatals != null)
			{
				foreach (InvestigationsPostnatal i in currentCase.InvestigationsPostnatals)
				{
					if (i.InvestigationPostnatal != null)
					{
						if (i.InvestigationPostnatal.ToLower().Contains("other"))
						{
							mInvestigationsPostnatalOtherET.Text = currentCase.InvestigationsPostnatalOther;
						}
					}
				}
			}

			mInvestigationsPostnatalDetailsWrapper = view.FindViewById<LinearLayout>(Resource.Id.investigationsPostnatalDetailsWrapper);
			mAddInvestigationsPostnatalButton = view.FindViewById<Button>(Resource.Id.caseExtrasAddInvestigationPostnatal);
			mAddInvestigationsPostnatalButton.Click += (a, c) =>
			{
				this.populateInvestigationsPostnatalScreenToModel();

				LayoutInflater vi = LayoutInflater.From(this.Context);
				// Postnatal rows reuse the prenatal row layout, so both sections find their row
				// spinner and delete button by the same ids.
				View v = vi.Inflate(Resource.Layout.investigation_prenatal_row_layout, this.mInvestigationsPostnatalDetailsWrapper, false);

				currentCase.InvestigationsPostnatals.Add(new InvestigationsPostnatal());

				this.loadInvestigationsPostnatal();
			};

			investigationsPostnatalAdapter = ArrayAdapter.CreateFromResource(
					 Activity, Resource.Array.investigation_postnatal_array,
					 Android.Resource.Layout.SimpleSpinnerItem);

			investigationsPostnatalAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

			bool addRowToInvestigationsPostnatal= true;
			if (currentCase.InvestigationsPostnatals != null && currentCase.InvestigationsPostnatals.Count > 0)
			{
				addRowToInvestigationsPostnatal = false;
			}

			if (addRowToInvestigationsPostnatal)
			{
				currentCase.InvestigationsPostnatals.Add(new InvestigationsPostnatal());
			}

			this.loadInvestigationsPostnatal();

			//notes
			mCasesAdditionalNotesET = view.FindViewById<EditText>(Resource.Id.caseAdditionalNotes);
			mCasesAdditionalNotesET.Text = currentCase.AdditionalNotes;

			mCaseExtrasUpdateButton = view.FindViewById<Button>(Resource.Id.updateCaseExtras);
			// Update runs validation and, on success, the save path. Cancel only navigates back,
			// so any dates already picked stay in the in-memory case.
			mCaseExtrasUpdateButton.Click += (a, c) =>
			{
				this.populateCaseModelFromScreen();
			};

			mCaseExtrasCancelButton = view.FindViewById<Button>(Resource.Id.caseExtrasCancel);
			// Goes back without validating or saving anything.
			mCaseExtrasCancelButton.Click += (a, c) =>
			{
				Activity.OnBackPressed();
			};

			return view;
		}

		/// <summary>
		/// Validates the screen, copies it into currentCase and either shows the collected errors
		/// or starts the save. An empty reference skips every copy and reports only the reference
		/// error. Otherwise everything is copied even when facility or age fails, and errors are
		/// joined with newlines.
		/// </summary>
		void populateCaseModelFromScreen()
		{

			//local validation
			bool isInvalid = false;
			string ErrorDescription = "";

			// The reference is trimmed when stored, but emptiness is tested on the untrimmed text.
			if (mReference.Text != "")
			{  //cannot be empty
				currentCase.CaseReference = mReference.Text.Trim();
				currentCase.MaternalId = mMaternalIdET.Text;
				currentCase.Ethnicity = mEthnicitySpinner.SelectedItem.ToString();

				if (currentCase.Ethnicity.ToLower() == "other")
				{
					currentCase.EthnicityOther = mEthnicityOtherET.Text;
				}

				//facility
				bool facilityIsSelected = false;
				// A facility counts as chosen when it is "other" with non-empty free text, or any
				// non-empty non-"other" item. Choosing a listed facility clears FacilityOther.
				currentCase.Facility = mFacilitySpinner.SelectedItem.ToString();
				if (mFacilitySpinner.SelectedItem.ToString().ToLower() == "other")
				{
					currentCase.FacilityOther = mFacilityOtherET.Text;

					if (mFacilityOtherET.Text != "")
					{
						facilityIsSelected = true;
					}
				}
				else
				{
					currentCase.FacilityOther = "";

					if (mFacilitySpinner.SelectedItem.ToString() != "")
					{
						facilityIsSelected = true;
					}
				}

				if (!facilityIsSelected)
				{
					isInvalid = true;
					ErrorDescription += "Need to select a facility";
				}
				//end facility


				//baby details
				currentCase.PreviousPregnancies_Live = mPreviousPregnanciesLiveSpinner.SelectedItem.ToString();
				currentCase.PreviousPregnancies_Miscarriage = mPreviousPregnanciesMiscarriageSpinner.SelectedItem.ToString();
				currentCase.PreviousPregnancies_StillBirth = mPreviousPregnanciesStillBirthSpinner.SelectedItem.ToString();
				currentCase.PreviousPregnancies_FetalAnomalyTop = mPreviousPregnanciesFetalAnomalyTOPSpinner.SelectedItem.ToString();
				currentCase.PreviousPregnancies_OtherTOP = mPreviousPregnanciesTOPOtherSpinner.SelectedItem.ToString();

				currentCase.HistoryOfGeneticCondition = mHistoryOfGeneticConditionSpinner.SelectedItem.ToString();
				if (currentCase.HistoryOfGeneticCondition.ToLower() == "yes")
				{
					currentCase.HistoryOfGeneticConditionDetails = mHistoryOfGeneticConditionDetailsET.Text;
				}

				currentCase.CurrentPregnancy = mCurrentPregnancySpinner.SelectedItem.ToString();
				//end baby details

				//birth outcomes
				currentCase.OutcomeOfBirth = mOutcomeOfBirthSpinner.SelectedItem.ToString();
				currentCase.Gender = mGenderSpinner.SelectedItem.ToString();
				currentCase.GestationalAge = mGestationalAgeSpinner.SelectedItem.ToString();
				if (mBirthWeight.Text != "")
				{
					int bw = 0;
					// A birth weight that is not a whole number is ignored silently, and the
					// previous stored weight stays.
					if (Int32.TryParse(mBirthWeight.Text, out bw))
					{
						currentCase.Weight = bw;
					}
				}

				currentCase.BirthWeightRange = mBirthWeightRangeSpinner.SelectedItem.ToString();

				if (mBirthLength.Text != "")
				{
					decimal bl = 0;
					// Commas are turned into dots and parsed with the en-US culture, so "48,5" and
					// "48.5" both become 48.5 whatever the device locale. Text that fails to parse
					// leaves the old value.
					if (decimal.TryParse(mBirthLength.Text.Replace(',', '.'), NumberStyles.Any, new CultureInfo("en-US"), out bl))
					{
						currentCase.Length = bl;
					}
				}

				if (mHeadCircumference.Text != "")
				{
					decimal hc = 0;
					if (decimal.TryParse(mHeadCircumference.Text.Replace(',', '.'), NumberStyles.Any, new CultureInfo("en-US"), out hc))
					{
						currentCase.HeadCircumference = hc;
					}
				}

				currentCase.BANCVisits = mBANCVisitsSpinner.SelectedItem.ToString();

				currentCase.Referral = mReferredSpinner.SelectedItem.ToString();


				//refer
				if (currentCase.Referral.ToLower() == "yes")
				{
					this.populateReferralsScreenToModel();
				}
				else
				{
					currentCase.Referrals = new List<Referral>();
					this.loadReferrals();
				}


				currentCase.Discharged = mDischargedSpinner.SelectedItem.ToString();
				// Clearing the date when the answer is not "yes" keeps a stale date from being
				// saved.
				if (currentCase.Discharged.ToLower() != "yes")
				{
					currentCase.DischargedDate = null;
				}

				// When the answer is not "yes", the date and details are both cleared. Otherwise
				// the details come from the text box.
				currentCase.Deceased = mDeceasedSpinner.SelectedItem.ToString();
				if (currentCase.Deceased.ToLower() != "yes")
				{
					currentCase.DeceasedDate = null;
					currentCase.DeceasedDetails = "";
				}
				else
				{
					currentCase.DeceasedDetails = mDeceasedDetailsET.Text;
				}


				//investigations
				bool hasPrenatalOther = false;
				// The "other" free text is copied only when some prenatal entry mentions "other".
				// When none does, the previously stored text is left as it is.
				if (currentCase.InvestigationsPrenatals != null)
				{
					foreach (InvestigationsPrenatal i in currentCase.InvestigationsPrenatals)
					{
						if (i.InvestigationPrenatal != null)
						{
							if (i.InvestigationPrenatal.ToLower().Contains("other"))
							{
								hasPrenatalOther = true;
							}
						}
					}
				}

				if (hasPrenatalOther)
				{
					currentCase.InvestigationsPrenatalOther = mInvestigationsPrenatalOtherET.Text;
				}

				bool hasPostnatalOther = false;
				// Same rule for postnatal entries and their "other" text.
				if (currentCase.InvestigationsPostnatals != null)
				{
					foreach (InvestigationsPostnatal i in currentCase.InvestigationsPostnatals)
					{
						if (i.InvestigationPostnatal != null)
						{
							if (i.InvestigationPostnatal.ToLower().Contains("other"))
							{
								hasPostnatalOther = true;
							}
						}
					}
				}

				if (hasPostnatalOther)
				{
					currentCase.InvestigationsPostnatalOther = mInvestigationsPostnatalOtherET.Text;
				}




				//Notes
				currentCase.AdditionalNotes = mCasesAdditionalNotesET.Text;

				// Age must parse as a whole number. A failure appends the age error, preceded by a
				// newline when a facility error is already there.
				var ageindays = 0;
				var parsed = Int32.TryParse(mAge.Text, out ageindays);

				if (parsed)
				{
					currentCase.AgeInDays = ageindays;
				}
				else
				{
					isInvalid = true;
					ErrorDescription += (ErrorDescription == "" ? "" : "\n") + Context.Resources.GetString(Resource.String.notebookInvalidAgeInDays);
				}
			}
			else
			{
				isInvalid = true;
				ErrorDescription = Context.Resources.GetString(Resource.String.notebookInvalidReference);
			}

			// The alert only reports problems. Nothing is saved and the screen stays open for
			// correction.
			if (isInvalid)
			{
				AndroidX.AppCompat.App.AlertDialog.Builder dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
				dialog.SetTitle(Context.Resources.GetString(Resource.String.caseRecordedSuccessfullyTitle));
				dialog.SetMessage(ErrorDescription);
				dialog.SetPositiveButton(Context.Resources.GetString(Resource.String.okButtonTitle), (senderAlert, args) =>
				{

				});

				var popup = dialog.Create();
				popup.Show();

			}

			if (!isInvalid)
			{
				// A valid contributor saves at once. Otherwise a PIN dialog is shown and its
				// callback runs the same save method once the PIN step completes.
				if (GlobalClass.IsCurrentContributorValid)
				{
					saveCaseThenObservationWithContributor(currentCase);
				}
				else
				{
					// Any fragment already tagged "dialog" is removed in the same transaction, so
					// only one PIN dialog is shown.
					var transaction = FragmentManager.BeginTransaction();
					var prev = FragmentManager.FindFragmentByTag("dialog");

					if (prev != null)
					{
						transaction.Remove(prev);
					}

					var pinFragment = ModalPinFragment.NewInstance();
					pinFragment.goToNextStageCallback = saveCaseThenObservationWithContributor;

					pinFragment.Show(transaction, "dialog");
				}

			}
		}

		/// <summary>
		/// Saves the case, then replaces each child list in storage by deleting everything stored
		/// for the case's GUID and saving the in-memory rows again. Each list is then reloaded from
		/// the database. If SaveCase returns null, nothing else happens and the screen stays open.
		/// </summary>
		private void saveCaseThenObservationWithContributor(object obj)
		{
			// These two values are not part of what SaveCase returns. They are held here and put
			// back onto the saved case before it is published globally.
			var isInitialCase = currentCase.InitialCaseRecording;
			var navBackId = currentCase.NavigationBackStackId;

			// The child lists are taken from the pre-save object because currentCase is replaced
			// by the SaveCase result below. The rows to write must come from what the user edited.
			List<Referral> updatedReferrals = currentCase.Referrals;
			List<CounsellingGiven> updatedCounselling = currentCase.CounsellingGivenBy;
			List<InvestigationsPrenatal> updatedInvestigationsPrenatal = currentCase.InvestigationsPrenatals;
			List<InvestigationsPostnatal> updatedInvestigationsPostnatal = currentCase.InvestigationsPostnatals;

			//save case
			var result = MainActivity.Database.SaveCase(currentCase);

			if (result != null)
			{


				//update observations with new casereference
				if (caseRefAsArrived != result.CaseReference)
				{
					// When the reference changed, every observation log tied to this case UUID is
					// re-saved carrying the new reference.
					List<ObservationLog> incomingObservations = MainActivity.Database.GetObservationLogsFromCaseUUID(currentCase.CaseUUID);
					foreach (ObservationLog observation in incomingObservations)
					{
						observation.CaseReference = result.CaseReference;
						MainActivity.Database.SaveObservation(observation);
					}
				}

				// From here on currentCase is the saved instance, and its GUIDs are used to link
				// the child rows.
				currentCase = result;
				GlobalClass.ReloadCasesList = true;
				GlobalClass.ReloadCaseDetailsFromGlobal = true;

				//save refferals against cases

				MainActivity.Database.DeleteAllReferrals(currentCase.CaseGUID);

				// Each row is stamped with both the local case GUID and the online case GUID
				// before it is saved.
				foreach (Referral refer in updatedReferrals)
				{
					refer.OnlineCaseUUID = currentCase.OnlineCaseGUID;
					refer.CaseGUID = currentCase.CaseGUID;
					MainActivity.Database.SaveRefferal(refer);
				}

				// The list is reloaded from storage so the in-memory case holds whatever the
				// database now has for these rows.
				currentCase.Referrals = MainActivity.Database.Getreferrals(currentCase.CaseGUID);

				//save counselling against cases
				MainActivity.Database.DeleteAllCounsellingGiven(currentCase.CaseGUID);

				foreach (CounsellingGiven c in updatedCounselling)
				{
					c.OnlineCaseUUID = currentCase.OnlineCaseGUID;
					c.CaseGUID = currentCase.CaseGUID;
					MainActivity.Database.SaveCounsellingGiven(c);
				}

				currentCase.CounsellingGivenBy = MainActivity.Database.GetCounsellingGiven(currentCase.CaseGUID);


				//save investigations prenatal
				MainActivity.Database.DeleteAllInvestigationsPrenatal(currentCase.CaseGUID);

				foreach (InvestigationsPrenatal i in updatedInvestigationsPrenatal)
				{
					i.CaseGUID = currentCase.CaseGUID;
					i.OnlineCaseUUID = currentCase.OnlineCaseGUID;
					MainActivity.Database.SaveInvestigationsPrenatal(i);
				}

				currentCase.InvestigationsPrenatals = MainActivity.Database.GetInvestigationsPrenatal(currentCase.CaseGUID);


				//save investigations postnatal
				MainActivity.Database.DeleteAllInvestigationsPostnatal(currentCase.CaseGUID);

				foreach (InvestigationsPostnatal i in updatedInvestigationsPostnatal)
				{
					i.CaseGUID = currentCase.CaseGUID;
					i.OnlineCaseUUID = currentCase.OnlineCaseGUID;
					MainActivity.Database.SaveInvestigationsPostnatal(i);
				}

				currentCase.InvestigationsPostnatals = MainActivity.Database.GetInvestigationsPostnatal(currentCase.CaseGUID);


				// Restores the navigation fields captured before the save, then publishes the case
				// and raises both reload flags before going back.
				currentCase.InitialCaseRecording = isInitialCase;
				currentCase.NavigationBackStackId = navBackId;

				GlobalClass.CurrentCase = currentCase;
				GlobalClass.ReloadCaseDetailsFromGlobal = true;
				GlobalClass.ReloadCasesList = true;



				// Returns to the previous screen, which can rebuild itself from
				// GlobalClass.CurrentCase because of the flags set above.
				Activity.OnBackPressed();
			}
		}

		/// <summary>
		/// Hides the soft keyboard from the first listed text box that has focus. The checks run as
		/// an else-if chain, so only that one box is cleared. Boxes not listed here, such as the
		/// reference, age and row boxes, are left alone.
		/// </summary>
		private void clearFocus()
		{
			InputMethodManager inputManager = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
			if (mMaternalIdET.HasFocus)
			{
				mMaternalIdET.ClearFocus();
				inputManager.HideSoftInputFromWindow(mMaternalIdET.WindowToken, 0);
			}
			else if (mEthnicityOtherET.HasFocus)
			{
				mEthnicityOtherET.ClearFocus();
				inputManager.HideSoftInputFromWindow(mEthnicityOtherET.WindowToken, 0);
			}
			else if (mHistoryOfGeneticConditionDetailsET.HasFocus)
			{
				mHistoryOfGeneticConditionDetailsET.ClearFocus();
				inputManager.HideSoftInputFromWindow(mHistoryOfGeneticConditionDetailsET.WindowToken, 0);
			}
			else if (mBirthWeight.HasFocus)
			{
				mBirthWeight.ClearFocus();
				inputManager.HideSoftInputFromWindow(mBirthWeight.WindowToken, 0);
			}
			else if (mBirthLength.HasFocus)
			{
				mBirthLength.ClearFocus();
				inputManager.HideSoftInputFromWindow(mBirthLength.WindowToken, 0);
			}
			else if (mHeadCircumference.HasFocus)
			{
				mHeadCircumference.ClearFocus();
				inputManager.HideSoftInputFromWindow(mHeadCircumference.WindowToken, 0);
			}
			else if (mDeceasedDetailsET.HasFocus)
			{
				mDeceasedDetailsET.ClearFocus();
				inputManager.HideSoftInputFromWindow(mDeceasedDetailsET.WindowToken, 0);
			}
			else if (mInvestigationsPrenatalOtherET.HasFocus)
			{
				mInvestigationsPrenatalOtherET.ClearFocus();
				inputManager.HideSoftInputFromWindow(mInvestigationsPrenatalOtherET.WindowToken, 0);
			}
			else if (mInvestigationsPostnatalOtherET.HasFocus)
			{
				mInvestigationsPostnatalOtherET.ClearFocus();
				inputManager.HideSoftInputFromWindow(mInvestigationsPostnatalOtherET.WindowToken, 0);
			}
			else if (mCasesAdditionalNotesET.HasFocus)
			{
				mCasesAdditionalNotesET.ClearFocus();
				inputManager.HideSoftInputFromWindow(mCasesAdditionalNotesET.WindowToken, 0);
			}
		}

		/// <summary>
		/// Copies the text from each drawn referral row back into the matching list entry. Rows are
		/// found by the tag "referralrow_" plus the index, and any index with no drawn row is
		/// skipped. Dates are not read here because the picker writes them into the model directly.
		/// </summary>
		private void populateReferralsScreenToModel()
		{
			for (var x = 0; x < currentCase.Referrals.Count; x++)
			{
				var currentView = mReferredDetailsWrapper.FindViewWithTag("referralrow_" + x);

				if (currentView != null)
				{
					EditText tbReferralDetails = currentView.FindViewById<EditText>(Resource.Id.referral_row_details);
					currentCase.Referrals[x].ReferralDetails = tbReferralDetails.Text;
				}
			}
		}

		/// <summary>
		/// Throws away every referral row and redraws one per list entry. Each row's tag, delete
		/// button and date button carry the list index. Callers must copy typed text into the model
		/// first, or it is lost.
		/// </summary>
		private void loadReferrals()
		{
			mReferredDetailsWrapper.RemoveAllViews();

			for (int x = 0; x < currentCase.Referrals.Count; x++)
			{
				LayoutInflater vi = LayoutInflater.From(this.Context);
				View v = vi.Inflate(Resource.Layout.referral_row_layout, mReferredDetailsWrapper, false);
				// Together with the tag reads in populateReferralsScreenToModel, this tag is what
				// ties a drawn row to its list position.
				v.Tag = "referralrow_" + x;

				EditText tbReferralDetails = v.FindViewById<EditText>(Resource.Id.referral_row_details);
				EditText tbReferralDate = v.FindViewById<EditText>(Resource.Id.referral_row_datetime);

				tbReferralDetails.Text = currentCase.Referrals[x].ReferralDetails;
				if (currentCase.Referrals[x].ReferralDate != null)
				{
					tbReferralDate.Text = ((DateTime)currentCase.Referrals[x].ReferralDate).ToShortDateString();
				}

				View btnDelete = v.FindViewById<Button>(Resource.Id.referral_row_deletebutton);
				btnDelete.Tag = x;
				btnDelete.Click += (sender, e) =>
				{
					// The index is read from the button tag. The bounds check ignores a stale tag
					// that no longer points into the list.
					int thisIndex = Convert.ToInt32(((Button)sender).Tag);
					if (thisIndex <= currentCase.Referrals.Count - 1)
					{
						// Typed text is copied in before the removal, so the redrawn rows keep
						// what was typed in the other rows.
						populateReferralsScreenToModel();
						currentCase.Referrals.RemoveAt(thisIndex);
						this.loadReferrals();
					}
				};

				View btnDatePick = v.FindViewById<Button>(Resource.Id.referral_row_datepickerbutton);
				btnDatePick.Tag = x;
				tbReferralDate.Tag = x;

				btnDatePick.Click += (sender, e) =>
				{
					populateReferralsScreenToModel();

					mPreviewDatePopupTitle.Text = "Referral Date";
					// The picker opens on this referral's stored date, or on now when the row has
					// none or the index is out of range.
					int thisIndex = Convert.ToInt32(((Button)sender).Tag);

					if (thisIndex <= currentCase.Referrals.Count - 1)
					{
						/*current date*/
						if (currentCase.Referrals[thisIndex].ReferralDate != null)
						{
							mPreviewDatePopupDP.DateTime = currentCase.Referrals[thisIndex].ReferralDate.Value;
						}
						else
						{
							mPreviewDatePopupDP.DateTime = DateTime.Now;
						}
					}
					else
					{
						mPreviewDatePopupDP.DateTime = DateTime.Now;
					}

					mPreviewView.Visibility = ViewStates.Visible;

					// Uses the same swap of the shared Select handler as the other date fields, so
					// only this row receives the picked date.
					if (selectDelegate != null)
					{
						mSelectButton.Click -= selectDelegate;
					}

					selectDelegate = (sender2, e2) =>
					{
						mPreviewView.Visibility = ViewStates.Gone;
						mPreviewDatePopupTitle.Text = "";

						// The date is written into the model by the captured index. tbReferralDate
						// is the text box captured from this drawing of the row, and it is updated
						// only while a row with that tag is still present.
						currentCase.Referrals[thisIndex].ReferralDate = new DateTime(mPreviewDatePopupDP.DateTime.Ticks);

						var currentView = mReferredDetailsWrapper.FindViewWithTag("referralrow_" + thisIndex);

						if (currentView != null)
						{
							tbReferralDate.Text = currentCase.Referrals[thisIndex].ReferralDate.Value.ToShortDateString();
						}


					};


					mSelectButton.Click += selectDelegate;
				};

				this.mReferredDetailsWrapper.AddView(v);
			}
		}

		/// <summary>
		/// Reads each counselling row's spinner back into the list by index. Rows are found by the
		/// tag "counsellingrow_" plus the index.
		/// </summary>
		private void populateCounsellingScreenToModel()
		{
			for (var x = 0; x < currentCase.CounsellingGivenBy.Count; x++)
			{
				var currentView = mCounsellingDetailsWrapper.FindViewWithTag("counsellingrow_" + x);

				if (currentView != null)
				{
					Spinner sp = currentView.FindViewById<Spinner>(Resource.Id.caseCounsellingGivenBy);
					currentCase.CounsellingGivenBy[x].CounsellingGivenBy = sp.SelectedItem.ToString();
				}
			}
		}

		/// <summary>
		/// Redraws one spinner row per counselling entry, all sharing councellingAdapter. Each
		/// spinner writes its choice straight into the list at its tagged index whenever the
		/// selection changes.
		/// </summary>
		private void loadCounselling()
		{
			mCounsellingDetailsWrapper.RemoveAllViews();

			for (int x = 0; x < currentCase.CounsellingGivenBy.Count; x++)
			{
				LayoutInflater vi = LayoutInflater.From(this.Context);
				View v = vi.Inflate(Resource.Layout.counsellinggiven_row_layout, mCounsellingDetailsWrapper, false);
				v.Tag = "counsellingrow_" + x;

				Spinner sp = v.FindViewById<Spinner>(Resource.Id.caseCounsellingGivenBy);
				sp.Tag = x;

				sp.Adapter = councellingAdapter;

				sp.SetSelection(councellingAdapter.GetPosition(currentCase.CounsellingGivenBy[x].CounsellingGivenBy));

				// Keeps the model current on every selection, including the one made by
				// SetSelection above. A stored value that is not found in the adapter is therefore
				// overwritten by whatever item the spinner ends up on.
				sp.ItemSelected += delegate (object sender, ItemSelectedEventArgs ev)
				{
					var spinner = (Spinner)sender;
					var thisIndex = Convert.ToInt32(spinner.Tag);
					currentCase.CounsellingGivenBy[thisIndex].CounsellingGivenBy = spinner.SelectedItem.ToString();
				};

				View btnDelete = v.FindViewById<Button>(Resource.Id.casesCounsellingDeleteButton);
				btnDelete.Tag = x;
				btnDelete.Click += (sender, e) =>
				{
					// Copies the row choices in first, then removes the entry if the index is
					// still valid, and always redraws.
					this.populateCounsellingScreenToModel();

					int thisIndex = Convert.ToInt32(((Button)sender).Tag);
					if (thisIndex <= currentCase.CounsellingGivenBy.Count - 1)
					{
						currentCase.CounsellingGivenBy.RemoveAt(thisIndex);
					}
					this.loadCounselling();
				};

				this.mCounsellingDetailsWrapper.AddView(v);
			}
		}

		/// <summary>
		/// Reads each prenatal row spinner into the list using the tag "investigationsprenatalrow_"
		/// plus the index.
		/// </summary>
		private void populateInvestigationsPrenatalScreenToModel()
		{
			for (var x = 0; x < currentCase.InvestigationsPrenatals.Count; x++)
			{
				var currentView = mInvestigationsPrenatalDetailsWrapper.FindViewWithTag("investigationsprenatalrow_" + x);

				if (currentView != null)
				{
					Spinner sp = currentView.FindViewById<Spinner>(Resource.Id.caseExtrasInvestigationSpinner);
					currentCase.InvestigationsPrenatals[x].InvestigationPrenatal = sp.SelectedItem.ToString();
				}
			}
		}

		/// <summary>
		/// Redraws prenatal rows with the shared adapter. Each selection change updates the model
		/// and shows or hides the prenatal "other" box depending on whether any entry mentions
		/// "other".
		/// </summary>
		private void loadInvestigationsPrenatal()
		{
			this.mInvestigationsPrenatalDetailsWrapper.RemoveAllViews();

			for (int x = 0; x < currentCase.InvestigationsPrenatals.Count; x++)
			{
				LayoutInflater vi = LayoutInflater.From(this.Context);
				View v = vi.Inflate(Resource.Layout.investigation_prenatal_row_layout, this.mInvestigationsPrenatalDetailsWrapper, false);
				v.Tag = "investigationsprenatalrow_" + x;

				Spinner sp = v.FindViewById<Spinner>(Resource.Id.caseExtrasInvestigationSpinner);
				sp.Tag = x;

				sp.Adapter = investigationsPrenatalAdapter;

				//set selection
				sp.ItemSelected += delegate (object sender, ItemSelectedEventArgs ev)
				{
					// The visibility of the "other" box is worked out from the whole list, not
					// just this row. Picking a non-other value in one row keeps the box visible
					// while another row still says "other".
					var hasOtherInvestigation = false;

					var spinner = (Spinner)sender;
					var thisIndex = Convert.ToInt32(spinner.Tag);
					currentCase.InvestigationsPrenatals[thisIndex].InvestigationPrenatal = spinner.SelectedItem.ToString();

					if (currentCase.InvestigationsPrenatals != null)
					{
						foreach (InvestigationsPrenatal i in currentCase.InvestigationsPrenatals)
						{
							if (i.InvestigationPrenatal != null)
							{
								if (i.InvestigationPrenatal.ToLower().Contains("other"))
								{
									hasOtherInvestigation = true;
								}
							}
						}
					}

					if (hasOtherInvestigation)
					{
						mInvestigationsPrenatalOtherET.Visibility = ViewStates.Visible;
					}
					else
					{
						mInvestigationsPrenatalOtherET.Visibility = ViewStates.Gone;
					}
				};


				// The handler is attached before this selection is applied, so restoring the
				// stored value can also refresh the "other" box.
				sp.SetSelection(investigationsPrenatalAdapter.GetPosition(currentCase.InvestigationsPrenatals[x].InvestigationPrenatal));

				View btnDelete = v.FindViewById<Button>(Resource.Id.caseExtrasInvestigationDeleteButton);
				btnDelete.Tag = x;
				btnDelete.Click += (sender, e) =>
				{
					this.populateInvestigationsPrenatalScreenToModel();

					var thisIndex = Convert.ToInt32(((Button)sender).Tag);

					// Deleting a prenatal row asks for confirmation first. Row choices are copied
					// into the model beforehand, so choosing No still leaves the model in step
					// with the screen.
					AndroidX.AppCompat.App.AlertDialog.Builder dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
					dialog.SetTitle("Delete Prenatal Investigation");
					dialog.SetMessage("Are you sure you want to delete Prenatal Investigation");

					dialog.SetPositiveButton(Resource.String.okButtonTitle, (senderAlert, args) =>
					{
						if (thisIndex <= currentCase.InvestigationsPrenatals.Count - 1)
						{
							currentCase.InvestigationsPrenatals.RemoveAt(thisIndex);
						}
						this.loadInvestigationsPrenatal();

					});

					dialog.SetNegativeButton("No", (senderAlert, args) =>
					{

					});

					var popup = dialog.Create();
					popup.Show();


				};


				this.mInvestigationsPrenatalDetailsWrapper.AddView(v);
			}
		}

		/// <summary>
		/// Reads each postnatal row spinner into the list using the tag
		/// "investigationspostnatalrow_" plus the index.
		/// </summary>
		private void populateInvestigationsPostnatalScreenToModel()
		{
			for (var x = 0; x < currentCase.InvestigationsPostnatals.Count; x++)
			{
				var currentView = mInvestigationsPostnatalDetailsWrapper.FindViewWithTag("investigationspostnatalrow_" + x);

				if (currentView != null)
				{
					Spinner sp = currentView.FindViewById<Spinner>(Resource.Id.caseExtrasInvestigationSpinner);
					currentCase.InvestigationsPostnatals[x].InvestigationPostnatal = sp.SelectedItem.ToString();
				}
			}
		}

		/// <summary>
		/// Redraws postnatal rows the same way as prenatal ones, with the postnatal adapter and tag
		/// prefix, and with the same confirm step on delete.
		/// </summary>
		private void loadInvestigationsPostnatal()
		{
			this.mInvestigationsPostnatalDetailsWrapper.RemoveAllViews();

			for (int x = 0; x < currentCase.InvestigationsPostnatals.Count; x++)
			{
				LayoutInflater vi = LayoutInflater.From(this.Context);
				View v = vi.Inflate(Resource.Layout.investigation_prenatal_row_layout, this.mInvestigationsPostnatalDetailsWrapper, false);
				v.Tag = "investigationspostnatalrow_" + x;

				Spinner sp = v.FindViewById<Spinner>(Resource.Id.caseExtrasInvestigationSpinner);
				sp.Tag = x;

				sp.Adapter = investigationsPostnatalAdapter;

				//set selection
				sp.SetSelection(investigationsPostnatalAdapter.GetPosition(currentCase.InvestigationsPostnatals[x].InvestigationPostnatal));

				// Here the handler is attached after the stored value is applied, in the opposite
				// order to the prenatal rows. The model update and the "other" visibility then
				// depend on the spinner's own selection callback.
				sp.ItemSelected += delegate (object sender, ItemSelectedEventArgs ev)
				{
					var hasOtherInvestigation = false;

					var spinner = (Spinner)sender;
					var thisIndex = Convert.ToInt32(spinner.Tag);
					currentCase.InvestigationsPostnatals[thisIndex].InvestigationPostnatal = spinner.SelectedItem.ToString();

					if (currentCase.InvestigationsPostnatals != null)
					{
						foreach (InvestigationsPostnatal i in currentCase.InvestigationsPostnatals)
						{
							if (i.InvestigationPostnatal != null)
							{
								if (i.InvestigationPostnatal.ToLower().Contains("other"))
								{
									hasOtherInvestigation = true;
								}
							}
						}
					}

					if (hasOtherInvestigation)
					{
						mInvestigationsPostnatalOtherET.Visibility = ViewStates.Visible;
					}
					else
					{
						mInvestigationsPostnatalOtherET.Visibility = ViewStates.Gone;
					}

				};

				View btnDelete = v.FindViewById<Button>(Resource.Id.caseExtrasInvestigationDeleteButton);
				btnDelete.Tag = x;
				btnDelete.Click += (sender, e) =>
				{
					this.populateInvestigationsPostnatalScreenToModel();

					var thisIndex = Convert.ToInt32(((Button)sender).Tag);

					AndroidX.AppCompat.App.AlertDialog.Builder dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
					dialog.SetTitle("Delete Postnatal Investigation");
					dialog.SetMessage("Are you sure you want to delete Postnatal Investigation");

					dialog.SetPositiveButton(Resource.String.okButtonTitle, (senderAlert, args) =>
					{
						if (thisIndex <= currentCase.InvestigationsPostnatals.Count - 1)
						{
							currentCase.InvestigationsPostnatals.RemoveAt(thisIndex);
						}
						this.loadInvestigationsPostnatal();

					});

					dialog.SetNegativeButton("No", (senderAlert, args) =>
					{

					});

					var popup = dialog.Create();
					popup.Show();


				};


				this.mInvestigationsPostnatalDetailsWrapper.AddView(v);
			}
		}

		/// <summary>
		/// Resets the overlay title and picker, asks the runtime for a garbage collection, and
		/// hides the overlay. selectDelegate stays attached until the next date field replaces it.
		/// </summary>
		private void closePreview()
		{
			mPreviewDatePopupTitle.Text = "";
			mPreviewDatePopupDP.DateTime = DateTime.Now;
			System.GC.Collect();
			mPreviewView.Visibility = ViewStates.Gone;
		}

		/// <summary>
		/// Toggles one collapsible section per header pair. A visible section is hidden with its
		/// arrow set to 0 degrees, and a hidden one is shown with its arrow turned 180 degrees.
		/// </summary>
		bool IOnTouchListener.OnTouch(View v, MotionEvent e)
		{
			// Acting only on the lift of the finger gives a single toggle per tap, since a tap
			// also delivers down and possibly move events.
			if (e.Action == MotionEventActions.Up)
			{
				if (v == mMaternalDetailsSectionTitle || v == mMaternalDetailsSectionArrow)
				{
					if (this.mUbomiWrapperDetailOfBabyLower2.Visibility == ViewStates.Gone)
					{
						this.mUbomiWrapperDetailOfBabyLower2.Visibility = ViewStates.Visible;
						mMaternalDetailsSectionArrow.Rotation = 180;
					}
					else
					{
						this.mUbomiWrapperDetailOfBabyLower2.Visibility = ViewStates.Gone;
						mMaternalDetailsSectionArrow.Rotation = 0;
					}
				}
				else if (v == mClinicalOutcomeHeader || v == mClinicalOutcomeHeaderArrow)
				{
					if (this.mUbomiWrapperDetailOfBabyLower3.Visibility == ViewStates.Gone)
					{
						this.mUbomiWrapperDetailOfBabyLower3.Visibility = ViewStates.Visible;
						mClinicalOutcomeHeaderArrow.Rotation = 180;
					}
					else
					{
						this.mUbomiWrapperDetailOfBabyLower3.Visibility = ViewStates.Gone;
						mClinicalOutcomeHeaderArrow.Rotation = 0;
					}
				}
				else if (v == mRegisterDetailsChildTitle || v == mRegisterDetailsChildArrow)
				{
					if (this.mUbomiWrapperDetailOfBabyLower.Visibility == ViewStates.Gone)
					{
						this.mUbomiWrapperDetailOfBabyLower.Visibility = ViewStates.Visible;
						mRegisterDetailsChildArrow.Rotation = 180;

					}
					else
					{
						this.mUbomiWrapperDetailOfBabyLower.Visibility = ViewStates.Gone;
						mRegisterDetailsChildArrow.Rotation = 0;
					}
				}
			}

			// Every touch is reported as consumed, for all actions and all registered views.
			return true;
		}

	}
}
