/*
 * Shows a modal dialog where the user picks a contributor from a spinner filled from the database,
 * with a leading new-contributor entry, then types a PIN across four text boxes. Picking the
 * leading entry hides the PIN boxes, and pressing Go with it, or pressing the register button,
 * closes the dialog and opens RegisterLoginActivity with a blank GlobalClass.CurrentContributor. A
 * matching PIN makes that contributor current, starts a new case if the contributor differs from
 * the last one used, saves a higher authentication count, sends usage tracking, then closes and
 * calls goToNextStageCallback with PassedInObject. A wrong PIN shows an alert and leaves the
 * dialog open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Newtonsoft.Json;
using static Android.App.ActionBar;
using static Android.Graphics.Color;
using AndroidX.Fragment.App;

namespace LanleLio.Droid
{
    /**
     * 
     * ModalPinFragment
     * 
     * Used for subfragments that need strict validation of user actions,
     * and needs to display errors.
     * 
     **/
    public class ModalPinFragment : AndroidX.Fragment.App.DialogFragment
    {
        /// <summary>
        /// Called with PassedInObject only after a correct PIN; if it is null the dialog just
        /// closes.
        /// </summary>
        public GoToNextStageDelegate goToNextStageCallback; // initiated code on last stage.
        private View mModalView;
        EditText mPin1;
        EditText mPin2;
        EditText mPin3;
        EditText mPin4;
        Button mGoBtn;
        Button mCancelBtn;
        Button mRegisterNewUserBtn;
        LinearLayout mModalPinWrapperLayout;
        Spinner mContributorSpinner;

        /// <summary>
        /// Parallel lists: index i in contributorNames and contributorLocalGuid describe the same
        /// spinner row, and index 0 is the new-contributor option paired with Guid.Empty. With two
        /// stored contributors, both lists hold three entries.
        /// </summary>
        List<string> contributorNames = new List<string>();
        List<Guid> contributorLocalGuid = new List<Guid>();
        /// <summary>
        /// Cached from the spinner selection; the Go handler reads the spinner again instead of
        /// relying on the ItemSelected handler.
        /// </summary>
        string currentSelectedContrbitorName = "";
        Guid currentSelectedContributorGuid = new Guid();

        /// <summary>
        /// Handed unchanged to goToNextStageCallback.
        /// </summary>
        public object PassedInObject;
        public static ModalPinFragment NewInstance()
        {
            // An empty Bundle keeps Arguments non-null.
            return new ModalPinFragment { Arguments = new Bundle() };
        }

        /// <summary>
        /// Joins the four boxes, so "1", "2", "3", "4" gives "1234"; it reads the views, so it only
        /// works after OnCreateView.
        /// </summary>
        public string PinString
        {
            get
            {
                return mPin1.Text + mPin2.Text + mPin3.Text + mPin4.Text;
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            mModalView = inflater.Inflate(Resource.Layout.fragment_modal_pin, container, false);

            // Cleared because OnCreateView can run again on the same instance, which would
            // otherwise add duplicate rows.
            contributorNames.Clear();
            contributorLocalGuid.Clear();

            List<Contributor> cList = MainActivity.Database.GetContributors();

            // The sentinel row comes first, so the spinner's default position 0 is the register
            // option.
            contributorNames.Add(Resources.GetString(Resource.String.newContributorOption));
            contributorLocalGuid.Add(Guid.Empty);

            for (int i = 0; i < cList.Count; i++)
            {
                contributorNames.Add(cList[i].ContributorName);
                contributorLocalGuid.Add(cList[i].LocalContributorGUID);
            }

            mGoBtn = (Button)mModalView.FindViewById(Resource.Id.registerBtn);
            mCancelBtn = (Button)mModalView.FindViewById(Resource.Id.cancelBtn);
            mRegisterNewUserBtn = (Button)mModalView.FindViewById(Resource.Id.registerNewContributorBtn);

            mPin1 = (EditText)mModalView.FindViewById(Resource.Id.pin1Input);
            mPin2 = (EditText)mModalView.FindViewById(Resource.Id.pin2Input);
            mPin3 = (EditText)mModalView.FindViewById(Resource.Id.pin3Input);
            mPin4 = (EditText)mModalView.FindViewById(Resource.Id.pin4Input);
            mModalPinWrapperLayout = (LinearLayout)mModalView.FindViewById(Resource.Id.pinWrapperLayout);

            mContributorSpinner = mModalView.FindViewById<Spinner>(Resource.Id.contributorSpinner);
            // Runs on each selection. The sentinel row hides the PIN boxes; a real contributor
            // shows them, focuses the first box and asks for the soft keyboard.
            mContributorSpinner.ItemSelected += (semder, ev) =>
            {
                var shouldBeVisible = true;
                // If an index lookup throws, shouldBeVisible stays true and the PIN boxes are
                // shown.
                try
                {
                    int selectedIDX = mContributorSpinner.SelectedItemPosition;

                    currentSelectedContrbitorName = contributorNames[mContributorSpinner.SelectedItemPosition];
                    currentSelectedContributorGuid = contributorLocalGuid[mContributorSpinner.SelectedItemPosition];

                    if (currentSelectedContributorGuid == Guid.Empty)
                    {
                        shouldBeVisible = false;
                    }
                }
                catch (Exception ex)
                {

                }

                if (shouldBeVisible)
                {
                    mModalPinWrapperLayout.Visibility = ViewStates.Visible;

                    mPin1.RequestFocus();
                    InputMethodManager im = (InputMethodManager)this.Activity.GetSystemService(Context.InputMethodService);
                    InputMethodManager imm = (InputMethodManager)this.Activity.GetSystemService(Context.InputMethodService);
                    imm.ShowSoftInput(mPin1, ShowFlags.Implicit);
                }
                else
                {
                    // Invisible keeps the layout's space in the dialog, unlike Gone.
                    mModalPinWrapperLayout.Visibility = ViewStates.Invisible;
                    return;
                }
            };


            var contributorNameAdapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, contributorNames);
            contributorNameAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            mContributorSpinner.Adapter = contributorNameAdapter;

            // Reset so an earlier selection does not carry over; the ItemSelected handler sets
            // them again.
            currentSelectedContrbitorName = "";
            currentSelectedContributorGuid = Guid.Empty;

            // When GlobalClass reports the current contributor as not valid, it is replaced with a
            // blank Contributor.
            if (!GlobalClass.IsCurrentContributorValid)
            {
                GlobalClass.CurrentContributor = new Contributor();
            }

            // The boxes start empty each time the view is created.
            mPin1.Text = "";
            mPin2.Text = "";
            mPin3.Text = "";
            mPin4.Text = "";

            // Auto-advance: once a box holds one character, focus moves to the next box. Deleting
            // a character does not move focus back.
            mPin1.TextChanged += delegate
            {
                if (mPin1.Text.Length == 1)
                {
                    mPin2.RequestFocus();
                }
            };
            mPin2.TextChanged += delegate
            {
                if (mPin2.Text.Length == 1)
                {
                    mPin3.RequestFocus();
                }
            };
            mPin3.TextChanged += delegate
            {
                if (mPin3.Text.Length == 1)
                {
                    mPin4.RequestFocus();
                }
            };
            // After the fourth box is filled, focus is cleared and the keyboard is hidden.
            mPin4.TextChanged += delegate
            {
                if (mPin4.Text.Length == 1)
                {
                    mPin4.ClearFocus();
                    InputMethodManager im = (InputMethodManager)this.Activity.GetSystemService(Context.InputMethodService);
                    // The window token is null when the view is not attached, and hiding the
                    // keyboard is skipped in that case.
                    IBinder ibinder = mPin4.WindowToken;
                    if (ibinder != null)
                    {
                        im.HideSoftInputFromWindow(ibinder, 0);
                    }
                }
            };

            // Closes first, then starts registration, passing the blank contributor's
            // LocalContributorUUID under RegisterFragment.LOCALCONTRIBUTORUUID.
            mRegisterNewUserBtn.Click += delegate
            {
                Dismiss();
                GlobalClass.CurrentContributor = new Contributor();
                var registerIntent = new Intent(Activity, typeof(RegisterLoginActivity));
                registerIntent.PutExtra(RegisterFragment.LOCALCONTRIBUTORUUID, GlobalClass.CurrentContributor.LocalContributorUUID);
                StartActivity(registerIntent);
            };

            mGoBtn.Visibility = ViewStates.Visible;

            mGoBtn.Click += delegate
            {

                try
                {
                    // Reads the selection at click time, so it matches the spinner even if
                    // ItemSelected has not fired.
                    int selectedIDX = mContributorSpinner.SelectedItemPosition;

                    currentSelectedContrbitorName = contributorNames[mContributorSpinner.SelectedItemPosition];
                    currentSelectedContributorGuid = contributorLocalGuid[mContributorSpinner.SelectedItemPosition];
                }
                catch (Exception ex)
                {

                }

                // if no contributors are set up ask to register user
                if (currentSelectedContributorGuid == Guid.Empty && currentSelectedContrbitorName == Resources.GetString(Resource.String.newContributorOption))
                {
                    Dismiss();
                    GlobalClass.CurrentContributor = new Contributor();
                    var registerIntent = new Intent(Activity, typeof(RegisterLoginActivity));
                    registerIntent.PutExtra(RegisterFragment.LOCALCONTRIBUTORUUID, GlobalClass.CurrentContributor.LocalContributorUUID);
                    StartActivity(registerIntent);

                    return;
                }
                
                // Looked up by the GUID's string form; a null result or an empty GUID leaves the
                // dialog open with no message.
                Contributor contributor = MainActivity.Database.GetContributorByUUID(currentSelectedContributorGuid.ToString());

                if (contributor != null && contributor.LocalContributorGUID != Guid.Empty)
                {
                    // Exact string match against the joined boxes, so boxes holding 1, 2, 3, 4
                    // match a stored PIN of "1234".
                    if (contributor.ContributorPin == mPin1.Text + mPin2.Text + mPin3.Text + mPin4.Text)
                    {

                        GlobalClass.CurrentContributor = contributor;

                        // A contributor other than the last one used gets a fresh case with
                        // InitialCaseRecording set.
                        if (GlobalClass.CurrentContributor.LocalContributorGUID != GlobalClass.LastUsedLocalContributorGuid)
                        {
                            GlobalClass.CurrentCase = new Cases();
                            GlobalClass.CurrentCase.InitialCaseRecording = true;

                        }

                        // this is how we determine if the logged in user has changed.
                        GlobalClass.LastUsedLocalContributorGuid = contributor.LocalContributorGUID;

                        // The incremented count is saved before tracking is sent, so tracking sees
                        // the stored value.
                        contributor.AuthenticationCount++;
                        MainActivity.Database.SaveContributor(contributor);

                        // The API domain comes from the contributor's InstitutionCode.
                        AppAnalyticsTracking appAnalyticsTracking = new AppAnalyticsTracking(GlobalClass.BaseWebApiURLDomain(contributor.InstitutionCode), GlobalClass.AppUUID);
                        appAnalyticsTracking.AppUsageTrackingMultipleUpdate(MainActivity.Database, contributor, false);


                        goToNextStage();
                    }
                    else
                    {
                        // Wrong PIN: the alert's OK button only closes the alert, and the PIN
                        // boxes keep their text.
                        AlertDialog.Builder alert = new AlertDialog.Builder(Activity);
                        alert.SetTitle(Resources.GetString(Resource.String.modalWrongPIN));
                        alert.SetPositiveButton(Resources.GetString(Resource.String.btnUsernameOk), (senderAlert2, args2) =>
                        {
                            return;
                        });
                        Dialog dialog = alert.Create();
                        dialog.Show();
                    }
                }
            };

            // Cancel closes the dialog without calling the callback.
            mCancelBtn.Click += delegate {
                this.Dismiss();
            };

            return mModalView;
        }
        /// <summary>
        /// Closes the dialog before calling the callback, and a null callback means the dialog only
        /// closes.
        /// </summary>
        private void goToNextStage()
        {
            Dismiss();
            if (goToNextStageCallback != null)
            {
                goToNextStageCallback(PassedInObject);
            }
        }
    }
}
