using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using LanleLio.Droid;
using Newtonsoft.Json;
using Xunit;

namespace LanleLio.Tests
{
	// The case log (list, open, edit, case extras, delete, upload).
	public class CaseLogTests : AppTest
	{
		public CaseLogTests()
		{
			Environment.SetEnvironmentVariable("GBDDC_PARTNER_URL", Server.Url);
			Do("dialog Cancel");
		}

		// A contributor registered on the server as RegisterFragment does: POST /api/Register, then the tokens it answers stored.
		static Contributor Registered(string name, string code, Guid centre = default)
		{
			// The contributor is saved locally first so that it has a local id. The centre stays
			// Guid.Empty unless one is given, and the centre test relies on that.
			var c = AddContributor(name, code);
			c.ContributorCentreGuid = centre;
			var prefix = GlobalClass.PREApiString(code);
			var req = new HttpRequestMessage(HttpMethod.Post, Server.Url + prefix + "/api/Register")
			{
				Content = new StringContent(JsonConvert.SerializeObject(c), Encoding.UTF8, "application/json")
			};
			// Registration uses the GBDDCR scheme with base64 of the institution code and the app
			// id joined by a colon. Later calls use the GBDDC scheme, which carries the two tokens
			// instead.
			req.Headers.Add("Authentication", "GBDDCR " + Convert.ToBase64String(Encoding.ASCII.GetBytes(code + ":" + GlobalClass.AppUUID)));
			using var client = new HttpClient();
			var answer = client.Send(req);
			Assert.True(answer.IsSuccessStatusCode);
			// The answer is a flat JSON object. Its tokens, online id and institution id are
			// copied onto the contributor, which is saved again so that the app can upload for it.
			var d = JsonConvert.DeserializeObject<Dictionary<string, string>>(answer.Content.ReadAsStringAsync().Result);
			c.UserAppTokenU = d["ContributorUserAppU"];
			c.UserAppTokenP = d["ContributorUserAppP"];
			c.OnlineContributorUUID = d["OnlineContributorUUID"];
			c.InstitutionUUID = d["InstitutionUUID"];
			return Db.SaveContributor(c);
		}

		// A case as the recording screen leaves it: the case, its observations (one per code) and photos on each.
		static Cases AddCase(Contributor c, string reference, int photos, params string[] icdCodes)
		{
			var kase = Db.SaveCase(new Cases { CaseReference = reference, AgeInDays = 3, Gender = "Female", BirthType = "Live birth", TermType = "Preterm", LocalContributorGuid = c.LocalContributorGUID, OnlineContributorGuid = c.OnlineContributorGUID });
			foreach (var code in icdCodes)
			{
				// First throws when the code is missing, so every code passed must exist in the
				// app's ICDCodes table.
				var icd = Db.Table<ICDCodes>().First(x => x.ICDCode == code);
				var log = Db.SaveObservation(new ObservationLog { CaseReference = reference, CaseUUID = kase.CaseUUID, IDCode = icd.IDCode, ICDCode = code, ObservationTitle = icd.TitleText, ParentAnatomyId = icd.AnatomyId });
				for (var i = 0; i < photos; i++)
				{
					// Each photo is five bytes whose middle byte is its index, so photo 0 of every
					// observation has the same content.
					Db.SaveObservationImage(new ObservationImageData { ObservationLogId = log.Id, ObservationLogUUID = log.ObservationLogUUID, FileName = "photo" + i + ".jpg", Content = new byte[] { 0xFF, 0xD8, (byte)i, 0xFF, 0xD9 }, MimeType = "image/jpg", Saved = true });
				}
			}
			return kase;
		}

		void OpenCaseLog()
		{
			Do("tap observationlogbtn");
			// LogIn(1) picks the first contributor in the spinner. In the first test that is Ann,
			// and only her cases are listed.
			LogIn(1);
		}

