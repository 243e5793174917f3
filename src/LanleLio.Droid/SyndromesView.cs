/*
 * Shows a grid of syndrome images and opens the matching detail screen in the activity's content
 * frame when one is tapped. Each image's click handler builds a PathwayImage with fixed codes and
 * passes it to goToIcdDetail. When GlobalClass reports a valid contributor, goToIcdDetail
 * navigates at once through goToNextStage. Otherwise it first shows a ModalPinFragment that
 * carries the image and has goToNextStage as its callback. A login button uses the same dialog
 * with shouldSyndromeImagesBeVisible as its callback, and that method switches between the image
 * layout and a login prompt. The lifecycle overrides keep the tab, title, image visibility and
 * editing banner in step with global state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace LanleLio.Droid
{
    public class SyndromesView : Fragment
    {
        /// <summary>
        /// One image per syndrome tile; OnCreateView gives each one a click handler that opens its
        /// detail screen.
        /// </summary>
        ImageView mDownSyndromeImageView;
        ImageView mPatauSyndromeImageView;
        ImageView mEdwardsSyndromeImageView;
        ImageView mSkeletalSyndromeImageView;
        ImageView mCongentialZikaSyndromeImageView;
        ImageView mCongenitalRubellaSyndromeImageView;
        ImageView mSyndromeOtherImageView;
        ImageView mFetalAlcoholImageView;
        ImageView mConjoinedTwinsImageView;
        ImageView mAcephalusAcardiaImageView;
        ImageView mOtherMaternalSyndromesImageView;
        ImageView mCongenitalSkinAnomialiesImageView;
        ImageView mAlbinismImageView;
        ImageView mCytomegalovirusImageView;
        ImageView mSyphalisImageView;
        ImageView mToxoPlasmosisImageView;

        /// <summary>
        /// Two alternative panels: the images for a valid contributor and the login prompt
        /// otherwise. shouldSyndromeImagesBeVisible keeps exactly one of them visible.
        /// </summary>
        LinearLayout mSyndromeImagesLayout;
        LinearLayout mLoginToSeeSyndromesLayout;
        Button mLoginToSeeSyndromesBtn;


        /// <summary>
        /// Banner that showHideEditingMessage shows while an observation log's ICD code is being
        /// edited.
        /// </summary>
        LinearLayout mEditingMessageWrapper;
        TextView     mEditingMessage;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public static SyndromesView NewInstance()
        {
            return new SyndromesView { Arguments = new Bundle() };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view is inflated with attachToRoot set to false because the fragment manager
            // attaches the returned view to the container itself.
            View view = inflater.Inflate(Resource.Layout.syndromesfragmentlayout, container, false);

            // Gets references to all the page image views
            mDownSyndromeImageView = (ImageView) view.FindViewById(Resource.Id.downSyndromeImageView);
            mPatauSyndromeImageView = (ImageView) view.FindViewById(Resource.Id.patauSyndromeImageView);
            mEdwardsSyndromeImageView = (ImageView) view.FindViewById(Resource.Id.edwardsSyndromeImageView);
            mSkeletalSyndromeImageView = (ImageView) view.FindViewById(Resource.Id.skeletalSyndromeImageView);
            mCongentialZikaSyndromeImageView = (ImageView) view.FindViewById(Resource.Id.congenitalZikaSyndromeImageView);
            mCongenitalRubellaSyndromeImageView = (ImageView)view.FindViewById(Resource.Id.congenitalRubellaSyndromeImageView); 
            mSyndromeOtherImageView = (ImageView)view.FindViewById(Resource.Id.syndromeOtherImageView);
            mFetalAlcoholImageView = (ImageView)view.FindViewById(Resource.Id.fetalAlcoholImageView);
            mConjoinedTwinsImageView = (ImageView)view.FindViewById(Resource.Id.conjoinedTwinsImageView);
            mAcephalusAcardiaImageView = (ImageView)view.FindViewById(Resource.Id.acephalusAcardiaImageView);
            mOtherMaternalSyndromesImageView = (ImageView)view.FindViewById(Resource.Id.otherMaternalSyndromesImageView); 
            mAlbinismImageView = (ImageView)view.FindViewById(Resource.Id.albinismImageView);
            mCytomegalovirusImageView = (ImageView)view.FindViewById(Resource.Id.cytomegalovirusImageView);
            mSyphalisImageView = (ImageView)view.FindViewById(Resource.Id.syphalisImageView);
            mToxoPlasmosisImageView = (ImageView)view.FindViewById(Resource.Id.toxoPlasmosisImageView);

            mSyndromeImagesLayout = (LinearLayout)view.FindViewById(Resource.Id.syndromeImagesLayout);
            mLoginToSeeSyndromesLayout = (LinearLayout)view.FindViewById(Resource.Id.loginToSeeSyndromesLayout);
            mLoginToSeeSyndromesBtn = (Button)view.FindViewById(Resource.Id.loginToSeeSyndromesBtn);
            mCongenitalSkinAnomialiesImageView = (ImageView)view.FindViewById(Resource.Id.congenitalSkinAnomalies);

            mEditingMessageWrapper = view.FindViewById<LinearLayout>(Resource.Id.editing_message_wrapper);
            mEditingMessage        = view.FindViewById<TextView>(Resource.Id.editing_message);

            // Event raised by register button user clicks
            mLoginToSeeSyndromesBtn.Click += delegate
            {
                // Makes code to pop up pin dialog
                FragmentTransaction ft = FragmentManager.BeginTransaction();

                // Any earlier dialog with the "dialog" tag is removed in the same transaction that
                // shows the new one, so repeated taps leave only one pin dialog on screen.
                Fragment prev = FragmentManager.FindFragmentByTag("dialog");
                if (prev != null)
                {
                    ft.Remove(prev);
                }

                // Create and show the dialog.
                ModalPinFragment enterPinDialog = ModalPinFragment.NewInstance();
                // The payload is the bool true, which matches what shouldSyndromeImagesBeVisible
                // casts its argument to; that method is set as the callback on the next line.
                enterPinDialog.PassedInObject = true;
                enterPinDialog.goToNextStageCallback = shouldSyndromeImagesBeVisible;
                enterPinDialog.Show(ft, "dialog");

            };


            // Every tile handler follows the same pattern. A new PathwayImage carries the IdCode
            // used to choose the detail screen, the ICD code and an anatomy id, and goToIcdDetail
            // then decides whether the pin dialog must come first.
            mDownSyndromeImageView.Click += delegate {
                var pimage         = new PathwayImage();
                pimage.IdCode      = "ID90";
                pimage.ICDCode     = "Q90";
                pimage.AnatomyId   = 20;
                goToIcdDetail(pimage);
            };

            mPatauSyndromeImageView.Click += delegate {
                var pimage         = new PathwayImage();
                pimage.IdCode      = "ID91.7";
                pimage.ICDCode     = "Q91.7";
                pimage.AnatomyId   = 22;
                goToIcdDetail(pimage);
            };

            mSkeletalSyndromeImageView.Click += delegate {
                var pimage         = new PathwayImage();
                pimage.IdCode      = "ID77";
                pimage.ICDCode     = "Q77";
                pimage.AnatomyId   = 8;
                goToIcdDetail(pimage);
            };

            mEdwardsSyndromeImageView.Click += delegate {
                var pimage         = new PathwayImage();
                pimage.IdCode      = "ID91.3";
                pimage.ICDCode     = "Q91.3";
                pimage.AnatomyId   = 21;
                goToIcdDetail(pimage);
            };

            mCongentialZikaSyndromeImageView.Click += delegate {
                var pimage         = new PathwayImage();
                // goToNextStage checks for this exact IdCode and opens the Zika detail fragment
                // instead of the generic ICD detail view.
                pimage.IdCode      = "IDZikaSyndrome";
                pimage.ICDCode     = "P35.4";
                pimage.AnatomyId   = 23;
                goToIcdDetail(pimage);
            };
            mCongenitalRubellaSyndromeImageView.Click += delegate {
                var pimage = new PathwayImage();
                pimage.IdCode = "IDP35.0";
                pimage.ICDCode = "P35.0";
                pimage.AnatomyId = 25;
                goToIcdDetail(pimage);
            };
            mSyndromeOtherImageView.Click += delegate {
                var pimage = new PathwayImage();
                // For this tile, IdCode and ICDCode hold the same label rather than a code.
                pimage.IdCode = "SyndromeOther";
                pimage.ICDCode = "SyndromeOther";
                pimage.AnatomyId = 30;
                goToIcdDetail(pimage);
            };

            mFetalAlcoholImageView.Click += delegate {
                var pimage = new PathwayImage();
                pimage.IdCode = "ID86.0";
                pimage.ICDCode = "Q86.0";
                pimage.AnatomyId = 26;
                goToIcdDetail(pimage);
            };

            mConjoinedTwinsImageView.Click += delegate {
                var pimage = new PathwayImage();
                pimage.IdCode = "ID89.4";
                pimage.ICDCode = "Q89.4";
                pimage.AnatomyId = 27;
                goToIcdDetail(pimage);
            };

            mAcephalusAcardiaImageView.Click += delegate {
                var pimage = new PathwayImage();
                pimage.IdCode = "ID023a_ID248a";
                // This tile combines two codes in one string, and its IdCode joins them with an
                // underscore.
                pimage.ICDCode = "P023 Q248";
                pimage.AnatomyId = 28;
                goToIcdDetail(pimage);
            };

            mOtherMaternalSyndromesImageView.Click += delegate {
                var pimage = new PathwayImage();
                pimage.IdCode = "IDP35.8-P37.8";
                pimage.ICDCode = "P35.8-P37.8";
                // Tiles without an anatomy id of their own use BodyPart.Other, cast to its integer
                // value.
                pimage.AnatomyId = (int)BodyPart.Other;
                goToIcdDetail(pimage);
            };

            mCongenitalSkinAnomialiesImageView.Click += delegate {
                var pimage = new PathwayImage();
                pimage.IdCode = "ID81-82";
                pimage.ICDCode = "Q81-Q82";
                pimage.AnatomyId = 31;
                goToIcdDetail(pimage);
            };

            mAlbinismImageView.Click += delegate {
                var pimage = new PathwayImage();
                pimage.IdCode = "ID70.30";
                pimage.ICDCode = "Q70.30";
                pimage.AnatomyId = 32;
                goToIcdDetail(pimage);
            };

            mCytomegalovirusImageView.Click += delegate {
                var pimage = new PathwayImage();
                pimage.IdCode = "IDP35.1";
                pimage.ICDCode = "P35.1";
                pimage.AnatomyId = (int)BodyPart.Other;
                goToIcdDetail(pimage);
            };

            mSyphalisImageView.Click += delegate {
                var pimage = new PathwayImage();
                pimage.IdCode = "IDA50.9";
                pimage.ICDCode = "A50.9";
                pimage.AnatomyId = (int)BodyPart.Other;
                goToIcdDetail(pimage);
            };

            mToxoPlasmosisImageView.Click += delegate {
                var pimage = new PathwayImage();
                pimage.IdCode = "IDP37.1";
                pimage.ICDCode = "P37.1";
                pimage.AnatomyId = (int)BodyPart.Other;
                goToIcdDetail(pimage);
            };

            // Sets the initial panel visibility from the current contributor state before the view
            // is returned.
            shouldSyndromeImagesBeVisible(GlobalClass.IsCurrentContributorValid);



            return view;
        }


        /// <summary>
        /// Takes object rather than bool so it can be assigned as the pin dialog's callback.
        /// Because of the cast, the argument must be a boxed bool, as it is at every direct call
        /// here.
        /// </summary>
        void shouldSyndromeImagesBeVisible(object showImages)
        {
            

            if ((bool)showImages)
            {
                // Shows the main content 
                mSyndromeImagesLayout.Visibility = ViewStates.Visible;
                mLoginToSeeSyndromesLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                // Hides the main content 
                mSyndromeImagesLayout.Visibility = ViewStates.Gone;
                mLoginToSeeSyndromesLayout.Visibility = ViewStates.Visible;
            }

        }

        /// <summary>
        /// Method called when user wants to move to the next page
        /// </summary>
        /// <param name="pimage"></param>
        void goToIcdDetail(PathwayImage pimage)
        {
            // A valid contributor skips the dialog and goes straight to the detail screen.
            if (GlobalClass.IsCurrentContributorValid)
            {
                goToNextStage(pimage);
            }
            else
            {
                // Makes code to pop up pin dialog
                FragmentTransaction ft = FragmentManager.BeginTransaction();

                Fragment prev = FragmentManager.FindFragmentByTag("dialog");
                if (prev != null)
                {
                    ft.Remove(prev);
                }

                // Create and show the dialog.
                ModalPinFragment enterPinDialog = ModalPinFragment.NewInstance();
                // The tapped image goes with the dialog as its payload, and goToNextStage is the
                // callback, so the same navigation code runs whether or not a PIN is asked for.
                enterPinDialog.PassedInObject = pimage;
                enterPinDialog.goToNextStageCallback = goToNextStage;
                enterPinDialog.Show(ft, "dialog");

            }
        }

        /// <summary>
        /// Method called after pin has been checked out
        /// </summary>
        /// <param name="obj">The Path image</param>
        void goToNextStage(object obj)
        {
            // The argument must be a PathwayImage; the cast throws for anything else.
            PathwayImage pimage = (PathwayImage)obj;
            // Validity is checked again because this method is also reached through the dialog
            // callback. If the contributor is still not valid, the user sees only the register
            // alert and stays on this page.
            if (GlobalClass.IsCurrentContributorValid)
            {
                /**
                 * Zika syndrome does not technically have an ICD code but we would like the app 
                 * to proceed to the zika syndrome detail view
                 */
                Fragment icdDetailFragment;
                if (pimage.IdCode == "IDZikaSyndrome")
                {
                    icdDetailFragment = ZikaDetailFragment.newInstance(0);

                    // The new fragment replaces whatever the content frame holds and is stored on
                    // the hosting MainTabActivity as syndromeInstance. It is added to the back
                    // stack so that Back returns to the syndrome grid.
                    FragmentTransaction transaction = FragmentManager.BeginTransaction();
                    transaction.Replace(Resource.Id.content_frame, icdDetailFragment);
                    ((MainTabActivity)Activity).syndromeInstance = icdDetailFragment;
                    transaction.AddToBackStack(null);
                    transaction.Commit();
                }
                else
                {
                    // Uses the same transaction steps as the Zika branch, but with the detail view
                    // for the image's IdCode.
                    icdDetailFragment = ICDDetailView.newInstance(pimage.IdCode, 0);

                    FragmentTransaction transaction = FragmentManager.BeginTransaction();
                    transaction.Replace(Resource.Id.content_frame, icdDetailFragment);
                    ((MainTabActivity)Activity).syndromeInstance = icdDetailFragment;
                    transaction.AddToBackStack(null);
                    transaction.Commit();
                }

                
            }
            else
            {
                // User is not registered, show alert dialog
                AlertDialog.Builder alert = new AlertDialog.Builder(Activity);
                alert.SetTitle("Please Register");
                alert.SetMessage("To proceed further into the app you please need to register from the main menu");
                // The Ok button only closes the alert.
                alert.SetPositiveButton("Ok", (senderAlert, args) =>
                {
                });

                Dialog dialog = alert.Create();
                dialog.Show();
            }
        }

        public override void OnResume()
        {
            // Change the tab that is currently selected
            ((MainTabActivity)Activity).currentTabResourceId = Resource.Id.syndromesTab1;

            // Change title on the top menu bar
            Activity.Title = "Syndrome";

            // Reported as resumed here and in OnStart, and as paused in OnPause and OnStop, always
            // under the same name.
            GlobalClass.ResumedOrPaused(true, "SyndromeView");

            // Checked again on every resume, so a contributor who was validated elsewhere sees the
            // images on returning to this tab.
            shouldSyndromeImagesBeVisible(GlobalClass.IsCurrentContributorValid);

            base.OnResume();
        }


        public override void OnPause()
        {
            GlobalClass.ResumedOrPaused(false, "SyndromeView");

            base.OnPause();
        }

        public override void OnStop()
        {
            GlobalClass.ResumedOrPaused(false, "SyndromeView");

            base.OnStop();
        }

        public override void OnStart()
        {
            base.OnStart();

            // Refreshed on every start because the editing state is global and can change while
            // this fragment is stopped.
            showHideEditingMessage();
            GlobalClass.ResumedOrPaused(true, "SyndromeView");
        }

        void showHideEditingMessage()
        {
            var show = false;

            if (GlobalClass.EditingObservationLog != null && GlobalClass.EditingObservationLog.EditingIcdCode)
                show = true;

            // Invisible rather than Gone keeps the banner's space in the layout, so the content
            // below does not shift when it appears.
            mEditingMessageWrapper.Visibility = show ? ViewStates.Visible : ViewStates.Invisible;
        }
    }
}
