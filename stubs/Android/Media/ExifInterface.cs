// Stand-in for Android.Media.ExifInterface: reads the Orientation tag from a JPEG's EXIF block.
using System.IO;

namespace Android.Media
{
	public class ExifInterface : Java.Lang.Object
	{
		public const string TagOrientation = "Orientation";

		readonly int? orientation;

		public ExifInterface(string filename)
		{
			orientation = ReadOrientation(File.ReadAllBytes(filename));
		}

		/// <summary>
		/// Only Orientation is read, and only from a JPEG; any other tag or file type gives
		/// defaultValue, whereas Android's ExifInterface reads many tags and several image formats.
		/// </summary>
		public int GetAttributeInt(string tag, int defaultValue)
		{
			return tag == TagOrientation && orientation.HasValue ? orientation.Value : defaultValue;
		}

		static int? ReadOrientation(byte[] b)
		{
			if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8)
			{
				return null;
			}
			int pos = 2;
			while (pos + 4 <= b.Length && b[pos] == 0xFF)
			{
				int marker = b[pos + 1];
				int length = (b[pos + 2] << 8) | b[pos + 3];
				if (marker == 0xDA || marker == 0xD9)
				{
					break;
				}
				int body = pos + 4;
				if (marker == 0xE1 && body + 14 <= b.Length && b[body] == 'E' && b[body + 1] == 'x' && b[body + 2] == 'i' && b[body + 3] == 'f')
				{
					return ReadTiff(b, body + 6, System.Math.Min(b.Length, pos + 2 + length));
				}
				pos += 2 + length;
			}
			return null;
		}

		static int? ReadTiff(byte[] b, int tiff, int end)
		{
			bool little = b[tiff] == 'I';
			int U16(int at) => at + 2 > end ? -1 : little ? b[at] | (b[at + 1] << 8) : (b[at] << 8) | b[at + 1];
			int U32(int at) => at + 4 > end ? -1 : little ? U16(at) | (U16(at + 2) << 16) : (U16(at) << 16) | U16(at + 2);
			int ifd = U32(tiff + 4);
			if (ifd < 0)
			{
				return null;
			}
			int count = U16(tiff + ifd);
			for (int i = 0; i < count; i++)
			{
				int entry = tiff + ifd + 2 + i * 12;
				if (entry + 12 > end)
				{
					break;
				}
				if (U16(entry) == 0x0112)
				{
					return U16(entry + 8);
				}
			}
			return null;
		}
	}

	public enum Orientation
	{
		Rotate180 = 3,
		Rotate90 = 6,
		Rotate270 = 8,
	}
}
