// Stand-in for Android.Net.Uri: a parsed URI string (scheme, path, host).
namespace Android.Net
{
	public sealed class Uri : Java.Lang.Object
	{
		readonly string text;

		Uri(string text)
		{
			this.text = text ?? "";
		}

		public static Uri Parse(string uriString)
		{
			return new Uri(uriString);
		}

		public static Uri FromFile(Java.IO.File file)
		{
			// The path is not percent-encoded here, unlike Android's Uri.fromFile.
			return new Uri("file://" + file.AbsolutePath);
		}

		System.Uri Parsed => System.Uri.TryCreate(text, System.UriKind.Absolute, out var u) ? u : null;

		public string Path => Parsed != null ? System.Uri.UnescapeDataString(Parsed.AbsolutePath) : text;

		public override string ToString()
		{
			return text;
		}

		public override bool Equals(object obj)
		{
			return obj is Uri u && u.text == text;
		}

		public override int GetHashCode()
		{
			return text.GetHashCode();
		}
	}
}
