/*
 * Hosts one observation record of a case. The screen shows and edits the case's fields and the
 * observation's note, saves both to the local database, and attaches photos and videos to the
 * observation. The observation and case arrive as JSON, from the argument bundle or the saved
 * state, and are kept in `observation` and `currentCase`; `GlobalClass` carries the observation
 * being edited and the current case between screens. `OnCreateView` binds the widgets, fills them
 * from `currentCase` and wires the handlers. Register calls `saveCaseAndObservation`, then
 * `saveCaseThenObservationWithContributor`, then `saveObservation`. Media rows are keyed by
 * `ObservationLogUUID` and redrawn by `loadScrollingImages`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Graphics;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using ZXing.Mobile;
using Android.Net;
using Android.Text;
using System.IO;
using System.Threading.Tasks;
using Android.Webkit;
using Android.Media;

using AndroidX.Core.Content;
using AndroidX.Core.App;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;

using Android.Provider;
using Google.Android.Material.Snackbar;
using Newtonsoft.Json;

using View = Android.Views.View;
using Orientation = Android.Content.Res.Orientation;
using System.Globalization;
using ImageViews.Photo;
using Xamarin.Essentials;

namespace LanleLio.Droid
{
    /// <summary>
    /// The fragment is its own touch listener so that the three collapsible section headers, and
    /// their arrows, can call `OnTouch` and open or close their panels.
    /// </summary>
    public class ObservationDetailFragment : AndroidX.Fragment.App.Fragment, Android.Views.View.IOnTouchListener
    {

        /// <summary>
        /// Starts as an empty log so its fields can be read before the arguments are parsed. It is
        /// replaced in `OnCreate`, `OnCreateView`, after each save and after a delete.
        /// </summary>
        private ObservationLog observation = new ObservationLog();
        /// <summary>
        /// Holds the case being shown. Its child lists (`Referrals`, `CounsellingGivenBy`,
        /// `InvestigationsPrenatals`, `InvestigationsPostnatals`) are edited in place by the
        /// dynamic row builders and written to the database only when the case is saved.
        /// </summary>
        private Cases currentCase = new Cases();
        private int navigationIdToPopBackTo = 0;
        private EditText mMotherReferenceCodeET, mAge, mReference, mNotes, mFacilityOtherET;
        private Button mRegisterBtn, mBarcodeScanBtn, mTakePhoto, mTakeVideo, mDeleteObservationBtn, mReturnToMainMenuBtn, mNewObservationBtn, mChangeIcdCodeBtn;
        private TextView mIcdCode, mRegisterDetailsTitle, mReferenceTitle, mSandboxTitleMessage, mReferenceReadOnly, mSuggestionForTakingPhotoTextview, mNotesTitle;
        private LinearLayout mMotherReferenceCodeWrapper, mLayoutScrollingImages, mCaseDetailsWrapper, mReferenceReadOnlyWrapper, mEthnicityOtherWrapper, mFacilityLayout, mFacilityOtherWrapper;
        private LinearLayout mFennovoWrapperUpper, mFennovoWrapperDetailOfBabyLower, mFennovoWrapperDetailOfBabyLower2, mFennovoWrapperDetailOfBabyLower3;
        private LinearLayout mHistoryOfGeneticConditionDetailsWrapper, mReferredDetailsWrapper, mDischargedDetailsWrapper, mDeceasedDetailsWrapper, mCounsellingDetailsWrapper, mInvestigationsPrenatalDetailsWrapper, mInvestigationsPostnatalDetailsWrapper;
        private LinearLayout mStandardBirthAndTermWrapper;
        private HorizontalScrollView mHsv;
        private View layout;
        private Spinner mFacilitySpinner;
        private EditText mMaternalIdET, mMaternalDOBET;
        private Button mMaternalDOBButton, mPatientDOBButton;
        private Spinner mEthnicitySpinner;
        private EditText mEthnicityOtherET;
        private Spinner mPreviousPregnanciesLiveSpinner, mPreviousPregnanciesMiscarriageSpinner, mPreviousPregnanciesStillBirthSpinner, mPreviousPregnanciesFetalAnomalyTOPSpinner, mPreviousPregnanciesTOPOtherSpinner;
        private Spinner mHistoryOfGeneticConditionSpinner;
        private EditText mHistoryOfGeneticConditionDetailsET;
        private Spinner mCurrentPregnancySpinner;
        private EditText mPatientDOBET;
        private Spinner mOutcomeOfBirthSpinner, mGenderSpinner, mGestationalAgeSpinner, mBirthWeightRangeSpinner;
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
        private Button mAddCounsellingButton, mAddInvestigationsPrenatalButton, mAddInvestigationsPostnatalButton;
        /// <summary>
        /// Each adapter is shared by every row of its dynamic list. It must be created before the
        /// first `loadCounselling`, `loadInvestigationsPrenatal` or `loadInvestigationsPostnatal`
        /// call, because those methods assign it to each row's spinner.
        /// </summary>
        private ArrayAdapter councellingAdapter, investigationsPrenatalAdapter, investigationsPostnatalAdapter;
        private ArrayAdapter<string> facilityAdapter;
        private EditText mInvestigationsPrenatalOtherET, mInvestigationsPostnatalOtherET;
        private Spinner mStandardSexOfBabySpinner;

        /// <summary>
        /// Cache of checklist entries for the observation's `IDCode`. `loadDocumentCheckList`
        /// queries the database only while this list is null or empty, so a non-empty result is
        /// reused for later loads.
        /// </summary>
        private List<DocumentCheckListSimple> dcl = new List<DocumentCheckListSimple>();

        private LinearLayout mEditingMessageWrapper;
        private TextView mEditingMessage;



        MobileBarcodeScanner scanner;
        /// <summary>
        /// Each request code equals the position of its permission in `PermissionsLocation`,
        /// `permissionOkText`, `permissionDeniedText` and `permissionStates`.
        /// `OnRequestPermissionsResult` therefore uses the request code directly as the index into
        /// all four arrays.
        /// </summary>
        const int RequestCameraId = 0;
        const int RequestExternalStorageWrite = 1;
        const int RequestExternalStorageRead = 2;
        const int RequestFlashLight = 3;

        /// <summary>
        /// The order of this array fixes the meaning of indices 0 to 3 everywhere in the permission
        /// chain. The whole array is passed to every `RequestPermissions` call, so `grantResults`
        /// comes back in this same order.
        /// </summary>
        string[] PermissionsLocation = new string[] { Android.Manifest.Permission.Camera, Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.Flashlight };
        string[] permissionOkText = new string[] { "Camera permission Ok", "External storage write ok", "External storage read ok", "Flash Light OK" };
        string[] permissionDeniedText = new string[] { "Camera permission is needed", "External storage write is needed", "External storage read is needed", "Flashlight Needed" };

        private Spinner mBirthTypeSpinner, mTermTypeSpinner;

        /// <summary>
        /// One flag per permission index. A flag is set to true when that permission is found
        /// granted or is granted by the user, and no code here resets it, so a grant is remembered
        /// for the life of the instance.
        /// </summary>
        bool[] permissionStates = new bool[4];
        /// <summary>
        /// Indices into `PermissionsLocation` that the current action needs. The barcode button
        /// fills it with 0 and 3. `DoCurrentFunctionAsync` proceeds only when every listed index is
        /// true in `permissionStates`.
        /// </summary>
        List<int> positionIndexToCheck = new List<int>();

        private Button mReferenceInfoBtn;



        /// <summary>
        /// The one handler now attached to the shared date popup's Select button. Every date button
        /// detaches the previous handler before attaching its own. Without that, one Select press
        /// would write the picked date into every field whose button had been pressed earlier.
        /// </summary>
        private EventHandler selectDelegate;

        /// <summary>
        /// These defaults of 300 are replaced in `OnCreate` by 300 dp converted to pixels. Every
        /// thumbnail and preview `ImageView` uses this size, and so does the bitmap decode.
        /// </summary>
        private int bitmapThumbSizeWidth = 300;
        private int bitmapThumbSizeHeight = 300;

        private RelativeLayout mPreviewView;
        private ImageView mPreviewImageView;
        private Button mClosePreviewButton;

        private RelativeLayout mPhotoPreviewView;
        private Button mClosePhotoPreviewButton;
        private PhotoView mPhotoView;
        private Button mVideoPlayButton;
        private Button mSelectButton;
        private TextView mPreviewDatePopupTitle;
        private DatePicker mPreviewDatePopupDP;

        private LinearLayout mregisterDetailsChildTitleWrapper;
        private TextView mRegisterDetailsChildTitle;
        private ImageView mRegisterDetailsChildArrow;
        private LinearLayout mMaternalDetailsSectionTitleWrapper;
        private TextView mMaternalDetailsSectionTitle;
        private ImageView mMaternalDetailsSectionArrow;
        private LinearLayout mClinicalOutcomeHeaderWrapper;
        private TextView mClinicalOutcomeHeader;
        private ImageView mClinicalOutcomeHeaderArrow;
        private Button mGenstationalAgeInfoBtn, mGenderInfoBtn, mEthnicityInfoBtn, mHistoryOfGeneticConditionInfoBtn, mReferredInfoBtn, mDischargedInfoBtn;
        private Button mCounsellingInfoBtn, mInvestigationsPrenatalInfoBtn, mInvestigationsPostnatalInfoBtn;
        private TextView mInvestigationsPostnatalOtherTitle, mNotesIncludeICDTitle;

        private Button mPhotoDeleteButton;
        private TextView mTakePhotoIncludeConsentMessage;
        private LinearLayout mTakePhotoVideoWrapper;

        private RelativeLayout mDocumentCheckListPopup;
        private LinearLayout mDocumentCheckListContainer;
        private Button mCloseDocumentCheckListBtn;
        private TextView mDocumentCheckListLabel;

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // Keeps this fragment instance across activity re-creation, so its fields and the
            // handlers that close over them survive a configuration change.
            this.RetainInstance = true;
        }

        /// <summary>
        /// Read from the arguments. Only `btnVisibilityLogic` uses it, where it decides whether the
        /// change-ICD button can be shown at all.
        /// </summary>
        private bool fromObservationLog;
        /// <summary>
        /// The contributor signed in when the fragment was created. A new case is stamped with this
        /// contributor's GUIDs in `saveCaseAndObservation`, even if the global contributor changes
        /// later.
        /// </summary>
        private Contributor contributorOnLoad;
        private int permissionInstigator = 0;//1 Camera, 2 ,Scanner 

        /// <summary>
        /// Restores the observation and the case in a fixed order: arguments first, then the
        /// ICD-edit merge, then the saved state. Later sources overwrite earlier ones.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Android.Util.Log.Info(LOGFLOW, "Observation Detail On Create");
            

            var extras = Arguments;

            // Converts 300 dp to pixels for the current screen. At density 2.0 this gives 600
            // pixels for both sides of each thumbnail.
            bitmapThumbSizeWidth = ConvertDpToPixels(300);
            bitmapThumbSizeHeight = ConvertDpToPixels(300);


            if (extras != null)
            {
                Android.Util.Log.Info(LOGFLOW, "Observation Detail On Create estras not null");
                observation = JsonConvert.DeserializeObject<ObservationLog>(extras.GetString(OBSERVATIONDETAIL));
                currentCase = JsonConvert.DeserializeObject<Cases>(extras.GetString(CASEDETAIL));

                // This branch handles a return from the change-ICD button. The global log holds
                // the observation being re-coded, while the arguments carry a freshly chosen
                // observation with Id 0. Copying the Id, UUID, note and case link makes the new
                // code replace the existing record, and `oldCode` keeps the replaced code for the
                // editing banner.
                if (GlobalClass.EditingObservationLog != null)
                    if (GlobalClass.EditingObservationLog.EditingIcdCode && observation.Id == 0)
                    {
                        oldCode = GlobalClass.EditingObservationLog.ICDCode;

                        observation.Id = GlobalClass.EditingObservationLog.Id;
                        observation.ObservationLogUUID = GlobalClass.EditingObservationLog.ObservationLogUUID;
                        observation.ObservationNote = GlobalClass.EditingObservationLog.ObservationNote;
                        observation.CaseReference = GlobalClass.EditingObservationLog.CaseReference;
                        observation.CaseUUID = GlobalClass.EditingObservationLog.CaseUUID;
                        observation.EditingIcdCode = true;
                    }


                // `GetInt` yields 0 when the key is absent, and `GetBoolean` yields the given
                // default of false.
                navigationIdToPopBackTo = extras.GetInt(NAVIGATIONID);
                fromObservationLog = extras.GetBoolean(FROMOBSERVATIONLOG, false);
            }
            // Saved state is read after the arguments, so it wins on re-creation. An empty or
            // missing string is skipped, which keeps whatever the arguments supplied.
            if (savedInstanceState != null)
            {
                string serializedObservation = savedInstanceState.GetString(OBSERVATIONDETAIL);



                if (!string.IsNullOrEmpty(serializedObservation))
                {
                    Android.Util.Log.Info(LOGFLOW, "Observation Detail On Create saved instance state not null");
                    observation = JsonConvert.DeserializeObject<ObservationLog>(serializedObservation);
                    navigationIdToPopBackTo = savedInstanceState.GetInt(NAVIGATIONID);

                }


                string serializedCase = savedInstanceState.GetString(CASEDETAIL);

                if (!string.IsNullOrEmpty(serializedCase))
                {
                    currentCase = JsonConvert.DeserializeObject<Cases>(serializedCase);
                }
            }
            // Xamarin.Essentials needs the current activity registered before `MediaPicker`, used
            // by the photo and video capture below, can work.
            Xamarin.Essentials.Platform.Init(Activity, savedInstanceState);
            contributorOnLoad = GlobalClass.CurrentContributor;
        }


        /// <summary>
        /// Starts the video player activity. It passes the extracted file's path and title as JSON
        /// under the player's extra key.
        /// </summary>
        private void gotoVideo(VideoInfo videoInfo)
        {
            Intent intent = new Intent(this.Activity, typeof(VideoPlayerActivity));
            string jsonText = JsonConvert.SerializeObject(videoInfo);
            intent.PutExtra(VideoPlayerActivity.OBSERVATIONVIDEOMODEL, jsonText);
            this.StartActivity(intent);
        }

        /// <summary>
        /// Builds the fragment with its bundle. The ICD-edit merge is applied here before
        /// serialising, so the bundle already carries the existing Id. `OnCreate`'s identical check
        /// then sees a non-zero Id and skips its merge, unless the editing log's own Id is 0.
        /// </summary>
        public static ObservationDetailFragment NewInstance(ObservationLog observationLog, Cases theCase, int navIdToPopback, bool fromObservationLog)
        {
            Android.Util.Log.Info("flow", "Observation Detail New Instance");
            Bundle args = new Bundle();

            if (GlobalClass.EditingObservationLog != null)
                if (GlobalClass.EditingObservationLog.EditingIcdCode && observationLog.Id == 0)
                {
                    observationLog.Id = GlobalClass.EditingObservationLog.Id;
                    observationLog.ObservationLogUUID = GlobalClass.EditingObservationLog.ObservationLogUUID;
                    observationLog.ObservationNote = GlobalClass.EditingObservationLog.ObservationNote;
                    observationLog.CaseReference = GlobalClass.EditingObservationLog.CaseReference;
                    observationLog.CaseUUID = GlobalClass.EditingObservationLog.CaseUUID;
                    observationLog.EditingIcdCode = true;
                }

            string jsonText = JsonConvert.SerializeObject(observationLog);
            string caseJson = JsonConvert.SerializeObject(theCase);

            args.PutString(OBSERVATIONDETAIL, jsonText);
            args.PutString(CASEDETAIL, caseJson);
            args.PutInt(NAVIGATIONID, navIdToPopback);

            args.PutBoolean(FROMOBSERVATIONLOG, fromObservationLog);

            var fragment = new ObservationDetailFragment { Arguments = args };
            return fragment;
        }

        /// <summary>
        /// Inflates the layout, then binds every widget and wires its handlers. Next it fills the
        /// widgets from `currentCase` and `observation`, and finally applies the visibility rules.
        /// Many handlers close over fields assigned further down, so they depend on this whole
        /// method having run.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_observation_detail_fennovo, container, false);


            // Saved state is read again here, so a re-created view shows the latest data.
            // `NAVIGATIONID` is read even when the two JSON strings are empty, and is 0 if absent.
            if (savedInstanceState != null)
            {
                string serializedObservation = savedInstanceState.GetString(OBSERVATIONDETAIL);
                string serializedCase = savedInstanceState.GetString(CASEDETAIL);


                if (!string.IsNullOrEmpty(serializedObservation))
                {
                    Android.Util.Log.Info(LOGFLOW, "Observation Detail On Create saved instance state not null");
                    observation = JsonConvert.DeserializeObject<ObservationLog>(serializedObservation);

                }

                if (!string.IsNullOrEmpty(serializedCase))
                {
                    currentCase = JsonConvert.DeserializeObject<Cases>(serializedCase);
                }
                navigationIdToPopBackTo = savedInstanceState.GetInt(NAVIGATIONID);
            }

            Android.Util.Log.Info(LOGFLOW, "Observation Detail On Create View");
            mSandboxTitleMessage = (TextView)view.FindViewById(Resource.Id.observation_detail_sandbox_title_message);

            mPreviewView = (RelativeLayout)view.FindViewById(Resource.Id.standardization_details_preview_container);
            mPreviewImageView = (ImageView)view.FindViewById(Resource.Id.standardization_details_image_preview);
            mClosePreviewButton = (Button)view.FindViewById(Resource.Id.standardization_details_preview_closebtn);
            mSelectButton = (Button)view.FindViewById(Resource.Id.standardization_details_preview_select);
            mPreviewDatePopupTitle = view.FindViewById<TextView>(Resource.Id.standardization_details_preview_datetimetitle);
            mPreviewDatePopupDP = view.FindViewById<DatePicker>(Resource.Id.standardization_details_preview_datetimedp);



            // Only hides and resets the date popup. A pending `selectDelegate` stays attached and
            // is replaced the next time a date button is pressed.
            mClosePreviewButton.Click += (object sender, EventArgs e) =>
            {
                closePreview();
            };

            mNotesTitle = view.FindViewById<TextView>(Resource.Id.notes_title);

            mPhotoPreviewView = (RelativeLayout)view.FindViewById(Resource.Id.observation_detail_photo_preview_container);
            mClosePhotoPreviewButton = (Button)view.FindViewById(Resource.Id.observation_detail_photo_preview_closebtn);
            mPhotoView = (PhotoView)view.FindViewById(Resource.Id.observation_detail_photoPreview);
            mPhotoDeleteButton = (Button)view.FindViewById(Resource.Id.observation_detail_photo_preview_delete);

            mVideoPlayButton = (Button)view.FindViewById(Resource.Id.observation_detail_video_preview_play);

            mClosePhotoPreviewButton.Click += (object sender, EventArgs e) =>
            {
                closePhotoPreview();
            };

            mTakeVideo = (Button)view.FindViewById(Resource.Id.fragment_observation_btn_take_video);
            mTakeVideo.Click += MTakeVideo_Click;

            mSuggestionForTakingPhotoTextview = (TextView)view.FindViewById(Resource.Id.fragment_observation_txt_how_to_takephoto);
            mSuggestionForTakingPhotoTextview.PaintFlags = PaintFlags.UnderlineText;

            mTakePhotoVideoWrapper = (LinearLayout)view.FindViewById(Resource.Id.fragment_observation_take_photo_video_wrapper);

            // Opens a local help page about taking photographs. The asset path is built from the
            // language name used for files and the file name.
            mSuggestionForTakingPhotoTextview.Click += (object sender, EventArgs e) =>
            {
                Intent intent = new Intent(Activity, typeof(LocalWebviewActivity));

                string file = "suggestionphotographs.html";

                string localLanguage = "English";
                localLanguage = GlobalClass.LanguageStringNameForFiles;

                string newUri = "file:///android_asset/html/" + localLanguage + "_" + file;

                // Only the Portuguese language has its own copy of this page. Every other
                // language, English included, falls back to the English file; for example
                // "Spanish" resolves to the English page.
                bool useEnglishFile = true;

                if (localLanguage == "Portuguese" && file == "suggestionphotographs.html")
                {
                    useEnglishFile = false;
                }

                if (useEnglishFile == true)
                {
                    newUri = "file:///android_asset/html/English_" + file;
                }

                intent.PutExtra(LocalWebviewActivity.PAGETOOPEN, newUri);
                intent.PutExtra(LocalWebviewActivity.PAGETITLE, Context.GetString(Resource.String.help_advice_photograph_title));
                StartActivity(intent);
            };

            // The button's tag holds the id of the image being previewed; `showPhotoPreview` sets
            // it and resets it to 0 first. A tag of 0, or one that does not parse, means nothing
            // is deleted.
            mPhotoDeleteButton.Click += (object sender, EventArgs e) =>
            {
                int imageId = 0;

                if (mPhotoDeleteButton.Tag != null)
                {
                    int.TryParse(mPhotoDeleteButton.Tag.ToString(), out imageId);
                }

                if (imageId > 0)
                {
                    ObservationImageData obsImg = MainActivity.Database.GetObservationImage(imageId, observation.ObservationLogUUID);
                    var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                    if (obsImg.Video)
                    {
                        alert.SetTitle("Delete Video");
                        alert.SetMessage("Are you sure you want to delete this Video");
                    }
                    else
                    {
                        alert.SetTitle("Delete Photo");
                        alert.SetMessage("Are you sure you want to delete this photo");
                    }

                    alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                    {
                        // The delete call returns the number of rows removed. Only when at least
                        // one row went does the strip reload and the preview close.
                        if (MainActivity.Database.DeleteObservationImageDataById(imageId) > 0)
                        {
                            loadScrollingImages();
                            closePhotoPreview();
                        }

                    });

                    alert.SetNegativeButton("No", (senderAlert, args) =>
                    {
                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();
                }
            };

            // Plays the stored video behind the current preview. It reads the id from the delete
            // button's tag, which `showPhotoPreview` sets to the same id as this button's own tag.
            mVideoPlayButton.Click += (object sender, EventArgs e) =>
            {
                int imageId = 0;

                if (mPhotoDeleteButton.Tag != null)
                {
                    int.TryParse(mPhotoDeleteButton.Tag.ToString(), out imageId);
                }

                // Before extracting a video, removes the `watchvideos` folder and every entry in
                // the cache root ending in "mp4". At most one extracted video is then left in the
                // cache.
                string videoFolderPath = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "watchvideos");
                if (System.IO.Directory.Exists(videoFolderPath))
                {
                    System.IO.Directory.Delete(videoFolderPath, true);
                }

                IEnumerable<string> items = System.IO.Directory.EnumerateFileSystemEntries(Xamarin.Essentials.FileSystem.CacheDirectory);
                foreach (string item in items)
                {
                    if (item.EndsWith("mp4"))
                    {
                        System.IO.File.Delete(item);
                    }
                }


                if (imageId > 0)
                {

                    ObservationImageData obsImg = MainActivity.Database.GetObservationImage(imageId, observation.ObservationLogUUID);
                    if (obsImg.Video)
                    {
                        if (!System.IO.Directory.Exists(videoFolderPath))
                        {
                            System.IO.Directory.CreateDirectory(videoFolderPath);
                        }
                        string fileName = System.IO.Path.Combine(videoFolderPath, obsImg.FileName);


                        // Writes the stored bytes to a file, because the player activity receives
                        // a local file name and not the bytes.
                        using (Java.IO.FileOutputStream fos = new Java.IO.FileOutputStream(fileName))
                        {

                            fos.Write(obsImg.Content);
                        }

                        VideoInfo videoInfo = new VideoInfo();
                        videoInfo.LocalFileName = fileName;
                        videoInfo.Title = obsImg.FileName;


                        // A zero-length file means the stored content was empty. Instead of
                        // playing it, the dialog's OK deletes that media record and refreshes the
                        // strip.
                        if (System.IO.File.Exists(fileName))
                        {
                            if (new System.IO.FileInfo(fileName).Length > 0)
                            {
                                videoInfo.LocalFileExists = true;
                                closePhotoPreview();
                                gotoVideo(videoInfo);
                            }
                            else
                            {
                                var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                                alert.SetTitle("Play Vide");
                                alert.SetMessage("Something went wrong");

                                alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                                {
                                    if (MainActivity.Database.DeleteObservationImageDataById(imageId) > 0)
                                    {
                                        loadScrollingImages();
                                        closePhotoPreview();
                                    }

                                });

                                alert.SetNegativeButton("No", (senderAlert, args) =>
                                {
                                });

                                Dialog dialog = alert.Create();
                                dialog.Show();
                            }
                        }
                    }
                }
            };


            mDocumentCheckListLabel = (TextView)view.FindViewById(Resource.Id.observation_detail_document_check_list_label);
            // `|=` keeps the label's existing paint flags and adds underline, so the label looks
            // like a link that opens the checklist popup.
            mDocumentCheckListLabel.PaintFlags |= PaintFlags.UnderlineText;

            mDocumentCheckListPopup = (RelativeLayout)view.FindViewById(Resource.Id.observation_detail_document_check_list_popup_container);
            mDocumentCheckListContainer = (LinearLayout)view.FindViewById(Resource.Id.observation_detail_document_check_list_popup_container_items);
            mCloseDocumentCheckListBtn = (Button)view.FindViewById(Resource.Id.datetime_popup_closebtn);

            mCloseDocumentCheckListBtn.Click += (object sender, EventArgs e) =>
            {
                closeDocumentCheckList();
            };

            mDocumentCheckListLabel.Click += (object sender, EventArgs e) =>
            {
                mDocumentCheckListPopup.Visibility = ViewStates.Visible;
            };

            // Loads the checklist for this observation's code. The label becomes visible only when
            // at least one entry came back; otherwise it keeps the visibility set in the layout.
            loadDocumentCheckList();
            if (dcl != null)
            {
                if (dcl.Count > 0)
                {
                    mDocumentCheckListLabel.Visibility = ViewStates.Visible;
                }
            }

            mIcdCode = (TextView)view.FindViewById(Resource.Id.observation_detail_icd_code);
            mMotherReferenceCodeWrapper = (LinearLayout)view.FindViewById(Resource.Id.observation_detail_mother_reference_wrapper);
            mMotherReferenceCodeET = (EditText)view.FindViewById(Resource.Id.observation_detail_mother_reference_code);
            mReference = (EditText)view.FindViewById(Resource.Id.observation_detail_reference);
            mAge = (EditText)view.FindViewById(Resource.Id.observation_detail_age);
            mNotes = (EditText)view.FindViewById(Resource.Id.observation_detail_notes);
            mRegisterBtn = (Button)view.FindViewById(Resource.Id.observation_detail_register_btn);
            mBarcodeScanBtn = (Button)view.FindViewById(Resource.Id.observation_detail_barcode_scan_btn);
            mTakePhoto = (Button)view.FindViewById(Resource.Id.observation_detail_take_photo);
            mLayoutScrollingImages = (LinearLayout)view.FindViewById(Resource.Id.observation_detail_scrollImageLayout);
            layout = view.FindViewById<LinearLayout>(Resource.Id.observation_detail_fennovo_linear_layout);
            mHsv = view.FindViewById<HorizontalScrollView>(Resource.Id.observation_detail_hsv);
            mNewObservationBtn = view.FindViewById<Button>(Resource.Id.observation_detail_new_observation_btn);
            mDeleteObservationBtn = view.FindViewById<Button>(Resource.Id.observation_detail_delete_observation_btn);
            mReturnToMainMenuBtn = view.FindViewById<Button>(Resource.Id.observation_detail_main_menu_btn);
            mReferenceInfoBtn = view.FindViewById<Button>(Resource.Id.observation_detail_reference_info_btn);
            mCaseDetailsWrapper = view.FindViewById<LinearLayout>(Resource.Id.observation_detail_case_detail_wrapper);
            mRegisterDetailsTitle = view.FindViewById<TextView>(Resource.Id.observation_detail_register_details_title);
            mChangeIcdCodeBtn = view.FindViewById<Button>(Resource.Id.observation_detail_change_observation_icd_code);
            mReferenceReadOnlyWrapper = view.FindViewById<LinearLayout>(Resource.Id.observation_detail_reference_wrapper_readonly);
            mReferenceReadOnly = view.FindViewById<TextView>(Resource.Id.observation_detail_reference_readonly);

            mEditingMessageWrapper = (LinearLayout)view.FindViewById(Resource.Id.observation_detail_editing_message_wrapper);
            mEditingMessage = (TextView)view.FindViewById(Resource.Id.observation_detail_editing_message);

            mNotesIncludeICDTitle = view.FindViewById<TextView>(Resource.Id.observation_detail_notes_icd_translations_title);

            Contributor contributor = GlobalClass.CurrentContributor;
            // `ICDCode` must not be null here. A code whose text contains "other", in any letter
            // case, shows the title asking for translations in the notes.
            if (observation.ICDCode.ToLower().Contains("other"))
            {
                mNotesIncludeICDTitle.Visibility = ViewStates.Visible;
            }
            // Shows the sandbox banner when the contributor's institution code is registered as a
            // sandbox in the local database.
            if (MainActivity.Database.IsInstitutionCodeSandbox(contributor.InstitutionCode))
            {
                mSandboxTitleMessage.Visibility = ViewStates.Visible;
            }

            mFacilityOtherWrapper = (LinearLayout)view.FindViewById(Resource.Id.observation_detail_facility_spinner_other_wrapper);
            mFacilityLayout = (LinearLayout)view.FindViewById(Resource.Id.observation_detail_facility_layout);
            mFacilitySpinner = (Spinner)view.FindViewById(Resource.Id.observation_detail_facility_spinner);
            mFacilityOtherET = view.FindViewById<EditText>(Resource.Id.observation_detail_facility_other);

            mStandardBirthAndTermWrapper = (LinearLayout)view.FindViewById(Resource.Id.observation_detail_standard_birth_and_term_wrapper);


            mReferenceTitle = view.FindViewById<TextView>(Resource.Id.observation_detail_reference_title);

            mregisterDetailsChildTitleWrapper = view.FindViewById<LinearLayout>(Resource.Id.observation_detail_fennovo_section_detail_of_baby_title_wrapper);
            mRegisterDetailsChildTitle = view.FindViewById<TextView>(Resource.Id.observation_detail_fennovo_section_detail_of_baby_title_title);
            mMaternalDetailsSectionTitleWrapper = view.FindViewById<LinearLayout>(Resource.Id.observation_detail_fennovo_section_maternal_details_wrapper);
            mMaternalDetailsSectionTitle = view.FindViewById<TextView>(Resource.Id.observation_detail_fennovo_section_maternal_details_title);
            mMaternalDetailsSectionArrow = view.FindViewById<ImageView>(Resource.Id.observation_detail_fennovo_section_maternal_details_arrow);
            mClinicalOutcomeHeaderWrapper = view.FindViewById<LinearLayout>(Resource.Id.observation_detail_fennovo_section_clinical_outcome_wrapper);
            mClinicalOutcomeHeader = view.FindViewById<TextView>(Resource.Id.observation_detail_fennovo_section_clinical_outcome_title);
            mClinicalOutcomeHeaderArrow = view.FindViewById<ImageView>(Resource.Id.observation_detail_fennovo_section_clinical_outcome_arrow);
            mRegisterDetailsChildArrow = view.FindViewById<ImageView>(Resource.Id.observation_detail_fennovo_section_detail_of_baby_title_arrow);


            mFennovoWrapperUpper = (LinearLayout)view.FindViewById(Resource.Id.observation_detail_fennovo_wrapper_upper);
            mFennovoWrapperDetailOfBabyLower = (LinearLayout)view.FindViewById(Resource.Id.observation_detail_fennovo_wrapper_lower);
            mFennovoWrapperDetailOfBabyLower2 = (LinearLayout)view.FindViewById(Resource.Id.observation_detail_fennovo_wrapper_lower2);
            mFennovoWrapperDetailOfBabyLower3 = (LinearLayout)view.FindViewById(Resource.Id.observation_detail_fennovo_wrapper_lower3);


            mGenstationalAgeInfoBtn = view.FindViewById<Button>(Resource.Id.observation_detail_fennovo_gestationage_info_btn);
            mGenderInfoBtn = view.FindViewById<Button>(Resource.Id.observation_detail_fennovo_gender_info_btn);
            mEthnicityInfoBtn = view.FindViewById<Button>(Resource.Id.observation_detail_fennovo_ethnicity_info_btn);
            mHistoryOfGeneticConditionInfoBtn = view.FindViewById<Button>(Resource.Id.observation_detail_fennovo_historyofgenericconditions_info_btn);
            mReferredInfoBtn = view.FindViewById<Button>(Resource.Id.observation_detail_fennovo_referred_info_btn);
            mDischargedInfoBtn = view.FindViewById<Button>(Resource.Id.observation_detail_fennovo_discharged_info_btn);
            mCounsellingInfoBtn = view.FindViewById<Button>(Resource.Id.observation_detail_fennovo_counselling_info_btn);
            mInvestigationsPrenatalInfoBtn = view.FindViewById<Button>(Resource.Id.observation_detail_fennovo_investigationprenatal_info_btn);
            mInvestigationsPostnatalInfoBtn = view.FindViewById<Button>(Resource.Id.observation_detail_fennovo_investigationpostnatal_info_btn);
            mInvestigationsPostnatalOtherTitle = view.FindViewById<TextView>(Resource.Id.observation_detail_fennovo_investigationpostnatal_other_title);
            mTakePhotoIncludeConsentMessage = view.FindViewById<TextView>(Resource.Id.observation_detail_take_photo_consent_included_message);

            List<string> facilityNames;
            int selectedFacilityIndex = 0;

            // Institutions with extra case fields get the facility picker, three collapsible
            // sections and the info buttons. All other institutions get the standard birth and
            // term block, in the else branch.
            if (GlobalClass.UsesExtraCaseFields(contributor.InstitutionCode) == true)
            {
                mFacilityLayout.Visibility = ViewStates.Visible;
                Centre centre = MainActivity.Database.Centre(contributor.ContributorCentreGuid);

                // `facilities.json` is read from the app assets on every view creation. The list
                // is filtered to facilities whose `ResearchPartner` equals the contributor's
                // centre name.
                using var facilityReader = new StreamReader(Activity.Assets.Open("facilities.json"));
                var myJsonString = facilityReader.ReadToEnd();
                List<Facility> incomingFacilities = JsonConvert.DeserializeObject<List<Facility>>(myJsonString);

                var filteredFacilities = from x in incomingFacilities
                                         where x.ResearchPartner == centre.CentreName
                                         select x;

                mFacilitySpinner.Touch += (s, e) =>
                {
                    clearFocus();
                    e.Handled = false;
                };

                facilityNames = (from x in filteredFacilities
                                   select x.DeliveryFacility).ToList();



                // A blank first entry is inserted only when the case has no facility yet, so a new
                // case starts with nothing picked. Register refuses a blank selection. For
                // example, with facilities A and B and no stored facility, the list becomes "", A,
                // B and index 0 is selected.
                if (string.IsNullOrEmpty(currentCase.Facility))
                {
                    facilityNames.Insert(0, "");
                }

                facilityAdapter = new ArrayAdapter<string>(this.Context, Android.Resource.Layout.SimpleSpinnerItem, facilityNames);
                facilityAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                mFacilitySpinner.Adapter = this.facilityAdapter;

                // `GetPosition` returns the index of the stored facility name in this filtered
                // list. `selectedFacilityIndex` stays 0 when no facility is stored.
                if (!string.IsNullOrEmpty(currentCase.Facility))
                {
                    selectedFacilityIndex = facilityAdapter.GetPosition(currentCase.Facility);
                }
                mFacilitySpinner.SetSelection(selectedFacilityIndex);

                // Choosing "other" shows the free-text facility box, and any other choice hides
                // it. The comparison ignores letter case.
                mFacilitySpinner.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs ev) =>
                {
                    if (mFacilitySpinner.SelectedItem.ToString().ToLower() == "other")
                    {
                        mFacilityOtherWrapper.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        mFacilityOtherWrapper.Visibility = ViewStates.Gone;
                    }
                };

                if (currentCase.Facility != null && currentCase.Facility.ToLower() == "other")
                {
                    mFacilityOtherET.Text = currentCase.FacilityOther ?? "";
                }

                mRegisterDetailsTitle.Text = Context.GetString(Resource.String.observation_detail_details_title_zambian);
                mReferenceTitle.Text = Context.GetString(Resource.String.observation_detail_reference_title_zambian);
                mNotesTitle.Text = Context.GetString(Resource.String.observation_detail_notes_zambian);

                // Hides the standard fields and shows the section headers. The baby-details panel
                // starts closed; the maternal and clinical-outcome panels keep their layout
                // visibility until a header is tapped.
                mMotherReferenceCodeWrapper.Visibility = ViewStates.Gone;
                mStandardBirthAndTermWrapper.Visibility = ViewStates.Gone;

                mFennovoWrapperUpper.Visibility = ViewStates.Visible;
                mFennovoWrapperDetailOfBabyLower.Visibility = ViewStates.Gone;

                mMaternalDetailsSectionTitleWrapper.Visibility = ViewStates.Visible;
                mregisterDetailsChildTitleWrapper.Visibility = ViewStates.Visible;
                mClinicalOutcomeHeaderWrapper.Visibility = ViewStates.Visible;

                // Both the title and the arrow of each header route their touches to `OnTouch`, so
                // tapping either one toggles the same panel.
                mRegisterDetailsChildTitle.SetOnTouchListener(this);
                mRegisterDetailsChildArrow.SetOnTouchListener(this);
                mMaternalDetailsSectionTitle.SetOnTouchListener(this);
                mMaternalDetailsSectionArrow.SetOnTouchListener(this);
                mClinicalOutcomeHeader.SetOnTouchListener(this);
                mClinicalOutcomeHeaderArrow.SetOnTouchListener(this);

                // Each info button below shows a fixed explanatory dialog with a single OK button
                // that only closes it. None of them reads or changes any case data.
                mGenstationalAgeInfoBtn.Click += (object sender, EventArgs e) =>
                {
                    var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                    alert.SetTitle(Context.GetString(Resource.String.fennovo_gestationage_info_title));
                    alert.SetMessage(Context.GetString(Resource.String.fennovo_gestationage_info_message));

                    alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                    {
                        return;
                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();
                };

                mGenderInfoBtn.Click += (object sender, EventArgs e) =>
                {
                    var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                    alert.SetTitle("Sex");
                    alert.SetMessage("Disorders of sex development = external genitalia could be male or female");

                    alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                    {
                        return;
                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();
                };

                mEthnicityInfoBtn.Click += (object sender, EventArgs e) =>
                {
                    var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                    alert.SetTitle("Ethnicity");
                    alert.SetMessage("if other, please specify");

                    alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                    {
                        return;
                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();
                };

                mHistoryOfGeneticConditionInfoBtn.Click += (object sender, EventArgs e) =>
                {
                    var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                    alert.SetTitle("History of Genetic Condition");
                    alert.SetMessage("Include relationship to the patient and type of genetic condition/birth defect");

                    alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                    {
                        return;
                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();
                };

                mReferredInfoBtn.Click += (object sender, EventArgs e) =>
                {
                    var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                    alert.SetTitle("Referral");
                    alert.SetMessage("Outpatient and inpatient referrals. If more than one birth defect is registered for a baby, please add all referrals to the first case entry");

                    alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                    {
                        return;
                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();
                };

                mDischargedInfoBtn.Click += (object sender, EventArgs e) =>
                {
                    var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                    alert.SetTitle("Discharged");
                    alert.SetMessage("Discharged from the medical facility where the notification is made.");

                    alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                    {
                        return;
                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();
                };

                mCounsellingInfoBtn.Click += (object sender, EventArgs e) =>
                {
                    var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                    alert.SetTitle("Postnatal counselling");
                    alert.SetMessage("Option to select more than one.");

                    alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                    {
                        return;
                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();
                };

                mInvestigationsPrenatalInfoBtn.Click += (object sender, EventArgs e) =>
                {
                    var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                    alert.SetTitle("Prenatal Investigation");
                    alert.SetMessage("Option to select more than one \n\nRisk Screening = any assessment by healthcare service to identify babies at higher risk of birth defects eg.\n1. Advanced Maternal Age referral for screening for chromosome abnormality\n2. Referral after teratogen exposure.\n\nEven if investigations declined by patient, the pregnancy was assessed as higher risk.");

                    alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                    {
                        return;
                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();
                };

                mInvestigationsPostnatalInfoBtn.Click += (object sender, EventArgs e) =>
                {
                    var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                    alert.SetTitle("Postnatal Investigation");
                    alert.SetMessage("Option to select more than one.\nOther = includes radiography, biochemical tests");

                    alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                    {
                        return;
                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();
                };
            }
            else
            {
                // Standard institutions see only the birth and term block. Every extra section and
                // header is hidden, although the widgets are still bound and filled below.
                mStandardBirthAndTermWrapper.Visibility = ViewStates.Visible;

                mFennovoWrapperUpper.Visibility = ViewStates.Gone;
                mFennovoWrapperDetailOfBabyLower.Visibility = ViewStates.Gone;
                mFennovoWrapperDetailOfBabyLower2.Visibility = ViewStates.Gone;
                mFennovoWrapperDetailOfBabyLower3.Visibility = ViewStates.Gone;
                mregisterDetailsChildTitleWrapper.Visibility = ViewStates.Gone;
                mMaternalDetailsSectionTitleWrapper.Visibility = ViewStates.Gone;
                mClinicalOutcomeHeaderWrapper.Visibility = ViewStates.Gone;
            }

            mMaternalIdET = view.FindViewById<EditText>(Resource.Id.observation_detail_fennovo_maternalid);
            // Filled in both branches because the save reads this box for extra-field institutions
            // and the mother reference box otherwise.
            mMaternalIdET.Text = currentCase.MaternalId;

            mMaternalDOBET = view.FindViewById<EditText>(Resource.Id.observation_detail_fennovo_maternaldob);

            if (currentCase.MaternalDOB != null)
            {
                mMaternalDOBET.Text = currentCase.MaternalDOB.Value.ToShortDateString();
            }

            mMaternalDOBButton = view.FindViewById<Button>(Resource.Id.observation_detail_fennovo_maternaldob_btn);
            // Every date button follows this pattern. It titles the shared popup and starts the
            // picker at the stored date, or at now when none is stored. Then it swaps in a new
            // `selectDelegate` that writes the picked date into the case and into this field's
            // text.
            mMaternalDOBButton.Click += (object sender, EventArgs e) =>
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

                if (selectDelegate != null)
                {
                    mSelectButton.Click -= selectDelegate;
                }

                // The lambda closes over `currentCase` and this field's `EditText`, which is why
                // the previous delegate must be removed first. Otherwise an earlier field would
                // also receive this date.
                selectDelegate = (object sender2, EventArgs e2) =>
                {
                    mPreviewView.Visibility = ViewStates.Gone;
                    mPreviewDatePopupTitle.Text = "";

                    currentCase.MaternalDOB = mPreviewDatePopupDP.DateTime;
                    mMaternalDOBET.Text = currentCase.MaternalDOB.Value.ToShortDateString();

                };


                mSelectButton.Click += selectDelegate;
            };


            mEthnicityOtherWrapper = (LinearLayout)view.FindViewById(Resource.Id.observation_detail_fennovo_ethnicity_other_wrapper);
            mEthnicitySpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_ethnicity_ethnicity_spinner);

            // Each spinner's Touch handler hides the keyboard of whichever text box has focus.
            // `Handled = false` lets the spinner still open its drop-down.
            mEthnicitySpinner.Touch += (s, e) =>
            {
                clearFocus();
                e.Handled = false;
            };

            // The adapter is built from a string-array resource. The stored text is then matched
            // with `GetPosition`, so the saved value must equal one of the array's strings
            // exactly.
            var ethnicityAdapter = ArrayAdapter.CreateFromResource(
                    Activity, Resource.Array.fennovo_ethnicity_array, Android.Resource.Layout.SimpleSpinnerItem);
            ethnicityAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            mEthnicitySpinner.Adapter = ethnicityAdapter;

            mEthnicitySpinner.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs ev) =>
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

            mEthnicitySpinner.SetSelection(ethnicityAdapter.GetPosition(currentCase.Ethnicity));

            mEthnicityOtherET = view.FindViewById<EditText>(Resource.Id.observation_detail_fennovo_ethnicity_other);

            // `Ethnicity` must not be null here. The free text is restored only when the stored
            // ethnicity is "other", whatever its letter case.
            if (currentCase.Ethnicity.ToLower() == "other")
            {
                mEthnicityOtherET.Text = currentCase.EthnicityOther;
            }

            //Previous Pregnancies Spinners
            var previousPregnanciesAdapter = ArrayAdapter.CreateFromResource(
                    Activity, Resource.Array.fennovo_previouspregnanciesring_array, Android.Resource.Layout.SimpleSpinnerItem);
            // One adapter serves all five previous-pregnancy spinners. Each spinner keeps its own
            // selection, set below from the matching case field.
            previousPregnanciesAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            mPreviousPregnanciesLiveSpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_previouspregnancies_live);
            mPreviousPregnanciesLiveSpinner.Touch += (s, e) =>
            {
                clearFocus();
                e.Handled = false;
            };
            mPreviousPregnanciesLiveSpinner.Adapter = previousPregnanciesAdapter;

            mPreviousPregnanciesMiscarriageSpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_previouspregnancies_miscarriage);
            mPreviousPregnanciesMiscarriageSpinner.Touch += (s, e) =>
            {
                clearFocus();
                e.Handled = false;
            };
            mPreviousPregnanciesMiscarriageSpinner.Adapter = previousPregnanciesAdapter;

            mPreviousPregnanciesStillBirthSpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_previouspregnancies_stillbirth);
            mPreviousPregnanciesStillBirthSpinner.Touch += (s, e) =>
            {
                clearFocus();
                e.Handled = false;
            };
            mPreviousPregnanciesStillBirthSpinner.Adapter = previousPregnanciesAdapter;

            mPreviousPregnanciesFetalAnomalyTOPSpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_previouspregnancies_fetalanomalytop);
            mPreviousPregnanciesFetalAnomalyTOPSpinner.Touch += (s, e) =>
            {
                clearFocus();
                e.Handled = false;
            };
            mPreviousPregnanciesFetalAnomalyTOPSpinner.Adapter = previousPregnanciesAdapter;

            mPreviousPregnanciesTOPOtherSpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_previouspregnancies_topother);
            mPreviousPregnanciesTOPOtherSpinner.Touch += (s, e) =>
            {
                clearFocus();
                e.Handled = false;
            };
            mPreviousPregnanciesTOPOtherSpinner.Adapter = previousPregnanciesAdapter;


            mPreviousPregnanciesLiveSpinner.SetSelection(previousPregnanciesAdapter.GetPosition(currentCase.PreviousPregnancies_Live));
            mPreviousPregnanciesMiscarriageSpinner.SetSelection(previousPregnanciesAdapter.GetPosition(currentCase.PreviousPregnancies_Miscarriage));
            mPreviousPregnanciesStillBirthSpinner.SetSelection(previousPregnanciesAdapter.GetPosition(currentCase.PreviousPregnancies_StillBirth));
            mPreviousPregnanciesFetalAnomalyTOPSpinner.SetSelection(previousPregnanciesAdapter.GetPosition(currentCase.PreviousPregnancies_FetalAnomalyTop));
            mPreviousPregnanciesTOPOtherSpinner.SetSelection(previousPregnanciesAdapter.GetPosition(currentCase.PreviousPregnancies_OtherTOP));

            //History of Genetic Condition
            mHistoryOfGeneticConditionDetailsWrapper = (LinearLayout)view.FindViewById(Resource.Id.observation_detail_fennovo_historyofgenericconditions_details_wrapper);
            mHistoryOfGeneticConditionSpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_historyofgenericconditions_spinner);

            mHistoryOfGeneticConditionSpinner.Touch += (s, e) =>
            {
                clearFocus();
                e.Handled = false;
            };

            var historyOfGeneticConditionAdapter = ArrayAdapter.CreateFromResource(
                    Activity, Resource.Array.fennovo_historyofgenericconditions_array, Android.Resource.Layout.SimpleSpinnerItem);
            historyOfGeneticConditionAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            mHistoryOfGeneticConditionSpinner.Adapter = historyOfGeneticConditionAdapter;

            // Answering "yes" reveals the details box; any other answer hides it. The typed
            // details are saved only when the answer is "yes".
            mHistoryOfGeneticConditionSpinner.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs ev) =>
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


            mHistoryOfGeneticConditionDetailsET = view.FindViewById<EditText>(Resource.Id.observation_detail_fennovo_historyofgenericconditions_details);
            mHistoryOfGeneticConditionSpinner.SetSelection(historyOfGeneticConditionAdapter.GetPosition(currentCase.HistoryOfGeneticCondition));

            // Prefills the details and shows the wrapper directly when the stored answer is "yes",
            // in addition to the visibility the `ItemSelected` handler sets.
            if (currentCase.HistoryOfGeneticCondition.ToLower() == "yes")
            {
                mHistoryOfGeneticConditionDetailsET.Text = currentCase.HistoryOfGeneticConditionDetails;
                mHistoryOfGeneticConditionDetailsWrapper.Visibility = ViewStates.Visible;
            }


            //Current Pregnancy
            mCurrentPregnancySpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_currentpregnancy);

            mCurrentPregnancySpinner.Touch += (s, e) =>
            {
                clearFocus();
                e.Handled = false;
            };

            var currentPregnancyAdapter = ArrayAdapter.CreateFromResource(
                    Activity, Resource.Array.fennovo_currentpregnancy_array, Android.Resource.Layout.SimpleSpinnerItem);
            currentPregnancyAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            mCurrentPregnancySpinner.Adapter = currentPregnancyAdapter;
            // Like the other spinners, the stored text selects the matching array entry through
            // `GetPosition`.
            mCurrentPregnancySpinner.SetSelection(currentPregnancyAdapter.GetPosition(currentCase.CurrentPregnancy));


            //patient dob
            mPatientDOBET = view.FindViewById<EditText>(Resource.Id.observation_detail_fennovo_patientdob);
            mPatientDOBButton = view.FindViewById<Button>(Resource.Id.observation_detail_fennovo_patientdob_btn);
            // Sets the baby's date of birth through the shared popup. Register requires this date
            // to be after 1 January 2000 for extra-field institutions, and derives the age in days
            // from it.
            mPatientDOBButton.Click += (object sender, EventArgs e) =>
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

                selectDelegate = (object sender2, EventArgs e2) =>
                {
                    mPreviewView.Visibility = ViewStates.Gone;
                    mPreviewDatePopupTitle.Text = "";

                    currentCase.PatientDOB = mPreviewDatePopupDP.DateTime;
                    mPatientDOBET.Text = currentCase.PatientDOB.Value.ToShortDateString();
                };


                mSelectButton.Click += selectDelegate;
            };

            // Shows the stored date in the device's short date format.
            if (currentCase.PatientDOB != null)
            {
                mPatientDOBET.Text = currentCase.PatientDOB.Value.ToShortDateString();
            }


            //Outcome of Pregnancy
            mOutcomeOfBirthSpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_outcome);
            mOutcomeOfBirthSpinner.Touch += (s, e) =>
            {
                clearFocus();
                e.Handled = false;
            };

            var outcomeOfBirthAdapter = ArrayAdapter.CreateFromResource(
                    Activity, Resource.Array.fennovo_outcomeofbirth_array, Android.Resource.Layout.SimpleSpinnerItem);
            outcomeOfBirthAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            mOutcomeOfBirthSpinner.Adapter = outcomeOfBirthAdapter;
            mOutcomeOfBirthSpinner.SetSelection(outcomeOfBirthAdapter.GetPosition(currentCase.OutcomeOfBirth));


            //Gender
            mGenderSpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_gender);
            mGenderSpinner.Touch += (s, e) =>
            {
                clearFocus();
                e.Handled = false;
            };

            var genderAdapter = ArrayAdapter.CreateFromResource(
                    Activity, Resource.Array.fennovo_childsex_array, Android.Resource.Layout.SimpleSpinnerItem);
            genderAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            mGenderSpinner.Adapter = genderAdapter;
            // Uses the same child-sex array as the standard sex spinner further down. Which of the
            // two spinners is saved depends on the institution type.
            mGenderSpinner.SetSelection(genderAdapter.GetPosition(currentCase.Gender));

            //Gestational Age
            mGestationalAgeSpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_gestationalage);

            mGestationalAgeSpinner.Touch += (s, e) =>
            {
                clearFocus();
                e.Handled = false;
            };

            var gestationalAgeAdapter = ArrayAdapter.CreateFromResource(
                    Activity, Resource.Array.fennovo_gestationalage_array, Android.Resource.Layout.SimpleSpinnerItem);
            gestationalAgeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            mGestationalAgeSpinner.Adapter = gestationalAgeAdapter;
            mGestationalAgeSpinner.SetSelection(gestationalAgeAdapter.GetPosition(currentCase.GestationalAge));

            //Birth Weight Range
            mBirthWeightRangeSpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_birthweightrange);

            mBirthWeightRangeSpinner.Touch += (s, e) =>
            {
                clearFocus();
                e.Handled = false;
            };

            var birthWeightRangeAdapter = ArrayAdapter.CreateFromResource(
                    Activity, Resource.Array.fennovo_birthweightrange_array, Android.Resource.Layout.SimpleSpinnerItem);
            birthWeightRangeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            mBirthWeightRangeSpinner.Adapter = birthWeightRangeAdapter;


            mBirthWeight = view.FindViewById<EditText>(Resource.Id.observation_detail_fennovo_birthweight);

            // Picks the weight band from a stored weight in grams: under 500 gives index 0, under
            // 1000 index 1, under 1500 index 2, under 2000 index 3, under 2500 index 4, otherwise
            // index 5. Each band applies only if the adapter has that many entries. For example,
            // 1200 gives index 2.
            bool autoSelectWeightRange = false;
            if (currentCase.Weight > 0)
            {
                mBirthWeight.Text = currentCase.Weight.ToString();

                if (currentCase.Weight < 500 && birthWeightRangeAdapter.Count > 0)
                {
                    mBirthWeightRangeSpinner.SetSelection(0);
                    autoSelectWeightRange = true;
                }
                else if (currentCase.Weight < 1000 && birthWeightRangeAdapter.Count > 1)
                {
                    mBirthWeightRangeSpinner.SetSelection(1);
                    autoSelectWeightRange = true;
                }
                else if (currentCase.Weight < 1500 && birthWeightRangeAdapter.Count > 2)
                {
                    mBirthWeightRangeSpinner.SetSelection(2);
                    autoSelectWeightRange = true;
                }
                else if (currentCase.Weight < 2000 && birthWeightRangeAdapter.Count > 3)
                {
                    mBirthWeightRangeSpinner.SetSelection(3);
                    autoSelectWeightRange = true;
                }
                else if (currentCase.Weight < 2500 && birthWeightRangeAdapter.Count > 4)
                {
                    mBirthWeightRangeSpinner.SetSelection(4);
                    autoSelectWeightRange = true;
                }
                else if (birthWeightRangeAdapter.Count > 5)
                {
                    mBirthWeightRangeSpinner.SetSelection(5);
                    autoSelectWeightRange = true;
                }
            }
            // A stored range overrides the band chosen above, and with no band chosen the stored
            // range is always used. For example, weight 1200 with an empty stored range keeps
            // index 2, while no weight and an empty range selects `GetPosition("")`.
            if (currentCase.BirthWeightRange != "" || autoSelectWeightRange == false)
            {
                mBirthWeightRangeSpinner.SetSelection(birthWeightRangeAdapter.GetPosition(currentCase.BirthWeightRange));
            }
                
            mBirthLength = view.FindViewById<EditText>(Resource.Id.observation_detail_fennovo_birthlength);

            if (currentCase.Length > 0)
            {
                // Shows the decimal with a dot whatever the device culture, so 49,5 appears as
                // 49.5. The save replaces commas with dots and parses with the en-US culture, so
                // the value reads back the same.
                mBirthLength.Text = currentCase.Length.ToString().Replace(',', '.');
            }

            //Head Circumference
            mHeadCircumference = view.FindViewById<EditText>(Resource.Id.observation_detail_fennovo_headcircumference);
            if (currentCase.HeadCircumference > 0)
            {
                mHeadCircumference.Text = currentCase.HeadCircumference.ToString().Replace(',', '.');
            }

            //BANC Visits
            mBANCVisitsSpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_bancvisits);

            mBANCVisitsSpinner.Touch += (s, e) =>
            {
                clearFocus();
                e.Handled = false;
            };

            var bancVisitsAdapter = ArrayAdapter.CreateFromResource(
                    Activity, Resource.Array.fennovo_ancvisits_array, Android.Resource.Layout.SimpleSpinnerItem);
            bancVisitsAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            mBANCVisitsSpinner.Adapter = bancVisitsAdapter;
            mBANCVisitsSpinner.SetSelection(bancVisitsAdapter.GetPosition(currentCase.BANCVisits));

            //Referred
            mReferredDetailsWrapper = view.FindViewById<LinearLayout>(Resource.Id.observation_detail_fennovo_referral_details_wrapper);
            mAddReferredBtn = view.FindViewById<Button>(Resource.Id.observation_detail_fennovo_referral_add_btn);
            // Copies the typed referral details into the model before adding a blank referral. The
            // rebuild in `loadReferrals` recreates every row from the model, so text not yet
            // copied would be lost.
            mAddReferredBtn.Click += (object sender, EventArgs e) =>
            {
                populateReferralsScreenToModel();
                LayoutInflater.From(Context).Inflate(Resource.Layout.fragment_observation_detail_fennovo_referraldetailsrow, mReferredDetailsWrapper, false);
                currentCase.Referrals.Add(new Referral());
                loadReferrals();
            };

            mReferredSpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_referred);
            mGestationalAgeSpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_gestationalage);

            mReferredSpinner.Touch += (s, e) =>
            {
                clearFocus();
                e.Handled = false;
            };

            var referredAdapter = ArrayAdapter.CreateFromResource(
                    Activity, Resource.Array.fennovo_referred_array, Android.Resource.Layout.SimpleSpinnerItem);
            referredAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            mReferredSpinner.Adapter = referredAdapter;

            // Answering "yes" guarantees at least one referral row, rebuilds the rows and shows
            // them with the add button. Any other answer only hides them; the list is cleared when
            // the case is saved.
            mReferredSpinner.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs ev) =>
            {
                if (mReferredSpinner.SelectedItem.ToString().ToLower() == "yes")
                {
                    if (currentCase.Referrals.Count == 0)
                    {
                        currentCase.Referrals.Add(new Referral());
                    }
                    loadReferrals();

                    mReferredDetailsWrapper.Visibility = ViewStates.Visible;
                    mAddReferredBtn.Visibility = ViewStates.Visible;
                }
                else
                {
                    mReferredDetailsWrapper.Visibility = ViewStates.Gone;
                    mAddReferredBtn.Visibility = ViewStates.Gone;
                }
            };

            mReferredSpinner.SetSelection(referredAdapter.GetPosition(currentCase.Referral));



            // On first display of a case stored with "yes", adds one blank referral if the list is
            // empty, then builds the rows.
            if (currentCase.Referral.ToLower() == "yes")
            {
                bool addInitialReferral = true;
                if (currentCase.Referrals != null)
                {
                    if (currentCase.Referrals.Count > 0)
                    {
                        addInitialReferral = false;
                    }
                }
                if (addInitialReferral == true)
                {
                    currentCase.Referrals.Add(new Referral());
                }

                loadReferrals();
            }

            //Discharge
            mDischargedDetailsWrapper = view.FindViewById<LinearLayout>(Resource.Id.observation_detail_fennovo_discharged_details_wrapper);

            mDischargedSpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_discharged);

            mDischargedSpinner.Touch += (s, e) =>
            {
                clearFocus();
                e.Handled = false;
            };

            var dischargedAdapter = ArrayAdapter.CreateFromResource(
                    Activity, Resource.Array.fennovo_discharged_array, Android.Resource.Layout.SimpleSpinnerItem);
            dischargedAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            mDischargedSpinner.Adapter = dischargedAdapter;

            // Discharged and deceased exclude each other. Answering "yes" here clears the deceased
            // answer, date and details in both model and screen, selects the first deceased entry
            // and disables the deceased controls. Any other answer re-enables them.
            mDischargedSpinner.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs ev) =>
            {
                if (mDischargedSpinner.SelectedItem.ToString().ToLower() == "yes")
                {
                    mDischargedDetailsWrapper.Visibility = ViewStates.Visible;

                    currentCase.Deceased = "";
                    currentCase.DeceasedDate = null;
                    currentCase.DeceasedDetails = "";
                    mDeceasedDateET.Text = "";
                    mDeceasedDetailsET.Text = "";

                    mDeceasedSpinner.SetSelection(0);

                    mDeceasedDateET.Enabled = false;
                    mDeceasedDateButton.Enabled = false;
                    mDeceasedSpinner.Enabled = false;
                    mDeceasedDetailsET.Enabled = false;
                }
                else
                {
                    mDeceasedDateET.Enabled = true;
                    mDeceasedDateButton.Enabled = true;
                    mDeceasedSpinner.Enabled = true;
                    mDeceasedDetailsET.Enabled = true;

                    mDischargedDetailsWrapper.Visibility = ViewStates.Gone;
                }
            };

            // Setting the stored answer here lets the handler above apply the exclusion rule when
            // the selection is delivered.
            mDischargedSpinner.SetSelection(dischargedAdapter.GetPosition(currentCase.Discharged));

            mDischargedDateET = view.FindViewById<EditText>(Resource.Id.observation_detail_fennovo_discharged_date);
            // The discharge date is shown only when the stored answer is "yes" and a date exists.
            if (currentCase.Discharged.ToLower() == "yes")
            {
                if (currentCase.DischargedDate != null)
                {
                    mDischargedDateET.Text = currentCase.DischargedDate.Value.ToShortDateString();
                }
            }

            mDischargedDateButton = view.FindViewById<Button>(Resource.Id.observation_detail_fennovo_discharged_date_btn);
            mDischargedDateButton.Click += (object sender, EventArgs e) =>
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

                selectDelegate = (object sender2, EventArgs e2) =>
                {

                    mPreviewView.Visibility = ViewStates.Gone;
                    mPreviewDatePopupTitle.Text = "";

                    currentCase.DischargedDate = mPreviewDatePopupDP.DateTime;
                    mDischargedDateET.Text = currentCase.DischargedDate.Value.ToShortDateString();

                };


                mSelectButton.Click += selectDelegate;
            };

            //Deceased
            mDeceasedDetailsWrapper = view.FindViewById<LinearLayout>(Resource.Id.observation_detail_fennovo_deceased_details_wrapper);

            mDeceasedSpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_deceased);

            mDeceasedSpinner.Touch += (s, e) =>
            {
                clearFocus();
                e.Handled = false;
            };

            var deceasedAdapter = ArrayAdapter.CreateFromResource(
                    Activity, Resource.Array.fennovo_deceased_array, Android.Resource.Layout.SimpleSpinnerItem);
            deceasedAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            mDeceasedSpinner.Adapter = deceasedAdapter;

            // Mirror of the discharged rule. "yes" clears the discharge answer and date, selects
            // the first discharged entry, disables the discharge controls and shows the deceased
            // details.
            mDeceasedSpinner.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs ev) =>
            {
                if (mDeceasedSpinner.SelectedItem.ToString().ToLower() == "yes")
                {
                    currentCase.Discharged = "";
                    currentCase.DischargedDate = null;
                    mDischargedDateET.Text = "";

                    mDischargedSpinner.SetSelection(0);

                    mDischargedDateET.Enabled = false;
                    mDischargedSpinner.Enabled = false;
                    mDischargedDateButton.Enabled = false;

                    mDeceasedDetailsWrapper.Visibility = ViewStates.Visible;
                }
                else
                {
                    mDischargedDateET.Enabled = true;
                    mDischargedSpinner.Enabled = true;
                    mDischargedDateButton.Enabled = true;
                    mDeceasedDetailsWrapper.Visibility = ViewStates.Gone;
                }
            };

            mDeceasedSpinner.SetSelection(deceasedAdapter.GetPosition(currentCase.Deceased));

            mDeceasedDateET = view.FindViewById<EditText>(Resource.Id.observation_detail_fennovo_deceased_date);
            if (currentCase.Deceased.ToLower() == "yes")
            {
                if (currentCase.DeceasedDate != null)
                {
                    mDeceasedDateET.Text = currentCase.DeceasedDate.Value.ToShortDateString();
                }
            }

            mDeceasedDateButton = view.FindViewById<Button>(Resource.Id.observation_detail_fennovo_deceased_date_btn);
            mDeceasedDateButton.Click += (object sender, EventArgs e) =>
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

                selectDelegate = (object sender2, EventArgs e2) =>
                {

                    mPreviewView.Visibility = ViewStates.Gone;
                    mPreviewDatePopupTitle.Text = "";

                    currentCase.DeceasedDate = mPreviewDatePopupDP.DateTime;
                    mDeceasedDateET.Text = currentCase.DeceasedDate.Value.ToShortDateString();

                };


                mSelectButton.Click += selectDelegate;
            };


            //Deceased Details
            mDeceasedDetailsET = view.FindViewById<EditText>(Resource.Id.observation_detail_fennovo_deceased_details);
            // Deceased details are restored only when the stored answer is "yes", matching the
            // save, which clears them otherwise.
            if (currentCase.Deceased.ToLower() == "yes")
            {
                mDeceasedDetailsET.Text = currentCase.DeceasedDetails;
            }

            //Postnatal Councelling
            mCounsellingDetailsWrapper = view.FindViewById<LinearLayout>(Resource.Id.observation_detail_fennovo_counselling_details_wrapper);
            mAddCounsellingButton = view.FindViewById<Button>(Resource.Id.observation_detail_fennovo_counselling_add_btn);
            // Copies the current spinner choices into the model before appending a blank
            // counselling entry, then rebuilds all rows.
            mAddCounsellingButton.Click += (object sender, EventArgs e) =>
            {
                populateCounsellingScreenToModel();
                LayoutInflater.From(Context).Inflate(Resource.Layout.fragment_observation_detail_fennovo_counsellinggivenrow, mCounsellingDetailsWrapper, false);
                currentCase.CounsellingGivenBy.Add(new CounsellingGiven());
                loadCounselling();
            };

            councellingAdapter = ArrayAdapter.CreateFromResource(
                   Activity, Resource.Array.fennovo_counsellinggiven_array, Android.Resource.Layout.SimpleSpinnerItem);
            councellingAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            // Ensures the list has at least one entry, so one empty row is always on screen.
            bool councellingAddFirstRow = true;
            if (currentCase.CounsellingGivenBy != null)
            {
                if (currentCase.CounsellingGivenBy.Count > 0)
                {
                    councellingAddFirstRow = false;
                }
            }
            if (councellingAddFirstRow == true)
            {
                currentCase.CounsellingGivenBy.Add(new CounsellingGiven());
            }

            loadCounselling();

            //Prentatal investigations
            mInvestigationsPrenatalOtherET = view.FindViewById<EditText>(Resource.Id.observation_detail_fennovo_investigationprenatals_other_reason);
            // Restores the shared prenatal "other" text when any prenatal entry's value contains
            // "other", in any letter case.
            if (currentCase.InvestigationsPrenatals != null)
            {
                foreach (var investPrenatal in currentCase.InvestigationsPrenatals)
                {
                    if (investPrenatal.InvestigationPrenatal != null)
                    {
                        if (investPrenatal.InvestigationPrenatal.ToLower().Contains("other"))
                        {
                            mInvestigationsPrenatalOtherET.Text = currentCase.InvestigationsPrenatalOther;
                        }
                    }

                }
            }

            mInvestigationsPrenatalDetailsWrapper = view.FindViewById<LinearLayout>(Resource.Id.observation_detail_fennovo_investigationprenatals_details_wrapper);
            mAddInvestigationsPrenatalButton = view.FindViewById<Button>(Resource.Id.observation_detail_fennovo_investigationprenatals_add_btn);

            // Keeps the current choices, appends a blank prenatal entry and rebuilds the rows.
            mAddInvestigationsPrenatalButton.Click += (object sender, EventArgs e) =>
            {
                populateInvestigationsPrenatalScreenToModel();
                LayoutInflater.From(Context).Inflate(Resource.Layout.fragment_observation_detail_fennovo_investigationsrow, mInvestigationsPrenatalDetailsWrapper, false);
                currentCase.InvestigationsPrenatals.Add(new InvestigationsPrenatal());
                loadInvestigationsPrenatal();
            };

            investigationsPrenatalAdapter = ArrayAdapter.CreateFromResource(
                   Activity, Resource.Array.fennovo_investigationsprenatalrings_array, Android.Resource.Layout.SimpleSpinnerItem);
            investigationsPrenatalAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            // Starts with one blank row when the case has no prenatal investigations.
            bool addFirstRowInvestigationPrenatals = true;
            if (currentCase.InvestigationsPrenatals != null)
            {
                if (currentCase.InvestigationsPrenatals.Count > 0)
                {
                    addFirstRowInvestigationPrenatals = false;
                }
            }
            if (addFirstRowInvestigationPrenatals == true)
            {
                currentCase.InvestigationsPrenatals.Add(new InvestigationsPrenatal());
            }

            loadInvestigationsPrenatal();

            //Postnatal investigations
            mInvestigationsPostnatalOtherET = view.FindViewById<EditText>(Resource.Id.observation_detail_fennovo_investigationpostnatals_other_reason);
            // Restores the postnatal "other" text when any postnatal entry contains "other".
            if (currentCase.InvestigationsPrenatals != null)
            {
                foreach (var investPostnatal in currentCase.InvestigationsPostnatals)
                {
                    if (investPostnatal.InvestigationPostnatal != null)
                    {
                        if (investPostnatal.InvestigationPostnatal.ToLower().Contains("other"))
                        {
                            mInvestigationsPostnatalOtherET.Text = currentCase.InvestigationsPostnatalOther;
                        }
                    }

                }
            }

            mInvestigationsPostnatalDetailsWrapper = view.FindViewById<LinearLayout>(Resource.Id.observation_detail_fennovo_investigationpostnatals_details_wrapper);
            mAddInvestigationsPostnatalButton = view.FindViewById<Button>(Resource.Id.observation_detail_fennovo_investigationpostnatals_add_btn);
            // Keeps the current choices, appends a blank postnatal entry and rebuilds the rows.
            mAddInvestigationsPostnatalButton.Click += (object sender, EventArgs e) =>
            {
                populateInvestigationsPostnatalScreenToModel();
                LayoutInflater.From(Context).Inflate(Resource.Layout.fragment_observation_detail_fennovo_investigationsrow, mInvestigationsPostnatalDetailsWrapper, false);
                currentCase.InvestigationsPostnatals.Add(new InvestigationsPostnatal());
                loadInvestigationsPostnatal();
            };

            investigationsPostnatalAdapter = ArrayAdapter.CreateFromResource(
                   Activity, Resource.Array.fennovo_investigationspostnatalrings_array, Android.Resource.Layout.SimpleSpinnerItem);
            investigationsPostnatalAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            // Starts with one blank row when the case has no postnatal investigations.
            bool addFirstRowInvestigationPostnatals = true;
            if (currentCase.InvestigationsPostnatals != null)
            {
                if (currentCase.InvestigationsPostnatals.Count > 0)
                {
                    addFirstRowInvestigationPostnatals = false;
                }
            }
            if (addFirstRowInvestigationPostnatals == true)
            {
                currentCase.InvestigationsPostnatals.Add(new InvestigationsPostnatal());
            }

            loadInvestigationsPostnatal();


            if (GlobalClass.CurrentContributor.AllowPhotos)
            {
                mTakePhoto.Visibility = ViewStates.Visible;

                // The consent note next to the photo button is hidden for extra-field
                // institutions, for an observation not yet saved, and when the contributor is not
                // valid.
                if (GlobalClass.UsesExtraCaseFields(contributor.InstitutionCode) == true
                        || GlobalClass.CurrentContributor.AllowPhotos == false
                        || observation.Id <= 0
                        || GlobalClass.IsCurrentContributorValid == false
                        )
                {
                    mTakePhotoIncludeConsentMessage.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                mTakePhoto.Visibility = ViewStates.Gone;
                mTakePhotoIncludeConsentMessage.Visibility = ViewStates.Gone;
            }


            mStandardSexOfBabySpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_standard_sexgender);

            mStandardSexOfBabySpinner.Touch += (s, e) =>
            {
                clearFocus();
                e.Handled = false;
            };

            var standardSexOfBabySpinnerAdapter = ArrayAdapter.CreateFromResource(
                    Activity, Resource.Array.fennovo_childsex_array, Android.Resource.Layout.SimpleSpinnerItem);
            standardSexOfBabySpinnerAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            mStandardSexOfBabySpinner.Adapter = standardSexOfBabySpinnerAdapter;
            mStandardSexOfBabySpinner.SetSelection(standardSexOfBabySpinnerAdapter.GetPosition(currentCase.Gender));



            //Birth Type
            mBirthTypeSpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_standard_birth_type);

            mBirthTypeSpinner.Touch += (s, e) =>
            {
                clearFocus();
                e.Handled = false;
            };

            var birthTypeAdapter = ArrayAdapter.CreateFromResource(
                    Activity, Resource.Array.birth_type_array, Android.Resource.Layout.SimpleSpinnerItem);
            birthTypeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            mBirthTypeSpinner.Adapter = birthTypeAdapter;

            //Term Type
            mTermTypeSpinner = view.FindViewById<Spinner>(Resource.Id.observation_detail_standard_term_type);

            mTermTypeSpinner.Touch += (s, e) =>
            {
                clearFocus();
                e.Handled = false;
            };

            var termTypeAdapter = ArrayAdapter.CreateFromResource(
                    Activity, Resource.Array.term_type_array, Android.Resource.Layout.SimpleSpinnerItem);
            termTypeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            mTermTypeSpinner.Adapter = termTypeAdapter;


            mBirthTypeSpinner.SetSelection(birthTypeAdapter.GetPosition(currentCase.BirthType));
            mTermTypeSpinner.SetSelection(termTypeAdapter.GetPosition(currentCase.TermType));

            // The heading reads the observation title followed by its code in brackets, for
            // example "Title (X00.0)".
            mIcdCode.Text = observation.ObservationTitle + " (" + observation.ICDCode + ")";
            mMotherReferenceCodeET.Text = currentCase.MaternalId;
            mReference.Text = currentCase.CaseReference;
            mReferenceReadOnly.Text = currentCase.CaseReference;
            // The age is shown only for a case that already has a reference. A new case starts
            // blank, so register requires the age to be typed, or derives it from the date of
            // birth for extra-field institutions.
            mAge.Text = ((!string.IsNullOrEmpty(currentCase.CaseReference)) ? currentCase.AgeInDays.ToString() : "");
            mNotes.Text = observation.ObservationNote;

            // Greys the scan button once the reference has text and restores the orange colour
            // when it is emptied. A scan result placed in the box also triggers this.
            mReference.TextChanged += (object sender, Android.Text.TextChangedEventArgs e) =>
            {
                if (e.Text.ToString() != "")
                {
                    mBarcodeScanBtn.SetBackgroundColor(Color.Gray);
                }
                else
                {
                    mBarcodeScanBtn.SetBackgroundColor(GlobalClass.ZikaOrange);
                }
            };

            // A non-empty reference means the case is already registered. The reference becomes
            // read-only and the case-entry block is hidden; standard institutions also lock their
            // case fields. The read-only reference and the change-ICD button are shown, though
            // `btnVisibilityLogic` may hide that button again.
            if (currentCase.CaseReference.Trim() != "")
            {
                mReference.Enabled = false;

                if (GlobalClass.UsesExtraCaseFields(contributor.InstitutionCode) == false)
                {
                    mMotherReferenceCodeET.Enabled = false;
                    mAge.Enabled = false;
                    mStandardSexOfBabySpinner.Enabled = false;
                    mBirthTypeSpinner.Enabled = false;
                    mTermTypeSpinner.Enabled = false;

                    mCaseDetailsWrapper.Visibility = ViewStates.Gone;
                    mReferenceInfoBtn.Visibility = ViewStates.Gone;
                    mRegisterDetailsTitle.Visibility = ViewStates.Gone;
                }
                if (GlobalClass.UsesExtraCaseFields(contributor.InstitutionCode) == true)
                {
                    mCaseDetailsWrapper.Visibility = ViewStates.Gone;
                    mReferenceInfoBtn.Visibility = ViewStates.Gone;
                    mRegisterDetailsTitle.Visibility = ViewStates.Gone;
                }

                mReferenceReadOnlyWrapper.Visibility = ViewStates.Visible;
                mChangeIcdCodeBtn.Visibility = ViewStates.Visible;
            }
            else
            {
                // A new case: every case field is editable and the read-only reference and the
                // change-ICD button are hidden.
                mMotherReferenceCodeET.Enabled = true;
                mReference.Enabled = true;
                mAge.Enabled = true;
                mBirthTypeSpinner.Enabled = true;
                mTermTypeSpinner.Enabled = true;

                mCaseDetailsWrapper.Visibility = ViewStates.Visible;
                mReferenceReadOnlyWrapper.Visibility = ViewStates.Gone;
                mChangeIcdCodeBtn.Visibility = ViewStates.Gone;

            }

            if (currentCase.OnlineCaseGUID != Guid.Empty)
            {
                // A case with a non-empty online GUID cannot have this observation's code changed
                // from here.
                mChangeIcdCodeBtn.Visibility = ViewStates.Gone;
            }

            mDeleteObservationBtn.Click += (object sender, EventArgs e) =>
            {
                if (GlobalClass.IsCurrentContributorValid)
                {
                    // With a valid contributor, the delete goes ahead only when the case belongs
                    // to that contributor; otherwise the click does nothing. Without a valid
                    // contributor, the PIN dialog opens and `deleteObservation` runs as its
                    // callback.
                    if (currentCase.LocalContributorUUID == GlobalClass.CurrentContributor.LocalContributorUUID)
                    {
                        deleteObservation(null);
                    }
                }
                else
                {
                    // Any fragment already tagged "dialog" is removed in the same transaction that
                    // shows the new one, so two PIN dialogs never stack.
                    AndroidX.Fragment.App.FragmentTransaction ft = this.FragmentManager.BeginTransaction();
                    AndroidX.Fragment.App.Fragment prev = this.FragmentManager.FindFragmentByTag("dialog");
                    if (prev != null)
                    {
                        ft.Remove(prev);

                    }

                    var newPinFragment = ModalPinFragment.NewInstance();
                    newPinFragment.goToNextStageCallback = deleteObservation;
                    newPinFragment.Show(ft, "dialog");
                }
            };


            mTakePhoto.Click += BtnCamera_Click;

            mReferenceInfoBtn.Click += (object sender, EventArgs e) =>
            {
                var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                alert.SetTitle(Resource.String.observation_detail_referenceinfo_dialog_title);
                alert.SetMessage(Resource.String.observation_detail_referenceinfo_dialog_message);

                alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                {
                    return;
                });

                Dialog dialog = alert.Create();
                dialog.Show();
            };

            mRegisterBtn.Click += (object sender, EventArgs e) =>
            {
                // Register needs a valid contributor. Otherwise the PIN dialog opens without a
                // callback, unlike the delete and new-observation buttons.
                if (GlobalClass.IsCurrentContributorValid)
                {

                    // The reference is copied onto the observation before any validation, so it
                    // changes even when a check below fails.
                    observation.CaseReference = mReference.Text;

                    // -1 marks "not yet parsed"; `TryParse` or the date-of-birth rule below
                    // replaces it.
                    int ageInDays = -1;
                    string referenceToUse = mReference.Text.Trim();
                    bool goAhead = true;

                    var usesExtraCaseFieldsCheck = GlobalClass.UsesExtraCaseFields(contributor.InstitutionCode);

                    if (referenceToUse != "")
                    {
                        if (usesExtraCaseFieldsCheck)
                        {
                            bool facilityOk = false;
                            // A facility counts as valid when the choice is "other" and the free
                            // text is not empty, or when any non-blank facility is chosen. The
                            // blank first entry added for new cases fails this check.
                            if (mFacilitySpinner.SelectedItem.ToString().ToLower() == "other")
                            {
                                if (mFacilityOtherET.Text != "")
                                {
                                    facilityOk = true;
                                }
                            }
                            else if (mFacilitySpinner.SelectedItem.ToString() != "")
                            {
                                facilityOk = true;
                            }

                            if (facilityOk == false)
                            {
                                goAhead = false;

                                var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                                alert.SetTitle("Observation Record Error");
                                alert.SetMessage("You need to supply a valid facility");

                                alert.SetPositiveButton("Ok", (senderAlert, args) =>
                                {
                                    return;
                                });

                                Dialog dialog = alert.Create();
                                dialog.Show();
                            }
                        }


                        if (usesExtraCaseFieldsCheck)
                        {

                            bool dobOk = false;
                            // For extra-field institutions the baby's date of birth must be after
                            // 1 January 2000. An empty age is then filled in from that date.
                            if (currentCase.PatientDOB != null)
                            {
                                if (currentCase.PatientDOB.Value > new DateTime(2000, 1, 1))
                                {
                                    dobOk = true;
                                    if (mAge.Text == "")
                                    {
                                        // Whole days between now in UTC and the date of birth,
                                        // truncated. For example, 12.7 days gives 12, which is
                                        // written into the age box and parsed again below.
                                        ageInDays = (int)((DateTime.UtcNow - (currentCase.PatientDOB.Value)).TotalDays);
                                        mAge.Text = ageInDays.ToString();
                                    }
                                }
                            }

                            if (dobOk == false)
                            {
                                goAhead = false;

                                var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                                alert.SetTitle("Observation Record Error");
                                alert.SetMessage("You need to supply a valid date of birth");

                                alert.SetPositiveButton("Ok", (senderAlert, args) =>
                                {
                                    return;
                                });

                                Dialog dialog = alert.Create();
                                dialog.Show();
                            }
                        }

                        // The age box must hold an integer. For extra-field institutions it may
                        // just have been derived from the date of birth.
                        if (!Int32.TryParse(mAge.Text, out ageInDays))
                        {
                            goAhead = false;

                            var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                            alert.SetTitle("Observation Record Error");
                            alert.SetMessage("You need to supply a valid age in days");

                            alert.SetPositiveButton("Ok", (senderAlert, args) =>
                            {
                                return;
                            });

                            Dialog dialog = alert.Create();
                            dialog.Show();
                        }

                        // Every failed check shows its own dialog, so several error dialogs can
                        // open from one press. Saving runs only if none failed.
                        if (goAhead)
                        {
                            //will be 0 if just created a new case and never saved it before
                            //OR if this is a new observation and there is a case above, then the case details need to be saved
                            if ((this.currentCase.Id != 0) && (GlobalClass.UsesExtraCaseFields(contributor.InstitutionCode) == false))
                            {
                                saveObservation();
                            }
                            else
                            {
                                // A new case whose reference is already in the database is flagged
                                // here. `saveCaseAndObservation` then shows the error after
                                // copying the screen into the model.
                                bool caseIsNewButAlreadyExistsInDb = false;
                                if (MainActivity.Database.GetCase(referenceToUse) != null && this.currentCase.Id <= 0)
                                {
                                    caseIsNewButAlreadyExistsInDb = true;
                                }


                                bool somethingNotFilled = false;
                                // Standard institutions need a birth type and a term type. If
                                // either spinner shows a blank entry, the user is asked to
                                // confirm; Yes saves anyway and No does nothing.
                                if (!usesExtraCaseFieldsCheck)
                                {
                                    if ((string)mTermTypeSpinner.SelectedItem == "" || (string)mBirthTypeSpinner.SelectedItem == "")
                                    {
                                        somethingNotFilled = true;
                                    }
                                }

                                if (somethingNotFilled == true)
                                {
                                    var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                                    alert.SetTitle("Validation");
                                    alert.SetMessage("Not all data has been filled in, would you like to proceed anyway?");

                                    alert.SetPositiveButton("Yes", (senderAlert, args) =>
                                    {
                                        goAhead = true;
                                        saveCaseAndObservation(caseIsNewButAlreadyExistsInDb, referenceToUse, ageInDays, (string)this.mBirthTypeSpinner.SelectedItem, (string)this.mTermTypeSpinner.SelectedItem);
                                    });

                                    alert.SetNegativeButton("No", (senderAlert, args) =>
                                    {
                                        goAhead = false;
                                    });

                                    Dialog dialog = alert.Create();
                                    dialog.Show();
                                }
                                else
                                {
                                    saveCaseAndObservation(caseIsNewButAlreadyExistsInDb, referenceToUse, ageInDays, (string)this.mBirthTypeSpinner.SelectedItem, (string)this.mTermTypeSpinner.SelectedItem);
                                }



                            }
                        }

                    }
                    else
                    {
                        // An empty or whitespace-only reference stops registration with this
                        // dialog.
                        var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                        alert.SetTitle("Observation Record Error");
                        alert.SetMessage("You need to supply a valid reference");

                        alert.SetPositiveButton("Ok", (senderAlert, args) =>
                        {
                            return;
                        });

                        Dialog dialog = alert.Create();
                        dialog.Show();
                    }

                }
                else
                {

                    AndroidX.Fragment.App.FragmentTransaction ft = this.FragmentManager.BeginTransaction();
                    AndroidX.Fragment.App.Fragment prev = this.FragmentManager.FindFragmentByTag("dialog");
                    if (prev != null)
                    {
                        ft.Remove(prev);

                    }

                    var newPinFragment = ModalPinFragment.NewInstance();
                    newPinFragment.Show(ft, "dialog");
                }
            };

            mReturnToMainMenuBtn.Click += (object sender, EventArgs e) =>
            {
                returnToMainMenu();
            };

            mNewObservationBtn.Click += (object sender, EventArgs e) =>
            {
                if (GlobalClass.IsCurrentContributorValid)
                {
                    // `null` fills the object parameter that lets `addNewObservation` also serve
                    // as the PIN dialog callback.
                    addNewObservation(null);
                }
                else
                {
                    AndroidX.Fragment.App.FragmentTransaction ft = this.FragmentManager.BeginTransaction();
                    AndroidX.Fragment.App.Fragment prev = this.FragmentManager.FindFragmentByTag("dialog");
                    if (prev != null)
                    {
                        ft.Remove(prev);

                    }

                    var newPinFragment = ModalPinFragment.NewInstance();
                    newPinFragment.goToNextStageCallback = addNewObservation;
                    newPinFragment.Show(ft, "dialog");
                }
            };

            // Publishes a copy of this observation, flagged for ICD editing, as the global editing
            // log, and sets the current case. It then reopens the observation tab, clearing the
            // activities above it. The next detail fragment detects the flag and keeps this
            // record's Id, UUID, note and case link.
            mChangeIcdCodeBtn.Click += (object sender, EventArgs e) =>
            {
                Intent mainActivity = new Intent(Activity, typeof(MainTabActivity));
                mainActivity.AddFlags(ActivityFlags.ClearTop);

                observation.EditingIcdCode = true;
                GlobalClass.EditingObservationLog = new ObservationLog(observation);
                GlobalClass.EditingObservationLog.EditingIcdCode = true;

                GlobalClass.CurrentCase = currentCase;

                // Marks the case as no longer in initial recording; `btnVisibilityLogic` reads
                // this flag.
                GlobalClass.CurrentCase.InitialCaseRecording = false;
                mainActivity.PutExtra(MainTabActivity.TABRESOURCE, Resource.Id.menu_observation);
                StartActivity(mainActivity);


            };

            // Media and button visibility are set last because they read fields assigned
            // throughout this method.
            loadScrollingImages();

            mBarcodeScanBtn.Click += BarcodeBtn_Click;


            btnVisibilityLogic();
            return view;
        }

        /// <summary>
        /// Hides the keyboard for whichever text box currently holds focus. Only one view can have
        /// focus, so the method stops after the first match; the notes box is the last one checked.
        /// </summary>
        private void clearFocus()
        {
            InputMethodManager imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);

            if (mReference.HasFocus)
            {
                mReference.ClearFocus();
                imm.HideSoftInputFromWindow(mReference.WindowToken, 0);
                return;
            }

            if (mAge.HasFocus)
            {
                mAge.ClearFocus();
                imm.HideSoftInputFromWindow(mAge.WindowToken, 0);
                return;
            }

            if (mMaternalIdET.HasFocus)
            {
                mMaternalIdET.ClearFocus();
                imm.HideSoftInputFromWindow(mMaternalIdET.WindowToken, 0);
                return;
            }

            if (mEthnicityOtherET.HasFocus)
            {
                mEthnicityOtherET.ClearFocus();
                imm.HideSoftInputFromWindow(mEthnicityOtherET.WindowToken, 0);
                return;
            }

            if (mHistoryOfGeneticConditionDetailsET.HasFocus)
            {
                mHistoryOfGeneticConditionDetailsET.ClearFocus();
                imm.HideSoftInputFromWindow(mHistoryOfGeneticConditionDetailsET.WindowToken, 0);
                return;
            }

            if (mBirthWeight.HasFocus)
            {
                mBirthWeight.ClearFocus();
                imm.HideSoftInputFromWindow(mBirthWeight.WindowToken, 0);
                return;
            }

            if (mBirthLength.HasFocus)
            {
                mBirthLength.ClearFocus();
                imm.HideSoftInputFromWindow(mBirthLength.WindowToken, 0);
                return;
            }

            if (mHeadCircumference.HasFocus)
            {
                mHeadCircumference.ClearFocus();
                imm.HideSoftInputFromWindow(mHeadCircumference.WindowToken, 0);
                return;
            }

            if (mDeceasedDetailsET.HasFocus)
            {
                mDeceasedDetailsET.ClearFocus();
                imm.HideSoftInputFromWindow(mDeceasedDetailsET.WindowToken, 0);
                return;
            }

            if (mInvestigationsPrenatalOtherET.HasFocus)
            {
                mInvestigationsPrenatalOtherET.ClearFocus();
                imm.HideSoftInputFromWindow(mInvestigationsPrenatalOtherET.WindowToken, 0);
                return;
            }

            if (mInvestigationsPostnatalOtherET.HasFocus)
            {
                mInvestigationsPostnatalOtherET.ClearFocus();
                imm.HideSoftInputFromWindow(mInvestigationsPostnatalOtherET.WindowToken, 0);
                return;
            }

            if (mNotes.HasFocus)
            {
                mNotes.ClearFocus();
                imm.HideSoftInputFromWindow(mNotes.WindowToken, 0);
            }
        }

        /// <summary>
        /// Copies each referral row's details text into the model, finding rows by their
        /// "referralrow_" tag and index. Dates are not copied here because the date picker writes
        /// them into the model directly.
        /// </summary>
        private void populateReferralsScreenToModel()
        {
            for (int i = 0; i < currentCase.Referrals.Count; i++)
            {
                var row = mReferredDetailsWrapper.FindViewWithTag("referralrow_" + i.ToString());
                if (row != null)
                {
                    EditText detailsOfReferralET = row.FindViewById<EditText>(Resource.Id.observation_detail_fennovo_referral_details);
                    currentCase.Referrals[i].ReferralDetails = detailsOfReferralET.Text;
                }
            }
        }

        /// <summary>
        /// Rebuilds all referral rows from the model. The first loop keeps typed details only when
        /// the old rows are still attached; callers that clear the wrapper first call
        /// `populateReferralsScreenToModel` beforehand.
        /// </summary>
        private void loadReferrals()
        {
            for (int i = 0; i < currentCase.Referrals.Count; i++)
            {
                var row = mReferredDetailsWrapper.FindViewWithTag("referralrow_" + i.ToString());
                if (row != null)
                {
                    EditText detailsOfReferralET = row.FindViewById<EditText>(Resource.Id.observation_detail_fennovo_referral_details);
                    currentCase.Referrals[i].ReferralDetails = detailsOfReferralET.Text;
                }
            }

            mReferredDetailsWrapper.RemoveAllViews();

            for (int i = 0; i < currentCase.Referrals.Count; i++)
            {
                var viewForRow = LayoutInflater.From(Context).Inflate(Resource.Layout.fragment_observation_detail_fennovo_referraldetailsrow, mReferredDetailsWrapper, false);
                // The row tag encodes the list index, so a lookup by tag maps a row to
                // `Referrals[i]`. After any removal the rows are rebuilt and renumbered.
                viewForRow.Tag = "referralrow_" + i.ToString();

                var detailsOfReferralET = viewForRow.FindViewById<EditText>(Resource.Id.observation_detail_fennovo_referral_details);
                var dateOfReferralET = viewForRow.FindViewById<EditText>(Resource.Id.observation_detail_fennovo_referral_date);

                detailsOfReferralET.Text = currentCase.Referrals[i].ReferralDetails;
                if (currentCase.Referrals[i].ReferralDate != null)
                {
                    dateOfReferralET.Text = currentCase.Referrals[i].ReferralDate.Value.ToShortDateString();
                }

                var deleteReferralBtn = viewForRow.FindViewById<Button>(Resource.Id.observation_detail_fennovo_refferal_delete_btn);
                deleteReferralBtn.Tag = i;
                deleteReferralBtn.Click += (object sender, EventArgs e) =>
                {
                    // The index comes from the button's tag. Deleting row 1 of 3 removes
                    // `Referrals[1]`, and the rebuild turns the old row 2 into "referralrow_1".
                    var referralIndex = Convert.ToInt32(((Button)sender).Tag);
                    if (referralIndex <= currentCase.Referrals.Count - 1)
                    {
                        populateReferralsScreenToModel();
                        currentCase.Referrals.RemoveAt(referralIndex);
                        // Clearing the wrapper here means the copy loop inside `loadReferrals`
                        // finds no rows. That is why `populateReferralsScreenToModel` runs just
                        // before the removal.
                        mReferredDetailsWrapper.RemoveAllViews();
                        loadReferrals();
                    }
                };

                var dateOfReferralBtn = viewForRow.FindViewById<Button>(Resource.Id.observation_detail_fennovo_refferal_date_btn);
                dateOfReferralBtn.Tag = i;

                dateOfReferralET.Tag = i;

                // Opens the shared popup at this referral's date, or at now when the date is
                // missing or the index is out of range.
                dateOfReferralBtn.Click += (object sender, EventArgs e) =>
                {
                    mPreviewDatePopupTitle.Text = "Referral Date";
                    var thisIndex = Convert.ToInt32(((Button)sender).Tag);
                    if (thisIndex <= currentCase.Referrals.Count - 1)
                    {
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

                    if (selectDelegate != null)
                    {
                        mSelectButton.Click -= selectDelegate;
                    }

                    // The delegate writes into `Referrals[thisIndex]` and updates the date box of
                    // the row that was built in this loop pass, captured by the closure.
                    selectDelegate = (object sender2, EventArgs e2) =>
                    {
                        mPreviewView.Visibility = ViewStates.Gone;
                        mPreviewDatePopupTitle.Text = "";

                        currentCase.Referrals[thisIndex].ReferralDate = mPreviewDatePopupDP.DateTime;


                        var therow = mReferredDetailsWrapper.FindViewWithTag("referralrow_" + thisIndex.ToString());
                        if (therow != null)
                        {
                            dateOfReferralET.Text = currentCase.Referrals[thisIndex].ReferralDate.Value.ToShortDateString();

                        }

                    };


                    mSelectButton.Click += selectDelegate;
                };

                mReferredDetailsWrapper.AddView(viewForRow);
            }
        }

        /// <summary>
        /// Copies each counselling row's spinner choice into the model, finding rows by the
        /// "counsellingrow_" tag and index.
        /// </summary>
        private void populateCounsellingScreenToModel()
        {
            for (int i = 0; i < currentCase.CounsellingGivenBy.Count; i++)
            {
                var row = mCounsellingDetailsWrapper.FindViewWithTag("counsellingrow_" + i.ToString());
                if (row != null)
                {
                    var counsellingSpinner = row.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_counselling_spinner);
                    currentCase.CounsellingGivenBy[i].CounsellingGivenBy = (string)counsellingSpinner.SelectedItem;

                }
            }

        }

        /// <summary>
        /// Rebuilds all counselling rows from the model without reading the screen first. Callers
        /// that must keep unsaved choices call `populateCounsellingScreenToModel` beforehand.
        /// </summary>
        private void loadCounselling()
        {
            mCounsellingDetailsWrapper.RemoveAllViews();

            for (int i = 0; i < currentCase.CounsellingGivenBy.Count; i++)
            {
                var viewForRow = LayoutInflater.From(Context).Inflate(Resource.Layout.fragment_observation_detail_fennovo_counsellinggivenrow, mCounsellingDetailsWrapper, false);
                viewForRow.Tag = "counsellingrow_" + i.ToString();

                var counsellingSpinner = viewForRow.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_counselling_spinner);
                counsellingSpinner.Tag = i;

                counsellingSpinner.Adapter = councellingAdapter;
                counsellingSpinner.SetSelection(councellingAdapter.GetPosition(currentCase.CounsellingGivenBy[i].CounsellingGivenBy));

                // Writes the choice into the model as soon as it changes, using the spinner's tag
                // as the index. Programmatic selections made while building the rows can also fire
                // this handler.
                counsellingSpinner.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs ev) =>
                {
                    var thisSpinner = (Spinner)sender;
                    var thisIndex = Convert.ToInt32(thisSpinner.Tag);
                    currentCase.CounsellingGivenBy[thisIndex].CounsellingGivenBy = (string)thisSpinner.SelectedItem;
                };

                var deleteCounsellingBtn = viewForRow.FindViewById<Button>(Resource.Id.observation_detail_fennovo_counselling_delete_btn);
                deleteCounsellingBtn.Tag = i;

                // Counselling rows are deleted at once, without the confirmation dialog the
                // investigation rows use.
                deleteCounsellingBtn.Click += (object sender, EventArgs e) =>
                {
                    populateCounsellingScreenToModel();
                    var thisIndex = Convert.ToInt32(((Button)sender).Tag);
                    if (thisIndex <= currentCase.CounsellingGivenBy.Count - 1)
                    {
                        currentCase.CounsellingGivenBy.RemoveAt(thisIndex);
                    }
                    loadCounselling();
                };

                mCounsellingDetailsWrapper.AddView(viewForRow);
            }
        }

        /// <summary>
        /// Copies each prenatal row's spinner choice into the model, finding rows by the
        /// "investigationsprenatalrow_" tag and index.
        /// </summary>
        private void populateInvestigationsPrenatalScreenToModel()
        {
            for (int i = 0; i < currentCase.InvestigationsPrenatals.Count; i++)
            {
                var row = mInvestigationsPrenatalDetailsWrapper.FindViewWithTag("investigationsprenatalrow_" + i.ToString());
                if (row != null)
                {
                    var prenatalSpinner = row.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_investigations_spinner);
                    currentCase.InvestigationsPrenatals[i].InvestigationPrenatal = (string)prenatalSpinner.SelectedItem;
                }
            }

        }

        /// <summary>
        /// Rebuilds the prenatal rows from the model. Every row shares
        /// `investigationsPrenatalAdapter` and the single "other" text box.
        /// </summary>
        private void loadInvestigationsPrenatal()
        {
            mInvestigationsPrenatalDetailsWrapper.RemoveAllViews();

            for (int i = 0; i < currentCase.InvestigationsPrenatals.Count; i++)
            {
                var viewForRow = LayoutInflater.From(Context).Inflate(Resource.Layout.fragment_observation_detail_fennovo_investigationsrow, mInvestigationsPrenatalDetailsWrapper, false);
                viewForRow.Tag = "investigationsprenatalrow_" + i.ToString();



                var prenatalSpinner = viewForRow.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_investigations_spinner);
                prenatalSpinner.Tag = i;
                prenatalSpinner.Adapter = investigationsPrenatalAdapter;

                // After storing this row's choice, scans every prenatal entry. The shared "other"
                // box stays visible while any entry contains "other", so changing one row cannot
                // hide text another row still needs.
                prenatalSpinner.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs ev) =>
                {
                    bool includesOtherText = false;
                    var thisSpinner = (Spinner)sender;
                    var thisIndex = Convert.ToInt32(thisSpinner.Tag);
                    currentCase.InvestigationsPrenatals[thisIndex].InvestigationPrenatal = (string)thisSpinner.SelectedItem;

                    if (currentCase.InvestigationsPrenatals != null)
                    {
                        foreach (var investPrenatal in currentCase.InvestigationsPrenatals)
                        {
                            if (investPrenatal.InvestigationPrenatal != null)
                            {
                                if (investPrenatal.InvestigationPrenatal.ToLower().Contains("other"))
                                {
                                    includesOtherText = true;
                                }
                            }

                        }
                    }
                    if (includesOtherText == true)
                    {
                        mInvestigationsPrenatalOtherET.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        mInvestigationsPrenatalOtherET.Visibility = ViewStates.Gone;
                    }
                };

                prenatalSpinner.SetSelection(investigationsPrenatalAdapter.GetPosition(currentCase.InvestigationsPrenatals[i].InvestigationPrenatal));


                var deleteInvestigationPrenatalBtn = viewForRow.FindViewById<Button>(Resource.Id.observation_detail_fennovo_investigations_delete_btn);
                deleteInvestigationPrenatalBtn.Tag = i;

                // Copies all choices into the model first, then asks for confirmation. Only OK
                // removes the entry, after a bounds check, and rebuilds the rows.
                deleteInvestigationPrenatalBtn.Click += (object sender, EventArgs e) =>
                {
                    populateInvestigationsPrenatalScreenToModel();
                    var thisIndex = Convert.ToInt32(((Button)sender).Tag);

                    var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                    alert.SetTitle("Delete Prenatal Investigation");
                    alert.SetMessage("Are you sure you want to delete Prenatal Investigation");

                    alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                    {
                        if (thisIndex <= currentCase.InvestigationsPrenatals.Count - 1)
                        {
                            currentCase.InvestigationsPrenatals.RemoveAt(thisIndex);
                        }
                        loadInvestigationsPrenatal();
                    });

                    alert.SetNegativeButton("No", (senderAlert, args) =>
                    {
                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();
                };

                mInvestigationsPrenatalDetailsWrapper.AddView(viewForRow);
            }
        }

        /// <summary>
        /// Copies each postnatal row's spinner choice into the model, finding rows by the
        /// "investigationspostnatalrow_" tag and index.
        /// </summary>
        private void populateInvestigationsPostnatalScreenToModel()
        {
            for (int i = 0; i < currentCase.InvestigationsPostnatals.Count; i++)
            {
                var row = mInvestigationsPostnatalDetailsWrapper.FindViewWithTag("investigationspostnatalrow_" + i.ToString());
                if (row != null)
                {
                    var postnatalSpinner = row.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_investigations_spinner);
                    currentCase.InvestigationsPostnatals[i].InvestigationPostnatal = (string)postnatalSpinner.SelectedItem;
                }
            }

        }

        /// <summary>
        /// Rebuilds the postnatal rows. Postnatal rows reuse the same row layout as prenatal rows
        /// but their own adapter and tag prefix.
        /// </summary>
        private void loadInvestigationsPostnatal()
        {
            mInvestigationsPostnatalDetailsWrapper.RemoveAllViews();

            for (int i = 0; i < currentCase.InvestigationsPostnatals.Count; i++)
            {
                var viewForRow = LayoutInflater.From(Context).Inflate(Resource.Layout.fragment_observation_detail_fennovo_investigationsrow, mInvestigationsPostnatalDetailsWrapper, false);
                viewForRow.Tag = "investigationspostnatalrow_" + i.ToString();

                var postnatalSpinner = viewForRow.FindViewById<Spinner>(Resource.Id.observation_detail_fennovo_investigations_spinner);
                postnatalSpinner.Tag = i;

                postnatalSpinner.Adapter = investigationsPostnatalAdapter;

                postnatalSpinner.SetSelection(investigationsPostnatalAdapter.GetPosition(currentCase.InvestigationsPostnatals[i].InvestigationPostnatal));

                // Same scan as the prenatal handler. It also toggles the title above the postnatal
                // "other" box.
                postnatalSpinner.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs ev) =>
                {
                    bool includesOtherText = false;
                    var thisSpinner = (Spinner)sender;
                    var thisIndex = Convert.ToInt32(thisSpinner.Tag);
                    currentCase.InvestigationsPostnatals[thisIndex].InvestigationPostnatal = (string)thisSpinner.SelectedItem;

                    if (currentCase.InvestigationsPostnatals != null)
                    {
                        foreach (var investPostnatal in currentCase.InvestigationsPostnatals)
                        {
                            if (investPostnatal.InvestigationPostnatal != null)
                            {
                                if (investPostnatal.InvestigationPostnatal.ToLower().Contains("other"))
                                {
                                    includesOtherText = true;
                                }
                            }

                        }
                    }
                    if (includesOtherText == true)
                    {
                        mInvestigationsPostnatalOtherET.Visibility = ViewStates.Visible;
                        mInvestigationsPostnatalOtherTitle.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        mInvestigationsPostnatalOtherET.Visibility = ViewStates.Gone;
                        mInvestigationsPostnatalOtherTitle.Visibility = ViewStates.Gone;
                    }
                };

                var deleteInvestigationPrenatalBtn = viewForRow.FindViewById<Button>(Resource.Id.observation_detail_fennovo_investigations_delete_btn);
                deleteInvestigationPrenatalBtn.Tag = i;

                // Confirms before removing the postnatal entry, then rebuilds the rows.
                deleteInvestigationPrenatalBtn.Click += (object sender, EventArgs e) =>
                {
                    populateInvestigationsPostnatalScreenToModel();
                    var thisIndex = Convert.ToInt32(((Button)sender).Tag);

                    var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                    alert.SetTitle("Delete Postnatals Investigation");
                    alert.SetMessage("Are you sure you want to delete Postnatal Investigation");

                    alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                    {
                        if (thisIndex <= currentCase.InvestigationsPostnatals.Count - 1)
                        {
                            currentCase.InvestigationsPostnatals.RemoveAt(thisIndex);
                        }
                        loadInvestigationsPostnatal();
                    });

                    alert.SetNegativeButton("No", (senderAlert, args) =>
                    {
                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();

                };

                mInvestigationsPostnatalDetailsWrapper.AddView(viewForRow);
            }
        }

        private void closeDocumentCheckList()
        {
            mDocumentCheckListPopup.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Fills the checklist popup with one labelled row per entry for the observation's
        /// `IDCode`. Rows are cleared first so repeated calls do not duplicate them.
        /// </summary>
        private void loadDocumentCheckList()
        {
            mDocumentCheckListContainer.RemoveAllViews();

            bool goGetList = false;
            if (dcl == null)
            {
                goGetList = true;
            }
            else if (dcl.Count == 0)
            {
                goGetList = true;
            }

            if (goGetList == true)
            {
                dcl = MainActivity.Database.GetDocumentCheckListSimple(observation.IDCode);
            }

            for (int i = 0; i < dcl.Count; i++)
            {
                var row = LayoutInflater.From(Context).Inflate(Resource.Layout.fragment_observation_detail_document_check_list_row, mDocumentCheckListContainer, false);
                row.Tag = "coumentchecklistmajorrow_" + i.ToString();

                var tv = row.FindViewById<TextView>(Resource.Id.observation_detail_document_check_list_row_label);
                tv.Text = dcl[i].DocumentCheckListEnglish;
                tv.Tag = i;

                mDocumentCheckListContainer.AddView(row);
            }

        }

        /// <summary>
        /// Resets the shared date popup for its next use. The Select delegate stays attached until
        /// a date button replaces it.
        /// </summary>
        private void closePreview()
        {
            mPreviewDatePopupTitle.Text = "";
            mPreviewDatePopupDP.DateTime = DateTime.Now;
            GC.Collect();
            mPreviewView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// The object parameter lets this method be assigned as the PIN dialog's
        /// `goToNextStageCallback`. It resets the global editing log and sets the current case
        /// before opening the tab activity.
        /// </summary>
        private void addNewObservation(object fakeObj)
        {
            GlobalClass.EditingObservationLog = new ObservationLog();
            GlobalClass.CurrentCase = currentCase;

            bool goToZikaAnomallies = false;
            var observeLogsWithCaseUUID = MainActivity.Database.GetObservationLogsFromCaseUUID(currentCase.CaseUUID);

            foreach (var oblog in observeLogsWithCaseUUID)
            {
                // If any existing observation of this case has one of the four listed codes, the
                // new observation starts on the anomalies tab, with its extra flag. Otherwise it
                // starts on the observation tab.
                if (oblog.ICDCode == "Z20.8" || oblog.ICDCode == "A92.5" || oblog.ICDCode == "P35.4" || oblog.ICDCode == "U06.9")
                {
                    goToZikaAnomallies = true;
                }
            }

            GlobalClass.EditingObservationLog = new ObservationLog();
            GlobalClass.CurrentCase = currentCase;

            Intent mainActivity = new Intent(Activity, typeof(MainTabActivity));
            mainActivity.AddFlags(ActivityFlags.ClearTop);

            if (goToZikaAnomallies)
            {
                mainActivity.PutExtra(MainTabActivity.TABRESOURCE, Resource.Id.menu_zika_anomalies);
                mainActivity.PutExtra(MainTabActivity.GOTOZIKAANOMALIES, true);
            }
            else
            {
                mainActivity.PutExtra(MainTabActivity.TABRESOURCE, Resource.Id.menu_observation);
            }

            StartActivity(mainActivity);
        }

        /// <summary>
        /// Clears the global case and editing log so the main menu starts with no case selected,
        /// then clears the activities above it.
        /// </summary>
        private void returnToMainMenu()
        {
            GlobalClass.CurrentCase = new Cases();
            GlobalClass.EditingObservationLog = new ObservationLog();
            Intent mainActivity = new Intent(Activity, typeof(MainActivity));
            mainActivity.AddFlags(ActivityFlags.ClearTop);
            StartActivity(mainActivity);
        }

        /// <summary>
        /// Recomputes the visibility of the buttons and banners from the current `observation`,
        /// `currentCase` and contributor. It runs at the end of view creation, after each save or
        /// delete, after a video capture and on resume.
        /// </summary>
        private void btnVisibilityLogic()
        {
            bool editingLog = false;

            if (editingLog == true || observation != null)
            {
                if (observation.EditingIcdCode == true) editingLog = true;
            }

            // The change-ICD button can appear only when the screen was opened from the
            // observation log. It is hidden during initial case recording and while a code change
            // is under way.
            if (fromObservationLog == false)
            {
                mChangeIcdCodeBtn.Visibility = ViewStates.Gone;
            }
            else
            {
                mChangeIcdCodeBtn.Visibility = ViewStates.Visible;
            }


            if (currentCase.InitialCaseRecording == true || editingLog == true)
            {
                mChangeIcdCodeBtn.Visibility = ViewStates.Gone;
            }



            if (editingLog == true)
            {
                mEditingMessageWrapper.Visibility = ViewStates.Visible;
            }
            else
            {
                mEditingMessageWrapper.Visibility = ViewStates.Gone;
            }

            // The banner shows the prefix followed by the code being replaced. The last assignment
            // wins: Invisible keeps the banner's space in the layout, where Gone would not.
            mEditingMessage.Text = this.Context.GetString(Resource.String.observation_detail_editing_message_prefix) + " " + oldCode;
            mEditingMessageWrapper.Visibility = ((editingLog == true) ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible);


            // A saved observation, with Id above 0, turns Register into Update and shows the
            // delete and new-observation buttons.
            if (observation.Id > 0)
            {
                mRegisterBtn.Text = this.Context.GetString(Resource.String.observation_detail_update);
                mDeleteObservationBtn.Visibility = ViewStates.Visible;
                mNewObservationBtn.Visibility = ViewStates.Visible;
            }
            else
            {
                mRegisterBtn.Text = this.Context.GetString(Resource.String.observation_detail_register);
                mDeleteObservationBtn.Visibility = ViewStates.Gone;
                mNewObservationBtn.Visibility = ViewStates.Gone;
            }

            // A case with a reference cannot be rescanned, so the barcode button is hidden.
            if (!string.IsNullOrEmpty(currentCase.CaseReference))
            {
                mBarcodeScanBtn.Visibility = ViewStates.Gone;
            }

            // Photo and video controls require a saved observation, a valid contributor and a
            // contributor allowed to take photos. Otherwise they are hidden and disabled.
            if (observation.Id > 0 && GlobalClass.IsCurrentContributorValid)
            {
                if (GlobalClass.CurrentContributor.AllowPhotos)
                {
                    mTakePhotoVideoWrapper.Visibility = ViewStates.Visible;
                    mTakePhoto.Visibility = ViewStates.Visible;
                    mTakePhoto.Enabled = true;

                    mTakeVideo.Visibility = ViewStates.Visible;
                    mTakeVideo.Enabled = true;

                    mSuggestionForTakingPhotoTextview.Visibility = ViewStates.Visible;

                    if (GlobalClass.UsesExtraCaseFields(GlobalClass.CurrentContributor.InstitutionCode) == true)
                    {
                        mTakePhotoIncludeConsentMessage.Visibility = ViewStates.Gone;
                    }
                }
            }
            else
            {
                mTakePhotoVideoWrapper.Visibility = ViewStates.Gone;

                mTakePhoto.Visibility = ViewStates.Gone;
                mTakePhoto.Enabled = false;

                mTakeVideo.Visibility = ViewStates.Gone;
                mTakeVideo.Enabled = false;

                mSuggestionForTakingPhotoTextview.Visibility = ViewStates.Gone;

            }
        }

        /// <summary>
        /// The object parameter lets this method be the PIN dialog's callback. Nothing happens for
        /// an unsaved observation.
        /// </summary>
        private void deleteObservation(object fakeObj)
        {
            if (observation.Id > 0)
            {
                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                alert.SetTitle(Resource.String.delete_dialog_title);
                alert.SetMessage(Resource.String.delete_dialog_message);

                alert.SetPositiveButton(Resource.String.message_yes, (senderAlert, args) =>
                {
                    if (observation.Id > 0)
                    {
                        int rows = 0;
                        // `rows` receives the number of rows deleted by reference, but the result
                        // is not checked before the local state is reset.
                        MainActivity.Database.DeleteObservationLog(observation, ref rows);
                        observation = new ObservationLog();
                        // Flags the observation and case lists to reload, then leaves the screen
                        // by pressing back on the UI thread.
                        GlobalClass.ReloadObservationList = true;
                        GlobalClass.ReloadCasesList = true;

                        GlobalClass.EditingObservationLog = new ObservationLog();

                        btnVisibilityLogic();
                        Activity.RunOnUiThread(() => { Activity.OnBackPressed(); });
                    }

                });

                alert.SetNegativeButton(Resource.String.message_no, (senderAlert, args) =>
                {
                });

                Dialog dialog = alert.Create();
                dialog.Show();
            }
        }

        /// <summary>
        /// Copies every screen value into `currentCase`, then either shows the duplicate-reference
        /// error or saves through `saveCaseThenObservationWithContributor`. A PIN dialog is the
        /// last resort.
        /// </summary>
        private void saveCaseAndObservation(bool caseIsNewButAlreadyExistsInDb, string referenceToUse, int ageInDays, string birthType, string termType)
        {
            currentCase.CaseReference = referenceToUse;
            currentCase.AgeInDays = ageInDays;
            currentCase.BirthType = birthType;
            currentCase.TermType = termType;
            if (GlobalClass.IsCurrentContributorValid)
            {


                bool usesExtraCaseFields = false;
                // The extra-field layout also applies when `GlobalClass.BuildFennovo` is set,
                // regardless of the institution.
                if (GlobalClass.UsesExtraCaseFields(GlobalClass.CurrentContributor.InstitutionCode) == true || GlobalClass.BuildFennovo == true)
                {
                    usesExtraCaseFields = true;
                }

                if (usesExtraCaseFields)
                {
                    currentCase.MaternalId = mMaternalIdET.Text;
                }
                else
                {
                    currentCase.MaternalId = mMotherReferenceCodeET.Text;
                }

                // The facility fields stay untouched when the spinner has no selected item. The
                // free text is kept only for "other" and cleared otherwise.
                if (mFacilitySpinner.SelectedItem != null)
                {

                    currentCase.Facility = this.mFacilitySpinner.SelectedItem.ToString().Trim();
                    
                    if (mFacilitySpinner.SelectedItem.ToString().ToLower() == "other")
                    {
                        currentCase.FacilityOther = mFacilityOtherET.Text;
                    }
                    else
                    {
                        currentCase.FacilityOther = "";
                    }
                }

                // Each spinner value is cast to string and must not be null where `ToLower`
                // follows.
                currentCase.Ethnicity = (string)mEthnicitySpinner.SelectedItem;
                if (currentCase.Ethnicity.ToLower() == "other")
                {
                    currentCase.EthnicityOther = mEthnicityOtherET.Text;
                }

                currentCase.PreviousPregnancies_Live = (string)mPreviousPregnanciesLiveSpinner.SelectedItem;
                currentCase.PreviousPregnancies_Miscarriage = (string)mPreviousPregnanciesMiscarriageSpinner.SelectedItem;
                currentCase.PreviousPregnancies_StillBirth = (string)mPreviousPregnanciesStillBirthSpinner.SelectedItem;
                currentCase.PreviousPregnancies_FetalAnomalyTop = (string)mPreviousPregnanciesFetalAnomalyTOPSpinner.SelectedItem;
                currentCase.PreviousPregnancies_OtherTOP = (string)mPreviousPregnanciesTOPOtherSpinner.SelectedItem;

                currentCase.HistoryOfGeneticCondition = (string)mHistoryOfGeneticConditionSpinner.SelectedItem;
                if (currentCase.HistoryOfGeneticCondition.ToLower() == "yes")
                {
                    currentCase.HistoryOfGeneticConditionDetails = mHistoryOfGeneticConditionDetailsET.Text;
                }

                currentCase.CurrentPregnancy = (string)mCurrentPregnancySpinner.SelectedItem;

                currentCase.OutcomeOfBirth = (string)mOutcomeOfBirthSpinner.SelectedItem;
                if (usesExtraCaseFields)
                {
                    currentCase.Gender = (string)mGenderSpinner.SelectedItem;
                }
                else
                {
                    currentCase.Gender = (string)mStandardSexOfBabySpinner.SelectedItem;
                }

                currentCase.GestationalAge = (string)mGestationalAgeSpinner.SelectedItem;

                if (mBirthWeight.Text != "")
                {
                    int tempWeightToSet = 0;
                    // A weight that does not parse as a whole number leaves the previously stored
                    // weight unchanged.
                    bool tryParseOk = Int32.TryParse(mBirthWeight.Text, out tempWeightToSet);
                    if (tryParseOk)
                    {
                        currentCase.Weight = tempWeightToSet;


                    }
                }
                // The band is saved as shown, even if it disagrees with the typed weight.
                currentCase.BirthWeightRange = (string)mBirthWeightRangeSpinner.SelectedItem;

                if (mBirthLength.Text != "")
                {
                    decimal tempLengthToSet = 0;
                    // Commas become dots and the text is parsed with en-US rules. For example,
                    // "49,5" gives 49.5; text that fails to parse leaves the old value.
                    bool tryParseOk = Decimal.TryParse(mBirthLength.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.CreateSpecificCulture("en-US"), out tempLengthToSet);
                    if (tryParseOk)
                    {
                        currentCase.Length = tempLengthToSet;
                    }
                }
                if (mHeadCircumference.Text != "")
                {
                    decimal tempCirmcumferenceToSet = 0;
                    bool tryParseOk = Decimal.TryParse(mHeadCircumference.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.CreateSpecificCulture("en-US"), out tempCirmcumferenceToSet);
                    if (tryParseOk)
                    {
                        currentCase.HeadCircumference = tempCirmcumferenceToSet;
                    }
                }

                currentCase.BANCVisits = (string)mBANCVisitsSpinner.SelectedItem;
                currentCase.Referral = (string)mReferredSpinner.SelectedItem;
                // "yes" keeps the referral rows with their typed details. Any other answer empties
                // the list and rebuilds the now-empty rows, so the delete-and-resave step stores
                // no referrals.
                if (currentCase.Referral.ToLower() == "yes")
                {
                    populateReferralsScreenToModel();
                }
                else
                {
                    currentCase.Referrals = new List<Referral>();
                    loadReferrals();
                }

                currentCase.Discharged = (string)mDischargedSpinner.SelectedItem;
                if (currentCase.Discharged.ToLower() != "yes")
                {
                    currentCase.DischargedDate = null;
                }

                // A "no" or blank deceased answer clears the date and details. "yes" takes the
                // details from the box; the date was already written by the picker.
                currentCase.Deceased = (string)mDeceasedSpinner.SelectedItem;
                if (currentCase.Deceased.ToLower() != "yes")
                {
                    currentCase.DeceasedDate = null;
                    currentCase.DeceasedDetails = "";
                }
                else
                {
                    currentCase.DeceasedDetails = mDeceasedDetailsET.Text;
                }




                // The shared "other" texts are saved only when some entry contains "other".
                // Otherwise the previous text stays in the model.
                bool investigationsPrenatalIncludesOther = false;
                if (currentCase.InvestigationsPrenatals != null)
                {
                    foreach (var investPrenatal in currentCase.InvestigationsPrenatals)
                    {
                        if (investPrenatal.InvestigationPrenatal != null)
                        {
                            if (investPrenatal.InvestigationPrenatal.ToLower().Contains("other"))
                            {
                                investigationsPrenatalIncludesOther = true;
                            }
                        }

                    }
                }
                if (investigationsPrenatalIncludesOther == true)
                {
                    currentCase.InvestigationsPrenatalOther = mInvestigationsPrenatalOtherET.Text;
                }


                bool investigationsPostnatalIncludesOther = false;
                if (currentCase.InvestigationsPostnatals != null)
                {
                    foreach (var investPostnatal in currentCase.InvestigationsPostnatals)
                    {
                        if (investPostnatal.InvestigationPostnatal != null)
                        {
                            if (investPostnatal.InvestigationPostnatal.ToLower().Contains("other"))
                            {
                                investigationsPostnatalIncludesOther = true;
                            }
                        }

                    }
                }
                if (investigationsPostnatalIncludesOther == true)
                {
                    currentCase.InvestigationsPostnatalOther = mInvestigationsPostnatalOtherET.Text;
                }

                // Stops here with an error when a new case reuses an existing reference. The model
                // has already been updated from the screen, but nothing is written to the
                // database.
                if (caseIsNewButAlreadyExistsInDb)
                {
                    var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                    alert.SetTitle(Resource.String.case_error_title);
                    alert.SetMessage(Resource.String.case_error_message);

                    alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                    {

                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();

                    return;
                }


                if (currentCase.Id == 0 && GlobalClass.IsCurrentContributorValid)
                {
                    // A new case is stamped with the contributor captured in `OnCreate`, not the
                    // current global one.
                    currentCase.LocalContributorGuid = this.contributorOnLoad.LocalContributorGUID;
                    currentCase.OnlineContributorGuid = this.contributorOnLoad.OnlineContributorGUID;
                    saveCaseThenObservationWithContributor(currentCase);
                    return;
                }
                else if (currentCase.Id > 0)
                {
                    saveCaseThenObservationWithContributor(currentCase);
                    return;
                }

                // Reached only when neither condition above holds. The PIN dialog then runs the
                // save as its callback.
                var ft = this.FragmentManager.BeginTransaction();
                var prev = this.FragmentManager.FindFragmentByTag("dialog");
                if (prev != null)
                {
                    ft.Remove(prev);
                }
                var newPinFragment = ModalPinFragment.NewInstance();
                newPinFragment.goToNextStageCallback = saveCaseThenObservationWithContributor;
                newPinFragment.Show(ft, "dialog");
            }

        }

        /// <summary>
        /// The object parameter lets this method be a PIN callback. It saves the case, replaces its
        /// four child lists in the database, then saves the observation.
        /// </summary>
        private void saveCaseThenObservationWithContributor(object obj)
        {
            // `SaveCase` returns the object used from then on. The two flags and the four child
            // lists are captured first and reapplied afterwards, so they survive the call.
            bool backupInitialCaseRecording = currentCase.InitialCaseRecording;
            int backupNavigationBackStackId = currentCase.NavigationBackStackId;

            var referralsBackup = currentCase.Referrals;
            var counsellingBackup = currentCase.CounsellingGivenBy;
            var prenatalInvestigationsBackup = currentCase.InvestigationsPrenatals;
            var postnatalInvestigationsBackup = currentCase.InvestigationsPostnatals;

            currentCase = MainActivity.Database.SaveCase(currentCase);

            // Each child list is replaced as a whole: every stored row for the case GUID is
            // deleted, each backed-up row is saved with the case's GUIDs, and the list is reloaded
            // from the database.
            MainActivity.Database.DeleteAllReferrals(currentCase.CaseGUID);
            foreach (var item in referralsBackup)
            {
                item.OnlineCaseUUID = currentCase.OnlineCaseGUID;
                item.CaseGUID = currentCase.CaseGUID;
                MainActivity.Database.SaveRefferal(item);
            }
            currentCase.Referrals = MainActivity.Database.Getreferrals(currentCase.CaseGUID);

            MainActivity.Database.DeleteAllCounsellingGiven(currentCase.CaseGUID);
            foreach (var item in counsellingBackup)
            {
                item.OnlineCaseUUID = currentCase.OnlineCaseGUID;
                item.CaseGUID = currentCase.CaseGUID;
                MainActivity.Database.SaveCounsellingGiven(item);
            }
            currentCase.CounsellingGivenBy = MainActivity.Database.GetCounsellingGiven(currentCase.CaseGUID);

            MainActivity.Database.DeleteAllInvestigationsPrenatal(currentCase.CaseGUID);
            foreach (var item in prenatalInvestigationsBackup)
            {
                item.CaseGUID = currentCase.CaseGUID;
                item.OnlineCaseUUID = currentCase.OnlineCaseGUID;
                MainActivity.Database.SaveInvestigationsPrenatal(item);
            }
            currentCase.InvestigationsPrenatals = MainActivity.Database.GetInvestigationsPrenatal(currentCase.CaseGUID);

            MainActivity.Database.DeleteAllInvestigationsPostnatal(currentCase.CaseGUID);
            foreach (var item in postnatalInvestigationsBackup)
            {
                item.CaseGUID = currentCase.CaseGUID;
                item.OnlineCaseUUID = currentCase.OnlineCaseGUID;
                MainActivity.Database.SaveInvestigationsPostnatal(item);
            }
            currentCase.InvestigationsPostnatals = MainActivity.Database.GetInvestigationsPostnatal(currentCase.CaseGUID);

            // Restores the navigation state kept from before the save.
            currentCase.InitialCaseRecording = backupInitialCaseRecording;
            currentCase.NavigationBackStackId = backupNavigationBackStackId;



            // Publishes the saved case so other screens see the stored version.
            GlobalClass.CurrentCase = currentCase;
            saveObservation();
        }

        private void saveObservation()
        {

            // A first observation saved during initial case recording shows the new-observation
            // button at once. `btnVisibilityLogic` at the end decides again from the saved Id.
            if (observation.Id == 0 && currentCase.InitialCaseRecording)
            {
                mNewObservationBtn.Visibility = ViewStates.Visible;
            }

            observation.ObservationNote = mNotes.Text;

            // Changing the code resets the observation date to now.
            if (observation.EditingIcdCode == true)
            {
                observation.ObservationDate = DateTime.Now;
            }

            if (observation.Id == 0)
            {
                observation.CaseUUID = currentCase.CaseUUID;
            }


            // The Id before saving decides the message: 0 means "registered", anything else means
            // "updated".
            var previousObservationId = observation.Id;

            observation = MainActivity.Database.SaveObservation(observation);
            // A non-zero Id after the save means the record was stored. The ICD-edit state ends
            // and the case fields lock.
            if (observation.Id != 0)
            {

                GlobalClass.EditingObservationLog = new ObservationLog();
                observation.EditingIcdCode = false;


                mRegisterBtn.Text = Context.Resources.GetString(Resource.String.observation_detail_update);
                mReference.Enabled = false;
                mAge.Enabled = false;
                mStandardSexOfBabySpinner.Enabled = false;
                mBirthTypeSpinner.Enabled = false;
                mTermTypeSpinner.Enabled = false;

                if (GlobalClass.CurrentContributor.AllowPhotos)
                {
                    mTakePhoto.Enabled = true;
                    mTakePhoto.Visibility = ViewStates.Visible;
                    if (GlobalClass.UsesExtraCaseFields(GlobalClass.CurrentContributor.InstitutionCode) == true)
                    {
                        mTakePhotoIncludeConsentMessage.Visibility = ViewStates.Gone;
                    }
                }


                mBarcodeScanBtn.Visibility = ViewStates.Gone;

                string message = "";

                if (previousObservationId != 0)
                {
                    message = Context.GetString(Resource.String.observation_detail_update_dialog_message);
                }
                else
                {
                    message = Context.GetString(Resource.String.observation_detail_register_dialog_message);
                }
                var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                alert.SetTitle(Resource.String.observation_detail_register_dialog_title);
                alert.SetMessage(message);

                alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                {
                });

                Dialog dialog = alert.Create();
                dialog.Show();

            }
            else
            {
                // An Id of 0 after the save means it failed. Photo capture is disabled and the
                // scan button returns.
                mTakePhoto.Enabled = false;
                mTakePhoto.Visibility = ViewStates.Gone;
                mBarcodeScanBtn.Visibility = ViewStates.Visible;


                var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                alert.SetTitle(Resource.String.observation_detail_not_registered_dialog_title);
                alert.SetMessage(Resource.String.observation_detail_not_registered_dialog_message);
                alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                {
                });
                Dialog dialog = alert.Create();
                dialog.Show();
            }



            btnVisibilityLogic();
        }

        /// <summary>
        /// Writes the same three keys that `OnCreate` and `OnCreateView` read back, with the
        /// observation and case serialised as JSON.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
            Android.Util.Log.Info(LOGFLOW, "Observation Detail OnSaveInstanceState");
            string jsonText = JsonConvert.SerializeObject(observation);
            outState.PutString(OBSERVATIONDETAIL, jsonText);
            outState.PutString(CASEDETAIL, JsonConvert.SerializeObject(currentCase));
            outState.PutInt(NAVIGATIONID, navigationIdToPopBackTo);
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Toggles one collapsible section when a finger lifts from its title or arrow. An open
        /// section's arrow is rotated 180 degrees and a closed one's is reset to 0.
        /// </summary>
        bool View.IOnTouchListener.OnTouch(View v, MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up)
            {
                if (v == mMaternalDetailsSectionTitle || v == mMaternalDetailsSectionArrow)
                {
                    if (mFennovoWrapperDetailOfBabyLower2.Visibility == ViewStates.Gone)
                    {
                        mFennovoWrapperDetailOfBabyLower2.Visibility = ViewStates.Visible;
                        mMaternalDetailsSectionArrow.Rotation = 180;
                    }
                    else
                    {
                        mFennovoWrapperDetailOfBabyLower2.Visibility = ViewStates.Gone;
                        mMaternalDetailsSectionArrow.Rotation = 0;
                    }
                }
                else if (v == mClinicalOutcomeHeader || v == mClinicalOutcomeHeaderArrow)
                {
                    if (mFennovoWrapperDetailOfBabyLower3.Visibility == ViewStates.Gone)
                    {
                        mFennovoWrapperDetailOfBabyLower3.Visibility = ViewStates.Visible;
                        mClinicalOutcomeHeaderArrow.Rotation = 180;
                    }
                    else
                    {
                        mFennovoWrapperDetailOfBabyLower3.Visibility = ViewStates.Gone;
                        mClinicalOutcomeHeaderArrow.Rotation = 0;
                    }
                }
                else if (v == mRegisterDetailsChildTitle || v == mRegisterDetailsChildArrow)
                {
                    if (mFennovoWrapperDetailOfBabyLower.Visibility == ViewStates.Gone)
                    {
                        mFennovoWrapperDetailOfBabyLower.Visibility = ViewStates.Visible;
                        mRegisterDetailsChildArrow.Rotation = 180;
                    }
                    else
                    {
                        mFennovoWrapperDetailOfBabyLower.Visibility = ViewStates.Gone;
                        mRegisterDetailsChildArrow.Rotation = 0;
                    }
                }
            }
            // Returning true consumes every touch on these views, including the Down event.
            return true;
        }

        private bool isPointWithin(int x, int y, int x1, int x2, int y1, int y2)
        {
            return (x <= x2 && x >= x1 && y <= y2 && y >= y1);
        }

        private int ConvertPixelsToDp(float pixelValue)
        {
            var dp = (int)((pixelValue) / Resources.DisplayMetrics.Density);
            return dp;
        }

        /// <summary>
        /// Multiplies by the screen density and truncates. For example, 300 dp at density 2.625
        /// gives 787 pixels.
        /// </summary>
        private int ConvertDpToPixels(float dpValue)
        {
            var pixels = (int)(dpValue * Resources.DisplayMetrics.Density);
            return pixels;
        }

        /// <summary>
        /// Redraws the media strip from the database. The strip is hidden when no thumbnail could
        /// be shown, including when every video lacks a thumbnail.
        /// </summary>
        private async void loadScrollingImages()
        {
            Android.Util.Log.Info(LOGFLOW, "Observation Detail Load scrolling images");

            // remove elements but not the first (the plus button)
            if (mLayoutScrollingImages.ChildCount > 1)
            {
                // Removes the children from index 1 onward. With 5 children the 4 after the first
                // are removed.
                mLayoutScrollingImages.RemoveViews(1, mLayoutScrollingImages.ChildCount - 1);
            }

            // Sums the number of tiles added, not a pixel offset; any total above 0 shows the
            // strip.
            int currentLeft = 0;
            var imageList = MainActivity.Database.GetObservationImageData(observation.Id, observation.ObservationLogUUID);

            if (imageList != null)
            {
                foreach (ObservationImageData iddata in imageList)
                {
                    // Awaiting each image in turn keeps the tiles in the order the database
                    // returned them.
                    currentLeft += await addByteDataToScrollView(iddata);
                }
            }

            if (currentLeft > 0)
            {
                mHsv.Visibility = ViewStates.Visible;
            }
            else
            {
                mHsv.Visibility = ViewStates.Gone;
            }

        }

        /// <summary>
        /// Adds one thumbnail tile for a photo or video and returns 1 when a tile was added, 0
        /// otherwise. Both `loadScrollingImages` and the capture paths call it.
        /// </summary>
        public async Task<int> addByteDataToScrollView(ObservationImageData obsImg)
        {
            byte[] imageData = null;

            // A video without a thumbnail adds no tile and returns 0. A photo uses its full
            // content, scaled to the thumbnail size.
            if (obsImg.Video)
            {
                if (obsImg.ThumbnailContent == null)
                {
                    return 0;
                }
                imageData = obsImg.ThumbnailContent;
            }
            else
            {
                imageData = obsImg.Content;
            }
            Android.Util.Log.Info(LOGFLOW, "Observation Detail add byte data to scrollview");
            int foundImageCount = 0;
            // turn your image data byte[]
            using (Android.Graphics.Bitmap curBitmap = await BitmapHelpers.GetImageForDisplay(imageData, this.bitmapThumbSizeWidth, this.bitmapThumbSizeHeight))
            {
                // create a view to display the image
                if (curBitmap != null)
                {
                    try
                    {
                        foundImageCount++;


                        ImageView imageView = new ImageView(Activity);
                        imageView.LayoutParameters = new LinearLayout.LayoutParams(bitmapThumbSizeWidth, bitmapThumbSizeHeight);
                        imageView.Visibility = ViewStates.Visible;

                        imageView.SetImageBitmap(curBitmap);
                        mLayoutScrollingImages.AddView(imageView);
                        mLayoutScrollingImages.Visibility = ViewStates.Visible;

                        // The click reloads the record by id and UUID. The tile stores no image
                        // data of its own.
                        imageView.Click += async (object sender, EventArgs e) =>
                        {
                            await showPhotoPreview(obsImg.Id, obsImg.ObservationLogUUID);
                        };



                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return foundImageCount;


        }

        /// <summary>
        /// Opens the large preview for one record. Both button tags are reset to 0 first and set to
        /// the record's id only after its bitmap decodes, so a failed decode leaves the delete and
        /// play buttons doing nothing.
        /// </summary>
        private async Task<int> showPhotoPreview(int observationImageId, string observationLogUUID)
        {
            mPhotoDeleteButton.Tag = 0;
            mVideoPlayButton.Tag = 0;

            mPhotoPreviewView.Visibility = ViewStates.Gone;

            ObservationImageData obsImg = MainActivity.Database.GetObservationImage(observationImageId, observationLogUUID);

            int foundImageCount = 0;

            byte[] imageData;

            // A video previews its thumbnail and shows the play button. A photo shows its content
            // and hides the play button.
            if (obsImg.Video)
            {
                imageData = obsImg.ThumbnailContent;
                mVideoPlayButton.Visibility = ViewStates.Visible;

            }
            else
            {
                mVideoPlayButton.Visibility = ViewStates.Gone;
                imageData = obsImg.Content;
            }

            if (imageData != null)
            {

                using (Android.Graphics.Bitmap curBitmap = await BitmapHelpers.GetImageForDisplay(imageData, this.bitmapThumbSizeWidth, this.bitmapThumbSizeHeight))
                {
                    // create a view to display the image
                    if (curBitmap != null)
                    {
                        try
                        {
                            foundImageCount++;



                            var imageView = new ImageView(Activity);
                            imageView.LayoutParameters = new LinearLayout.LayoutParams(bitmapThumbSizeWidth, bitmapThumbSizeHeight);

                            mPhotoDeleteButton.Tag = obsImg.Id;
                            mVideoPlayButton.Tag = obsImg.Id;

                            mPhotoView.SetImageBitmap(curBitmap);
                            mPhotoPreviewView.Visibility = ViewStates.Visible;



                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            return foundImageCount;


        }

        /// <summary>
        /// Clears the `PhotoView` image and asks the runtime to collect before hiding the preview.
        /// </summary>
        private void closePhotoPreview()
        {
            mPhotoView.SetImageResource(0);
            mPhotoView.DestroyDrawingCache();
            GC.Collect();
            mPhotoPreviewView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Handles a camera result for `CAMERA_REQUEST_CODE` read from `App._file`. The photo is
        /// stored like `takeCareOfPhoto` does but at JPEG quality 100, then the temporary file and
        /// folder are removed. Any exception is shown in a dialog.
        /// </summary>
        public async override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            Android.Util.Log.Info(LOGFLOW, "Observation Detail On Activity result");

            try
            {
                if (requestCode == CAMERA_REQUEST_CODE && resultCode == (int)Result.Ok)
                {
                    if (observation.Id > 0)
                    {

                        // `DecodeFile` yields null for an unreadable file, in which case nothing
                        // is saved but the cleanup below still runs.
                        using (Android.Graphics.Bitmap bitmap = Android.Graphics.BitmapFactory.DecodeFile(App._file.AbsolutePath))
                        {
                            // convert image into byte array
                            if (bitmap != null)
                            {
                                //create an exifInterface that helps us determine if the rootation is portrait or landscape
                                ExifInterface exifInterface = new ExifInterface(App._file.AbsolutePath);
                                //fetch the orientation of the file.  This will be used to rotate the
                                //image when we get it back out of the database
                                int orientation = exifInterface.GetAttributeInt(ExifInterface.TagOrientation, 0);
                                Console.Out.WriteLine("Orientation: " + orientation);

                                ObservationImageData obsImageDataToSave = new ObservationImageData();

                                obsImageDataToSave.FileName = System.IO.Path.GetFileName(App._file.AbsolutePath);
                                obsImageDataToSave.ObservationLogUUID = observation.ObservationLogUUID;
                                obsImageDataToSave.MimeType = "image/jpg";
                                obsImageDataToSave.ObservationLogId = observation.Id;

                                // EXIF rotations of 90, 180 and 270 are undone before compressing.
                                // Any other non-zero value, such as Normal, passes through with an
                                // angle of 0.
                                if (orientation != 0)
                                {

                                    //here's where the bitmap is rotated if it's been determined that there is a necessity to do so.
                                    int angleToRotateMatrix = 0;
                                    if (orientation == (int)Android.Media.Orientation.Rotate90)
                                    {
                                        angleToRotateMatrix = 90;
                                    }
                                    else if (orientation == (int)Android.Media.Orientation.Rotate180)
                                    {
                                        angleToRotateMatrix = 180;
                                    }
                                    else if (orientation == (int)Android.Media.Orientation.Rotate270)
                                    {
                                        angleToRotateMatrix = 270;
                                    }


                                    using (Android.Graphics.Bitmap rotatedBitmap = BitmapHelpers.RotateImage(bitmap, angleToRotateMatrix))
                                    {
                                        using (System.IO.MemoryStream ms = new MemoryStream())
                                        {
                                            rotatedBitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, ms);
                                            obsImageDataToSave.Content = ms.ToArray();

                                            obsImageDataToSave.Id = MainActivity.Database.SaveObservationImage(obsImageDataToSave);
                                            Android.Util.Log.Info(LOGFLOW, "New Image Id" + obsImageDataToSave.Id.ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    using (System.IO.MemoryStream ms = new MemoryStream())
                                    {
                                        bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, ms);
                                        obsImageDataToSave.Content = ms.ToArray();

                                        obsImageDataToSave.Id = MainActivity.Database.SaveObservationImage(obsImageDataToSave);
                                        Android.Util.Log.Info(LOGFLOW, "New Image Id" + obsImageDataToSave.Id.ToString());
                                    }
                                }

                                // The new record is added to the existing strip. The strip is
                                // shown when this image produced a tile.
                                int foundImageCount = await addByteDataToScrollView(obsImageDataToSave);
                                if (foundImageCount == 1)
                                {
                                    mHsv.Visibility = ViewStates.Visible;
                                }
                            }

                            App._file.Delete();

                            // Java's `File.Delete` removes a folder only when it is empty, so the
                            // folder goes only if nothing else remains in it.
                            var filesInTempFolderCount = App._dir.List().Length;
                            if (App._dir.Exists())
                            {
                                App._dir.Delete();
                            }
                            int deleteStatus = 0;

                            if (App._dir.Exists())
                            {
                                deleteStatus = 1;
                            }

                            Android.Util.Log.Info(LOGFLOW, "Photo directory " + (deleteStatus == 1 ? " Was deleted" : "Still exists"));

                            try
                            {
                                // Asks the media scanner to refresh the folder path so gallery
                                // apps drop the removed photo; a failure is only logged.
                                Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);

                                var path = Android.Net.Uri.FromFile(App._dir);
                                mediaScanIntent.SetData(path);
                                Activity.SendBroadcast(mediaScanIntent);
                            }
                            catch (Exception ex)
                            {
                                Console.Out.WriteLine("media scan intent exception: " + ex.Message);
                            }

                        }
                    }
                    else
                    {
                        var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                        alert.SetTitle(Resource.String.observation_detail_not_registered_dialog_title);
                        alert.SetMessage(Resource.String.observation_detail_not_registered_dialog_message);
                        alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                        {
                        });
                        Dialog dialog = alert.Create();
                        dialog.Show();
                    }
                }
            }
            catch (Exception e)
            {
                Android.Util.Log.Info("PHOTOT", "error after capturing photo: " + e.Message);
                var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                alert.SetTitle("Photo Error");
                alert.SetMessage("error after capturing photo: " + e.Message);
                alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                {
                });
                Dialog dialog = alert.Create();
                dialog.Show();
                return;
            }
        }

        /// <summary>
        /// Shows the photo-help dialog first. Only Yes starts the capture, and the capture is not
        /// awaited.
        /// </summary>
        private void OpenCamera()
        {
            var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
            alert.SetTitle(Resource.String.photo_help_dialog_title);
            alert.SetMessage(Resource.String.photo_help_dialog_message);

            alert.SetPositiveButton(Resource.String.message_yes, (senderAlert, args) =>
            {

                TakePhotoAsync();

            });

            alert.SetNegativeButton(Resource.String.message_no, (senderAlert, args) =>
            {
            });

            Dialog dialog = alert.Create();
            dialog.Show();
        }

        /// <summary>
        /// An unsupported feature or a missing permission is caught and ignored silently. Other
        /// errors are only written to the console.
        /// </summary>
        async Task TakePhotoAsync()
        {
            try
            {
                FileResult photo = await MediaPicker.CapturePhotoAsync();
                await LoadPhotoAsync(photo);
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Feature is not supported on the device
            }
            catch (PermissionException pEx)
            {
                // Permissions not granted
            }
            catch (Exception ex)
            {
                Console.WriteLine($"CapturePhotoAsync THREW: {ex.Message}");
            }
        }

        private async Task LoadPhotoAsync(Xamarin.Essentials.FileResult photo)
        {
            // canceled
            if (photo == null)
            {
                // A cancelled capture yields null, so nothing is saved.
                return;
            }


            // save the file into local storage
            string newFile = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, photo.FileName);
            // Copies the picked photo into the app cache under its own file name and deletes the
            // original when it exists. `takeCareOfPhoto` then stores it, without being awaited.
            using (var stream = await photo.OpenReadAsync())
            using (var newStream = File.OpenWrite(newFile))
                await stream.CopyToAsync(newStream);


            if (File.Exists(photo.FullPath))
            {
                File.Delete(photo.FullPath);
                var deleted = File.Exists(photo.FullPath);
            }

            takeCareOfPhoto(newFile);
        }

        /// <summary>
        /// Stores a captured photo on a saved observation. It decodes the file, undoes the EXIF
        /// rotation, compresses to JPEG quality 80, saves it, adds a tile and deletes the cache
        /// file. An unsaved observation only gets the not-registered dialog.
        /// </summary>
        private async void takeCareOfPhoto(string photoPath)
        {
            bool wentOk = false;
            if (observation.Id > 0)
            {
                using (Android.Graphics.Bitmap bitmap = Android.Graphics.BitmapFactory.DecodeFile(photoPath))
                {
                    // convert image into byte array
                    if (bitmap != null)
                    {
                        //create an exifInterface that helps us determine if the rootation is portrait or landscape
                        ExifInterface exifInterface = new ExifInterface(photoPath);
                        //fetch the orientation of the file.  This will be used to rotate the
                        //image when we get it back out of the database
                        int orientation = exifInterface.GetAttributeInt(ExifInterface.TagOrientation, 0);
                        Console.Out.WriteLine("Orientation: " + orientation);

                        ObservationImageData obsImageDataToSave = new ObservationImageData();

                        obsImageDataToSave.FileName = System.IO.Path.GetFileName(photoPath);
                        obsImageDataToSave.ObservationLogUUID = observation.ObservationLogUUID;
                        obsImageDataToSave.MimeType = "image/jpg";
                        obsImageDataToSave.ObservationLogId = observation.Id;

                        if (orientation != 0)
                        {

                            //here's where the bitmap is rotated if it's been determined that there is a necessity to do so.
                            int angleToRotateMatrix = 0;
                            if (orientation == (int)Android.Media.Orientation.Rotate90)
                            {
                                angleToRotateMatrix = 90;
                            }
                            else if (orientation == (int)Android.Media.Orientation.Rotate180)
                            {
                                angleToRotateMatrix = 180;
                            }
                            else if (orientation == (int)Android.Media.Orientation.Rotate270)
                            {
                                angleToRotateMatrix = 270;
                            }


                            using (Android.Graphics.Bitmap rotatedBitmap = BitmapHelpers.RotateImage(bitmap, angleToRotateMatrix))
                            {
                                using (System.IO.MemoryStream ms = new MemoryStream())
                                {
                                    // Quality 80 here, where the camera-result path uses 100.
                                    rotatedBitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 80, ms);
                                    obsImageDataToSave.Content = ms.ToArray();

                                    obsImageDataToSave.Id = MainActivity.Database.SaveObservationImage(obsImageDataToSave);
                                    Android.Util.Log.Info(LOGFLOW, "New Image Id" + obsImageDataToSave.Id.ToString());
                                }
                            }
                        }
                        else
                        {
                            using (System.IO.MemoryStream ms = new MemoryStream())
                            {
                                bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 80, ms);
                                obsImageDataToSave.Content = ms.ToArray();

                                obsImageDataToSave.Id = MainActivity.Database.SaveObservationImage(obsImageDataToSave);
                                Android.Util.Log.Info(LOGFLOW, "New Image Id" + obsImageDataToSave.Id.ToString());
                            }
                        }

                        int foundImageCount = await addByteDataToScrollView(obsImageDataToSave);
                        if (foundImageCount == 1)
                        {
                            mHsv.Visibility = ViewStates.Visible;
                        }

                        wentOk = true;
                    }

                    // The cache copy is deleted whether or not decoding worked, once the
                    // observation is saved.
                    if (File.Exists(photoPath))
                    {
                        File.Delete(photoPath);
                        var deleted = File.Exists(photoPath);
                    }

                    // Reached when the file could not be decoded into a bitmap.
                    if (wentOk == false)
                    {
                        var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                        alert.SetTitle(Resource.String.observation_detail_not_registered_dialog_title);
                        alert.SetMessage("An Error occured saving the photo to the case");
                        alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                        {

                        });

                        Dialog dialog = alert.Create();
                        dialog.Show();
                    }
                }
            }
            else
            {
                var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                alert.SetTitle(Resource.String.observation_detail_not_registered_dialog_title);
                alert.SetMessage(Resource.String.observation_detail_not_registered_dialog_message);
                alert.SetPositiveButton(Resource.String.message_ok, (senderAlert, args) =>
                {
                });
                Dialog dialog = alert.Create();
                dialog.Show();
            }
        }



        /// <summary>
        /// Asks first with the video suggestion dialog; Yes starts the capture without awaiting it.
        /// </summary>
        private async void MTakeVideo_Click(object sender, System.EventArgs e)
        {
            var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
            alert.SetTitle(Resource.String.video_suggestion_title);
            alert.SetMessage(Resource.String.video_suggestion_message);
            alert.SetPositiveButton(Resource.String.message_yes, (senderAlert, args) =>
            {
                TakeVideoAsync();
            });
            alert.SetNegativeButton(Resource.String.message_no, (senderAlert, args) =>
            {
            });
            Dialog dialog = alert.Create();
            dialog.Show();
        }

        /// <summary>
        /// Captures and stores a video, then reloads the strip and button visibility. Every
        /// exception is swallowed, so a failed capture changes nothing visible.
        /// </summary>
        private async System.Threading.Tasks.Task TakeVideoAsync()
        {
            try
            {
                FileResult video = await MediaPicker.CaptureVideoAsync();
                await SaveVideoAsync(video);
                loadScrollingImages();
                btnVisibilityLogic();
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Feature is not supported on the device
            }
            catch (PermissionException pEx)
            {
                // Permissions not granted
            }
            catch (Exception ex)
            {
                // error
            }
        }

        /// <summary>
        /// Stores the whole video file in a media record with `Video` set, then saves again with a
        /// JPEG thumbnail taken near the start. A cancelled capture, with video null, stores
        /// nothing.
        /// </summary>
        private async Task SaveVideoAsync(FileResult video)
        {
            if (video == null)
            {
                return;
            }

            ObservationImageData imgData = new ObservationImageData();

            // The stored name is the UUID without dashes, a 14-digit local timestamp, an
            // underscore and the picker's file name. For example, UUID a1-b2 and clip.mp4 give
            // a1b2, then the timestamp, then _clip.mp4.
            imgData.FileName = observation.ObservationLogUUID.Replace("-","") + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" +video.FileName;
            imgData.ObservationLogUUID = observation.ObservationLogUUID;
            imgData.MimeType = video.ContentType;
            imgData.ObservationLogId = observation.Id;
            imgData.Video = true;
            bool videoContentDone = false;

            // Uses the same `watchvideos` folder as playback and resets it, so only this capture
            // is in it.
            string videoFolderPath = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "watchvideos");
            if (System.IO.Directory.Exists(videoFolderPath))
            {
                System.IO.Directory.Delete(videoFolderPath, true);
            }

            System.IO.Directory.CreateDirectory(videoFolderPath);
            string newFile = System.IO.Path.Combine(videoFolderPath, video.FileName);


            using (var stream = await video.OpenReadAsync())
            using (var newStream = File.OpenWrite(newFile))
                await stream.CopyToAsync(newStream);

            // Reads the entire file into memory as the record's content.
            imgData.Content = File.ReadAllBytes(newFile);

            if (imgData.Content != null)
            {
                videoContentDone = true;
                imgData.Id = MainActivity.Database.SaveObservationImage(imgData);
            }

            if (videoContentDone == true)
            {
                // `GetFrameAtTime` takes microseconds, so 1 * 1000 is 1 millisecond into the
                // video. The same record, now holding the Id from the first save, is saved again
                // with the thumbnail.
                using (var ret = new MediaMetadataRetriever())
                {
                    ret.SetDataSource(newFile);
                    using (var bitmap = ret.GetFrameAtTime(1 * 1000))
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            if (bitmap != null)
                            {
                                bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 80, ms);
                                byte[] bitmapData = ms.ToArray();


                                imgData.ThumbnailContent = bitmapData;

                                MainActivity.Database.SaveObservationImage(imgData);
                            }
                        }
                    }
                }
            }

            // Removes the extracted file once both saves are done.
            if (System.IO.Directory.Exists(videoFolderPath))
            {
                System.IO.Directory.Delete(videoFolderPath, true);
            }
        }

        private async void BtnCamera_ClickOLD(object sender, EventArgs e)
        {
            var sdkInt = Build.VERSION.SdkInt;

            if ((int)sdkInt < 23)
            {
                OpenCamera();
                return;
            }

            positionIndexToCheck = new List<int>();
            positionIndexToCheck.Add(0);
            positionIndexToCheck.Add(1);
            positionIndexToCheck.Add(2);
            positionIndexToCheck.Add(3);

            this.permissionInstigator = 1;
            await GetCurrentPermissionCompatAsync(0);
        }

        /// <summary>
        /// Goes straight to the photo-help dialog, without the runtime permission chain the barcode
        /// button uses.
        /// </summary>
        private async void BtnCamera_Click(object sender, EventArgs e)
        {
            OpenCamera();
        }

        /// <summary>
        /// Works only while the reference box is editable. Below API 23 runtime permissions do not
        /// exist, so the scanner opens directly; otherwise the camera (0) and flashlight (3)
        /// permissions are checked in turn.
        /// </summary>
        private async void BarcodeBtn_Click(object sender, EventArgs e)
        {

            Android.Util.Log.Info(LOGFLOW, "Observation Detail BarcodeBtn Click");
            if (mReference.Enabled)
            {
                var sdkInt = Build.VERSION.SdkInt;

                if ((int)sdkInt < 23)
                {
                    openBarcodeScanner();
                    return;
                }

                Android.Util.Log.Info(LOGFLOW, "Observation Detail barcodeBtn Click Pre ask camera and flash light permission");

                positionIndexToCheck = new List<int>();
                positionIndexToCheck.Add(0);
                positionIndexToCheck.Add(3);

                this.permissionInstigator = 2;
                await GetCurrentPermissionCompatAsync(0);
                Android.Util.Log.Info(LOGFLOW, "Observation Detail barcodeBtnClick after call to GetCurrentPermissionCompatAsync(0)");
            }
        }

        /// <summary>
        /// Shows the scanner with the title, message and bottom text from resources. A non-null
        /// result replaces the reference text, which also greys the scan button.
        /// </summary>
        private async void openBarcodeScanner()
        {
            ZXing.Mobile.MobileBarcodeScanner.Initialize(this.Activity.Application);
            scanner = new ZXing.Mobile.MobileBarcodeScanner();

            scanner.TopText = Context.GetString(Resource.String.barcode_scan_title) + "\n" + Context.GetString(Resource.String.barcode_scan_message);
            scanner.BottomText = Context.GetString(Resource.String.barcode_scan_bottom_message);

            ZXing.Result scanResult = await scanner.Scan();

            // Reports to `GlobalClass` with an empty name once the scanner returns.
            GlobalClass.ResumedOrPaused(false, "");

            if (scanResult != null)
            {
                Console.WriteLine("Scanned Barcode: " + scanResult.Text);
                this.mReference.Text = scanResult.Text;
            }
        }

        private void CreateDirectoryForPictures()
        {
            try
            {
                App._dir = new Java.IO.File(
                    Android.OS.Environment.GetExternalStoragePublicDirectory(
                        Android.OS.Environment.DirectoryPictures), "LanleLio");

                App._dir = new Java.IO.File(App._dir?.ToString() + Java.IO.File.Separator + observation.ObservationLogUUID);

                if (!App._dir.Exists())
                {
                    App._dir.Mkdirs();

                    if (!App._dir.Exists())
                    {
                        App._dir.Mkdirs();
                    }

                }
            }
            catch { }
        }

        private bool IsThereAnAppToTakePictures()
        {
            Intent intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
            IList<Android.Content.PM.ResolveInfo> availableActivities =
                Activity.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
            return availableActivities != null && availableActivities.Count > 0;
        }

        /// <summary>
        /// Runs the pending action once every listed permission is granted. Otherwise it requests
        /// the first listed index greater than the one just handled. For example, with list 0, 3
        /// and only 0 granted, a call with index 0 requests 3; after 3 is granted the scanner
        /// opens.
        /// </summary>
        private async Task DoCurrentFunctionAsync(int index)
        {
            bool allGood = true;
            for (int i = 0; i < positionIndexToCheck.Count; i++)
            {
                if (permissionStates[positionIndexToCheck[i]] == false)
                {
                    allGood = false;
                    break;
                }
            }

            if (allGood == true)
            {
                if (this.permissionInstigator == 1)
                {
                    OpenCamera();
                }
                else if (this.permissionInstigator == 2)
                {
                    openBarcodeScanner();
                }

            }
            else
            {
                // Only the first larger index is requested; later ones follow when its own grant
                // calls back here.
                for (int i = 0; i < positionIndexToCheck.Count; i++)
                {

                    Android.Util.Log.Info(LOGFLOW, "Observation Detail check if more permissions needed positionIndexToCheck[i] " + i.ToString());
                    if (positionIndexToCheck[i] > index)
                    {
                        Android.Util.Log.Info(LOGFLOW, "Observation Detail calling GetCurrentPermissionCompatAsync" + i.ToString());
                        await GetCurrentPermissionCompatAsync(positionIndexToCheck[i]);
                        break;
                    }
                }
            }
        }

        private async Task GetCurrentPermissionAsync(int index)
        {
            string permission = PermissionsLocation[index];
            if (Activity.CheckSelfPermission(permission) == Android.Content.PM.Permission.Granted)
            {
                await DoCurrentFunctionAsync(index);
            }
            else
            {
                if (ShouldShowRequestPermissionRationale(permission))
                {
                    Snackbar.Make(layout, permissionDeniedText[index],
                 Snackbar.LengthIndefinite).SetAction(Context.GetString(Resource.String.message_ok), new Action<View>(delegate (View obj)
                 {
                     this.RequestPermissions(
                     PermissionsLocation, index);
                 })).Show();
                }
                else
                {
                    this.RequestPermissions(
                    PermissionsLocation, index);
                }
            }
        }

        /// <summary>
        /// The request code is the permission's index and all four permissions were requested, so
        /// `grantResults` is read at that same index. A grant records the state and continues the
        /// chain; a denial only shows a snackbar, which ends the chain.
        /// </summary>
        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            switch (requestCode)
            {
                case RequestCameraId:
                    {
                        // Received permission result for camera permission.
                        if (grantResults[0] == Android.Content.PM.Permission.Granted)
                        {
                            Snackbar.Make(layout, this.permissionOkText[0],
                                Snackbar.LengthShort).Show();

                            permissionStates[0] = true;

                            await DoCurrentFunctionAsync(0);
                        }
                        else
                        {
                            // Camera permission request was denied.
                            Snackbar.Make(layout, permissionDeniedText[0],
                                Snackbar.LengthShort).Show();
                        }
                    }
                    break;
                case RequestExternalStorageWrite:
                    {
                        if (grantResults[1] == Android.Content.PM.Permission.Granted)
                        {
                            Snackbar.Make(layout, this.permissionOkText[1],
                                Snackbar.LengthShort).Show();

                            permissionStates[1] = true;

                            await DoCurrentFunctionAsync(1);
                        }
                        else
                        {
                            Snackbar.Make(layout, permissionDeniedText[1],
                                Snackbar.LengthShort).Show();
                        }
                    }
                    break;
                case RequestExternalStorageRead:
                    {
                        if (grantResults[2] == Android.Content.PM.Permission.Granted)
                        {
                            Snackbar.Make(layout, this.permissionOkText[2],
                                Snackbar.LengthShort).Show();

                            permissionStates[2] = true;

                            await DoCurrentFunctionAsync(2);
                        }
                        else
                        {
                            Snackbar.Make(layout, permissionDeniedText[2],
                                Snackbar.LengthShort).Show();
                        }
                    }
                    break;
                case RequestFlashLight:
                    {
                        if (grantResults[3] == Android.Content.PM.Permission.Granted)
                        {
                            Snackbar.Make(layout, this.permissionOkText[3],
                                Snackbar.LengthShort).Show();

                            permissionStates[3] = true;

                            await DoCurrentFunctionAsync(3);
                        }
                        else
                        {
                            Snackbar.Make(layout, permissionDeniedText[3],
                                Snackbar.LengthShort).Show();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A granted permission is recorded and the chain continues. Otherwise the user is asked
        /// directly, or through an indefinite snackbar whose OK asks, when Android says a rationale
        /// should be shown. The request always lists all four permissions, with the index as the
        /// request code.
        /// </summary>
        private async Task GetCurrentPermissionCompatAsync(int index)
        {
            string permission = PermissionsLocation[index];
            if (ContextCompat.CheckSelfPermission(Activity, permission) == Android.Content.PM.Permission.Granted)
            {
                permissionStates[index] = true;
                await DoCurrentFunctionAsync(index);
            }
            else
            {
                if (ActivityCompat.ShouldShowRequestPermissionRationale(Activity, permission))
                {
                    Snackbar.Make(layout, permissionDeniedText[index],
                 Snackbar.LengthIndefinite).SetAction("OK", new Action<View>(delegate (View obj)
                 {
                     this.RequestPermissions(
                     PermissionsLocation, index);
                 })).Show();
                }
                else
                {
                    this.RequestPermissions(
                    PermissionsLocation, index);
                }
            }
        }

        public override void OnPause()
        {
            // Reports the pause to `GlobalClass` under this screen's name, and does the same on
            // stop.
            GlobalClass.ResumedOrPaused(false, "observationDetailFragment");
            base.OnPause();
        }
        public override void OnStop()
        {
            GlobalClass.ResumedOrPaused(false, "observationDetailFragment");
            Android.Util.Log.Info(LOGFLOW, "Observation Detail On Stop");
            base.OnStop();
        }

        public override void OnResume()
        {
            base.OnResume();
            Android.Util.Log.Info(LOGFLOW, "Observation Detail On Resume");

            // Visibility is refreshed on every resume, so changes made by the PIN dialog or
            // another screen appear.
            btnVisibilityLogic();

            GlobalClass.ResumedOrPaused(true, "observationDetailFragment");
            // Leaves for the main menu when the signed-in contributor does not own the case, or
            // when the case has no local contributor GUID.
            if (isCurrentContributorTheSameAsBefore() == false)
            {
                returnToMainMenu();
            }

        }

        public override void OnStart()
        {
            base.OnStart();
            Android.Util.Log.Info(LOGFLOW, "Observation Detail On Start");

        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Android.Util.Log.Info(LOGFLOW, "Observation Detail On Destroy");
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            Android.Util.Log.Info(LOGFLOW, "Observation Detail On Low Memory");
        }

        /// <summary>
        /// True only when a valid contributor is signed in and their local GUID equals the case's
        /// non-empty local contributor GUID, compared as strings.
        /// </summary>
        private bool isCurrentContributorTheSameAsBefore()
        {
            bool answer = false;
            if (GlobalClass.IsCurrentContributorValid && GlobalClass.CurrentContributor != null)
            {
                if ((GlobalClass.CurrentContributor.LocalContributorGUID.ToString() == currentCase.LocalContributorGuid.ToString()) && (currentCase.LocalContributorGuid != Guid.Empty))
                {
                    answer = true;
                }
            }

            return answer;
        }

        /// <summary>
        /// Static file handles shared across instances: the camera result path reads `_file` and
        /// `_dir`.
        /// </summary>
        public static class App
        {
            public static Java.IO.File _file;
            public static Java.IO.File _dir;
            public static Bitmap bitmap;
        }

        private string LOGFLOW = "flow";

        /// <summary>
        /// The code being replaced while the ICD is changed. It is set in `OnCreate` and shown in
        /// the editing banner; otherwise it stays empty.
        /// </summary>
        string oldCode = "";
        /// <summary>
        /// Bundle keys shared by `NewInstance`, `OnCreate`, `OnCreateView` and
        /// `OnSaveInstanceState`.
        /// </summary>
        public static readonly string OBSERVATIONDETAIL = "observation_detail";
        public static readonly string CASEDETAIL = "case_detail";
        public static readonly string NAVIGATIONID = "navigationid";
        public static readonly string FROMOBSERVATIONLOG = "from_observation_log";

        /// <summary>
        /// Compared with the request code in `OnActivityResult`.
        /// </summary>
        int CAMERA_REQUEST_CODE = 123;
    }
}
