// Stand-in for the framework's own resources (Android.Resource) and Android.Manifest's permission names.
namespace Android
{
	public sealed class Resource
	{
		public sealed class Id
		{
			public const int Content = 0x01020002;
		}

		public sealed class Layout
		{
			public const int SimpleSpinnerItem = 0x01090008;
			public const int SimpleSpinnerDropDownItem = 0x01090009;
		}
	}

	public sealed class Manifest
	{
		public sealed class Permission
		{
			public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
			public const string Internet = "android.permission.INTERNET";
			public const string Camera = "android.permission.CAMERA";
			public const string Flashlight = "android.permission.FLASHLIGHT";
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
		}
	}
}
