/*
 * Lets a contributor who is allowed to record tick suspected or confirmed Zika infection, add
 * notes and register them as an observation. The register button requires at least one tick. It
 * then continues directly or through the ModalPinFragment callback into goToNextStage.
 * goToNextStage builds an ObservationLog from the checkboxes and notes, serializes it and
 * GlobalClass.CurrentCase to JSON, and starts ObservationDetailActivity with both. Without
 * AllowRecording the recording section is hidden and only the laboratory link remains. The
 * lifecycle overrides report under the "ZikaMaterial" tag, and OnResume refreshes the editing
 * banner.
 */
using System;
using AndroidX.Fragment.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Android.Text.Method;
using Android.Text;

namespace LanleLio.Droid
{
	public class ZikaMaternalOrFetalDetailFragment : Fragment
	{
		public static readonly string NAVIGATIONID = "navigationid";
		private int navigationIdToPopBackTo;

		/// <summary>
		/// Container for the checkboxes, note fields and register button; OnCreateView shows it or
		/// removes it from layout depending on AllowRecording.
		/// </summary>
		LinearLayout mRecordZikaView;
		CheckBox mMotherReportsSuspectedZikaCb;
		EditText mMotherReportsSuspectedZikaText;
		CheckBox mZikaInfectionDuringPregnancyCb;
		EditText mZikaInfectionDuringPregnancyText;
		Button mRegisterDefectBtn;

		LinearLayout mEditingMessageWrapper;
		TextView mEditingMessage;
		TextView mLaboratoryLink;


		public static ZikaMaternalOrFetalDetailFragment newInstance(int navIdToPopback)
		{
			var bundle = new Bundle();
			bundle.PutInt(NAVIGATIONID, navIdToPopback);
			return new ZikaMaternalOrFetalDetailFragment
			{
				Arguments = bundle
			};
		}


		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			var view = inflater.Inflate(Resource.Layout.detail_czs_maternalorfetal_frag, container, false);

			mRecordZikaView = view.FindViewById<LinearLayout>(Resource.Id.recordZikaView);
			mMotherReportsSuspectedZikaCb = view.FindViewById<CheckBox>(Resource.Id.motherReportsSuspectedZikaNoteCb);
			mMotherReportsSuspectedZikaText = view.FindViewById<EditText> (Resource.Id.motherReportsSuspectedZikaNoteText);

			mZikaInfectionDuringPregnancyCb = view.FindViewById<CheckBox>(Resource.Id.zikaInfectionDuringPregnancyNoteCb);
			mZikaInfectionDuringPregnancyText = view.FindViewById<EditText>(Resource.Id.zikaInfectionDuringPregnancyNoteText);

			mRegisterDefectBtn = view.FindViewById<Button>(Resource.Id.registerDefectBtn);

			mEditingMessageWrapper = view.FindViewById<LinearLayout>(Resource.Id.editingMessageWrapper);
			mEditingMessage = view.FindViewById<TextView>(Resource.Id.editingMessage);

			mLaboratoryLink = view.FindViewById<TextView> (Resource.Id.laboratoryLink);

			string link = Context.Resources.GetString(Resource.String.ZikaMaternal_LaboratoryTestingLink);
			link = "<a href=\"http://iris.paho.org/xmlui/bitstream/handle/123456789/49518/9789275120194_eng.pdf?sequence=1&isAllowed=y\">http://iris.paho.org/xmlui/bitstream/handle/123456789/49518/9789275120194_eng.pdf?sequence=1&isAllowed=y</a>";
			mLaboratoryLink.Text = link;
			#pragma warning disable 0618
			// FromHtml turns the anchor markup into a clickable URL span, and the
			// LinkMovementMethod set below is what makes taps on that span open it.
			mLaboratoryLink.TextFormatted = Html.FromHtml (link);
			mLaboratoryLink.SetTextSize (ComplexUnitType.Dip, 16);
			mLaboratoryLink.MovementMethod = LinkMovementMethod.Instance;
			#pragma warning restore 0618

