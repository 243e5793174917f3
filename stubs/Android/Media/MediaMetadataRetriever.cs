// Stand-in for Android.Media.MediaMetadataRetriever and MediaPlayer: no video codec here, so a frame is a blank picture.
using System.IO;

namespace Android.Media
{
	public class MediaMetadataRetriever : Java.Lang.Object
	{
		string source;

		public void SetDataSource(string path)
		{
			if (!File.Exists(path))
			{
				throw new System.ArgumentException("setDataSource failed: " + path);
			}
			source = path;
		}

		public Graphics.Bitmap GetFrameAtTime(long timeUs)
		{
			if (source == null)
			{
				return null;
			}
			var frame = Graphics.Bitmap.CreateBitmap(320, 240, Graphics.Bitmap.Config.Argb8888);
			using (var canvas = new Graphics.Canvas(frame))
			{
				canvas.DrawColor(Graphics.Color.Argb(255, 0, 0, 0));
			}
			return frame;
		}
	}

	public class MediaPlayer : Java.Lang.Object
	{
	}
}
