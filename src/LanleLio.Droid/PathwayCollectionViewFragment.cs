/*
 * Shows a three-column grid of thumbnails for one anatomy feature, lets the user preview a
 * full-size image, and then opens the matching detail screen. The feature arrives as JSON in the
 * fragment arguments and is restored in OnCreate. OnCreateView then queries MainActivity.Database
 * for the feature's main ICD images and wraps each one that has a name in a PathwayImage entry for
 * the grid adapter. Tapping a cell opens a preview whose select button is rebound to that cell.
 * Pressing it replaces the main layout with either the microcephaly screen or an ICD detail screen
 * on the back stack. Lifecycle callbacks report visibility to GlobalClass and release the adapter
 * on destroy.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using ImageViews.Photo;
using Android.Content;
using Newtonsoft.Json;
using Android.Util;
using System;

namespace LanleLio.Droid
{
	public class PathwayCollectionViewFragment : Fragment
	{
        public static readonly string ANATOMY_FEATURE = "anatomy_fetaure";

        public static readonly string NAVIGATIONID = "navigationid";

        GridView mGridView;
        RelativeLayout mPreviewView;
        ImageView mPreviewImageView;
        Button mClosePreviewButton;
        Button mSelectButton;
        PhotoView mPhotoView;
        LinearLayout mImageWrapperView;

        private int navigationIdToPopBackTo;

        private AnatomyFeature anatomyFeature;
        List<PathwayImage> pathways;

        EventHandler selectDelegate;

        /// <summary>
        /// The feature is stored as a JSON string in the arguments and deserialized again in
        /// OnCreate; navIdToPopback is passed on unchanged to the screens opened from here.
        /// </summary>
        public static PathwayCollectionViewFragment newInstance(AnatomyFeature anatomyFeature, int navIdToPopback)
        {
            Bundle args = new Bundle();
            string anatomyFeatureJson = JsonConvert.SerializeObject(anatomyFeature);
            args.PutString(ANATOMY_FEATURE, anatomyFeatureJson);
            args.PutInt(NAVIGATIONID, navIdToPopback);

            return new PathwayCollectionViewFragment() { Arguments = args };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Create your fragment here
            Bundle arguments = Arguments;
            // Restores the values set by newInstance before OnCreateView reads anatomyFeature.
            if (arguments != null)
            {
                anatomyFeature = JsonConvert.DeserializeObject<AnatomyFeature>(arguments.GetString(ANATOMY_FEATURE));
                navigationIdToPopBackTo = arguments.GetInt(NAVIGATIONID);
            }
        }

        /// <summary>
        /// Divides by screen density and truncates: 1080 px at density 2.75 gives 392.7, returned
        /// as 392.
        /// </summary>
        private int ConvertPixelsToDp(float pixelValue)
        {
            var dp = (int)(pixelValue / Resources.DisplayMetrics.Density);
            return dp;
        }

        /// <summary>
        /// The inverse of ConvertPixelsToDp, also truncated: 10 dp at density 2.75 gives 27 px.
        /// </summary>
        private int ConvertDpToPixels(float dpValue)
        {
            var px = (int)(dpValue * Resources.DisplayMetrics.Density);
            return px;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Inflated without attaching to the container, because the fragment manager attaches
            // the returned view.
            View view = inflater.Inflate(Resource.Layout.PathwayCollectionView, container, false);

            ((MainTabActivity)Activity).Title = anatomyFeature.Name;
            mPreviewView = (RelativeLayout)view.FindViewById(Resource.Id.preview_view);
            mPreviewImageView = (ImageView)view.FindViewById(Resource.Id.preview_imageView);
            mClosePreviewButton = (Button)view.FindViewById(Resource.Id.preview_closeButton);
            mSelectButton = (Button)view.FindViewById(Resource.Id.preview_selectButton);
            mPhotoView = ((PhotoView)view.FindViewById(Resource.Id.picture_image));
            mImageWrapperView = (LinearLayout)view.FindViewById(Resource.Id.image_wrapper_view);

            // Setup close preview button
            mClosePreviewButton.Click += delegate
            {
                closePreview();
            };

            DisplayMetrics metrics = Resources.DisplayMetrics;
            var dpWidth = ConvertPixelsToDp(metrics.WidthPixels);
            var dpHeight = ConvertPixelsToDp(metrics.HeightPixels);

            // http://stackoverflow.com/questions/9654902/android-imagebutton-is-distorted-without-padding
            // http://stackoverflow.com/questions/16767804/removing-space-between-gridview-columns
            var columns = 3;
            var numberOfSpaces = columns * 10;
            // Three columns, with 10 px reserved per column plus 20 px extra margin. On a 1080 px
            // wide screen that is (1080 - 30 - 20) / 3 = 343 px per square cell after integer
            // division.
            var columnWidth = (metrics.WidthPixels - numberOfSpaces - 20) / columns;

            pathways = new List<PathwayImage>();

            // Only images in the Main state for this body part are fetched. Entries with an empty
            // image name are left out, so grid positions need not match indexes in images.
            List<ICDImage> images = MainActivity.Database.GetICDImages((int)anatomyFeature.BodyPart, SharedDB.ImageState.Main);

            for (var i = 0; i < images.Count; i++)
            {
                PathwayImage p = new PathwayImage(images[i], columnWidth, columnWidth);
                if (images[i].ICDImageName != "")
                {
                    p.ImageResource = images[i].ICDImageName;
                    p.ICDCode = images[i].ICDCode;
                    p.IdCode = images[i].IDCode;
                    p.AnatomyId = (int)anatomyFeature.BodyPart;
                    pathways.Add(p);
                }
            }


            // Instantiate and set the adapter
            mGridView = (GridView)view.FindViewById(Resource.Id.image_grid);
            
            // The spacing here matches the 10 px per column reserved in the width calculation
            // above.
            mGridView.SetColumnWidth(columnWidth);
            mGridView.SetNumColumns(columns);
            mGridView.SetVerticalSpacing(10);
            mGridView.SetHorizontalSpacing(10);

            // The adapter gets the list as an array, and its cell size is set to the same computed
            // width.
            PathwayCollectionImageAdapter pathwayCollectionImageAdapter = new PathwayCollectionImageAdapter(Activity, Resources, pathways.ToArray());
            pathwayCollectionImageAdapter.ColumnWidth = columnWidth;
            mGridView.Adapter = pathwayCollectionImageAdapter;

            // Setup event handing
            mGridView.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs e)
            {
                // The full-size drawable is named "full_" plus the thumbnail base name. When it is
                // missing, GetIdentifier returns 0 and the tap does nothing.
                int idres = Resources.GetIdentifier("full_" + ((PathwayCollectionImageAdapter)mGridView.Adapter).GetPathwayImage(e.Position).ImageResource, "drawable", this.Context.PackageName);
                if (idres > 0)
                {
                    mPreviewView.Visibility = ViewStates.Visible;
                    // If setting the image throws, the preview is hidden again, a warning is
                    // shown, and the select button keeps whatever handler it had.
                    try
                    {
                        mPhotoView.SetImageResource(idres);
                    } catch (Exception)
                    {
                        mPreviewView.Visibility = ViewStates.Gone;
                        AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this.Context);
                        builder.SetTitle(Resources.GetText(Resource.String.Warning));
                        builder.SetMessage(Resources.GetText(Resource.String.imageLoadError));
                        builder.SetNegativeButton(Resources.GetText(Resource.String.Okay), (senderAlert, args) =>
                        {
                        });

                        Android.App.Dialog dialog = builder.Create();

                        dialog.Show();
                        return;
                    }

                    // The previous handler is removed first so the select button carries only the
                    // one for the latest tapped cell. Without this, each tap would add another
                    // handler and one press would open several screens.
                    if (selectDelegate != null)
                    {
                        mSelectButton.Click -= selectDelegate;
                    }
                    // The handler captures e.Position and looks the entry up again through the
                    // adapter when the button is pressed.
                    selectDelegate = (sender2, e2) =>
                    {
                        mPhotoView.SetImageResource(0);
                        mPhotoView.DestroyDrawingCache();
                        mPreviewView.Visibility = ViewStates.Gone;

                        String IdCode = ((PathwayCollectionImageAdapter)mGridView.Adapter).GetPathwayImage(e.Position).IdCode;
                        // Show pathway image via its IDCode
                        if (IdCode == "ID02")
                        {
                            // Code ID02 opens the microcephaly screen instead of an ICD detail
                            // view. Both paths store the new fragment in birthDefectInstance and
                            // add the transaction to the back stack, so Back returns to this grid.
                            Fragment collFragment = MicrocephalyMainFragment.newInstance(navigationIdToPopBackTo);
                            FragmentTransaction transa = this.FragmentManager.BeginTransaction();
                            transa.Replace(Resource.Id.main_relativelayout, collFragment);
                            ((MainTabActivity)Activity).birthDefectInstance = collFragment;
                            transa.AddToBackStack(null);

                            transa.Commit();

                            return;
                        }

                        // Every other code opens the ICD detail view in place of this grid.
                        Fragment detailFragment = ICDDetailView.newInstance(IdCode, navigationIdToPopBackTo);
                        FragmentTransaction transaction = this.FragmentManager.BeginTransaction();

                        transaction.Replace(Resource.Id.main_relativelayout, detailFragment);
                        ((MainTabActivity)Activity).birthDefectInstance = detailFragment;

                        transaction.AddToBackStack(null);

                        transaction.Commit();
                    };

                    mSelectButton.Click += selectDelegate;
                }
            };

            return view;
        }

        /// <summary>
        /// Clears the photo view's image and drawing cache and requests a garbage collection before
        /// hiding the preview, dropping the full-size image from the view.
        /// </summary>
        private void closePreview()
        {
            mPhotoView.SetImageResource(0);
            mPhotoView.DestroyDrawingCache();
            System.GC.Collect();

            mPreviewView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Replaces the PhotoView with a fresh instance inside the wrapper, full width with wrapped
        /// height, and gives the wrapper a 10 dp bottom padding.
        /// </summary>
        private void newPhotoView()
        {
            mImageWrapperView.RemoveView(mPhotoView);

            mPhotoView = new PhotoView(this.Context);
            ViewGroup.LayoutParams layoutParams = new ViewGroup.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent);
            LinearLayout.LayoutParams layoutParams2 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);

            mImageWrapperView.SetPadding(2, 2, 2, ConvertDpToPixels(10));
            mImageWrapperView.AddView(mPhotoView, layoutParams);
        }

        /// <summary>
        /// A null entry is ignored; otherwise the ICD detail view for its IdCode replaces the main
        /// layout and is added to the back stack.
        /// </summary>
        private void onImageClick(PathwayImage i)
        {
            if (i != null)
            {
                Fragment fragment = ICDDetailView.newInstance(i.IdCode, navigationIdToPopBackTo);
                FragmentTransaction transaction = this.FragmentManager.BeginTransaction();
                transaction.Replace(Resource.Id.main_relativelayout, fragment);
                transaction.AddToBackStack(null);

                transaction.Commit();

            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Releases the adapter's Resources reference and image array before disposing of the
            // adapter itself and detaching it from the grid.
            if (mGridView.Adapter != null)
            {
                ((PathwayCollectionImageAdapter)mGridView.Adapter).FragmentResource.Dispose();
                ((PathwayCollectionImageAdapter)mGridView.Adapter).PathwayImages = null;
                mGridView.Adapter.Dispose();
                mGridView.Adapter = null;
            }

            if (mPhotoView != null)
            {
                mPhotoView.DestroyDrawingCache();
            }
        }

        /// <summary>
        /// OnPause and OnStop both report false, and OnStart and OnResume both report true, under
        /// the same screen name, so GlobalClass can receive each state twice in a row.
        /// </summary>
        public override void OnPause()
        {
            GlobalClass.ResumedOrPaused(false, "PathwayCollectionView");
            base.OnPause();
        }

        public override void OnStop()
        {
            GlobalClass.ResumedOrPaused(false, "PathwayCollectionView");
            base.OnStop();
        }

        public override void OnStart()
        {
            base.OnStart();
            GlobalClass.ResumedOrPaused(true, "PathwayCollectionView");
        }

        public override void OnResume()
        {
            // After the base call, marks the congenital anomaly tab as current on the activity
            // each time this screen resumes.
            base.OnResume();
            ((MainTabActivity)Activity).currentTabResourceId = Resource.Id.TabCongenitalAnomaly;
            GlobalClass.ResumedOrPaused(true, "PathwayCollectionView");
        }

        private void showHideEditingMessage()
        {
            if (GlobalClass.EditingObservationLog != null)
            {
                string icdCode = GlobalClass.EditingObservationLog.ICDCode;
            }
        }
    }
}
