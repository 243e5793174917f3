/*
 * Tests contributor registration, PIN login, profile update and deletion, and usage reporting, all
 * reached from the main menu's Register/Login. Each test checks both the local contributor rows
 * and the contributors Server holds. Each test first cancels the opening dialog. FillRegistration
 * fills the whole form, and Register submits it, accepts the terms and dismisses the saved dialog,
 * returning the new local row. WaitFor polls for results that arrive after a step has returned,
 * such as the usage report stamp.
 */
using System;
using System.Linq;
using System.Threading;
using LanleLio.Droid;
using Xunit;

namespace LanleLio.Tests
{
	// Log in, register, update and delete, usage analytics: from the main menu's Register/Login.
	public class RegistrationTests : AppTest
	{
		/// <summary>
		/// UUID expected for the centre at position 2 of the centre spinner when 3PMB4T7A is
		/// entered.
		/// </summary>
		const string Rahima = "6b1f3c2e-8d4a-4f0e-9a57-2c9e1d7b4a10";

		public RegistrationTests()
		{
			Do("dialog Cancel");
		}

		// Register/Login → register new contributor → the whole form, up to (not including) the Register button.
		static void FillRegistration(string name, string pin = "1234", int centre = 1)
		{
			Do("tap registerlogin", "tap registerNewContributorBtn",
				"type contributor_institution 3PMB4T7A",
				"type contributor_name " + name,
				"type contributor_profession Midwife",
				"type contributor_email nurse@example.org",
				"pick contributor_country " + Db.Countries().IndexOf("South Africa"),
				"pick register_center_spinner " + centre);
			// Each of the four PIN boxes takes one character of pin; a pin shorter than four
			// characters would throw here.
			for (var i = 0; i < 4; i++)
			{
				Do("type contributor_pin_" + (i + 1) + " " + pin[i]);
			}
		}

		static Contributor Register(string name)
		{
			FillRegistration(name);
			// Yes accepts the terms, and OK dismisses the Registration saved dialog.
			Do("tap register_contributor", "dialog Yes", "dialog OK");
			return Db.GetContributors().Single(c => c.ContributorName == name);
		}

		static void WaitFor(Func<bool> condition)
		{
			// Checks the condition every 20 ms and fails the test after 30 seconds.
			var deadline = DateTime.UtcNow.AddSeconds(30);
			while (!condition())
			{
				Assert.True(DateTime.UtcNow < deadline, "timed out");
				Thread.Sleep(20);
			}
		}

		[Fact]
		public void RegisteringSavesTheContributorRegistersItOnlineAndLogsItIn()
		{
			FillRegistration("Ann Nurse", "2580", 2);
			Do("tap register_contributor");
			Assert.Contains("== dialog: Terms of use", Screen);
			// Nothing is saved until the terms are accepted.
			Assert.Empty(Db.GetContributors());

			Do("dialog Yes");
			Assert.Contains("== dialog: Registration saved", Screen);
			var ann = Db.GetContributors().Single();
			Assert.Equal(("Ann Nurse", "3PMB4T7A", "2580", "South Africa"), (ann.ContributorName, ann.InstitutionCode, ann.ContributorPin, ann.ContributorCountry));
			Assert.Equal(Rahima, ann.ContributorCentreUUID);
			// Registration grants recording and photo rights and records the id of the terms the
			// contributor agreed to.
			Assert.True(ann.AllowRecording && ann.AllowPhotos);
			Assert.Equal(GlobalClass.CurrentTermsId, ann.TermsAgreedId);
			var online = Server.Contributors.Single(c => c.LocalContributorUUID == ann.LocalContributorGUID);
			// The local row keeps the online UUID and both tokens the server issued.
			Assert.Equal((online.OnlineContributorUUID, online.TokenU, online.TokenP), (ann.OnlineContributorGUID, ann.UserAppTokenUGUID, ann.UserAppTokenPGUID));
			Assert.Equal(("Ann Nurse", "Midwife", new Guid(Rahima)), (online.Name, online.Profession, online.CentreUUID));
			// Registration also makes the new contributor the current one.
			Assert.Equal(ann.LocalContributorGUID, GlobalClass.CurrentContributor.LocalContributorGUID);

			Do("dialog OK");
			Assert.Contains("== MainActivity", Screen);
		}