		[Fact]
		public void CaseLogListsTheContributorsCasesAndDeletesTheTickedOnes()
		{
			var ann = AddContributor("Ann", "2AMB4T5");
			var bob = AddContributor("Bob", "2AMB4T5");
			AddCase(ann, "A1", 1, "Q02", "Q03.9");
			AddCase(ann, "A2", 0, "Q00.0");
			AddCase(ann, "A3", 0, "Q05");
			AddCase(bob, "B1", 0, "Q02");

			// TZ is set to a zone at UTC−3 and the time-zone cache is cleared, so the list formats
			// dates in that zone. The expected label is CaseDate minus three hours. The screen is
			// read before TZ is restored, and the restore happens before any assert, so a failure
			// does not leave the zone changed.
			var tz = Environment.GetEnvironmentVariable("TZ");
			Environment.SetEnvironmentVariable("TZ", "America/Sao_Paulo");
			TimeZoneInfo.ClearCachedData();
			OpenCaseLog();
			var screen = Screen;
			Environment.SetEnvironmentVariable("TZ", tz);
			TimeZoneInfo.ClearCachedData();
			Assert.Contains("== CasesActivity", screen);
			Assert.Contains("TextView #caseReference \"A1\"", screen);
			Assert.Contains("TextView #icdcodesLbl \"Q02, Q03.9\"", screen);
			Assert.DoesNotContain("\"B1\"", screen);
			Assert.Contains("TextView #dateLbl \"" + Db.GetCase("A1").CaseDate.AddHours(-3) + "\"", screen);

			// Rows 0 and 1 are A1 and A2. Deleting them removes the cases, their observations and
			// A1's single photo, and the list refreshes.
			Do("tap caseSelectorChkBox 0", "tap caseSelectorChkBox 1", "tap optionsButton", "menu deleteDataOption");
			Assert.Equal(new[] { "A3" }, Db.GetCases(ann.LocalContributorUUID).Select(k => k.CaseReference));
			Assert.DoesNotContain(Db.GetAllObservationLogs(), o => o.CaseReference == "A1" || o.CaseReference == "A2");
			Assert.Empty(Db.Table<ObservationImageData>().ToList());
			Assert.DoesNotContain("\"A1\"", Screen);
			Assert.Contains("\"A3\"", Screen);
		}

		/// <summary>
		/// Confirms the Upload cases dialog with Ok and returns the screen that follows, which
		/// carries the result dialog.
		/// </summary>
		static string UploadResult()
		{
			Do("dialog Ok");
			return Screen;
		}

		void Upload(params int[] rows)
		{
			OpenCaseLog();
			foreach (var row in rows)
			{
				Do("tap caseSelectorChkBox " + row);
			}
			Do("tap optionsButton", "menu upLoadOption");
		}

		[Fact]
		public void UploadSendsTheTickedCasesWithTheirObservationsAndPhotosThenRemovesThem()
		{
			// A1 has two observations with one photo each and A2 has one observation without
			// photos, so two photos are expected. A3 is not ticked and must stay.
			var ann = Registered("Ann", "2AMB4T5");
			var a1 = AddCase(ann, "A1", 1, "Q02", "Q03.9");
			var a2 = AddCase(ann, "A2", 0, "Q05");
			AddCase(ann, "A3", 0, "Q02");

			// A phone set to Thai counts years in the Buddhist era; the server is sent Gregorian dates all the same.
			var culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("th-TH");
			string result;
			try
			{
				Upload(0, 1);
				Assert.Contains("== dialog: Upload cases", Screen);
				result = UploadResult();
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
			Assert.Contains("Upload Finished", result);
			Assert.Contains("Photos/videos Uploaded:(2)", result);

			// The server keeps the local case id as UploadCaseUUID. That is how the test finds its
			// own cases among those other tests left on the shared server.
			var online = Server.Cases.Where(k => k.UploadCaseUUID == a1.CaseGUID || k.UploadCaseUUID == a2.CaseGUID).ToList();
			Assert.Equal(new[] { "A1", "A2" }, online.Select(k => k.CaseReference).OrderBy(r => r));
			Assert.All(online, k => Assert.Equal(ann.OnlineContributorGUID, k.OnlineContributorUUID));
			// Dates are sent in invariant yyyy-MM-dd HH:mm:ss form, so the Thai culture above does
			// not change the year.
			Assert.Equal(a1.CaseDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), online.Single(k => k.CaseReference == "A1").CaseDate);
			var ids = online.Select(k => k.OnlineCaseUUID).ToList();
			var observations = Server.Observations.Where(o => ids.Contains(o.OnlineCaseUUID)).ToList();
			Assert.Equal(new[] { "Q02", "Q03.9", "Q05" }, observations.Select(o => o.ICDCode).OrderBy(c => c));
			Assert.All(observations, o => Assert.StartsWith(a1.CaseDate.Year + "-", o.ObservationDate));
			var photos = Server.Photos.Where(p => observations.Any(o => o.OnlineObservationUUID == p.OnlineObservationUUID)).ToList();
			Assert.Equal(2, photos.Count);
			// Both photos are index 0 of their observation, so they have the same bytes.
			Assert.All(photos, p => Assert.Equal(new byte[] { 0xFF, 0xD8, 0, 0xFF, 0xD9 }, p.Content));

			// Uploaded cases lose their observations and photos locally. Only A3 and its one
			// observation remain.
			Assert.Equal(new[] { "A3" }, Db.GetCases(ann.LocalContributorUUID).Select(k => k.CaseReference));
			Assert.Single(Db.GetAllObservationLogs());
			Assert.Empty(Db.Table<ObservationImageData>().ToList());
		}

