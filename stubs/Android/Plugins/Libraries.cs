// Stand-in for the small view libraries the app uses: PhotoView (a zoomable ImageView; zoom is not simulated)
// and BetterLinkMovementMethod (only its link click listener interface, which the app implements).
using Android.Content;
using Android.Widget;

namespace ImageViews.Photo
{
	public class PhotoView : ImageView
	{
		public PhotoView(Context context) : base(context)
		{
		}
	}
}

namespace Com.Github.Chrisbanes.Photoview
{
	public class PhotoViewAttacher : Java.Lang.Object
	{
	}
}

namespace BetterLinkMovement
{
	public class BetterLinkMovementMethod : Android.Text.Method.LinkMovementMethod
	{
		public interface IOnLinkClickListener
		{
			bool OnClick(TextView textView, string url);
		}
	}
}