			// Assumes GlobalClass.CurrentContributor is non-null. All handlers are attached only
			// inside this branch, so when recording is not allowed the hidden controls have no
			// behaviour.
			if (GlobalClass.CurrentContributor.AllowRecording) {
				mRecordZikaView.Visibility = ViewStates.Visible;

				// Each note field starts disabled and grey and is enabled only while its own
				// checkbox is ticked. Unticking does not clear the typed text, but goToNextStage
				// reads a note only when its box is ticked.
				mMotherReportsSuspectedZikaText.Enabled = false;
				#pragma warning disable 0618
				mMotherReportsSuspectedZikaText.SetBackgroundColor (Android.Graphics.Color.LightGray);
				#pragma warning restore 0618

				//Add an event to the checkbox
				mMotherReportsSuspectedZikaCb.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs args) => {
					if (mMotherReportsSuspectedZikaCb.Checked) {
						mMotherReportsSuspectedZikaText.Enabled = true;
						#pragma warning disable 0618
						mMotherReportsSuspectedZikaText.SetBackgroundColor (Android.Graphics.Color.White);
						// Setting the background resource replaces the white background colour
						// just set, so the border drawable is what shows.
						mMotherReportsSuspectedZikaText.SetBackgroundResource (Resource.Drawable.border);
						#pragma warning restore 0618
					} else {
						mMotherReportsSuspectedZikaText.Enabled = false;
						#pragma warning disable 0618
						mMotherReportsSuspectedZikaText.SetBackgroundColor (Android.Graphics.Color.LightGray);
						#pragma warning restore 0618
					}
				};

				mZikaInfectionDuringPregnancyText.Enabled = false;
				#pragma warning disable 0618
				mZikaInfectionDuringPregnancyText.SetBackgroundColor (Android.Graphics.Color.LightGray);
				#pragma warning restore 0618

				//Add an event to the checkbox
				mZikaInfectionDuringPregnancyCb.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs args) => {
					if (mZikaInfectionDuringPregnancyCb.Checked) {
						mZikaInfectionDuringPregnancyText.Enabled = true;
						#pragma warning disable 0618
						mZikaInfectionDuringPregnancyText.SetBackgroundColor (Android.Graphics.Color.White);
						mZikaInfectionDuringPregnancyText.SetBackgroundResource (Resource.Drawable.border);
						#pragma warning restore 0618
					} else {
						mZikaInfectionDuringPregnancyText.Enabled = false;
						#pragma warning disable 0618
						mZikaInfectionDuringPregnancyText.SetBackgroundColor (Android.Graphics.Color.LightGray);
						#pragma warning restore 0618
					}
				};