		[Fact]
		public void UploadWhosePhotoFailsKeepsTheCaseWithItsOnlineIdsAndItCannotBeEdited()
		{
			var ann = Registered("Ann", "2AMB4T5");
			var a1 = AddCase(ann, "A1", 1, "Q02");
			// RefusePhotos makes the stub answer 503 to photo uploads. It is reset in finally
			// because the server is static and shared by the tests that follow.
			Server.RefusePhotos = true;
			try
			{
				Upload(0);
				Assert.Contains("Photos: ServiceUnavailable", UploadResult());
			}
			finally
			{
				Server.RefusePhotos = false;
			}

			// The case and its observation reached the server before the photo failed. So the
			// local case keeps their online ids, and the photo stays unconfirmed.
			var online = Server.Cases.Single(k => k.UploadCaseUUID == a1.CaseGUID);
			var kept = Db.GetCase("A1");
			Assert.Equal(online.OnlineCaseUUID, kept.OnlineCaseGUID);
			Assert.Equal(Server.Observations.Single(o => o.OnlineCaseUUID == online.OnlineCaseUUID).OnlineObservationUUID, kept.ObservationLogs.Single().OnlineObservationlogGUID);
			Assert.False(Db.Table<ObservationImageData>().Single().ConfirmedUploaded);

			// Ok closes the result dialog. The case, now known online, opens read-only without the
			// edit button.
			Do("dialog Ok", "tap squaddRecordListView 0");
			Assert.Contains("EditText #mReference \"A1\" [disabled]", Screen);
			Assert.DoesNotContain("#mCaseEdit", Screen);
		}

		[Fact]
		public void UploadWithTokensTheServerDoesNotKnowIsUnauthorisedAndKeepsTheCases()
		{
			var ann = Registered("Ann", "2AMB4T5");
			var a1 = AddCase(ann, "A1", 0, "Q02");
			// Clearing the server's contributors makes Ann's stored tokens unknown, so the upload
			// is answered 401.
			Server.ForgetContributors();

			Upload(0);
			var result = UploadResult();
			Assert.Contains("== dialog: Registration Unauthorised", result);
			Assert.Contains("Registration required, Please go to registration tab", result);
			// Nothing was stored online, and the local case has no online id.
			Assert.DoesNotContain(Server.Cases, k => k.UploadCaseUUID == a1.CaseGUID);
			Assert.Equal(Guid.Empty, Db.GetCase("A1").OnlineCaseGUID);
		}

		[Fact]
		public void UploadForACentreInstitutionWithoutACentreIsRefused()
		{
			// The ABCD4321 contributor is registered with no centre (Guid.Empty). The upload is
			// stopped by a dialog before the case is sent, and the case stays local.
			var ann = Registered("Ann", "ABCD4321");
			var a1 = AddCase(ann, "A1", 0, "Q02");

			Upload(0);
			Assert.Contains("== dialog: Research Fake required", Screen);
			Assert.Contains("You must select a Research Fake before uploading. Go to registration and choose your Research Fake.", Screen);
			Assert.DoesNotContain(Server.Cases, k => k.UploadCaseUUID == a1.CaseGUID);
			Assert.NotNull(Db.GetCase("A1"));
		}

		[Fact]
		public void BasicCodeContributorIsRefusedTheCaseLog()
		{
			// An XJNL contributor is refused after the log-in and left on the main screen.
			AddContributor("Xen", "XJNL");
			OpenCaseLog();
			Assert.Contains("== dialog: Access not allowed", Screen);
			Assert.Contains("== MainActivity", Screen);
		}

