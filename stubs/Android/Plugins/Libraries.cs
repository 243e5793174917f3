// Stand-in for the small view libraries the app uses: PhotoView (a zoomable ImageView; zoom is not simulated)
// and BetterLinkMovementMethod (link clicks in a TextView).
using Android.Content;
using Android.Widget;

namespace ImageViews.Photo
{
	public class PhotoView : ImageView
	{
		public PhotoView(Context context) : base(context)
		{
		}

		public float Scale { get; set; } = 1f;

		public bool Zoomable { get; set; } = true;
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
		IOnLinkClickListener listener;

		public static new BetterLinkMovementMethod NewInstance()
		{
			return new BetterLinkMovementMethod();
		}

		public static BetterLinkMovementMethod LinkifyHtml(TextView textView)
		{
			var method = new BetterLinkMovementMethod();
			textView.MovementMethod = method;
			return method;
		}

		public BetterLinkMovementMethod SetOnLinkClickListener(IOnLinkClickListener value)
		{
			listener = value;
			return this;
		}

		// A link click goes to the listener first; if it does not handle it, the URL span opens it.
		internal bool HandleLink(TextView view, string url)
		{
			return listener != null && listener.OnClick(view, url);
		}

		public interface IOnLinkClickListener
		{
			bool OnClick(TextView textView, string url);
		}
	}
}
