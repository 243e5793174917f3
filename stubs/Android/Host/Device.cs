// Stand-in for the phone's hardware and the apps outside this one: what the host hands the camera,
// and what the app asked the phone to open elsewhere (browser, other apps).
using System.Collections.Generic;

namespace AndroidHost
{
	public static class Device
	{
		public static string CameraFile { get; set; }

		public static List<string> Opened { get; } = new List<string>();
	}
}
