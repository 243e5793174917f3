// Stand-in for ZXing.Net.Mobile's camera scanner: it reads the file the host handed the camera (AndroidHost.Device.CameraFile)
// and decodes it with ZXing.Net; no file or no code gives null, as when the user cancels.
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace ZXing.Mobile
{
	public class MobileBarcodeScanner
	{
		public static void Initialize(Android.App.Application app)
		{
		}

		/// <summary>
		/// The stub never shows this text, while ZXing.Net.Mobile shows it over the camera view.
		/// </summary>
		public string TopText { get; set; }
		public string BottomText { get; set; }

		public Task<Result> Scan()
		{
			string path = AndroidHost.Device.CameraFile;
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				return Task.FromResult<Result>(null);
			}
			return Task.Run(() => Decode(path));
		}

		static Result Decode(string path)
		{
			using (var decoded = SKBitmap.Decode(path))
			{
				if (decoded == null)
				{
					return null;
				}
				using (var bgra = decoded.Copy(SKColorType.Bgra8888))
				{
					var source = new RGBLuminanceSource(bgra.Bytes, bgra.Width, bgra.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
					var reader = new BarcodeReaderGeneric { AutoRotate = true };
					reader.Options.TryHarder = true;
					return reader.Decode(source);
				}
			}
		}
	}
}
