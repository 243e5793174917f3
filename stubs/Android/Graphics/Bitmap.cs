// Stand-in for Android.Graphics.Bitmap and BitmapFactory: pixels held in a SkiaSharp SKBitmap.
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Android.Graphics
{
	public sealed class Bitmap : Java.Lang.Object
	{
		internal SKBitmap Sk;

		internal Bitmap(SKBitmap sk)
		{
			Sk = sk;
			Width = sk.Width;
			Height = sk.Height;
		}

		public int Width { get; }
		public int Height { get; }

		/// <summary>
		/// The config argument is ignored and every bitmap uses Skia's platform colour type,
		/// whereas Android allocates in the requested config.
		/// </summary>
		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			var sk = new SKBitmap(new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul));
			sk.Erase(SKColors.Transparent);
			return new Bitmap(sk);
		}

		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			var map = m == null ? SKMatrix.Identity : m.Sk;
			var bounds = map.MapRect(new SKRect(0, 0, width, height));
			var sk = new SKBitmap(new SKImageInfo((int)System.Math.Round(bounds.Width), (int)System.Math.Round(bounds.Height), source.Sk.ColorType, SKAlphaType.Premul));
			sk.Erase(SKColors.Transparent);
			using (var canvas = new SKCanvas(sk))
			{
				canvas.Translate(-bounds.Left, -bounds.Top);
				canvas.Concat(in map);
				canvas.DrawBitmap(source.Sk, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height));
			}
			return new Bitmap(sk);
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			using (var data = Sk.Encode(format.Sk, quality))
			{
				if (data == null)
				{
					return false;
				}
				data.SaveTo(stream);
				return true;
			}
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			internal readonly SKEncodedImageFormat Sk;

			CompressFormat(SKEncodedImageFormat sk)
			{
				Sk = sk;
			}

			public static CompressFormat Jpeg { get; } = new CompressFormat(SKEncodedImageFormat.Jpeg);
		}

		public sealed class Config : Java.Lang.Object
		{
			public static Config Argb8888 { get; } = new Config();
		}
	}

	public static class BitmapFactory
	{
		public sealed class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
			public string OutMimeType { get; set; }
		}

		public static Bitmap DecodeFile(string pathName)
		{
			return DecodeFile(pathName, null);
		}

		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			if (pathName == null || !File.Exists(pathName))
			{
				return null;
			}
			using (var stream = File.OpenRead(pathName))
			{
				return Decode(stream, opts);
			}
		}

		public static Bitmap DecodeResource(Content.Res.Resources res, int id)
		{
			return DecodeFile(AndroidHost.ResourceTable.DrawableFile(id));
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
		{
			return data == null ? null : Decode(new MemoryStream(data, offset, length), opts);
		}

		public static Task<Bitmap> DecodeByteArrayAsync(byte[] data, int offset, int length, Options opts)
		{
			return Task.FromResult(DecodeByteArray(data, offset, length, opts));
		}

		static Bitmap Decode(Stream stream, Options opts)
		{
			using (var codec = SKCodec.Create(stream))
			{
				if (codec == null)
				{
					if (opts != null)
					{
						opts.OutWidth = opts.OutHeight = -1;
					}
					return null;
				}
				if (opts != null)
				{
					opts.OutWidth = codec.Info.Width;
					opts.OutHeight = codec.Info.Height;
					opts.OutMimeType = "image/" + codec.EncodedFormat.ToString().ToLowerInvariant();
					if (opts.InJustDecodeBounds)
					{
						return null;
					}
				}
				var info = codec.Info.WithColorType(SKImageInfo.PlatformColorType).WithAlphaType(codec.Info.AlphaType == SKAlphaType.Opaque ? SKAlphaType.Opaque : SKAlphaType.Premul);
				var sk = SKBitmap.Decode(codec, info);
				if (sk == null)
				{
					return null;
				}
				int sample = opts == null ? 1 : opts.InSampleSize;
				// Any sample above 1 divides both sides by that exact value, whereas Android's
				// decoder rounds the sample down to a power of two.
				if (sample > 1)
				{
					var scaled = sk.Resize(new SKImageInfo(System.Math.Max(1, sk.Width / sample), System.Math.Max(1, sk.Height / sample), sk.ColorType, sk.AlphaType), new SKSamplingOptions(SKFilterMode.Linear));
					sk.Dispose();
					sk = scaled;
				}
				if (opts != null)
				{
					opts.OutWidth = sk.Width;
					opts.OutHeight = sk.Height;
				}
				return new Bitmap(sk);
			}
		}
	}
}
