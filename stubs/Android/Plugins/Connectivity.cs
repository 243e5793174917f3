// Stand-in for Xam.Plugin.Connectivity: reports the machine's real network state; a test may switch it off.
using System.Net.NetworkInformation;

namespace Plugin.Connectivity.Abstractions
{
	public interface IConnectivity
	{
		bool IsConnected { get; }
	}
}

namespace Plugin.Connectivity
{
	using Plugin.Connectivity.Abstractions;

	public static class CrossConnectivity
	{
		public static bool IsSupported => true;

		public static IConnectivity Current { get; } = new MachineConnectivity();

		public static bool SwitchedOff { get; set; }

		class MachineConnectivity : IConnectivity
		{
			public bool IsConnected => !SwitchedOff && NetworkInterface.GetIsNetworkAvailable();
		}
	}
}

namespace Xamarin.Android.Net
{
	// Stand-in for the native Android HTTP handler: the framework's handler does the work.
	public class AndroidClientHandler : System.Net.Http.HttpClientHandler
	{
	}
}
