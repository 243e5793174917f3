// Stand-in for the GBDDC data server: start/stop it (in-process for tests, or from Program) and read back what it holds.
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace GbddcStub
{
	public sealed class GbddcServer : IDisposable
	{
		public const string DefaultUrl = "http://127.0.0.1:5080";

		readonly WebApplication app;
		readonly Store store;

		GbddcServer(string[] args, bool quiet)
		{
			store = new Store();
			var all = new List<string> { "--hostBuilder:reloadConfigOnChange=false" };
			all.AddRange(args);
			if (!all.Any(a => a == "--urls" || a.StartsWith("--urls=")) && Environment.GetEnvironmentVariable("ASPNETCORE_URLS") == null)
			{
				all.Add("--urls=" + DefaultUrl);
			}
			var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = all.ToArray(), ContentRootPath = AppContext.BaseDirectory });
			if (quiet)
			{
				builder.Logging.ClearProviders();
			}
			builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = 256L * 1024 * 1024);
			app = builder.Build();
			Api.Map(app, store);
		}

		// url like "http://127.0.0.1:0": port 0 picks a free port, Url gives the address bound.
		public static GbddcServer Start(string url = "http://127.0.0.1:0")
		{
			var server = new GbddcServer(new[] { "--urls=" + url }, true);
			server.app.StartAsync().GetAwaiter().GetResult();
			return server;
		}

		// Program: serves until Ctrl+C; args as for any ASP.NET Core app (--urls ...).
		public static void Run(string[] args)
		{
			new GbddcServer(args, false).app.Run();
		}

		public string Url => app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();

		public void Stop()
		{
			app.StopAsync().GetAwaiter().GetResult();
		}

		public void Dispose()
		{
			Stop();
			app.DisposeAsync().AsTask().GetAwaiter().GetResult();
		}

		T Read<T>(Func<Store, T> f)
		{
			lock (store.Lock)
			{
				return f(store);
			}
		}

		public int ContributorCount => Read(s => s.Contributors.Count);
		public int CaseCount => Read(s => s.Cases.Count);
		public int ObservationCount => Read(s => s.Observations.Count);
		public int PhotoCount => Read(s => s.Photos.Count);
		public int UsageUpdateCount => Read(s => s.UsageUpdates);

		public IReadOnlyList<Institution> Institutions => store.Institutions;
		public IReadOnlyList<string> Videos => store.Videos;
		public IReadOnlyList<StoredContributor> Contributors => Read(s => s.Contributors.Values.ToList());
		public IReadOnlyList<StoredCase> Cases => Read(s => s.Cases.Values.ToList());
		public IReadOnlyList<StoredObservation> Observations => Read(s => s.Observations.Values.ToList());
		public IReadOnlyList<StoredPhoto> Photos => Read(s => s.Photos.Values.OrderBy(p => p.OnlinePhotoId).ToList());

		// While true, UploadObservationImageV2 answers 503 (a photo upload that fails).
		public bool RefusePhotos
		{
			get { return store.RefusePhotos; }
			set { store.RefusePhotos = value; }
		}

		// The tokens of forgotten contributors become unknown (401); their cases stay.
		public void ForgetContributors()
		{
			Read(s => { s.Contributors.Clear(); return 0; });
		}

		public bool ForgetContributor(string onlineContributorUUID)
		{
			return Guid.TryParse(onlineContributorUUID, out var g) && Read(s => s.Contributors.Remove(g));
		}
	}
}
