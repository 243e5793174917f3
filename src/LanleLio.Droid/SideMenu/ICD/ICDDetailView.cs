/*
 * Shows the detail page for one ICD code inside a fragment. OnCreate loads the code record named
 * in the fragment arguments, and OnCreateView inflates the layout, fills the title, description,
 * links, images, references and a code-selection spinner, and wires the click handlers. Images of
 * the code and of its associated codes are merged and sorted; one becomes the main image and the
 * rest become thumbnails in a horizontal strip, and tapping either opens a full-size preview that
 * closePreview hides. The register button reaches goToNextStage, either directly or through a PIN
 * dialog, and that method sends an ObservationLog and the current case as JSON to
 * ObservationDetailActivity. OnCreate must set icd before OnCreateView runs, because the view code
 * reads it without a check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using AndroidX.Fragment.App;
using ImageViews.Photo;
using Xamarin.Essentials;
using Android.Widget;
using Android.Views;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Android.Content;
using AndroidX.AppCompat.App;
using Timer = System.Timers.Timer;
using Android.Graphics;

namespace LanleLio.Droid
{
    public class ICDDetailView : AndroidX.Fragment.App.Fragment
    {
		/// <summary>
		/// Argument keys written by newInstance and read back in OnCreate.
		/// </summary>
		public static readonly string PATHWAY_ID_CODE = "pathway_image";
		public static readonly string NAVIGATIONID = "navigationid";

		TextView mIcdCodeLabel;
		TextView mIcdCodeDescriptionLabel;
		ImageView mIcdMainImageView;
		TextView mMainImageCaption;
		LinearLayout mImageCollectionView;

		TextView mReferenceTitleLabel;
		TextView mReferenceLabel;
		HorizontalScrollView mHsv;
		RelativeLayout mHsvWrapper;
		
		RelativeLayout mPreviewView;
		ImageView mPreviewImageView;
		Button mClosePreviewButton;
		Spinner mIcdCodeSelectionSpinner;

		// Description linkto
		LinearLayout mDescriptionLinksToView;

		TextView mWhoDisplayLink;
		Button mScrollRightBtn;

		PhotoView mPhotoView;
		LinearLayout mImageWrapperView;

		Button mRegisterbtn;

		/// <summary>
		/// Built in OnCreateView from main images, not-main images and the not-main images of
		/// associated codes, then sorted and shown.
		/// </summary>
		private List<ICDImage> imagesNotMainDirectlyAssociated = new List<ICDImage>();
		/// <summary>
		/// Replaced by the localized spinner string in OnCreateView before it is used as the first
		/// spinner entry and as a dictionary key.
		/// </summary>
		private string SELECTQCODE = "Tap to Select ICD Code";

		private ICDCodes icd;
		/// <summary>
		/// Maps each spinner entry's text to its code record. The placeholder maps to a blank
		/// ICDCodes, and goToNextStage only accepts an entry whose IDCode is non-empty.
		/// </summary>
		Dictionary<string, ICDCodes> reverseMapOfIcdToIdCodes = new Dictionary<string, ICDCodes>();

		/// <summary>
		/// Lets OnCreateView start the scroll-button timer only once per view. OnDestroyView resets
		/// it so that a recreated view gets its own timer.
		/// </summary>
		private bool alreadyLoadedOnce;

        /// <summary>
        /// Passed unchanged to every linked detail page opened from this one.
        /// </summary>
        private int navigationIdToPopBackTo;

		// Document check list
		RelativeLayout mDocumentCheckListPopup;
		LinearLayout mDocumentCheckListContainer;
		Button mCloseDocumentCheckListBtn;
		TextView mDocumentCheckListLabel;

		/// <summary>
		/// Cached check-list rows. loadDocumentCheckList queries the database only while this is
		/// null or empty.
		/// </summary>
		private List<DocumentCheckListSimple> dcl = new List<DocumentCheckListSimple>();

		/// <summary>
		/// The values go into a Bundle so they survive when the system recreates the fragment
		/// through its parameterless constructor.
		/// </summary>
		public static ICDDetailView newInstance(string idCode, int navIdToPopback)
		{
			var bundle = new Bundle();
			bundle.PutString(PATHWAY_ID_CODE, idCode);
			bundle.PutInt(NAVIGATIONID, navIdToPopback);
			return new ICDDetailView { Arguments = bundle };
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			var bundle = Arguments;
			if (bundle != null)
			{
				// OnCreateView reads icd without a null check, so the fragment has to be built
				// with newInstance.
				icd = MainActivity.Database.GetICDCode(bundle.GetString(PATHWAY_ID_CODE), GlobalClass.LanguageId);

				navigationIdToPopBackTo = bundle.GetInt(NAVIGATIONID);
			}
		}

		/// <summary>
		/// Callers do not await this method. Any exception from Browser.OpenAsync, for example when
		/// no browser can take the uri, is caught here and ignored.
		/// </summary>
		public async Task OpenBrowser(Uri uri)
		{
			try
			{
				await Browser.OpenAsync(uri);
			}
			catch (Exception ex)
			{
				// An unexpected error occurred. No browser may be installed on the device.
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
            base.OnCreateView(inflater, container, savedInstanceState);

			// attachToRoot is false because the fragment manager adds the returned view to the
			// container itself.
			var view = inflater.Inflate(Resource.Layout.icd_detail_page, container, false);

			// Find icdcode label label
			mIcdCodeLabel = (TextView)view.FindViewById(Resource.Id.icddetailpage_icdcode_textview);

			mIcdCodeDescriptionLabel = (TextView)view.FindViewById(Resource.Id.icddetailpage_description_textview);

			// Find image view
			mIcdMainImageView = (ImageView)view.FindViewById(Resource.Id.icddetaimlageview_iageview);

			mMainImageCaption = (TextView)view.FindViewById(Resource.Id.icddetailpage_maincaption_textview);

			// Image collection view
			mImageCollectionView = (LinearLayout)view.FindViewById(Resource.Id.icddetailpage_imagecollection_view);

			mReferenceTitleLabel = (TextView)view.FindViewById(Resource.Id.icddetailpage_referencetitle_label);
			mReferenceLabel = (TextView)view.FindViewById(Resource.Id.icddetailpage_reference_label);
			// Scroll wrapper
			mHsvWrapper = (RelativeLayout)view.FindViewById(Resource.Id.icddetailapge_wrapper);

			mHsv = (HorizontalScrollView)view.FindViewById(Resource.Id.icddetailpage_hsv);
			mScrollRightBtn = (Button)view.FindViewById(Resource.Id.icddactfhm_scrollrightbtn);

			// preview view
			mPreviewView = (RelativeLayout)view.FindViewById(Resource.Id.icddtetaildmpage_previelayout_layout);
			mPreviewImageView = (ImageView)view.FindViewById(Resource.Id.icddetailpage_previewimageview_imageview);

			mClosePreviewButton = (Button)view.FindViewById(Resource.Id.icdbfhm_jfdjjk);
            // closePreview clears the photo and hides the preview overlay.
            mClosePreviewButton.Click += (a, c) => this.closePreview();

			mPhotoView = (PhotoView)view.FindViewById(Resource.Id.icddtfapapge_photoview_photiview);
			mImageWrapperView = (LinearLayout)view.FindViewById(Resource.Id.icddetailpage_photoviewwrapper_layout);

			// Codes whose IncludedInQRH flag is false get a dark red italic title.
			if (!icd.IncludedInQRH)
			{
				mIcdCodeLabel.SetTypeface(mIcdCodeLabel.Typeface, TypefaceStyle.Italic);
                mIcdCodeLabel.SetTextColor(Android.Graphics.Color.DarkRed);
			}

			// Load document check list
			mDocumentCheckListLabel = (TextView)view.FindViewById(Resource.Id.ICDDetailView_DocumentCheckListLabel);
			// The bitwise OR keeps the existing paint flags and adds underlining.
			mDocumentCheckListLabel.PaintFlags = mDocumentCheckListLabel.PaintFlags | Android.Graphics.PaintFlags.UnderlineText;
            
			mDocumentCheckListPopup = (RelativeLayout)view.FindViewById(Resource.Id.ICDDetailView_DocumentCheckListPopup_Layout);
			mDocumentCheckListContainer = (LinearLayout)view.FindViewById(Resource.Id.ICDDetailView_DocumentCheckListPopup_ListContainer);
			mCloseDocumentCheckListBtn = (Button)view.FindViewById(Resource.Id.ICDDetailView_DocumentCheckListPopup_CloseBtn);

			mCloseDocumentCheckListBtn.Click += (a, c) => {
				closeDocumentCheckList();
			};

			// This only makes the popup visible. Its rows are filled earlier by
			// loadDocumentCheckList.
			mDocumentCheckListLabel.Click += (a, c) => {
				mDocumentCheckListPopup.Visibility = Android.Views.ViewStates.Visible;
			};

			// The check list is loaded, and its label shown, only for contributors who cannot
			// record, and only when at least one row exists.
			if (!GlobalClass.CurrentContributor.AllowRecording) {
				loadDocumentCheckList();
				if (dcl != null && dcl.Count > 0) {
					mDocumentCheckListLabel.Visibility = Android.Views.ViewStates.Visible;
				}
			}

            mRegisterbtn = (Button)view.FindViewById(Resource.Id.icddetailpage_register_btn);

			mDescriptionLinksToView = (LinearLayout)view.FindViewById(Resource.Id.ICDDetailView_DescriptionLinksToView);
			mWhoDisplayLink = (TextView)view.FindViewById(Resource.Id.ICDDetailView_DetailPageSWhoDisplayLink);

			// Each description link to another code becomes an underlined, tappable row in the
			// loop below.
			var listOfLinkTos = MainActivity.Database.GetICDDescriptionLinkToCodes(icd.IDCode, GlobalClass.LanguageId);

			if (listOfLinkTos.Count > 0)
			{
				mDescriptionLinksToView.Visibility = ViewStates.Visible;
			}

			if (!string.IsNullOrEmpty(icd.UrlLinkText))
			{
				mWhoDisplayLink.Visibility = ViewStates.Visible;
				mWhoDisplayLink.Text = icd.UrlDisplayText;
				// Plain assignment replaces every paint flag with underline, unlike the OR used
				// for the check-list label.
				mWhoDisplayLink.PaintFlags = Android.Graphics.PaintFlags.UnderlineText;
                mWhoDisplayLink.SetTextColor(Android.Graphics.Color.Blue);

                // The label shows UrlDisplayText, but the link opens UrlLinkText; the Uri is built
                // on each tap.
                mWhoDisplayLink.Click += (a, c) => OpenBrowser(new Uri(icd.UrlLinkText));
			}

			foreach (var link in listOfLinkTos)
			{
				// Copied to a local so each row's click handler opens its own linked code.
				var descriptLInkCodeSelected = link.LinkIdCode;

				var descriptionTv = new TextView(Activity) { Text = link.LinkTitleText + " (" + link.LinkICDCode + ")" };
				descriptionTv.PaintFlags = Android.Graphics.PaintFlags.UnderlineText;

				var descriptionLabelTextSize = mIcdCodeDescriptionLabel.TextSize;
				// Link text is fixed at 17 dp.
				descriptionTv.SetTextSize(Android.Util.ComplexUnitType.Dip, 17);

				var descriptionLinkLp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
				{
					LeftMargin = 5,
					RightMargin = 5,
					TopMargin = 5,
                    BottomMargin = 10
				};

				descriptionTv.LayoutParameters = descriptionLinkLp;

				descriptionTv.Click += (a, c) =>
					{
						// Replaces this fragment in content_frame with the linked code's page.
						// AddToBackStack lets Back return here, and the same navigation id is
						// handed on.
						var nextFragment = ICDDetailView.newInstance(descriptLInkCodeSelected, navigationIdToPopBackTo);
						var fragmentTransaction = FragmentManager.BeginTransaction();
						fragmentTransaction.Replace(Resource.Id.content_frame, nextFragment);
						fragmentTransaction.AddToBackStack(null);
						fragmentTransaction.Commit();
					};

				mDescriptionLinksToView.AddView(descriptionTv);
				descriptionTv.SetTextColor(Android.Graphics.Color.Blue);
			}

			// Main images come first, then not-main images that Contains, using ICDImage's Equals,
			// does not find already in the list.
			imagesNotMainDirectlyAssociated = MainActivity.Database.GetICDImages(icd.IDCode, SharedDB.ImageState.Main);

			foreach (var img in MainActivity.Database.GetICDImages(icd.IDCode, SharedDB.ImageState.NotMain))
			{
				if (!imagesNotMainDirectlyAssociated.Contains(img))
				{
					imagesNotMainDirectlyAssociated.Add(img);
				}
			}

			var typeOfRecordOnlyicdCodes = 
			MainActivity.Database.GetICDAssociatedCodes(icd.IDCode, SharedDB.AssociatedState.JustIcdCode);

			foreach (var iCDAssociatedCode in typeOfRecordOnlyicdCodes)
			{
				foreach (var img in MainActivity.Database.GetICDImages(iCDAssociatedCode.AssociatedIdCode, SharedDB.ImageState.NotMain))
				{
					// Associated codes' images are appended without the duplicate check used
					// above.
					imagesNotMainDirectlyAssociated.Add(img);
				}
			}

			// Both the dictionary key and the first spinner item take this localized text, so a
			// placeholder selection is found in the map.
			SELECTQCODE = this.Resources.GetString(Resource.String.spinner_selectqicdcode);

			reverseMapOfIcdToIdCodes = new Dictionary<string, ICDCodes>();
			reverseMapOfIcdToIdCodes.Add(SELECTQCODE, new ICDCodes());

			var icdCodesForSpinner = new List<string>();
			icdCodesForSpinner.Add(SELECTQCODE);

			var mainAssociatedCodes = MainActivity.Database.GetICDAssociatedCodes(icd.IDCode, SharedDB.AssociatedState.MainDescriber);
			var associatedTableCodes = new List<AssociatedCodeTableCellModel>();

			// Icd Spinner
			mIcdCodeSelectionSpinner = (Spinner)view.FindViewById(Resource.Id.icddetailpage_icdcodespinner);

			// Any open preview is closed first. A valid contributor goes straight on; otherwise a
			// PIN dialog is shown, and it calls goToNextStage through its callback.
			mRegisterbtn.Click += (a, c) =>
			{
				closePreview();

				// Check if there is a current contributor
				// If not, prompt for PIN
				if (GlobalClass.IsCurrentContributorValid)
				{
					goToNextStage(null);
				}
				else
				{
					// Removes any earlier fragment tagged "dialog" in the same transaction, so
					// only one PIN dialog is on screen.
					var ft = FragmentManager.BeginTransaction();
					var prev = FragmentManager.FindFragmentByTag("dialog");
					if (prev != null)
					{
						ft.Remove(prev);
					}

					ModalPinFragment fragment = ModalPinFragment.NewInstance();
					fragment.goToNextStageCallback = goToNextStage;
					fragment.Show(ft, "dialog");
				}
			};

			var currentContributor = GlobalClass.CurrentContributor;

			// Three conditions must all hold: the contributor may record, the code is not marked
			// DoNotRecord, and the contributor's upper-cased institution code differs from one
			// fixed value.
			if (GlobalClass.CurrentContributor.AllowRecording && !icd.DoNotRecord && GlobalClass.CurrentContributor.InstitutionCode.ToUpper() != "2AMB4T5")
			{
				mRegisterbtn.Visibility = ViewStates.Visible;
			}
			else
			{
				mRegisterbtn.Visibility = ViewStates.Gone;
			}

			//Change the tab title to the condition name/title
			((MainTabActivity)Activity).Title = icd.TitleText;

			string referenceStr = "";
			bool alreadyHadMainImage = false;

			// Keys are trimmed references, so each distinct reference is listed once, one per
			// line, in first-seen order.
			Dictionary<string, string> alreadyAddedReferences = new Dictionary<string, string>();
			// Cell width in dp. It is converted to pixels for every cell and for the scroll step,
			// so one tap of the scroll button moves by one cell.
			int tableCellSize = 250;

			// Sorts by SortOrder, then main before not-main (false sorts first), then id. Example:
			// A(order 1, not main), B(order 1, main), C(order 2, main) becomes B, A, C.
			this.imagesNotMainDirectlyAssociated = this.imagesNotMainDirectlyAssociated.OrderBy(a => a.SortOrder).ThenBy(a => !a.MainImage).ThenBy(a => a.ICDImageId).ToList();
			foreach (var image in this.imagesNotMainDirectlyAssociated)
			{
				// Only the first main image in sorted order fills the main view. In the example, C
				// falls through to the thumbnail strip.
				if (image.MainImage && !alreadyHadMainImage)
				{
					alreadyHadMainImage = true;
					// Looks up the drawable "full_" plus the name; GetIdentifier returns 0 when
					// none exists. In that case nothing is shown and no reference is added, and
					// the flag still stops a later main image from being used.
					var mainImageId = this.Resources.GetIdentifier("full_" + image.ICDImageName, "drawable", Context.PackageName);

					if (mainImageId > 0)
					{
						mIcdMainImageView.SetImageResource(mainImageId);
						if (!alreadyAddedReferences.ContainsKey(image.Reference.Trim()))
						{
							if (referenceStr != "")
							{
								referenceStr += "\n";
							}
							referenceStr += image.Reference;
							alreadyAddedReferences.Add(image.Reference.Trim(), image.Reference.Trim());
						}

						mMainImageCaption.Text = image.Caption;

						// Tapping the main image opens the same full-size preview as a thumbnail.
						mIcdMainImageView.Click += (sender, e) => showPreview(image);
					}
				}
				else
				{
					// Create a table cell layout: TextView, ImageView
					ImageView thumbImageView = new ImageView(Context) { Id = View.GenerateViewId() };
					// Prefers the drawable "<name>_thumb" and falls back to "<name>". If neither
					// exists, the image gets no cell and its reference is not listed.
					var thumbImageId = this.Resources.GetIdentifier(image.ICDImageName + "_thumb", "drawable", Context.PackageName);
					if (thumbImageId <= 0)
					{
						thumbImageId = this.Resources.GetIdentifier(image.ICDImageName, "drawable", Context.PackageName);
					}
					if (thumbImageId > 0)
					{
						// The strip wrapper becomes visible once the first thumbnail is found.
						mHsvWrapper.Visibility = ViewStates.Visible;

						thumbImageView.SetImageResource(thumbImageId);
						var tableCellWrapper = new RelativeLayout(Context) { Id = View.GenerateViewId() };
						var imagformatWrapper = new LinearLayout(Context) { Id = View.GenerateViewId() };
						var captionTextView = new TextView(Context) { Id = View.GenerateViewId() };
						captionTextView.Text = image.Caption;
						captionTextView.SetBackgroundColor(Android.Graphics.Color.White);

						var captionTextViewLp = new RelativeLayout.LayoutParams(
							this.ConvertDpToPixels(tableCellSize),
							ViewGroup.LayoutParams.WrapContent
						);
						// The caption is pinned to the cell's bottom edge with a white background,
						// so it sits over the lower part of the image area.
						captionTextViewLp.AddRule(LayoutRules.AlignParentBottom);

						var thumbImageLp = new ViewGroup.LayoutParams(
							ConvertDpToPixels(tableCellSize),
							ViewGroup.LayoutParams.WrapContent
						);

						var imageFormatWrapperLp = new LinearLayout.LayoutParams(
							ConvertDpToPixels(tableCellSize),
							ViewGroup.LayoutParams.MatchParent
						);

						// Two pixels of padding on three sides, and 10 dp at the bottom, converted
						// to pixels.
						imagformatWrapper.SetPadding(2, 2, 2, ConvertDpToPixels(10));
						imagformatWrapper.AddView(thumbImageView, thumbImageLp);

						tableCellWrapper.AddView(imagformatWrapper, imageFormatWrapperLp);
						tableCellWrapper.AddView(captionTextView, captionTextViewLp);

						var tableCellWrapperLp = new RelativeLayout.LayoutParams(
							ConvertDpToPixels(tableCellSize),
							ViewGroup.LayoutParams.MatchParent
						);
						tableCellWrapperLp.AddRule(LayoutRules.CenterHorizontal);

						mImageCollectionView.AddView(tableCellWrapper, tableCellWrapperLp);

						// ForceLayout marks each new view to be measured again on the next layout
						// pass.
						imagformatWrapper.ForceLayout();
						tableCellWrapper.ForceLayout();
						captionTextView.ForceLayout();
						thumbImageView.ForceLayout();

						mImageCollectionView.ForceLayout();


						if (!alreadyAddedReferences.ContainsKey(image.Reference.Trim()))
						{
							if (referenceStr != "")
							{
								referenceStr += "\n";
							}
							referenceStr += image.Reference;
							alreadyAddedReferences.Add(image.Reference.Trim(), image.Reference.Trim());
						}

						thumbImageView.Click += (sender, e) => showPreview(image);
					}
				}

				// Every image, shown or not, offers its owning code to the spinner. Codes flagged
				// MainDescriber, and codes whose text is already a key, are skipped, so each code
				// appears once.
				var associatedIccCode = MainActivity.Database.GetICDCode(image.IDCode, GlobalClass.LanguageId);

				// associate icdcode to image
				associatedIccCode.AssociatedICDImages = MainActivity.Database
					.GetICDImages(associatedIccCode.IDCode, SharedDB.ImageState.NotMain).ToArray();

				if (!associatedIccCode.MainDescriber && !reverseMapOfIcdToIdCodes.ContainsKey(associatedIccCode.ICDCode))
				{
					icdCodesForSpinner.Add(associatedIccCode.ICDCode);
					reverseMapOfIcdToIdCodes.Add(associatedIccCode.ICDCode, associatedIccCode);
				}
			}

			// Add listener to scroll right
			mScrollRightBtn.Click += (a, c) => {
				// Scrolls right by one cell width.
				mHsv.ScrollBy(ConvertDpToPixels(tableCellSize), 0);
			};

			if (referenceStr != "")
			{
				mReferenceTitleLabel.Visibility = ViewStates.Visible;
				mReferenceLabel.Visibility = ViewStates.Visible;
				mReferenceLabel.SetText(referenceStr, TextView.BufferType.Normal);
			}

			// Entries keep insertion order, so the placeholder is always at position 0 and is the
			// initial selection.
			var spinnerAdapter = new ArrayAdapter<string>(
				Context,
				Android.Resource.Layout.SimpleSpinnerItem,
				icdCodesForSpinner.ToArray()
			);
			spinnerAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

			this.mIcdCodeSelectionSpinner.ItemSelected += (senderSpinner, eventSpinner) =>
			{
				try
				{
					var index = mIcdCodeSelectionSpinner.SelectedItemPosition;
				}
				catch
				{
				}
			};


			// Bind data to Spinner
			this.mIcdCodeSelectionSpinner.Adapter = spinnerAdapter;

			if (icd != null)
			{
				var titleText = icd.TitleText;
				var titleLanguageKeyTextTag = " (" + icd.ICDCode + ")";

				// The spinner shows only when the code has JustIcdCode associations and both the
				// contributor and the code allow recording. While it is visible, goToNextStage
				// requires a real selection.
				if (typeOfRecordOnlyicdCodes.Count > 0 && GlobalClass.CurrentContributor.AllowRecording && !icd.DoNotRecord)
				{
					mIcdCodeSelectionSpinner.Visibility = ViewStates.Visible;
				}
				else
				{
					mIcdCodeSelectionSpinner.Visibility = ViewStates.Gone;
				}

				// Example: title "X" with code "A00" shows "X (A00)"; a DoNotRecord code shows
				// just "X".
				this.mIcdCodeLabel.Text = titleText + (icd.DoNotRecord ? "" : " (" + icd.ICDCode + ")");

				mIcdCodeDescriptionLabel.Text = icd.Description;
			}

			var displayMetrics = this.Resources.DisplayMetrics;

			int screenWidthInpixels = ConvertPixelsToDp(displayMetrics.WidthPixels);

			// Show the scroll button only if the thumbnails are wider than the scroll view
			try
			{
				// The widths can only be compared after layout. A one-second timer fires on a pool
				// thread and hands the check to the UI thread through Post, because views may only
				// be touched there.
				if (!alreadyLoadedOnce)
				{
					alreadyLoadedOnce = true;
					Timer Timer1 = new Timer();
					Timer1.Interval = 1000;
					Timer1.Enabled = true;
					Timer1.Elapsed += (sender, e) =>
					{
						try
						{
							// Stopping first makes the handler run only once.
							Timer1.Stop();
							mScrollRightBtn.Post(() =>
							{
								try
								{
									// The scroll button appears only when the thumbnail row is
									// wider than the visible scroll area.
									if (mHsvWrapper.Visibility == ViewStates.Visible && mImageCollectionView.Width > mHsv.Width)
									{
										mScrollRightBtn.Visibility = ViewStates.Visible;
										mScrollRightBtn.ForceLayout();
										mImageCollectionView.ForceLayout();
									}
								}
								catch
								{
								}
							});
						}
						catch
						{
						}
					};
					Timer1.Start();
				}
			}
			catch
			{ }

			return view;
		}

		void closeDocumentCheckList() {
			mDocumentCheckListPopup.Visibility = ViewStates.Gone;
		}

		void loadDocumentCheckList() {
			// Existing rows are cleared first, so repeated calls do not duplicate entries.
			mDocumentCheckListContainer.RemoveAllViews();

			var allowRecording = GlobalClass.CurrentContributor.AllowRecording;
			bool needsReload = false;

			if (dcl == null) {
				needsReload = true;
			} else if (dcl.Count == 0) {
				needsReload = true;
			}

			if (needsReload) {
				dcl = MainActivity.Database.GetDocumentCheckListSimple(icd.IDCode);
			}

			for (var i = 0; i < dcl.Count; i++) {
				View rootLayout = LayoutInflater.From(Context).Inflate(Resource.Layout.major_sign_row, mDocumentCheckListContainer, false);
				// Each row is tagged with its index, e.g. the third row gets the suffix "_2".
				rootLayout.Tag = "coumentchecklistmajorrow_" + i.ToString();

				TextView checkListItem = rootLayout.FindViewById<TextView>(Resource.Id.document_check_list_major_sign_row_label_txt);
				// Row text always comes from DocumentCheckListEnglish, whatever
				// GlobalClass.LanguageId is.
				checkListItem.Text = dcl[i].DocumentCheckListEnglish;
				checkListItem.Tag = i;
				mDocumentCheckListContainer.AddView(rootLayout);
			}

		}

		private void closePreview()
		{
			// Resource id 0 clears the drawable, and the explicit collection then frees the memory
			// of the full-size image.
			mPhotoView.SetImageResource(0);
			// Destroy Drawing Cache
			mPhotoView.DestroyDrawingCache();

			GC.Collect(); // Uses lots of memory without this garbage collection
			mPreviewView.Visibility = ViewStates.Gone;

		}

		/// <summary>
		/// Removes the current PhotoView from its wrapper and adds a fresh one with match-parent
		/// width and wrap-content height, so later previews use the new instance.
		/// </summary>
		void newPhotoView()
		{
			// remove PhotoView from parent view;
			mImageWrapperView.RemoveView(mPhotoView);

			mPhotoView = null;
			mPhotoView = new PhotoView(Context);

            ViewGroup.LayoutParams masterlayerParameters = new ViewGroup.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent
            );

			LinearLayout.LayoutParams parameters = new LinearLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent
			);
            mImageWrapperView.SetPadding(2, 2, 2, ConvertDpToPixels(10));

            mImageWrapperView.AddView(mPhotoView, masterlayerParameters);

			GC.Collect();
		}

		/// <summary>
		/// Takes an object so it can serve as the PIN dialog callback; the argument is ignored.
		/// Without a visible spinner, the page's own code is recorded.
		/// </summary>
		private void goToNextStage(object obj)
		{
			var icdCodeOfChoice = icd;
			var isAbleToGoToNextStage = true;

			if (this.mIcdCodeSelectionSpinner.Visibility == ViewStates.Visible)
			{
				isAbleToGoToNextStage = false;
				// The selected item's text is the key into reverseMapOfIcdToIdCodes. The
				// placeholder resolves to a record with an empty IDCode and leads to the alert
				// below.
				if (this.reverseMapOfIcdToIdCodes.ContainsKey(this.mIcdCodeSelectionSpinner.SelectedItem.ToString()))
				{
					var resultingObj = this.reverseMapOfIcdToIdCodes[this.mIcdCodeSelectionSpinner.SelectedItem.ToString()];

					if (!string.IsNullOrEmpty(resultingObj.IDCode))
					{
						isAbleToGoToNextStage = true;
						icdCodeOfChoice = resultingObj;
					}
				}
			}

			if (isAbleToGoToNextStage)
			{
				var observationLog = new ObservationLog
				{
					ICDCode = icdCodeOfChoice.ICDCode,
					IDCode = icdCodeOfChoice.IDCode,
					ParentAnatomyId = icdCodeOfChoice.AnatomyId,
					ObservationTitle = icdCodeOfChoice.TitleText
				};

				var serializedObservationLog = JsonConvert.SerializeObject(observationLog);

				var intent = new Intent(Activity, typeof(ObservationDetailActivity));
				intent.PutExtra(ObservationDetailActivity.OBSERVATIONLOGMODEL, serializedObservationLog);

				// A case whose CaseGUID is still Guid.Empty is stamped with the current
				// contributor's local GUID before it is serialized.
				if (GlobalClass.CurrentCase != null && GlobalClass.IsCurrentContributorValid && GlobalClass.CurrentCase.CaseGUID == Guid.Empty)
				{
					GlobalClass.CurrentCase.LocalContributorGuid = GlobalClass.CurrentContributor.LocalContributorGUID;
				}
				// Both models cross to the next activity as JSON strings in intent extras.
				var serializedCaseHistory = JsonConvert.SerializeObject(GlobalClass.CurrentCase);
				intent.PutExtra(ObservationDetailActivity.CASEMODEL, serializedCaseHistory);
				StartActivity(intent);
			}
			else
			{
				AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
				alert.SetTitle("ICDCODE");
				alert.SetMessage(Resource.String.selecticdcodedetailpage);
				alert.SetPositiveButton(Resource.String.ok, (senderAlert, args) =>
				{
				});
				alert.Show();

			}
		}

		/// <summary>
		/// The int cast truncates toward zero. At density 2.0, 501 px gives 250 dp.
		/// </summary>
		private int ConvertPixelsToDp(float pixelValue)
		{
			var dp = (int)((pixelValue) / Resources.DisplayMetrics.Density);
			return dp;
		}

		/// <summary>
		/// At density 2.0, the 250 dp cell width gives 500 px; at 1.5 it gives 375 px.
		/// </summary>
		private int ConvertDpToPixels(float dpValue)
		{
			var px = (int)((dpValue) * Resources.DisplayMetrics.Density);
			return px;
		}

		private void showPreview(ICDImage iCDImage)
		{
			// Previews always use the "full_" drawable; if it is missing, the tap does nothing.
			var imgId = this.Resources.GetIdentifier("full_" + iCDImage.ICDImageName, "drawable", Context.PackageName);

			if (imgId > 0)
			{
				mPreviewView.Visibility = ViewStates.Visible;

				// If setting the image throws, the overlay is hidden again and an alert explains
				// that the image could not be shown.
				try
				{
					mPhotoView.SetImageResource(imgId);
				}
				catch (Exception)
				{
					this.mPreviewView.Visibility = ViewStates.Gone;

					AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Context);
					alert.SetTitle(this.Resources.GetString(Resource.String.errorinvalidinputdatamessage_title));
					alert.SetMessage(this.Resources.GetString(Resource.String.errorimagecouldnotbedisplayed));
					alert.SetNegativeButton(this.Resources.GetString(Resource.String.okbutton), (senderAlert, args) => {});
					alert.Show();
				}
			}
		}

        public override void OnPause()
        {
            // Pause is reported from both OnPause and OnStop, and resume from both OnStart and
            // OnResume, each tagged with this fragment's name.
            GlobalClass.ResumedOrPaused(false, "ICDDetailView");
            base.OnPause();
        }

        public override void OnStop()
        {
            GlobalClass.ResumedOrPaused(false, "ICDDetailView");
            base.OnStop();
        }

        public override void OnDestroyView()
        {
            // The fragment instance can outlive its view on the back stack, so this lets the next
            // OnCreateView start the scroll-button timer again.
            alreadyLoadedOnce = false;
            base.OnDestroyView();
        }

        public override void OnStart()
        {
            base.OnStart();
            GlobalClass.ResumedOrPaused(true, "ICDDetailView");
        }

        public override void OnResume()
        {
            base.OnResume();

            ((MainTabActivity)Activity).currentTabResourceId = Resource.Id.records_default_viewpager;

            // Reported after the base call and after the activity's current tab id is set.
            GlobalClass.ResumedOrPaused(true, "ICDDetailView");
            this.showHideEditingMessage();
        }

		private void showHideEditingMessage()
		{
			if (GlobalClass.EditingObservationLog != null)
			{
				var editingIcdCode = GlobalClass.EditingObservationLog.EditingIcdCode;
			}
		}
    }
}
