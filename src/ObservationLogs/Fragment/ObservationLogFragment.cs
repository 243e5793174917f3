/*
 * Shows one case's details with its observation logs, and lets the user edit the case inline or in
 * CaseExtrasActivity. OnCreate loads the case from the reference passed in Arguments; OnCreateView
 * loads its logs, wires the spinners and buttons, and starts in read-only mode. The update button
 * checks the reference and age, saves the case and, when the reference changed, writes the new
 * reference into every listed log. Tapping a log opens ObservationDetailActivity with the log and
 * case as JSON. OnResume sends the user back to the main menu when the current contributor does
 * not own the case, and picks up case or list changes flagged in GlobalClass by other screens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Newtonsoft.Json;
using Android.App;
using Android.Content.PM;
using Android.Webkit;
using Android.Content;
using Android.Views.InputMethods;
using AndroidX.AppCompat.App;
using LanleLio.Droid;
using Android.Graphics;
using View = Android.Views.View;

namespace LanleLio.Droid
{
    public class ObservationLogFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Arguments bundle key under which NewInstance stores the case reference that OnCreate
        /// reads back.
        /// </summary>
        public static readonly string CASEREFERENCE = "casereference";

        private ListView mListView;

        private EditText mAge;
        private EditText mReference;
        private Spinner mBirthTypeSpinner;
        private Spinner mTermTypeSpinner;

        private Button mCaseEditUpdateBtn;
        private Button mCaseEditBtn;
        private Button mCaseEditCloseBtn;
        private TextView mObservationsTitle;
        private Button mCaseExtrasButton;

        private ArrayAdapter birthTypeAdapter;
        private ArrayAdapter termTypeAdapter;

        private LinearLayout mTermTypeBirthTypeWrapper;

        private Spinner mStandardSexOfBabySpinner;

        MyCustomListAdapter adapterList;

        /// <summary>
        /// Starts as an empty Cases object so the view code has a case to read when no Arguments
        /// were supplied.
        /// </summary>
        private Cases currentCase = new Cases();

        /// <summary>
        /// Shared by the list adapter and OnListItemClick, so a tapped position indexes the same
        /// list the adapter is showing.
        /// </summary>
        List<ObservationLog> logs;

        /// <summary>
        /// The reference is put in Arguments rather than a field so the fragment system keeps it
        /// when it recreates the fragment.
        /// </summary>
        public static ObservationLogFragment NewInstance(String casereference)
        {
            Bundle bundle = new Bundle();
            bundle.PutString(CASEREFERENCE, casereference);

            return new ObservationLogFragment { Arguments = bundle };
        }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (Arguments != null)
            {
                currentCase = MainActivity.Database.GetCase(Arguments.GetString(CASEREFERENCE));
            }

        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = inflater.Inflate(Resource.Layout.fragment_observationlogs, container, false);

            mListView = (ListView)view.FindViewById(Resource.Id.mLogs_Listview);
            // Logs are loaded by the case UUID here; a null result is replaced with an empty list
            // before the adapter is built.
            logs = MainActivity.Database.GetObservationLogsFromCaseUUID(currentCase.CaseUUID);

            mCaseEditBtn = (Button)view.FindViewById(Resource.Id.mCaseEdit);
            mCaseEditCloseBtn = (Button)view.FindViewById(Resource.Id.mCaseEditClose);

            mReference = (EditText)view.FindViewById(Resource.Id.mReference);
            
            mAge = (EditText)view.FindViewById(Resource.Id.mAge);
            mCaseEditUpdateBtn = (Button)view.FindViewById(Resource.Id.mCaseEditUpdate);
            mTermTypeBirthTypeWrapper = (LinearLayout)view.FindViewById(Resource.Id.mTermTypeBirthTypeWrapper);
            mStandardSexOfBabySpinner = view.FindViewById<Spinner>(Resource.Id.mStandardSexOfBaby);

            // Touching the sex spinner takes focus away from it and hides the soft keyboard tied
            // to the reference field; Handled stays false so the spinner still opens its dropdown.
            mStandardSexOfBabySpinner.Touch += (s, e) =>
            {
                InputMethodManager imm = (InputMethodManager)this.Activity.GetSystemService(Context.InputMethodService);
                if (mStandardSexOfBabySpinner.HasFocus)
                {
                    mStandardSexOfBabySpinner.ClearFocus();
                    imm.HideSoftInputFromWindow(mReference.WindowToken, 0);
                }
                e.Handled = false;
            };
            var adapterStandardSexOfBaby = ArrayAdapter.CreateFromResource(Activity, Resource.Array.standardsexofbaby, Android.Resource.Layout.SimpleSpinnerItem);
            adapterStandardSexOfBaby.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            mStandardSexOfBabySpinner.Adapter = adapterStandardSexOfBaby;
            // Selects the entry whose text equals the stored gender; populateScreenDetails repeats
            // this once all spinners exist.
            mStandardSexOfBabySpinner.SetSelection(adapterStandardSexOfBaby.GetPosition(currentCase.Gender));

            mBirthTypeSpinner = view.FindViewById<Spinner>(Resource.Id.mBirthType);
            birthTypeAdapter = ArrayAdapter.CreateFromResource(Activity, Resource.Array.birthTypeOptions, Android.Resource.Layout.SimpleSpinnerItem);
            birthTypeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            mBirthTypeSpinner.Adapter = birthTypeAdapter;

            mTermTypeSpinner = view.FindViewById<Spinner>(Resource.Id.mTermType);
            termTypeAdapter = ArrayAdapter.CreateFromResource(Activity, Resource.Array.termTypeOptions, Android.Resource.Layout.SimpleSpinnerItem);
            termTypeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            mTermTypeSpinner.Adapter = termTypeAdapter;

            mObservationsTitle = view.FindViewById<TextView>(Resource.Id.mTitleObservationLogs);

            // Set only when a contributor is signed in and their institution code uses the extra
            // case fields.
            var institutionNeedsTheExtrasScreen = false;
            if (GlobalClass.CurrentContributor != null)
            {
                var contributorInstitutionCode = GlobalClass.CurrentContributor.InstitutionCode;

                if (GlobalClass.UsesExtraCaseFields(contributorInstitutionCode))
                {
                    institutionNeedsTheExtrasScreen = true;
                }
            }

            // Text changes for Ubomi
            if (GlobalClass.BuildUbomi || institutionNeedsTheExtrasScreen)
            {
                // Fixed English labels override the layout text for the Ubomi build and for
                // institutions that use the extras screen.
                mCaseEditBtn.Text = "Edit Case";
                mObservationsTitle.Text = "Edit Observation";
            }

            // Must run after the birth and term adapters are assigned, because it looks up spinner
            // positions through them.
            populateScreenDetails();

            mCaseExtrasButton = view.FindViewById<Button>(Resource.Id.mCaseExtrasButton);
            // Sends the whole current case to CaseExtrasActivity as JSON; any edits come back
            // through GlobalClass, which OnResume reads.
            mCaseExtrasButton.Click += (a, c) =>
            {
                Intent intent = new Intent(this.Activity, typeof(CaseExtrasActivity));
                var caseModelToJson = JsonConvert.SerializeObject(currentCase);
                intent.PutExtra(CaseExtrasActivity.CASEMODEL, caseModelToJson);
                StartActivity(intent);
            };

            // Called after mCaseExtrasButton is found, since changeEditState sets that button's
            // visibility; the screen opens read-only.
            changeEditState(false);

            if (GlobalClass.CurrentContributor != null && GlobalClass.UsesExtraCaseFields(GlobalClass.CurrentContributor.InstitutionCode))
            {
                mTermTypeBirthTypeWrapper.Visibility = ViewStates.Gone;
            }

            // Institutions with extra case fields edit the case in CaseExtrasActivity; all others
            // switch this screen into inline edit mode.
            mCaseEditBtn.Click += (a, c) =>
            {
                if (GlobalClass.CurrentContributor != null && GlobalClass.UsesExtraCaseFields(GlobalClass.CurrentContributor.InstitutionCode))
                {
                    Intent intent = new Intent(this.Activity, typeof(CaseExtrasActivity));
                    var caseModelToJson = JsonConvert.SerializeObject(currentCase);
                    intent.PutExtra(CaseExtrasActivity.CASEMODEL, caseModelToJson);
                    StartActivity(intent);
                }
                else
                {
                    changeEditState(true);
                }
            };

            mCaseEditCloseBtn.Click += (a, c) =>
            {
                changeEditState(false);
            };

            // Checks run in order: a non-empty reference, then an age that parses as an int, then
            // a save. Example: reference "A1" with age "abc" fails TryParse and shows the
            // invalid-week message without touching the case.
            mCaseEditUpdateBtn.Click += (a, c) =>
            {
                bool showErrorMessage = false;
                string messageToShow = "";

                // Only the exact empty string is rejected here; other text is trimmed when it is
                // copied onto the case.
                if (mReference.Text != "")
                {
                    int ageint = 0;

                    if (Int32.TryParse(mAge.Text, out ageint))
                    {
                        // The old values are kept so they can be restored if the save is refused.
                        var oldAge = currentCase.AgeInDays;
                        var oldBirthType = currentCase.BirthType;
                        var oldTermType = currentCase.TermType;
                        var oldCaseRef = currentCase.CaseReference;
                        var oldGender = currentCase.Gender;

                        currentCase.AgeInDays = ageint;
                        currentCase.BirthType = mBirthTypeSpinner.SelectedItem.ToString();
                        currentCase.TermType = mTermTypeSpinner.SelectedItem.ToString();
                        currentCase.CaseReference = mReference.Text.Trim();
                        currentCase.Gender = mStandardSexOfBabySpinner.SelectedItem.ToString();

                        // A null result is treated as a duplicate-reference failure, and the edits
                        // are rolled back below.
                        Cases nCase = MainActivity.Database.SaveCase(currentCase);

                        if (nCase != null)
                        {
                            // When the reference changed, each listed log is given the new
                            // reference and saved, then the list is redrawn; adapterList exists by
                            // then because it is assigned before OnCreateView returns and any
                            // click can fire.
                            if (oldCaseRef != nCase.CaseReference)
                            {
                                foreach (var log in logs)
                                {
                                    log.CaseReference = nCase.CaseReference;
                                    MainActivity.Database.SaveObservation(log);
                                }
                                adapterList.NotifyDataSetChanged();
                            }

                            // The saved copy replaces the working case, and the global flag marks
                            // the cases list for reloading.
                            currentCase = nCase;
                            GlobalClass.ReloadCasesList = true;
                            changeEditState(false);
                        }
                        else
                        {
                            currentCase.AgeInDays = oldAge;
                            currentCase.BirthType = oldBirthType;
                            currentCase.TermType = oldTermType;
                            currentCase.CaseReference = oldCaseRef;
                            currentCase.Gender = oldGender;

                            showErrorMessage = true;
                            messageToShow = Context.Resources.GetString(Resource.String.caseform_duplicateweekno);
                        }
                    }
                    else
                    {
                        showErrorMessage = true;
                        messageToShow = Context.Resources.GetString(Resource.String.caseform_invalidweek);
                    }
                }
                else
                {
                    showErrorMessage = true;
                    messageToShow = Context.Resources.GetString(Resource.String.caseform_casereferencerequired);
                }

                if (showErrorMessage)
                {
                    var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                    dialog.SetTitle(Context.Resources.GetString(Resource.String.error));
                    dialog.SetMessage(messageToShow);
                    dialog.SetPositiveButton(Context.Resources.GetString(Resource.String.global_ok), (senderAlert, args) =>
                    {
                    });
                    dialog.Create().Show();
                }
            };

            if (logs == null)
            {
                logs = new List<ObservationLog>();
            }

            adapterList = new MyCustomListAdapter(this.Activity, logs);
            mListView.Adapter = adapterList;
            mListView.ItemClick += OnListItemClick;

            return view;
        }

        void populateScreenDetails()
        {
            mBirthTypeSpinner.SetSelection(birthTypeAdapter.GetPosition(currentCase.BirthType));
            mTermTypeSpinner.SetSelection(termTypeAdapter.GetPosition(currentCase.TermType));
            mReference.Text = currentCase.CaseReference;
            // The age box stays blank while the case has no reference, so a new case shows nothing
            // rather than its stored age.
            mAge.Text = string.IsNullOrEmpty(currentCase.CaseReference) ? "" : currentCase.AgeInDays.ToString();
            mStandardSexOfBabySpinner.SetSelection(((ArrayAdapter)mStandardSexOfBabySpinner.Adapter).GetPosition(currentCase.Gender));

        }

        /// <summary>
        /// Rebuilds both the list and the adapter so item clicks index the new list; this reload
        /// queries by case reference, while OnCreateView queries by case UUID.
        /// </summary>
        private void reloadObservationList()
        {
            logs = MainActivity.Database.GetObservationLogs(currentCase.CaseReference);
            adapterList = new MyCustomListAdapter(this.Activity, logs);
            mListView.Adapter = adapterList;
        }
        private void OnListItemClick(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
        {
            // e.Position indexes logs directly because the adapter wraps that same list.
            var log = logs[e.Position];
            ShowLog(log.Id);
        }

        /// <summary>
        /// Switches the form between viewing and editing. A case with a non-empty OnlineCaseGUID is
        /// always read-only with its edit button hidden: calling with true on such a case still
        /// disables every field. The close and update buttons show only while editing, and the
        /// extras button only while editing for institutions that use extra case fields.
        /// </summary>
        private void changeEditState(bool editing)
        {
            if (currentCase.OnlineCaseGUID != Guid.Empty)
            {
                editing = false;
                mCaseEditBtn.Visibility = ViewStates.Gone;
            }
            else
            {
                mCaseEditBtn.Visibility = editing ? ViewStates.Gone : ViewStates.Visible;
            }
            mCaseEditCloseBtn.Visibility = !editing ? ViewStates.Gone : ViewStates.Visible;
            mCaseEditUpdateBtn.Visibility = !editing ? ViewStates.Gone : ViewStates.Visible;

            mReference.Enabled = editing;
            mAge.Enabled = editing;
            mBirthTypeSpinner.Enabled = editing;
            mTermTypeSpinner.Enabled = editing;
            mStandardSexOfBabySpinner.Enabled = editing;

            if (GlobalClass.CurrentContributor != null && GlobalClass.UsesExtraCaseFields(GlobalClass.CurrentContributor.InstitutionCode))
            {
                if (editing)
                {
                    mCaseExtrasButton.Visibility = ViewStates.Visible;
                }
                else
                {
                    mCaseExtrasButton.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                mCaseExtrasButton.Visibility = ViewStates.Gone;
            }

        }

        /// <summary>
        /// A log id of 0 or less, or one the database cannot find, shows an error alert and opens
        /// nothing; for a negative id the lookup is skipped and the new object's Id decides the
        /// check.
        /// </summary>
        private void ShowLog(int logid)
        {
            ObservationLog observationLog = new ObservationLog();
            if (logid > 0)
            {
                observationLog = MainActivity.Database.GetObservationLog(logid);
            }

            if (logid == 0 || observationLog == null || (observationLog != null && observationLog.Id <= 0))
            {
                var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                dialog.SetTitle("Observation Log Error");
                dialog.SetMessage("The observation Log was not found in the local database.");
                dialog.SetPositiveButton("Ok", (senderAlert, args) =>
                {
                });
                dialog.Create().Show();

                return;
            }


            Intent intent = new Intent(this.Activity, typeof(ObservationDetailActivity));

            // Both the log and the current case are sent as JSON strings, and FROMOBSERVATIONLOG
            // marks the detail screen as opened from this list.
            var observationLogJson = JsonConvert.SerializeObject(observationLog);
            intent.PutExtra(ObservationDetailActivity.OBSERVATIONLOGMODEL, observationLogJson);

            // send the currennt case
            var currentCaseJSON = JsonConvert.SerializeObject(currentCase);
            intent.PutExtra(ObservationDetailActivity.CASEMODEL, currentCaseJSON);

            intent.PutExtra(ObservationDetailActivity.FROMOBSERVATIONLOG, true);

            StartActivity(intent);
        }


        // Activity lifecycle management
        public override void OnPause()
        {
            GlobalClass.ResumedOrPaused(false, "ObservationLogFragment");
            base.OnPause();
        }
        public override void OnStop()
        {
            GlobalClass.ResumedOrPaused(false, "ObservationLogFragment");
            base.OnStop();
        }
        public override void OnStart()
        {
            base.OnStart();
            GlobalClass.ResumedOrPaused(true, "ObservationLogFragment");
        }
        public override void OnResume()
        {
            base.OnResume();
            GlobalClass.ResumedOrPaused(true, "ObservationLogFragment");

            // Leaving for the main menu does not end this method, so the flag checks below still
            // run.
            if (!isCurrentContributorTheSameAsBefore())
            {
                returnToMainMenu();
            }


            // Another screen has put an updated case in GlobalClass.CurrentCase; it is taken over,
            // the flag is cleared, and the fields are refreshed.
            if (GlobalClass.ReloadCaseDetailsFromGlobal)
            {
                currentCase = GlobalClass.CurrentCase;
                GlobalClass.ReloadCaseDetailsFromGlobal = false;
                populateScreenDetails();
            }

            if (GlobalClass.ReloadObservationList)
            {
                // Only the list is reloaded here; GlobalClass.ReloadObservationList is not changed
                // by this method.
                reloadObservationList();
            }
        }

        /// <summary>
        /// Clears the global case and the observation being edited, then opens MainActivity with
        /// ClearTop so the activities above an existing MainActivity are closed.
        /// </summary>
        private void returnToMainMenu()
        {
            GlobalClass.CurrentCase = new Cases();
            GlobalClass.EditingObservationLog = new ObservationLog();

            var intent = new Intent(this.Activity, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
        }

        /// <summary>
        /// True only when a valid contributor exists and their GUID string equals the case's
        /// non-empty contributor GUID. Example: a case whose LocalContributorGuid is Guid.Empty
        /// always returns false, even if the contributor's GUID is also empty.
        /// </summary>
        private bool isCurrentContributorTheSameAsBefore()
        {
            var sameContributor = false;

            if (GlobalClass.IsCurrentContributorValid && GlobalClass.CurrentContributor != null)
            {
                if ((GlobalClass.CurrentContributor.LocalContributorGUID.ToString() == currentCase.LocalContributorGuid.ToString()) && currentCase.LocalContributorGuid != Guid.Empty)
                {
                    sameContributor = true;
                }
            }

            return sameContributor;
        }


        /// <summary>
        /// Wraps the caller's list by reference, so changes to that list appear after
        /// NotifyDataSetChanged. Item ids are just positions, and GetView uses the parent's
        /// context, not the context field.
        /// </summary>
        public class MyCustomListAdapter : BaseAdapter<ObservationLog>
        {
            List<ObservationLog> items;
            Context context;

            public MyCustomListAdapter(Context context, List<ObservationLog> items) : base()
            {
                this.context = context;
                this.items = items;
            }

            public MyCustomListAdapter(List<ObservationLog> observationLogs)
            {
                items = observationLogs;
            }

            public override ObservationLog this[int position] { get { return items[position]; } }

            public override int Count { get { return items.Count; } }

            public override long GetItemId(int position)
            {
                return position;
            }

            /// <summary>
            /// Recycles convertView when one is given; a new row is inflated once and its three
            /// TextViews are cached in Tag as a ViewHolder. The observation date is converted from
            /// UTC to local time before it is shown.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View view = convertView;
                if (view == null)
                { //Create/inflate new view
                    view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.custom_view_observationlogs, parent, false);

                    var date = view.FindViewById<TextView>(Resource.Id.cellview_obsdate);
                    var icdcode = view.FindViewById<TextView>(Resource.Id.cellview_icd);
                    var icdtitle = view.FindViewById<TextView>(Resource.Id.cellview_icdtitle);

                    view.Tag = new ViewHolder()
                    { //Cache views for faster access
                        Date = date,
                        ICDCode = icdcode,
                        ICDTitle = icdtitle
                    };
                }

                //Set view data from viewholder cache
                var holder = (ViewHolder)view.Tag;
                DateTimeConverter d = new DateTimeConverter();
                holder.Date.Text = d.ConvertUTCToLocalTimeZone(items[position].ObservationDate).ToString();
                holder.ICDCode.Text = items[position].ICDCode;
                holder.ICDTitle.Text = items[position].ObservationTitle;

                return view; //Return created/cached view to screen
            }
        }

        /// <summary>
        /// Derives from Java.Lang.Object because View.Tag can only hold Java objects.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public TextView Date { get; set; }
            public TextView ICDCode { get; set; }
            public TextView ICDTitle { get; set; }
        }
    }
}
