using System;
using AndroidHost;
using GbddcStub;
using LanleLio.Droid;
using Xunit;

namespace LanleLio.Tests
{
	// A test through the app as the phone runs it: MainActivity started on the stand-in phone in a fresh data folder,
	// driven with the launcher's commands, against the stand-in data server on a free loopback port.
	public abstract class AppTest : FreshHome
	{
		/// <summary>
		/// Shared by every test in the process and started on first use, so contributors and cases
		/// from earlier tests stay in it.
		/// </summary>
		static GbddcServer server;

		protected AppTest()
		{
			// Reading Server.Url also starts the shared server the first time.
			Environment.SetEnvironmentVariable("GBDDC_API_URL", Server.Url);
			// A new start of the app is a new process: nobody logged in, no case in hand, no camera file.
			GlobalClass.CurrentContributor = new Contributor();
			GlobalClass.CurrentCase = new Cases();
			GlobalClass.EditingObservationLog = new ObservationLog();
			Device.CameraFile = null;
			Phone.Start();
		}

		protected static GbddcServer Server => server ??= GbddcServer.Start();

		protected static SharedDB Db => MainActivity.Database;

		protected static string Screen => Phone.Screen();

		protected static void Do(params string[] commands)
		{
			foreach (var command in commands)
			{
				var error = Phone.Run(command);
				// An empty answer from Phone.Run means the command worked. Otherwise the failure
				// shows the command, its error and the screen.
				Assert.True(error == "", command + " -> " + error + "\n" + Phone.Screen());
			}
		}

		// A contributor as registration leaves it, without going online.
		protected static Contributor AddContributor(string name, string institutionCode, string pin = "1234")
		{
			var contributor = new Contributor
			{
				LocalContributorGUID = Guid.NewGuid(),
				ContributorName = name,
				ContributorPin = pin,
				InstitutionCode = institutionCode,
				AllowRecording = institutionCode != GlobalClass.BasicAppInsitutionCode,
				AllowPhotos = Db.DoesInstitutionCodeAllowPhotos(institutionCode),
				TermsAgreedId = GlobalClass.CurrentTermsId
			};
			return Db.SaveContributor(contributor);
		}

		// Answers the open PIN dialog: contributor N of the list (0 is "new contributor"), then the PIN and Go.
		protected static void LogIn(int contributor, string pin = "1234")
		{
			Do("pick contributorSpinner " + contributor);
			for (var i = 0; i < 4; i++)
			{
				// pin[i] needs a PIN of at least four characters, or this throws.
				Do("type pin" + (i + 1) + "Input " + pin[i]);
			}
			Do("tap registerBtn");
		}
	}
}