		[Fact]
		public void RegistrationRefusesABadCodeATakenNameABadPinAndABadEmail()
		{
			// A local contributor already named Cy Nurse makes the name a duplicate. The form then
			// gets an unlisted code, an email with no dot after the @, and only three PIN boxes,
			// one holding x.
			AddContributor("Cy Nurse", "XJNL");
			Do("tap registerlogin", "tap registerBtn",
				"type contributor_institution ZZZZ9999",
				"type contributor_name Cy Nurse",
				"type contributor_email cy@example",
				"pick contributor_country 1",
				"type contributor_pin_1 1", "type contributor_pin_2 2", "type contributor_pin_3 x",
				"tap register_contributor", "dialog Yes");
			var screen = Screen;
			// All four problems are listed together in one dialog.
			Assert.Contains("== dialog: Register", screen);
			Assert.Contains("The institution code is not valid.", screen);
			Assert.Contains("A contributor with this name is already registered on this device.", screen);
			Assert.Contains("Please enter all four PIN digits.", screen);
			Assert.Contains("Please enter a valid email address.", screen);

			// With all four boxes filled, the x is still refused as not a number. Nothing new is
			// saved locally, and nothing reaches the server.
			Do("dialog OK", "type contributor_pin_4 4", "tap register_contributor");
			Assert.Contains("The PIN must be four numbers.", Screen);
			Assert.Single(Db.GetContributors());
			Assert.DoesNotContain(Server.Contributors, c => c.Name == "Cy Nurse");
		}

		[Fact]
		public void LoggingInWithThePinMakesTheContributorCurrent()
		{
			var ben = AddContributor("Ben Doctor", "ABCD4321", "4321");
			Do("tap registerlogin");
			// A wrong PIN leaves the current contributor unchanged and the authentication count at
			// 0; the right PIN makes this contributor current and the count 1.
			LogIn(1, "4322");
			Assert.Contains("== dialog: Wrong PIN", Screen);
			Assert.NotEqual(ben.LocalContributorGUID, GlobalClass.CurrentContributor.LocalContributorGUID);
			Assert.Equal(0, Db.GetContributorByUUID(ben.LocalContributorUUID).AuthenticationCount);

			Do("dialog OK");
			LogIn(1, "4321");
			Assert.Equal(ben.LocalContributorGUID, GlobalClass.CurrentContributor.LocalContributorGUID);
			Assert.Equal(1, Db.GetContributorByUUID(ben.LocalContributorUUID).AuthenticationCount);
		}

		[Fact]
		public void TheProfileUpdatesWithTheTokensTellsWhenTheyExpiredAndDeletesTheContributorWithItsCases()
		{
			// Logging in from Register/Login opens the filled profile form. Saving it sends an
			// update, which the server counts once.
			var bo = Register("Bo Nurse");
			Do("tap registerlogin");
			LogIn(1);
			Assert.Contains("EditText #contributor_name \"Bo Nurse\"", Screen);
			Do("type contributor_profession Paediatrician", "tap register_contributor");
			Assert.Contains("== dialog: Registration saved", Screen);
			var online = Server.Contributors.Single(c => c.OnlineContributorUUID == bo.OnlineContributorGUID);
			Assert.Equal(("Paediatrician", 1), (online.Profession, online.Updates));

			// Once the server forgets all contributors, the stored tokens no longer work, and the
			// next update reports that they expired.
			Server.ForgetContributors();
			Do("dialog OK", "tap registerlogin");
			LogIn(1);
			Do("tap register_contributor");
			Assert.Contains("Tokens expired, please re register", Screen);

			// A case and an observation made for the contributor must vanish along with it, while
			// Cancel in the confirm dialog keeps everything.
			Db.SaveCase(new Cases { CaseReference = "R1", LocalContributorUUID = bo.LocalContributorUUID });
			Db.Insert(new ObservationLog { CaseReference = "R1", ICDCode = "Q02" });
			Do("dialog OK", "tap registerlogin");
			LogIn(1);
			Do("tap button_delete_contributor", "dialog Cancel");
			Assert.Single(Db.GetContributors());
			Do("tap button_delete_contributor", "dialog Yes");
			Assert.Empty(Db.GetContributors());
			// Deleting the current contributor leaves no valid current contributor.
			Assert.False(GlobalClass.IsCurrentContributorValid);
			Assert.Empty(Db.GetCases(bo.LocalContributorUUID));
			Assert.Empty(Db.Table<ObservationLog>().ToList());
		}

		[Fact]
		public void ALoginReportsUsageToTheServerAndStampsTheContributor()
		{
			var dee = Register("Dee Nurse");
			// Registration sends a usage report that completes after the step returns; waiting for
			// its stamp keeps it apart from the login's report below.
			WaitFor(() => Db.GetContributorByUUID(dee.LocalContributorUUID).AppCountLastUpdatedOnline > DateTime.Now.AddMinutes(-5));
			dee = Db.GetContributorByUUID(dee.LocalContributorUUID);
			// The stamp is set 40 days back, so a newer stamp after login shows that a fresh
			// report was made.
			var old = dee.AppCountLastUpdatedOnline = DateTime.Now.AddDays(-40);
			Db.SaveContributor(dee);

			Do("tap registerlogin");
			LogIn(1);
			WaitFor(() => Db.GetContributorByUUID(dee.LocalContributorUUID).AppCountLastUpdatedOnline > old);
			var online = Server.Contributors.Single(c => c.OnlineContributorUUID == dee.OnlineContributorGUID);
			// Two usage reports reach the server, one from registration and one from the login,
			// while only the login counts as an authentication.
			Assert.Equal((2, 1), (online.UsageReports, online.AuthenticationCount));
		}
	}
}
