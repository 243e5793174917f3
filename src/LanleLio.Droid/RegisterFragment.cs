/*
 * Lets a user register, update or delete a contributor profile for an institution code, saving it
 * in the local database and then sending it to a web API. OnCreate loads any existing contributor
 * from the fragment arguments, and OnCreateView wires the form and its handlers, then calls
 * loadContributor to fill the fields and, through checkCentres and setupCentresDropdown, an
 * optional centre dropdown that can be refreshed from the server. The register button goes through
 * a terms check and a runtime permission chain (checkInternetRegister,
 * GetCurrentPermissionCompatAsync, DoCurrentFunctionAsync) to registerContributor.
 * registerContributor validates six conditions, saves locally, then posts to a register or an
 * update endpoint depending on the stored tokens. While the request runs, StartUpdate and
 * StopUpdate drive an animated progress bar through UpdaterAsync and a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Google.Android.Material.Snackbar;
using Newtonsoft.Json;

namespace LanleLio.Droid
{

    public class RegisterFragment : AndroidX.Fragment.App.Fragment
    {

        /// <summary>
        /// Static, so it is shared by every instance of this fragment; OnCreateView replaces it
        /// with the newest inflated bar, and UpdaterAsync writes to whichever bar is stored here.
        /// </summary>
        private static ProgressBar circularbar;
        private static Button BtnStart;
        /// <summary>
        /// Bundle key under which NewInstance stores the contributor GUID as a string and OnCreate
        /// reads it back.
        /// </summary>
        public static string LOCALCONTRIBUTORUUID = "LOCALCONTRIBUTORUUID";

        /// <summary>
        /// Current position of the animated progress bar, moved up and down between 0 and about
        /// 1000 by UpdaterAsync.
        /// </summary>
        int progressStatus = 0;
        int progressStatus1 = 1000;

        /// <summary>
        /// Parallel to centreGuid: index i in both lists describes the same spinner row, so they
        /// must always be cleared and filled together, as setupCentresDropdown and loadContributor
        /// do.
        /// </summary>
        List<string> centreNames = new List<string>();
        List<Guid> centreGuid = new List<Guid>();
        /// <summary>
        /// Mirror of the centre currently chosen in mCentreSpinner, updated by the ItemSelected
        /// handler, by setupCentresDropdown and again when registering.
        /// </summary>
        string currentSelectedCentreName = "";
        Guid currentSelectedCentreGuid = Guid.Empty;

        private RelativeLayout mProgressLayout;
        private EditText mContributorInsitutionEt;
        private EditText mContributorNameEt;
        private EditText mContributorHospitalEt;
        private EditText mContributorProffessionEt;
        private LinearLayout mHospitalInstitutionWrapper;
        private LinearLayout mCentreLayout;
        private TextView mCentreTitle;
        private Spinner mCentreSpinner;
        private Spinner mContributorCountrySpinner;
        private EditText mContributorEmailEt;

        private Button mContributorRegisterBtn;
        private Button mContributorDeleteBtn;

        private TextView mContributorPinTitle;
        private EditText mContributorPin1Et;
        private EditText mContributorPin2Et;
        private EditText mContributorPin3Et;
        private EditText mContributorPin4Et;

        private ArrayAdapter<string> countryAdapter;

        /// <summary>
        /// The contributor being edited; loadContributor replaces null with a new blank
        /// Contributor, so code after OnCreateView can read its properties.
        /// </summary>
        Contributor contributor;

        /// <summary>
        /// Name the contributor had when loaded, passed to the duplicate-name check so a
        /// contributor keeping its own name is not reported as already existing.
        /// </summary>
        string initialname = "";
        Guid initialCentreGUID = Guid.Empty;
        /// <summary>
        /// Allows only one online centre refresh per institution lookup; checkCentres clears it
        /// before calling CentreManager, so the refresh callback, which calls checkCentres again,
        /// redraws from local data without starting another refresh.
        /// </summary>
        bool firstTimeCheckingCentres = true;


        /// <summary>
        /// Permissions checked before registering; the index into this array is shared with
        /// permissionDeniedText and permissionStates and is also used as the request code passed to
        /// RequestPermissions.
        /// </summary>
        string[] PermissionsLocation =
        {
              Manifest.Permission.Internet,
              Manifest.Permission.AccessNetworkState,
        };

        string[] permissionOkText =
        {
                "Internet permission Ok",
                "Network permission Ok",
        };

        string[] permissionDeniedText =
        {
                "Internet permission is needed",
                "Network storage write is needed",
         };

        /// <summary>
        /// One flag per entry of PermissionsLocation; the code here only ever sets entries to true,
        /// when a check finds the permission already granted.
        /// </summary>
        bool[] permissionStates = new bool[2];


        /// <summary>
        /// Indexes into PermissionsLocation that must all be granted before registration runs;
        /// checkInternetRegister fills it with 0 and 1.
        /// </summary>
        List<int> positionIndexToCheck = new List<int>();
        /// <summary>
        /// Root linear layout, used as the anchor view for the permission Snackbar.
        /// </summary>
        View layout;

        /// <summary>
        /// Creates the fragment with the contributor GUID in its arguments, so OnCreate can look
        /// the contributor up again when Android recreates the fragment.
        /// </summary>
        public static RegisterFragment NewInstance(Guid contributorGuid)
        {
            Bundle args = new Bundle();
            args.PutString(RegisterFragment.LOCALCONTRIBUTORUUID, contributorGuid.ToString() );

            RegisterFragment fragment = new RegisterFragment { Arguments = args };
            
            return fragment;
        }

        /// <summary>
        /// Loads the contributor named in the arguments; with no stored GUID the lookup uses the
        /// empty GUID string, and whatever the database returns, possibly null, is kept for
        /// loadContributor to handle.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Bundle bundle = Arguments;
            if (bundle != null)
            {
                contributor = MainActivity.Database.GetContributorByUUID(bundle.GetString(RegisterFragment.LOCALCONTRIBUTORUUID, Guid.Empty.ToString()));
            }
        }

        void resetProgress()
        {
            progressStatus = 0;
            progressStatus1 = 1000;
            circularbar.Progress = 1000;
            circularbar.SecondaryProgress = 1000;
        }

        /// <summary>
        /// Inflates the form, looks up every view, attaches all handlers, and only then calls
        /// loadContributor, so that setting the field texts there already triggers the pin and
        /// institution handlers.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View root = inflater.Inflate(Resource.Layout.fragment_register, container, false);

            mProgressLayout = root.FindViewById<RelativeLayout>(Resource.Id.contributor_progess_layout);


            circularbar = root.FindViewById<ProgressBar>(Resource.Id.p_bar_circular_new);
            // A maximum of 1000 matches the range UpdaterAsync walks through; both progress values
            // start full.
            circularbar.Max = 1000;
            circularbar.Progress = 1000;
            circularbar.SecondaryProgress = 1000;

            this.mContributorInsitutionEt = (EditText)root.FindViewById(Resource.Id.contributor_institution);
            this.mContributorNameEt = (EditText)root.FindViewById(Resource.Id.contributor_name);
            this.mContributorHospitalEt = (EditText)root.FindViewById(Resource.Id.register_hospital);
            this.mContributorProffessionEt = (EditText)root.FindViewById(Resource.Id.contributor_profession);
            this.mContributorEmailEt = (EditText)root.FindViewById(Resource.Id.contributor_email);
            this.mContributorCountrySpinner = (Spinner)root.FindViewById(Resource.Id.contributor_country);
            this.mHospitalInstitutionWrapper = (LinearLayout)root.FindViewById(Resource.Id.register_hospital_wrapper);
            this.mCentreLayout = (LinearLayout)root.FindViewById(Resource.Id.registration_center_layout);
            this.mCentreTitle = (TextView)root.FindViewById(Resource.Id.register_center_title);
            this.mCentreSpinner = (Spinner)root.FindViewById(Resource.Id.register_center_spinner);



            String instCode = "";
            // An existing contributor linked to an institution cannot change its code, and its
            // institution code decides which form layout is shown below.
            if (contributor != null && contributor.InstitutionGUID != Guid.Empty)
            {
                this.mContributorInsitutionEt.Enabled = false;
                instCode = contributor.InstitutionCode;
                loadedContributorNeedsRegisteringOnline = needsRegisteringOnline(this.contributor.OnlineContributorUUID, this.contributor.UserAppTokenP);

                loadedContributorUUID = contributor.OnlineContributorUUID;
                loadedContributorP = contributor.UserAppTokenP;
            }



            this.mContributorPinTitle = (TextView)root.FindViewById(Resource.Id.contributor_pin_title);
   

            // Institutions using extra case fields, or the build flag, use the pin boxes for
            // initials and hide the hospital field; other institutions show it.
            if (GlobalClass.BuildUbomi || GlobalClass.UsesExtraCaseFields(instCode))
            {
                mContributorPinTitle.Text = Context.GetString(Resource.String.contributor_initial) + ":";
                this.mHospitalInstitutionWrapper.Visibility = ViewStates.Gone;
            }
            else
            {
                this.mHospitalInstitutionWrapper.Visibility = ViewStates.Visible;
            }

            this.mContributorPin1Et = (EditText)root.FindViewById(Resource.Id.contributor_pin_1);
            this.mContributorPin2Et = (EditText)root.FindViewById(Resource.Id.contributor_pin_2);
            this.mContributorPin3Et = (EditText)root.FindViewById(Resource.Id.contributor_pin_3);
            this.mContributorPin4Et = (EditText)root.FindViewById(Resource.Id.contributor_pin_4);

            // The country spinner is backed by the country names from the database;
            // loadContributor later selects the saved country by looking up its position in this
            // adapter.
            string[] countryList = MainActivity.Database.Countries().ToArray();

            this.countryAdapter = new ArrayAdapter<string>(this.Context, Android.Resource.Layout.SimpleSpinnerItem, countryList);
            this.countryAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            this.mContributorCountrySpinner.Adapter = this.countryAdapter;

            this.mContributorRegisterBtn = (Button)root.FindViewById(Resource.Id.register_contributor);

            this.mContributorDeleteBtn = (Button)root.FindViewById(Resource.Id.button_delete_contributor);

            layout = root.FindViewById<LinearLayout>(Resource.Id.layout_register);


            // Each pin box holds one character; when a box reaches length 1, focus jumps to the
            // next box, so the four boxes act like one four-digit field.
            this.mContributorPin1Et.TextChanged += (sender, e) => {
                if (this.mContributorPin1Et.Text.Length == 1)
                {
                    this.mContributorPin2Et.RequestFocus();
                }
            };

            this.mContributorPin2Et.TextChanged += (sender, e) => {
                if (this.mContributorPin2Et.Text.Length == 1)
                {
                    this.mContributorPin3Et.RequestFocus();
                }
            };

            this.mContributorPin3Et.TextChanged += (sender, e) => {
                if (this.mContributorPin3Et.Text.Length == 1)
                {
                    this.mContributorPin4Et.RequestFocus();
                }
            };
            // On the last box the focus is cleared and the soft keyboard hidden; the window token
            // is checked because it can be null while the view is not attached.
            this.mContributorPin4Et.TextChanged += (sender, e) => {
                if (this.mContributorPin4Et.Text.Length == 1)
                {
                    this.mContributorPin4Et.ClearFocus();
                    InputMethodManager imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
                    var windowToken = this.mContributorPin4Et.WindowToken;
                    if (windowToken != null)
                    {
                        imm.HideSoftInputFromWindow(windowToken, 0);
                    }
                }
            };

            // Reacts to the trimmed code length: 8 characters is a full code and loads centres, 7
            // only adjusts labels, and any other length hides the centre picker. For example,
            // typing an 8-character code one letter at a time hides the centre layout for lengths
            // 1 to 6, changes labels at 7 and loads centres at 8; deleting back to 7 leaves the
            // centre layout as it was.
            this.mContributorInsitutionEt.TextChanged += (sender, e) => {
                if (this.mContributorInsitutionEt.Text.Trim().Length == 8)
                {
                    //should pull down settings at this point
                    if (GlobalClass.BuildUbomi || GlobalClass.UsesExtraCaseFields(this.mContributorInsitutionEt.Text.ToUpper().Trim()))
                    {
                        // The code is compared trimmed and upper-cased, so lower-case input
                        // matches the same institution.
                        this.mHospitalInstitutionWrapper.Visibility = ViewStates.Gone;

                        //3PMB4T7A

                        if (this.mContributorInsitutionEt.Text.ToUpper().Trim() == "3PMB4T7A")
                        {
                            // For this one code, institution info and its centres are seeded from
                            // the bundled ubomicentres.json asset when the database has no entry
                            // yet, so the centre dropdown works without a server.
                            var insI = MainActivity.Database.InstitutionInfoWithCentres("3PMB4T7A");

                            //we need to add the insti info and the Centers
                            if (insI == null)
                            {
                                insI = new InstitutionInfo();
                                insI.CentreLabelName = "Research Partner";
                                insI.CentresLabelName = "Research Partners";  
                                insI.DefaultCentreUUID = new Guid("953a754a-871e-4d63-96b7-054707c48e53");
                                insI.InstitutionCode = "3PMB4T7A";
                                insI.InstitutionUUID = new Guid("0ef78013-1e2b-4f96-ba21-65c7e3a8ccaa");
                                insI.UsesCentres = true;
                                MainActivity.Database.SaveInstitutionInfo(insI);

                                // The asset holds centres for several institutions; only those
                                // whose InstitutionUUID matches the GUID just saved are stored.
                                using (StreamReader reader = new StreamReader(Activity.Assets.Open("ubomicentres.json")))
                                {
                                    string data = reader.ReadToEnd();

                                    var onlineCentres = JsonConvert.DeserializeObject<List<Centre>>(data);


                                    foreach (Centre c in onlineCentres.Where(x => x.InstitutionUUID == new Guid("0ef78013-1e2b-4f96-ba21-65c7e3a8ccaa")))
                                    {
                                        // Centres for this code are stored as inactive, so
                                        // setupCentresDropdown lists them only if one is the
                                        // contributor's current centre.
                                        c.Active = false;
                                        MainActivity.Database.SaveCentre(c);
                                    }
                                }


                            }


                        }


                        if (this.mContributorInsitutionEt.Text.ToUpper().Trim() == "ABCD4321")
                        {
                            // Same seeding as above for a second code, except that its centres
                            // keep the Active value from the asset.
                            var insI = MainActivity.Database.InstitutionInfoWithCentres("ABCD4321");

                            //we need to add the insti info and the Centers
                            if (insI == null)
                            {
                                insI = new InstitutionInfo();
                                insI.CentreLabelName = "Research Fake";
                                insI.CentresLabelName = "Research Fakers";
                                insI.DefaultCentreUUID = new Guid("953a754a-871e-4d63-96b7-054707c48e53");
                                insI.InstitutionCode = "ABCD4321";
                                insI.InstitutionUUID = new Guid("ccc22660-fc47-4989-857b-2c1eb217c8ad");
                                insI.UsesCentres = true;
                                MainActivity.Database.SaveInstitutionInfo(insI);

                                using (StreamReader reader = new StreamReader(Activity.Assets.Open("ubomicentres.json")))
                                {
                                    string data = reader.ReadToEnd();

                                    var onlineCentres = JsonConvert.DeserializeObject<List<Centre>>(data);


                                    foreach (Centre c in onlineCentres.Where(x=> x.InstitutionUUID == new Guid("ccc22660-fc47-4989-857b-2c1eb217c8ad")))
                                    {
                                        MainActivity.Database.SaveCentre(c);
                                    }
                                }


                            }


                        }


                    }
                    else
                    {
                        this.mHospitalInstitutionWrapper.Visibility = ViewStates.Visible;
                    }


                    // A new full code permits one fresh online centre refresh in checkCentres.
                    firstTimeCheckingCentres = true;
                    this.checkCentres(MainActivity.Database, this.mContributorInsitutionEt.Text.ToUpper().Trim());
                }
                else if (this.mContributorInsitutionEt.Text.Trim().Length == 7)
                {
                    //should pull down settings at this point
                    if (GlobalClass.BuildUbomi || GlobalClass.UsesExtraCaseFields(this.mContributorInsitutionEt.Text.ToUpper().Trim()))
                    {
                        
                        mContributorPinTitle.Text = "Self-select PIN:";
                        this.mHospitalInstitutionWrapper.Visibility = ViewStates.Gone;
                    }
                    else 
                    { 
                        this.mHospitalInstitutionWrapper.Visibility = ViewStates.Visible;
                    }
                }
                else
                {
                    // Resetting to row 0 selects the blank entry that setupCentresDropdown puts
                    // first, so no centre stays chosen for a partial code.
                    this.mCentreLayout.Visibility = ViewStates.Gone;
                    this.mCentreSpinner.SetSelection(0);
                }
            };


            // Deletion asks for confirmation first; on Yes, all local cases of this contributor
            // are deleted before the contributor itself.
            this.mContributorDeleteBtn.Click += (sender, e) => {
                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                alert.SetTitle(Resources.GetString(Resource.String.delete_label));
                alert.SetMessage(Resources.GetString(Resource.String.delete_registration_label));
                alert.SetPositiveButton(Resources.GetString(Resource.String.yes_label), (senderAlert, args) => {
                    
                    foreach (Cases thisCase in MainActivity.Database.GetCases(this.contributor.LocalContributorUUID))
                    {
                        MainActivity.Database.DeleteCaseAndAllSubData(thisCase);
                    }

                    MainActivity.Database.DeleteContributor(this.contributor);
                    // The global current contributor is replaced with a blank one so other screens
                    // no longer use the deleted profile.
                    GlobalClass.CurrentContributor = new Contributor();
                    // Looks the deleted contributor up again by its local UUID; if nothing is
                    // found, loadContributor creates a blank contributor and resets the form.
                    this.contributor = MainActivity.Database.GetContributorByUUID(this.contributor.LocalContributorUUID);
                    this.loadContributor();
                });
                alert.SetNegativeButton(Resources.GetString(Resource.String.cancel_label), (senderAlert, args) => {
                    //do nothing
                });
                Dialog dialog = alert.Create();
                dialog.Show();
            };

            // Registration needs agreement to the current terms version; a stored TermsAgreedId
            // lower than GlobalClass.CurrentTermsId shows the terms dialog first.
            this.mContributorRegisterBtn.Click += async (sender, e) => {

                if (contributor.TermsAgreedId < GlobalClass.CurrentTermsId)
                {
                    AndroidX.AppCompat.App.AlertDialog.Builder alert1 = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);                    
                    alert1.SetTitle(Resources.GetString(Resource.String.terms_title));
                    alert1.SetMessage(Resources.GetString(Resource.String.terms_agree) + "\n" + Resources.GetString(Resource.String.terms));
                    alert1.SetNeutralButton(Resources.GetString(Resource.String.cancel_label), (senderAlert, args) => {
                        this.mContributorRegisterBtn.Enabled = true;
                    });
                    alert1.SetPositiveButton(Resources.GetString(Resource.String.yes_label), (senderAlert, args) => {
                        // Agreement is stored on the contributor object here and saved to the
                        // database with the rest of the profile in registerContributor.
                        contributor.TermsAgreedId = GlobalClass.CurrentTermsId;
                        this.checkInternetRegister();
                    });
                    Dialog dialog1 = alert1.Create();
                    dialog1.Show();

                } else
                {
                    await this.checkInternetRegister();
                }


            };


            // Copies the chosen row from the parallel lists; the empty catch ignores positions
            // that fall outside the lists, such as when the spinner fires while the lists are
            // being rebuilt.
            this.mCentreSpinner.ItemSelected += (semder, ev) => {
                try
                {
                    int pos = this.mCentreSpinner.SelectedItemPosition;
                    currentSelectedCentreName = centreNames[pos];
                    currentSelectedCentreGuid = centreGuid[pos];
                }
                catch
                {
                    //nothing
                }
            };




            this.loadContributor();



            return root;
        }


        /// <summary>
        /// Shows the centre dropdown when the locally stored institution uses centres, then at most
        /// once per lookup asks the server for newer centres, but only while the contributor has no
        /// centre yet. The server callback, setupCentersCallback, calls this method again; since
        /// firstTimeCheckingCentres is then false, that second call only redraws the dropdown from
        /// the updated local data.
        /// </summary>
        public async void checkCentres(  SharedDB database, string instCodeToSearch)
        {   

            var ins = database.InstitutionInfoWithCentres(instCodeToSearch);
            if (ins != null && ins.UsesCentres)
            {

                this.setupCentresDropdown(ins.Centres);

                // The institution decides the label shown above the centre spinner.
                this.mCentreTitle.Text = ins.CentreLabelName;
                this.mCentreLayout.Visibility = ViewStates.Visible;
            }

            if (contributor.ContributorCentreGuid == Guid.Empty && firstTimeCheckingCentres)
            {
                firstTimeCheckingCentres = false;


                var centreM = new CentreManager(GlobalClass.BaseWebApiURLDomain(instCodeToSearch), GlobalClass.AppUUID);
                centreM.GetOnlineCentresDelegateCallback = setupCentersCallback;
               await centreM.CheckUpdateCentres(MainActivity.Database, ins, instCodeToSearch);
            }

        }


        /// <summary>
        /// Called by CentreManager with the downloaded centres; the list is not used because
        /// checkCentres reloads centres from the database instead.
        /// </summary>
        void setupCentersCallback(List<Centre> ignoreThis)
        {
            this.checkCentres(MainActivity.Database, this.mContributorInsitutionEt.Text.ToUpper().Trim());
        }

        /// <summary>
        /// Builds the centre spinner from the given list: a blank first row, then all active
        /// centres plus the contributor's own centre even if inactive, then selects the
        /// contributor's centre. For example, [A active, B inactive, C inactive and the
        /// contributor's] becomes ["", A, C] with C selected.
        /// </summary>
        private void setupCentresDropdown(List<Centre> centres)
        {

            if (centres != null)
            {
                // The blank row at index 0 carries the empty GUID, so it doubles as the "no
                // centre" choice; a null list stays empty and gets no blank row.
                centres.Insert(0, new Centre { CentreName = "", CentreUUID = Guid.Empty });
            }
            else
            {
                centres = new List<Centre>();
            }

            // Removing at i and stepping i back keeps the loop from skipping the element that
            // moves into position i.
            for (int i = 0;i< centres.Count;i++) { 
                if (centres[i].Active == false && centres[i].CentreUUID != contributor.ContributorCentreGuid && centres[i].CentreUUID != Guid.Empty)
                {
                    centres.RemoveAt(i);
                    i--;
                }
            }

            centreNames.Clear();
            centreGuid.Clear();
            for (var i = 0; i < centres.Count; i++)
            {
                centreNames.Add(centres[i].CentreName);
                centreGuid.Add(centres[i].CentreUUID);
            }

            var adapterCenter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, centreNames); 
            adapterCenter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            this.mCentreSpinner.Adapter = adapterCenter;

            // Defaults to row 0; a contributor with no centre has the empty GUID, which matches
            // the blank row, so the blank entry is selected.
            int selectedCentrePos = 0;
            for (var i = 0; i < centreGuid.Count; i++)
            {
                if (centreGuid[i] == contributor.ContributorCentreGuid)
                {
                    selectedCentrePos = i;
                    break;
                }
            }
            // Only a non-empty list can be selected into; with a null input the spinner stays
            // empty and the current selection fields keep their old values.
            if (centres.Count > 0)
            {
                this.mCentreSpinner.SetSelection(selectedCentrePos);
                currentSelectedCentreName = centreNames[selectedCentrePos];
                currentSelectedCentreGuid = centreGuid[selectedCentrePos];
            }
        }



        private void BtnStart_Click(object sender, EventArgs e)
        {
            this.StartUpdate();
        }
        CancellationTokenSource cts;
        bool reveresed = false;
        /// <summary>
        /// Cancels any animation already running before starting a new one, so only one
        /// UpdaterAsync loop moves the bar at a time.
        /// </summary>
        public void StartUpdate()
        {
            if (cts != null)
                cts.Cancel();

            cts = new CancellationTokenSource();
            // The returned task is not awaited; the loop runs alongside registration until
            // StopUpdate cancels the token.
            UpdaterAsync(cts.Token);

        }

        /// <summary>
        /// Cancels the animation loop and drops the token source so a later StartUpdate starts
        /// fresh.
        /// </summary>
        public void StopUpdate()
        {
            if (cts != null)
                cts.Cancel();
            cts = null;
        }

        /// <summary>
        /// Moves the progress bar every 100 ms, fast (5 per step) up to 300 and slow (1 per step)
        /// above it, bouncing between the ends. From 0 it takes 60 steps to pass 300, then 694
        /// single steps from 305 to 999, where the direction flips; on the way down it steps by 1
        /// to 300, then by 5 until it drops below 1 and turns upward again.
        /// </summary>
        public async Task UpdaterAsync(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                int add = 3;
                if (progressStatus > 300)
                {
                    add = 1;
                }
                else
                {
                    add = 5;
                }

                if (reveresed)
                {
                    progressStatus -= add;
                }
                else
                {

                    progressStatus += add;
                }

                if ((progressStatus >= 999) && !(reveresed == true))
                {
                    reveresed = true;
                }
                else if (progressStatus < 1 && (reveresed == true))
                {
                    reveresed = false;
                }
                circularbar.Progress = progressStatus;

                // Passing the token to Task.Delay ends the wait as soon as StopUpdate cancels,
                // instead of after the full 100 ms.
                await Task.Delay(100, ct);

            }

        }

        /// <summary>
        /// From API level 23 on, Android grants these permissions at run time, so they are checked
        /// one by one first; on older versions they were granted at install time and registration
        /// starts directly.
        /// </summary>
        private async Task checkInternetRegister()
        {
            if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
            {
                positionIndexToCheck = new List<int>();
                positionIndexToCheck.Add(0);
                positionIndexToCheck.Add(1);

                await GetCurrentPermissionCompatAsync(0);

            }
            else
            {
                await this.registerContributor();
            }

        }

        /// <summary>
        /// Checks one permission: if granted, records it and moves on to the next needed index;
        /// otherwise it shows a rationale Snackbar or asks the system directly, using the index as
        /// the request code, and does not go on to registration itself.
        /// </summary>
        async Task GetCurrentPermissionCompatAsync(int index)
        {

            if (ContextCompat.CheckSelfPermission(Activity, PermissionsLocation[index]) == Permission.Granted)
            {
                permissionStates[index] = true;
                await DoCurrentFunctionAsync(index);
            }
            else if (AndroidX.Core.App.ActivityCompat.ShouldShowRequestPermissionRationale(Activity, PermissionsLocation[index]))
            {
                // The indefinite Snackbar stays until the user taps OK, which then requests all
                // permissions in the array.
                Snackbar.Make(layout, permissionDeniedText[index], Snackbar.LengthIndefinite).SetAction("OK", (view) => {
                    this.RequestPermissions(this.PermissionsLocation, index);
                }).Show();
            }
            else
            {
                RequestPermissions(PermissionsLocation, index);
            }
        }


        /// <summary>
        /// Registers once every index in positionIndexToCheck is recorded as granted; otherwise it
        /// checks the first needed index above the one just handled. For example, after index 0 is
        /// granted with index 1 not yet recorded, it checks index 1, and if that is granted both
        /// flags are true and registration runs.
        /// </summary>
        private async Task DoCurrentFunctionAsync(int index)
        {

            bool allSuccess = true;
            for (int i = 0; i < positionIndexToCheck.Count; i++)
            {
                if (!permissionStates[positionIndexToCheck[i]])
                {
                    allSuccess = false;
                    break;
                }
            }

            if (allSuccess)
            {
                this.registerContributor();
            }
            else
            {
                for (var i = 0; i < positionIndexToCheck.Count; i++)
                {
                    if (positionIndexToCheck[i] > index)
                    {
                        await GetCurrentPermissionCompatAsync(positionIndexToCheck[i]); //double check to make sure permission is still set
                        break;
                    }
                }
            }
        }



        /// <summary>
        /// Copies the form into the contributor, validates it, saves it locally, then registers or
        /// updates it online and reports the outcome in a dialog. Validation counts six passed
        /// checks (institution code, name, country, pin, email, centre); each check adds at most
        /// one to trueCount, so only a count of 6 means everything passed.
        /// </summary>
        private async Task registerContributor() 
        { 
            // The button stays disabled while registering so repeated taps cannot start a second
            // run; every dialog path and the end of the method turn it back on.
            this.mContributorRegisterBtn.Enabled = false;

            this.contributor.InstitutionCode = this.mContributorInsitutionEt.Text.ToUpper().Trim();
            this.contributor.ContributorName = this.mContributorNameEt.Text.Trim();
            this.contributor.ContributorHospital = this.mContributorHospitalEt.Text.Trim();
            this.contributor.ContributorProfession = this.mContributorProffessionEt.Text.Trim();
            this.contributor.ContributorEmail = this.mContributorEmailEt.Text.Trim();
            // Assumes the country spinner has a selected item; an empty country list would make
            // SelectedItem null.
            this.contributor.ContributorCountry = this.mContributorCountrySpinner.SelectedItem.ToString().Trim();

            if (!GlobalClass.BuildUbomi)
            {
                GlobalClass.UsesExtraCaseFields(this.contributor.InstitutionCode);
            }


            bool isSuccess = false;
            string errMessageHeader = Resources.GetString(Resource.String.register_label);
            string errorMessage = "";
            Int32 trueCount = 0;

            bool isCodeValid = false;

            // Messages from every failed check are joined with newlines, so the user sees all
            // problems in one dialog.
            if (this.contributor.InstitutionCode == "")
            {
                errorMessage = errorMessage + Resources.GetString(Resource.String.error_register_institution) + "\n";
            }
            else
            {
                if (MainActivity.Database.IsValidCode(this.contributor.InstitutionCode))
                {
                    isCodeValid = true;
                    trueCount++;
                }
                else
                {
                    errorMessage = errorMessage + Resources.GetString(Resource.String.error_register_valid_institution) + "\n";
                }
            }

            if (this.contributor.ContributorName == "")
            {
                errorMessage = errorMessage + Resources.GetString(Resource.String.error_register_name) + "\n";
            }
            else if (MainActivity.Database.DoesContributorNameAlreadyExist(this.contributor.ContributorName, this.initialname))
            {
                errorMessage = errorMessage + Resources.GetString(Resource.String.error_register_exists) + "\n";
            }
            else
            {
                trueCount++;
            }

            if (this.contributor.ContributorCountry == "")
            {
                errorMessage = errorMessage + Resources.GetString(Resource.String.country_hint) + "\n"; 
            }
            else
            {
                trueCount++;
            }

            string pin = "";
            // All four boxes must hold text; each box is then parsed as a number and appended, so
            // the pin has 4 characters only when every box holds one digit. For example, "1", "2",
            // "a", "4" gives "124", which fails with the numeric pin message.
            if (this.mContributorPin1Et.Text == "" || this.mContributorPin2Et.Text == "" || this.mContributorPin3Et.Text == "" || this.mContributorPin4Et.Text == "")
            {
                errorMessage = errorMessage + Resources.GetString(Resource.String.error_incomplete_pin) + "\n";
            }
            else
            {
                int iTemp1;
                if (Int32.TryParse(this.mContributorPin1Et.Text, out iTemp1))
                {
                    pin = pin + iTemp1.ToString();
                }

                int iTemp2;
                if (Int32.TryParse(this.mContributorPin2Et.Text, out iTemp2))
                {
                    pin = pin + iTemp2.ToString();
                }

                int iTemp3;
                if (Int32.TryParse(this.mContributorPin3Et.Text, out iTemp3))
                {
                    pin = pin + iTemp3.ToString();
                }

                int iTemp4;
                if (Int32.TryParse(this.mContributorPin4Et.Text, out iTemp4))
                {
                    pin = pin + iTemp4.ToString();
                }

                if (pin.Length == 4)
                {
                    trueCount++;
                    contributor.ContributorPin = pin;
                }
                else
                {
                    errorMessage = errorMessage + Resources.GetString(Resource.String.error_numeric_pin) + "\n";
                }
            }

            if (this.mContributorEmailEt.Text == "")
            {
                errorMessage = errorMessage + Resources.GetString(Resource.String.error_register_email) + "\n";
            }
            else if (Regex.Match(this.mContributorEmailEt.Text, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$").Success)
            {
                trueCount++;
            }
            else
            {
                errorMessage = errorMessage + Resources.GetString(Resource.String.error_register_valid_email) + "\n";
            }

            // The centre check applies only while the centre picker is shown; when it is hidden
            // the check counts as passed.
            if (this.mCentreLayout.Visibility == ViewStates.Visible)
            {
                // Reads the spinner position directly instead of trusting the ItemSelected
                // handler, so the values are current even if the handler did not fire.
                int pos = this.mCentreSpinner.SelectedItemPosition;
                currentSelectedCentreName = centreNames[pos];
                currentSelectedCentreGuid = centreGuid[pos];

                if (this.mCentreSpinner.SelectedItem.ToString() == "")
                {
                    errorMessage = errorMessage + this.mCentreTitle.Text + " Missing \n";
                }
                else if (this.contributor.ContributorCentreGuid == Guid.Empty)
                {
                   var instIfo =  MainActivity.Database.InstitutionInfoWithCentres(this.mContributorInsitutionEt.Text.ToUpper().Trim());

                    if (instIfo != null && instIfo.Centres != null)
                    {
                        
                        var findCentre = instIfo.Centres.Find(x => x.CentreUUID == this.currentSelectedCentreGuid );
                        if (findCentre != null && findCentre.CentreUUID != Guid.Empty)
                        {
                            this.contributor.ContributorCentreGuid = findCentre.CentreUUID;
                            trueCount++;
                        }
                    }
                }
                else
                {
                    trueCount++;
                }

            }
            else
            {
                trueCount++;
            }

            bool networkAvailable = false;
            bool localSaved = false;
            bool isValid = false;

            // A count of 6 is reached only when every check passed, including the institution code
            // check that sets isCodeValid.
            if (trueCount == 6)
            {
                if (isCodeValid)
                {
                    isValid = true;

                    // A local GUID is assigned once, on first save, and kept through later
                    // updates.
                    if(contributor.LocalContributorGUID == Guid.Empty)
                    {
                        contributor.LocalContributorGUID = Guid.NewGuid();
                    }

                    //ValidCodes
                    var validCode = MainActivity.Database.ValidCode(this.contributor.InstitutionCode);
                    // Photos default to off and are switched on only when the institution's stored
                    // code allows them.
                    contributor.AllowPhotos = false;
                    if (validCode != null)
                    {
                        contributor.AllowPhotos = validCode.AllowPhotos;
                    }

                    // Recording is allowed for any non-empty institution code other than the basic
                    // app code.
                    contributor.AllowRecording = (contributor.InstitutionCode.ToUpper() != GlobalClass.BasicAppInsitutionCode && contributor.InstitutionCode.ToUpper().Trim() != "");




                    this.mProgressLayout.Visibility = ViewStates.Visible;

                    // The profile is saved locally before any network call, so a failed or missing
                    // connection still leaves the details stored; an Id above zero marks a
                    // successful save.
                    Contributor cont = MainActivity.Database.SaveContributor(this.contributor);
                    if (cont.Id > 0)
                    {
                        localSaved = true;
                        contributor = cont;
                        GlobalClass.CurrentContributor = this.contributor;
                        this.loadContributor();
                    }

                    // The progress animation runs only around the online part; StopUpdate after
                    // this block ends it on every path.
                    this.StartUpdate();


                    
                    // Without a connection, networkAvailable stays false and the final dialogs
                    // report a local-only save that needs syncing later.
                    if (this.DoIHaveInternet())
                    {

                        networkAvailable = true;
                        //since we have internet we need to Register online too.
                        try
                        {
                            var baseURL = GlobalClass.BaseWebApiURLDomain(contributor.InstitutionCode);

                            var uri = new Uri(baseURL);
                            using var httpClient = new HttpClient(new Xamarin.Android.Net.AndroidClientHandler());
                            httpClient.BaseAddress = uri;

                            bool update = false;
                            // A contributor needs registering again when its stored token P is
                            // empty or equals the upper-cased string form of the empty GUID.
                            bool needsReRegistering = needsRegisteringOnline(contributor.OnlineContributorUUID, contributor.UserAppTokenP);

                            // The update endpoint is used only when both tokens exist, parse as
                            // non-empty GUIDs and no re-registration is needed; otherwise the full
                            // register endpoint is used. A token that is not a GUID makes the Guid
                            // constructor throw, which the catch below turns into an error
                            // message.
                            if (!string.IsNullOrEmpty(contributor.UserAppTokenU) && !string.IsNullOrEmpty(contributor.UserAppTokenP) && new Guid(contributor.UserAppTokenU) != Guid.Empty && new Guid(contributor.UserAppTokenP) != Guid.Empty && !needsReRegistering)
                            {
                                update = true;
                            }

                            string finalUrl = GlobalClass.PREApiString(contributor.InstitutionCode) + "/api/Register";

                            
                            Double appVersion = 0;
                            // The app version is parsed with en-US culture so a dot is always read
                            // as the decimal separator whatever the device locale.
                            if (Double.TryParse(MainActivity.Database.GetAppInfo().AppVersion, NumberStyles.Any, new CultureInfo("en-US"), out appVersion))
                            {
                                contributor.AppVersion = appVersion;
                            }
                                
                            // The contributor is serialized after the version is set, so the
                            // posted JSON carries it.
                            string serializedJsonContributor = JsonConvert.SerializeObject(contributor);

                            if (update)
                            {
                                finalUrl = GlobalClass.PREApiString(contributor.InstitutionCode) + "/api/RegistrationUpdate";
                            }

                            var request = new HttpRequestMessage(HttpMethod.Post, finalUrl);
                            request.Content = new StringContent(serializedJsonContributor, Encoding.UTF8, "application/json");

                            if (update)
                            {
                                errMessageHeader = Resources.GetString(Resource.String.update_label);
                                // Updates authenticate with both stored tokens plus the app UUID,
                                // joined by colons and Base64-encoded after the GBDDC prefix.
                                httpClient.DefaultRequestHeaders.Add("Authentication", "GBDDC " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(string.Format("{0}:{1}:{2}", contributor.UserAppTokenU, contributor.UserAppTokenP, GlobalClass.AppUUID))));
                            }
                            else
                            {
                                // New registrations have no tokens yet, so they authenticate with
                                // the typed institution code and the app UUID under the GBDDCR
                                // prefix.
                                httpClient.DefaultRequestHeaders.Add("Authentication", "GBDDCR " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(string.Format("{0}:{1}", this.mContributorInsitutionEt.Text, GlobalClass.AppUUID))));
                            }



                            HttpResponseMessage resp = await httpClient.SendAsync(request);

                            // A 401 on an update means the stored tokens were rejected, and the
                            // user is told to register again; a 401 on a new registration leaves
                            // the message unchanged.
                            if (resp.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                            {
                                if (update)
                                {
                                    errorMessage = "Tokens expired, please re register";
                                }
                            }
                            else if (resp.StatusCode == System.Net.HttpStatusCode.OK)
                            {
                                // A 200 response is read as a flat string dictionary; every key is
                                // optional and checked before use.
                                Dictionary<string,string> registrationResponse = JsonConvert.DeserializeObject<Dictionary<string,string>>(await resp.Content.ReadAsStringAsync());

                                if (registrationResponse != null)
                                {
                                    if (registrationResponse.ContainsKey("ErrorMessage") && registrationResponse["ErrorMessage"] != null)
                                    {
                                        errorMessage = registrationResponse["ErrorMessage"];
                                    }

                                    if (registrationResponse.ContainsKey("IsSuccess") && registrationResponse["IsSuccess"] != null)
                                    {
                                        // Success requires the exact lowercase text "true"; any
                                        // other value, or a missing key, counts as failure.
                                        isSuccess = registrationResponse["IsSuccess"] == "true";
                                    }

                                    if (isSuccess)
                                    {
                                        Guid outputU = Guid.Empty;
                                        if (registrationResponse.ContainsKey("ContributorUserAppU")  && registrationResponse["ContributorUserAppU"] != null)
                                        {
                                            // Returned tokens replace the stored ones only when
                                            // they parse to a non-empty GUID, so an empty value in
                                            // the response keeps the old token.
                                            outputU = new Guid(registrationResponse["ContributorUserAppU"]);
                                            if(outputU != Guid.Empty)
                                            {
                                                contributor.UserAppTokenU = outputU.ToString();
                                            }
                                        }

                                        Guid outputP = Guid.Empty;
                                        if (registrationResponse.ContainsKey("ContributorUserAppP") && registrationResponse["ContributorUserAppP"] != null)
                                        {
                                            outputP = new Guid(registrationResponse["ContributorUserAppP"]);
                                            if (outputP != Guid.Empty)
                                            {
                                                contributor.UserAppTokenP = outputP.ToString();
                                            }
                                        }

                                        Guid outputC = Guid.Empty;
                                        if (registrationResponse.ContainsKey("OnlineContributorUUID") && registrationResponse["OnlineContributorUUID"] != null)
                                        {
                                            outputC = new Guid(registrationResponse["OnlineContributorUUID"]);
                                            contributor.OnlineContributorUUID = outputC.ToString();
                                        }

                                        Guid outputI = Guid.Empty;
                                        if (registrationResponse.ContainsKey("InstitutionUUID") && registrationResponse["InstitutionUUID"] != null)
                                        {
                                            outputI = new Guid(registrationResponse["InstitutionUUID"]);
                                            contributor.InstitutionUUID = outputI.ToString();
                                        }
                                        

                                        //contributor.ContributorCentreGuid - this in theory should not have changed  online

                                        Contributor contSaved = MainActivity.Database.SaveContributor(this.contributor);
                                        //update in case the return Id etc. have changed

                                        if (contSaved.Id > 0)
                                        {
                                            // After a re-registration the server issues a new
                                            // online contributor ID, so every locally saved case
                                            // of this contributor is re-linked to it and saved.
                                            if (needsReRegistering)
                                            {
                                                List<Cases> savedCases = MainActivity.Database.GetCases(contributor.LocalContributorUUID);
                                                if (savedCases != null && savedCases.Count > 0)
                                                {
                                                    foreach (Cases savedCase in savedCases)
                                                    {
                                                        savedCase.OnlineContributorGuid = contSaved.OnlineContributorGUID;
                                                        savedCase.OnlineContributorUUID = contSaved.OnlineContributorGUID.ToString();
                                                        MainActivity.Database.SaveCase(savedCase);
                                                    }
                                                }
                                            }

                                            contributor = contSaved;
                                            GlobalClass.CurrentContributor = this.contributor;
                                            this.loadContributor();
                                        }
                                        
                                    }
                                
                                }
                                else
                                {
                                    errorMessage = errorMessage + "\nResponse NULL";
                                }
                                // After a 200 response, app usage for the current contributor is
                                // sent to the institution's server, whether or not registration
                                // succeeded.
                                if (GlobalClass.CurrentContributor != null)
                                {
                                    var tracker = new AppAnalyticsTracking(GlobalClass.BaseWebApiURLDomain(GlobalClass.CurrentContributor.InstitutionCode), GlobalClass.AppUUID);
                                    tracker.AppUsageTrackingMultipleUpdate(MainActivity.Database, GlobalClass.CurrentContributor, true);
                                }

                            }

                            // A 400 carries an error body whose Message replaces any earlier
                            // message; the user is also told when the details were at least saved
                            // locally.
                            if (resp.StatusCode == System.Net.HttpStatusCode.BadRequest)
                            {
                                errMessageHeader = "Online Registration Failed";
                                string contentResponse = await resp.Content.ReadAsStringAsync();
                                ApiErrorMessage r = JsonConvert.DeserializeObject<ApiErrorMessage>(contentResponse);

                                errorMessage = r.Message;

                                if(localSaved)
                                {
                                    errorMessage += ". Your registration details will be saved locally for now";
                                }

                            }
                            else if (resp.StatusCode != System.Net.HttpStatusCode.OK)
                            {
                                // Other non-OK statuses show a no-internet dialog, but only for a
                                // new registration whose contributor has no database Id.
                                if (!update && contributor.Id == 0)
                                {
                                    AndroidX.AppCompat.App.AlertDialog.Builder alertd = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                                    alertd.SetTitle(Resources.GetString(Resource.String.no_internet_label));
                                    alertd.SetMessage(Resources.GetString(Resource.String.no_internet_reset_link_text));
                                    alertd.SetPositiveButton(Resources.GetString(Resource.String.ok_label), (senderAlert, args) => {
                                        //do nothing
                                    });
                                    AndroidX.AppCompat.App.AlertDialog dialogd = alertd.Create();
                                    // This and the other result dialogs cannot be dismissed by
                                    // back or outside taps, so the user must press OK.
                                    dialogd.SetCancelable(false);
                                    dialogd.SetCanceledOnTouchOutside(false);

                                        dialogd.Show();

                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            //nothing
                            errorMessage = errorMessage + "App Exception: " + ex.Message;
                        }
                    }
                }
            }

            // Reached on every path, including failed validation, so the animation always stops
            // and the progress overlay is always hidden.
            this.StopUpdate();
            this.mProgressLayout.Visibility = ViewStates.Gone;

            // The error dialog appears when validation failed, or when the server was reached but
            // did not report success. For example, a valid form sent online that gets a 400 shows
            // the server message, and its OK button also closes the screen because the local save
            // succeeded.
            if ((!isSuccess && networkAvailable) || !isValid)
            {
                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                alert.SetTitle(errMessageHeader);
                alert.SetMessage(errorMessage);
                alert.SetPositiveButton(Resources.GetString(Resource.String.ok_label), (senderAlert, args) => {
                    this.mContributorRegisterBtn.Enabled = true;
                    if (localSaved)
                    {
                        this.Activity.OnBackPressed();
                    }
                    //nothing do close dlg
                });
                AndroidX.AppCompat.App.AlertDialog dialog = alert.Create();
                dialog.SetCancelable(false);
                dialog.SetCanceledOnTouchOutside(false);

                    dialog.Show();

            }
            else
            {
                // With no error to show, success is reported only if the local save worked; when
                // offline, a second dialog says a sync is still needed. For example, a valid form
                // with no connection shows both the success dialog and the sync dialog.
                if (localSaved)
                { 

                    AndroidX.AppCompat.App.AlertDialog.Builder alert1 = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                    alert1.SetTitle(Resources.GetString(Resource.String.update_successful_label));
                    alert1.SetMessage(Resources.GetString(Resource.String.update_successful_text));
                    alert1.SetPositiveButton(Resources.GetString(Resource.String.ok_label), (senderAlert, args) => {
                        this.Activity.OnBackPressed();
                        //nothing do close dlg
                    });
                    AndroidX.AppCompat.App.AlertDialog dialog1 = alert1.Create();
                    dialog1.SetCancelable(false);
                    dialog1.SetCanceledOnTouchOutside(false);

                        dialog1.Show();

                    if (!networkAvailable)
                    {
                        AndroidX.AppCompat.App.AlertDialog.Builder alert2 = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                        alert2.SetTitle(Resources.GetString(Resource.String.no_internet_label));
                        alert2.SetMessage(Resources.GetString(Resource.String.sync_required_text));
                        alert2.SetPositiveButton(Resources.GetString(Resource.String.ok_label), (senderAlert, args) => {
                            //nothing do close dlg
                        });
                        AndroidX.AppCompat.App.AlertDialog dialog2 = alert2.Create();
                        dialog2.SetCancelable(false);
                        dialog2.SetCanceledOnTouchOutside(false);

                            dialog2.Show();
                    }
                }
            }

            this.mContributorRegisterBtn.Enabled = true;
        }


        /// <summary>
        /// Sets the button label and delete button from the contributor's saved state, then copies
        /// its values into the form and redraws the centre picker. Setting the field texts fires
        /// the handlers from OnCreateView, so the pin boxes move focus and an 8-character
        /// institution code loads centres in the institution handler as well as in the checkCentres
        /// call at the end.
        /// </summary>
        private void loadContributor()
        {
            this.mContributorDeleteBtn.Visibility = ViewStates.Gone;

            // With no stored contributor a blank one is created with Id 0, which means unsaved and
            // makes the button read Register.
            if (contributor == null)
            {
                contributor = new Contributor();
                contributor.Id = 0;
                this.mContributorRegisterBtn.Text = Resources.GetString(Resource.String.register_label);
            }

            // Only a saved contributor with a local UUID can be deleted; its button reads Update
            // when valid tokens exist and no re-registration is needed, and Re-register otherwise.
            if (contributor.Id > 0 && !string.IsNullOrEmpty(contributor.LocalContributorUUID))
            {
                this.mContributorDeleteBtn.Visibility = ViewStates.Visible;

                // Both tokens must be GUID strings here, since the Guid constructor throws on
                // other text.
                if(new Guid(this.contributor.UserAppTokenU) != Guid.Empty && new Guid(this.contributor.UserAppTokenP) != Guid.Empty)
                {

                    //so we are a registered guy already - but our local values differ from the REMOTe ones - we need to re register  :(
                    if (needsRegisteringOnline(this.contributor.OnlineContributorUUID, this.contributor.UserAppTokenP))
                    {
                        this.mContributorRegisterBtn.Text = Resources.GetString(Resource.String.re_register_label);
                    }
                    else
                    {
                        this.mContributorRegisterBtn.Text = Resources.GetString(Resource.String.update_label);
                    }

                }
                else
                {
                    this.mContributorRegisterBtn.Text = Resources.GetString(Resource.String.re_register_label);
                }

            }
            else if (contributor.Id > 0)
            {

                if(string.IsNullOrEmpty(contributor.OnlineContributorUUID) || string.IsNullOrEmpty(contributor.UserAppTokenU))
                {
                    this.mContributorRegisterBtn.Text = Resources.GetString(Resource.String.re_register_label);

                }
            }

            this.mContributorInsitutionEt.Text = contributor.InstitutionCode;
            this.mContributorNameEt.Text = contributor.ContributorName;
            // Recorded after loading so the duplicate-name check in registerContributor skips the
            // contributor's own name.
            this.initialname = this.contributor.ContributorName;
            this.mContributorHospitalEt.Text = contributor.ContributorHospital;
            this.mContributorProffessionEt.Text = contributor.ContributorProfession;
            this.mContributorEmailEt.Text = contributor.ContributorEmail;
            int pos = 0;
            // Selects the saved country by its position in the country adapter.
            pos = this.countryAdapter.GetPosition(contributor.ContributorCountry);
            this.mContributorCountrySpinner.SetSelection(pos);

            if (!GlobalClass.BuildUbomi)
            {
                GlobalClass.UsesExtraCaseFields(contributor.InstitutionCode);
            }

            // The stored pin is split back into the four boxes only when it is exactly four
            // characters long; otherwise the boxes stay empty.
            char[] pinChar = contributor.ContributorPin.ToCharArray();

            this.mContributorPin1Et.Text = "";
            this.mContributorPin2Et.Text = "";
            this.mContributorPin3Et.Text = "";
            this.mContributorPin4Et.Text = "";

            if (pinChar.Length == 4)
            {
                this.mContributorPin1Et.Text = pinChar[0].ToString();
                this.mContributorPin2Et.Text = pinChar[1].ToString();
                this.mContributorPin3Et.Text = pinChar[2].ToString();
                this.mContributorPin4Et.Text = pinChar[3].ToString();
            }

            // Once a contributor has an institution code, the code field is locked so the profile
            // cannot move to another institution.
            if (contributor.InstitutionCode != "")
            {
                this.mContributorInsitutionEt.Enabled = false;
            }

            initialCentreGUID = contributor.ContributorCentreGuid;

            // A contributor that already has a centre cannot change it; the spinner still shows
            // the centre but is disabled.
            if (initialCentreGUID != Guid.Empty)
            {
                this.mCentreSpinner.Enabled = false;
            }
            

            // The centre picker is hidden and its lists cleared so that checkCentres shows it
            // again only if the institution uses centres.
            this.mCentreLayout.Visibility = ViewStates.Gone;

            centreNames.Clear();
            centreGuid.Clear();

            checkCentres(MainActivity.Database, this.mContributorInsitutionEt.Text.ToUpper().Trim());
        }


        /// <summary>
        /// When the connectivity plugin is not supported, a connection is assumed and the online
        /// attempt goes ahead; any network failure is then caught in registerContributor.
        /// </summary>
        public bool DoIHaveInternet()
        {

            if (!Plugin.Connectivity.CrossConnectivity.IsSupported)
                return true;

            return Plugin.Connectivity.CrossConnectivity.Current.IsConnected;
        }


        /// <summary>
        /// Pause and stop both report the app as not in the foreground, while start and resume
        /// report it as in the foreground.
        /// </summary>
        public override void OnPause()
        {
            GlobalClass.ResumedOrPaused(false);
            base.OnPause();
        }


        public override void OnStop()
        {
            GlobalClass.ResumedOrPaused(false);
            base.OnStop();
        }

        public override void OnStart()
        {
            base.OnStart();
            GlobalClass.ResumedOrPaused(true); 
        }


        public override void OnResume()
        {
            base.OnResume();
            GlobalClass.ResumedOrPaused(true); 
        }

        /// <summary>
        /// Returns true when a contributor is loaded and the given token P is empty or equals the
        /// upper-cased string form of the empty GUID; with no contributor loaded it returns false.
        /// For example, a token of null or "" gives true, while any other GUID string gives false.
        /// </summary>
        public bool needsRegisteringOnline(string onlineContUUID, string userAppTokenP)
        {
            bool returnVal = false;
            if (contributor != null)
            {
                if (string.IsNullOrEmpty(userAppTokenP))
                {
                    returnVal = true;
                }

                if (!string.IsNullOrEmpty(userAppTokenP))
                {
                    if (userAppTokenP.Equals(Guid.Empty.ToString().ToUpper()))
                    {
                        returnVal = true;
                    }
                }
            }

            return returnVal;
        }

        string loadedContributorUUID = "";
        string loadedContributorP = "";
        bool loadedContributorNeedsRegisteringOnline = false;


    }
}
