using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanleLio.Tests
{
	// Each test runs in its own data folder: HOME; SpecialFolder.Personal is its Documents folder, so the database starts fresh.
	public abstract class FreshHome : IDisposable
	{
		/// <summary>
		/// Saved before the constructor changes HOME and put back in Dispose. HOME is process-wide,
		/// hence no parallel tests.
		/// </summary>
		readonly string oldHome = Environment.GetEnvironmentVariable("HOME");

		protected FreshHome()
		{
			Home = Path.Combine(Path.GetTempPath(), "gbddc-test-" + Guid.NewGuid().ToString("N"));
			// Documents is created up front because the database file goes there.
			Directory.CreateDirectory(Path.Combine(Home, "Documents"));
			Environment.SetEnvironmentVariable("HOME", Home);
		}

		protected string Home { get; }

		public virtual void Dispose()
		{
			Environment.SetEnvironmentVariable("HOME", oldHome);
			// A folder that can't be removed is left behind rather than failing the test.
			try
			{
				Directory.Delete(Home, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
