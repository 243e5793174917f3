// Stand-in for the installed package's manifest: package name and version, read from Properties/AndroidManifest.xml
// in the output folder.
using System.IO;
using System.Xml.Linq;

namespace AndroidHost
{
	public static class Manifest
	{
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
		static XElement root;

		static XElement Root
		{
			get
			{
				if (root == null)
				{
					var path = Path.Combine(ResourceTable.BaseDirectory, "Properties", "AndroidManifest.xml");
					// No file gives the fixed defaults below.
					root = File.Exists(path) ? XDocument.Load(path).Root : new XElement("manifest");
				}
				return root;
			}
		}

		public static string Package => (string)Root.Attribute("package") ?? "lanlelio.droid";

		public static string VersionName => (string)Root.Attribute(android + "versionName") ?? "1.0";

		public static int VersionCode => int.TryParse((string)Root.Attribute(android + "versionCode"), out var v) ? v : 1;
	}
}
