/*
 * A grid adapter that turns an array of PathwayImage entries into square thumbnail ImageViews,
 * finding each thumbnail by name among the drawable resources passed in. Callers read entries back
 * through GetPathwayImage, since GetItem and GetItemId return no usable value.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace LanleLio.Droid
{
	public class PathwayCollectionImageAdapter : BaseAdapter
	{

		private PathwayImage[] pathwayImages;
		private Resources fragmentResource;
		private readonly Context context;
		/// <summary>
		/// Width and height in pixels of newly created cells; the fragment replaces the default of
		/// 20 with its computed column width.
		/// </summary>
		int columnWidth = 20;

		public int ColumnWidth
		{
			get { return this.columnWidth; }
			set { this.columnWidth = value; }
		}

		public PathwayImage[] PathwayImages
		{
			get { return this.pathwayImages; }
			set { this.pathwayImages = value; }
		}

		public Resources FragmentResource
		{
			get { return this.fragmentResource; }
			set { this.fragmentResource = value; }
		}

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public PathwayCollectionImageAdapter(Context c, Resources resources, PathwayImage[] pathwayImages)
		{
			this.context = c;
			this.fragmentResource = resources;
			this.pathwayImages = pathwayImages;
		}

		public override int Count
		{
			get { return pathwayImages.Length; }
		}

		public PathwayImage GetPathwayImage(int position)
		{
			return pathwayImages[position];
		}

        public override long GetItemId(int position)
        {
            return 0L;
        }

        // create a new ImageView for each item referenced by the Adapter
        public override View GetView(int position, View convertView, ViewGroup parent)
		{
			ImageView imageView;

			// Recycled views keep the size and padding they got when they were created, so only
			// new views pick up the current column width.
			if (convertView == null)
			{  // if it's not recycled, initialize some attributes
				imageView = new ImageView(this.context);

				imageView.LayoutParameters = new AbsListView.LayoutParams(columnWidth, columnWidth);
				imageView.SetScaleType(ImageView.ScaleType.FitCenter);
				imageView.SetPadding(8, 8, 8, 8);
			}
			else
			{
				imageView = (ImageView)convertView;
			}

			// Looks up a drawable named ImageResource plus "_thumb". GetIdentifier returns 0 when
			// none exists, and setting resource 0 clears the view so a recycled cell does not keep
			// an earlier thumbnail.
			int idres = fragmentResource.GetIdentifier(pathwayImages[position].ImageResource + "_thumb", "drawable", this.context.PackageName);

			if (idres > 0)
			{
				imageView.SetImageResource(idres);
			}
			else
			{
				imageView.SetImageResource(0);
			}

			return imageView;

		}
	}
}