		[Fact]
		public void OpeningACaseShowsItsDetailsAndObservationsAndEditUpdatesTheReferenceEverywhere()
		{
			var ann = AddContributor("Ann", "2AMB4T5");
			// Two observations, so the case screen lists both codes. The details stay disabled
			// until edited.
			AddCase(ann, "A1", 0, "Q02", "Q03.9");

			OpenCaseLog();
			Do("tap squaddRecordListView 0");
			var screen = Screen;
			Assert.Contains("== ObservationLogActivity", screen);
			Assert.Contains("EditText #mReference \"A1\" [disabled]", screen);
			Assert.Contains("EditText #mAge \"3\" [disabled]", screen);
			Assert.Contains("Spinner #mStandardSexOfBaby = \"Female\"", screen);
			Assert.Contains("Spinner #mBirthType = \"Live birth\"", screen);
			Assert.Contains("Spinner #mTermType = \"Preterm\"", screen);
			Assert.Contains("TextView #cellview_icd \"Q03.9\"", screen);

			// For this 2AMB4T5 contributor, mCaseEdit edits the fields in place. The update
			// renames the case and both its observations, then shows the case read-only again.
			Do("tap mCaseEdit", "type mReference A1-b", "type mAge 5", "tap mCaseEditUpdate");
			var kase = Db.GetCase("A1-b");
			Assert.Equal(5, kase.AgeInDays);
			Assert.Equal(2, Db.GetObservationLogsFromCaseUUID(kase.CaseUUID).Count(o => o.CaseReference == "A1-b"));
			Assert.Contains("EditText #mReference \"A1-b\" [disabled]", Screen);

			// Row 1 is the Q03.9 observation, which opens in its detail screen.
			Do("tap mLogs_Listview 1");
			Assert.Contains("== ObservationDetailActivity", Screen);
			Assert.Contains("TextView #observation_detail_icd_code \"Congenital hydrocephalus (Q03.9)\"", Screen);

			Do("back", "back");
			Assert.Contains("TextView #caseReference \"A1-b\"", Screen);
		}

		[Fact]
		public void CaseExtrasAreSavedIntoTheCaseAndItsRowsAndShownBackOnTheCase()
		{
			// The institution's centres are copied from the stub's data into the local database,
			// and Ann is registered with its default centre.
			var partner = Server.Institutions.Single(i => i.Code == "3PMB4T7A");
			foreach (var c in partner.Centres)
			{
				Db.SaveCentre(new Centre { CentreUUID = c.CentreUUID, InstitutionUUID = partner.InstitutionUUID, CentreName = c.CentreName, DefaultCentre = c.DefaultCentre, Active = c.Active });
			}
			var ann = Registered("Ann", "3PMB4T7A", partner.DefaultCentreUUID);
			AddCase(ann, "C1", 0, "Q02");

			OpenCaseLog();
			// For this contributor, mCaseEdit opens CaseExtrasActivity instead of editing in
			// place.
			Do("tap squaddRecordListView 0", "tap mCaseEdit");
			Assert.Contains("== CaseExtrasActivity", Screen);
			// Spinner indices map to the values asserted below: gender 1 is Male, facility 1 is
			// the named health centre, referred 1 is Yes and counselling 2 is Nurse. Two referral
			// rows are made and row 1 is deleted, which leaves one. The head circumference is
			// typed with a comma and stored as 33.5.
			Do("type reference C1-b", "type age 12", "pick outcomeGender 1", "pick registerFacility 1", "type maternalId M-77", "pick maternalDetailsEthnicity 1",
				"pick outcomeReferred 1", "type referral_row_details Surgery", "tap caseExtrasAddOutcome", "type referral_row_details Paediatric surgery",
				"tap referral_row_deletebutton 1", "type outcomeHeadCircumference 33,5", "pick caseCounsellingGivenBy 2",
				"type caseAdditionalNotes Seen twice", "tap updateCaseExtras");

			var kase = Db.GetCase("C1-b");
			Assert.Equal(12, kase.AgeInDays);
			Assert.Equal("Male", kase.Gender);
			Assert.Equal("Zola Community Health Centre", kase.Facility);
			Assert.Equal("M-77", kase.MaternalId);
			Assert.Equal("Black African", kase.Ethnicity);
			Assert.Equal("Yes", kase.Referral);
			Assert.Equal("Seen twice", kase.AdditionalNotes);
			// The new reference is also written into the case's single observation row.
			Assert.Equal("C1-b", Db.GetObservationLogsFromCaseUUID(kase.CaseUUID).Single().CaseReference);
			Assert.Equal("Paediatric surgery", kase.Referrals.Single().ReferralDetails);
			Assert.Equal(33.5m, kase.HeadCircumference);
			Assert.Equal("Nurse", kase.CounsellingGivenBy.Single().CounsellingGivenBy);

			// Update returns to the case screen, which shows the new reference, age and sex.
			Assert.Contains("== ObservationLogActivity", Screen);
			Assert.Contains("EditText #mReference \"C1-b\" [disabled]", Screen);
			Assert.Contains("EditText #mAge \"12\" [disabled]", Screen);
			Assert.Contains("Spinner #mStandardSexOfBaby = \"Male\"", Screen);
		}
	}
}
