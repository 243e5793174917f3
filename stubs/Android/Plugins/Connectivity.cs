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
	using System.Net.Http;
	using System.Threading;
	using System.Threading.Tasks;

	// Stand-in for the native Android HTTP handler: the framework's handler does the work.
	// A request made on the UI thread keeps the looper busy until the app's continuation of its answer (read in full) is queued there.
	public class AndroidClientHandler : System.Net.Http.HttpClientHandler
	{
		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			var looper = SynchronizationContext.Current as AndroidHost.Looper;
			if (looper == null)
				return base.SendAsync(request, cancellationToken);
			looper.OperationStarted();
			var answer = new TaskCompletionSource<HttpResponseMessage>();
			ReadAnswer(request, cancellationToken).ContinueWith(t =>
			{
				answer.TrySetFromTask(t);
				AndroidHost.Looper.Post(looper.OperationCompleted);
			}, TaskScheduler.Default);
			return answer.Task;
		}

		async Task<HttpResponseMessage> ReadAnswer(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
			await response.Content.LoadIntoBufferAsync().ConfigureAwait(false);
			return response;
		}
	}
}