				mRegisterDefectBtn.Click += (sender, e) => {
					//The checkbox is checked
					if(mMotherReportsSuspectedZikaCb.Checked || mZikaInfectionDuringPregnancyCb.Checked){
						if(GlobalClass.IsCurrentContributorValid) {
							this.goToNextStage(null);
						} else {
							var ft = this.FragmentManager.BeginTransaction();
							var prev = this.FragmentManager.FindFragmentByTag("dialog");
							if (prev != null)
							{
								ft.Remove(prev);
							}
							ModalPinFragment md = ModalPinFragment.NewInstance();
							// No PassedInObject is set. goToNextStage ignores its argument and
							// reads the checkboxes again, so their state when the callback fires
							// is what gets recorded.
							md.goToNextStageCallback += this.goToNextStage;
							md.Show(ft, "dialog");
						}
					} else { //Display a message to the user that says suspected or confirmed infection needs to be selected
						var alert = new AndroidX.AppCompat.App.AlertDialog.Builder (this.Activity);
						alert.SetTitle ("ICDCode");
						alert.SetMessage (Resource.String.zms_z35AlertMessage);
						// The empty handler means OK only dismisses the dialog.
						alert.SetPositiveButton ("Ok", (senderAlert, args) => {
						});

						var yesnoalert = alert.Create ();
						yesnoalert.Show ();
					}
				};
			} else {
				mRecordZikaView.Visibility = ViewStates.Gone;
			}
			return view;
		}


		/// <summary>
		/// Checks the ticks again because it can run later from the PIN callback, when it decides
		/// everything from the current checkbox and text values.
		/// </summary>
		void goToNextStage(object obj)
		{
			if (mMotherReportsSuspectedZikaCb.Checked || mZikaInfectionDuringPregnancyCb.Checked) {
				ObservationLog observationLog = new ObservationLog ();
				observationLog.ICDCode = "";
				observationLog.IDCode = "";
				observationLog.ObservationTitle = "";
				observationLog.ObservationDescription = "";
				// Both outcomes store IDCode "IDZikaSyndrome" and ICDCode "P35.4"; they differ
				// only in fallback title and in how the note is built.
				observationLog.ParentAnatomyId = (int)BodyPart.Others;

				// Note rules: suspected only gives "(Z20.8) " plus its text; confirmed only gives
				// "(A92.5)" plus its text. Both ticked, with "fever" and "PCR", gives "(Z20.8)
				// fever\n\n(A92.5)PCR", with no space after the second prefix.
				if (mMotherReportsSuspectedZikaCb.Checked && !mZikaInfectionDuringPregnancyCb.Checked) {
					observationLog.IDCode = "IDZikaSyndrome";
					observationLog.ICDCode = "P35.4";
					observationLog.ObservationTitle = "Suspected Zika infection";
					// The English title is only a fallback; a row found for GlobalClass.LanguageId
					// replaces it with the database title.
					ICDCodes iCDCode = MainActivity.Database.GetICDCode ("IDZikaSyndrome", GlobalClass.LanguageId);
					if (iCDCode != null) {
						observationLog.ObservationTitle = iCDCode.TitleText;
					}
					observationLog.ObservationNote = "(Z20.8) " + mMotherReportsSuspectedZikaText.Text;

				} else if(mZikaInfectionDuringPregnancyCb.Checked) {
					observationLog.IDCode = "IDZikaSyndrome";
					observationLog.ICDCode = "P35.4";
					observationLog.ObservationTitle = "Zika infection during pregnancy Confirmed";
					ICDCodes iCDCode = MainActivity.Database.GetICDCode ("IDZikaSyndrome", GlobalClass.LanguageId);
					if (iCDCode != null) {
						observationLog.ObservationTitle = iCDCode.TitleText;
					}

					string note = mZikaInfectionDuringPregnancyText.Text;
					if (mMotherReportsSuspectedZikaCb.Checked) {
						note = "(Z20.8) " + mMotherReportsSuspectedZikaText.Text + "\n\n(A92.5)" + mZikaInfectionDuringPregnancyText.Text;
					} else {
						note = "(A92.5)" + mZikaInfectionDuringPregnancyText.Text;
					}
					observationLog.ObservationNote = note;
				}

				Intent intent = new Intent (this.Activity, typeof (ObservationDetailActivity));
				// The receiving activity gets the log and the case as JSON text under
				// OBSERVATIONLOGMODEL and CASEMODEL.
				string payload = Newtonsoft.Json.JsonConvert.SerializeObject (observationLog);
				intent.PutExtra (ObservationDetailActivity.OBSERVATIONLOGMODEL, payload);

				// A case whose CaseGUID is still Guid.Empty gets the contributor's
				// LocalContributorGUID stamped on it before serializing. A null CurrentCase skips
				// this and serializes to the text "null".
				if (GlobalClass.CurrentCase != null && GlobalClass.IsCurrentContributorValid && GlobalClass.CurrentCase.CaseGUID == System.Guid.Empty) {
					GlobalClass.CurrentCase.LocalContributorGuid = GlobalClass.CurrentContributor.LocalContributorGUID;
				} 
				string casePayload = Newtonsoft.Json.JsonConvert.SerializeObject (GlobalClass.CurrentCase);
				intent.PutExtra (ObservationDetailActivity.CASEMODEL, casePayload);

				StartActivity (intent);

			} else {
				// Same alert as the button's, here with the OK label taken from resources.
				var alert = new AndroidX.AppCompat.App.AlertDialog.Builder (this.Activity);
				alert.SetTitle ("ICDCode");
				alert.SetMessage (Resource.String.zms_z35AlertMessage);
				alert.SetPositiveButton (Resource.String.generic_AlertOk, (senderAlert, args) => {
				});

				var yesnoalert = alert.Create ();
				yesnoalert.Show ();
			}
		}


		/// <summary>
		/// Pause and Stop report false and Start and Resume report true under the "ZikaMaterial"
		/// tag.
		/// </summary>
		public override void OnPause()
		{
			GlobalClass.ResumedOrPaused(false, "ZikaMaterial");
			base.OnPause();
		}

		public override void OnStop()
		{
			GlobalClass.ResumedOrPaused(false, "ZikaMaterial");
			base.OnStop();
		}

		public override void OnStart()
		{
			base.OnStart();
			GlobalClass.ResumedOrPaused(true, "ZikaMaterial");
		}

		public override void OnResume()
		{
			base.OnResume();
			showHideEditingMessage();
			GlobalClass.ResumedOrPaused(true, "ZikaMaterial");
		}

		/// <summary>
		/// Visible only when EditingObservationLog is non-null and EditingIcdCode is true;
		/// Invisible keeps the banner's space.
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
