/*
 * Exercises SharedDB directly against a database file created fresh for each test under a
 * temporary HOME, with no screens involved. Each test opens the file through OpenDb, seeds rows
 * with InsertAll or the Save methods, and checks the read and query methods. Together the tests
 * cover table creation, institution code rights, image lookup by body part, a full case round
 * trip, deletion of a case with all its rows, and the centre manager's refusal to look up centres
 * for codes that have none. SaveCaseWithEverything builds the same tree of case, observation,
 * image and child rows for the round-trip and deletion tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanleLio.Droid;
using Xunit;

namespace LanleLio.Tests
{
	public class DataCoreTests : FreshHome
	{
		/// <summary>
		/// Opens the database at the path SharedDB computes, so the file lands in the temporary
		/// Documents folder that FreshHome created. An empty message afterwards shows the open
		/// succeeded; any text there fails the test at once.
		/// </summary>
		SharedDB OpenDb()
		{
			var message = "";
			var db = new SharedDB(SharedDB.DataBaseFilePath, ref message);
			Assert.Equal("", message);
			return db;
		}

		[Fact]
		public void NewDatabaseFileHasEveryTable()
		{
			using var db = OpenDb();
			// Confirms the path follows the HOME set by FreshHome, so each test writes its own
			// file and never touches an existing database.
			Assert.Equal(Path.Combine(Home, "Documents", "GBDDC.db3"), SharedDB.DataBaseFilePath);
			// sqlite_master lists every table in the file; TableName maps its name column so the
			// list can be compared as plain strings.
			var tables = db.Query<TableName>("SELECT name FROM sqlite_master WHERE type = 'table'").Select(t => t.name).ToList();
			// Only presence is checked, so extra tables in the schema do not fail the test.
			foreach (var table in new[] { "AppInfo", "ICDCodes", "ICDImage", "ValidCodes", "ObservationImageData", "Cases", "Referral", "CounsellingGiven", "InvestigationsPrenatal", "InvestigationsPostnatal", "DocumentCheckListSimple", "InstitutionInfo", "Centre", "ObservationLog", "TranslationTable", "Contributor", "Videos" })
			{
				Assert.Contains(table, tables);
			}
		}

		[Fact]
		public void InstitutionCodesGrantOnlyWhatTheListSays()
		{
			using var db = OpenDb();
			// The three codes cover the cases tested below: the basic app code, a code with photo
			// rights, and a sandbox code without them.
			db.InsertAll(new[]
			{
				new ValidCodes { Code = "XJNL", AllowPhotos = true },
				new ValidCodes { Code = "3PMB4T7A", AllowPhotos = true },
				new ValidCodes { Code = "ABCD4321", AllowPhotos = false, Sandbox = true }
			});

			// Lookup ignores letter case. A lowercase spelling still matches the stored uppercase
			// code, and ValidCode returns the stored row with its original spelling, as the
			// ABCD4321 check shows.
			Assert.True(db.IsValidCode("3pmb4t7a"));
			Assert.False(db.IsValidCode("ZZZZ9999"));
			Assert.Null(db.ValidCode("ZZZZ9999"));
			Assert.Equal("ABCD4321", db.ValidCode("abcd4321").Code);

			// The basic app code is refused recording and photos even though its row has
			// AllowPhotos set, so its rights do not come from the row alone. An unlisted code is
			// refused too.
			Assert.False(db.DoesInstitutionCodeAllowRecording("XJNL"));
			Assert.True(db.DoesInstitutionCodeAllowRecording("3PMB4T7A"));
			Assert.False(db.DoesInstitutionCodeAllowRecording("ZZZZ9999"));

			Assert.False(db.DoesInstitutionCodeAllowPhotos("XJNL"));
			Assert.True(db.DoesInstitutionCodeAllowPhotos("3PMB4T7A"));
			Assert.False(db.DoesInstitutionCodeAllowPhotos("ABCD4321"));

			Assert.True(db.IsInstitutionCodeSandbox("ABCD4321"));
			Assert.False(db.IsInstitutionCodeSandbox("3PMB4T7A"));

			Assert.Equal("XJNL", GlobalClass.BasicAppInsitutionCode);
			// UsesExtraCaseFields also ignores case, and the basic app code does not get the extra
			// fields.
			Assert.True(GlobalClass.UsesExtraCaseFields("abcd4321"));
			Assert.False(GlobalClass.UsesExtraCaseFields("XJNL"));
		}

		[Fact]
		public void RegionImagesAreFoundThroughTheirAnatomyIds()
		{
			using var db = OpenDb();
			db.InsertAll(new[]
			{
				new ICDCodes { IDCode = "ID01", ICDCode = "Q00", SO = 1 },
				new ICDCodes { IDCode = "ID02", ICDCode = "Q02", SO = 2 }
			});
			// Eight anatomy ids, chosen so each body part below matches a known subset. Id 29 is
			// shared by EarAndEye and NoseAndMouth, and the last id is the Head value itself,
			// which the Head check shows to be 7.
			var anatomyIds = new[] { 4, 5, 11, 9, 12, 29, 8, (int)BodyPart.Head };
			// Codes alternate between ID01 and ID02 by position, and only the first image, anatomy
			// 4, is a main image.
			db.InsertAll(anatomyIds.Select((a, i) => new ICDImage { ICDImageId = i + 1, IDCode = i % 2 == 0 ? "ID01" : "ID02", AnatomyId = a, MainImage = i == 0 }));

			// Sorting the anatomy ids makes the comparison independent of the order in which
			// GetICDImages returns rows.
			List<int> Found(BodyPart part, SharedDB.ImageState state = SharedDB.ImageState.All) => db.GetICDImages((int)part, state).Select(i => i.AnatomyId).OrderBy(a => a).ToList();

			Assert.Equal(new[] { 4, 5 }, Found(BodyPart.UpperLimb));
			Assert.Equal(new[] { 9, 11 }, Found(BodyPart.LowerLimb));
			Assert.Equal(new[] { 12, 29 }, Found(BodyPart.EarAndEye));
			Assert.Equal(new[] { 8, 29 }, Found(BodyPart.NoseAndMouth));
			Assert.Equal(new[] { 7 }, Found(BodyPart.Head));
			// No seeded id belongs to Anus, so the lookup must give an empty list rather than
			// fail.
			Assert.Empty(Found(BodyPart.Anus));
			// Within UpperLimb, Main keeps only the image flagged MainImage (anatomy 4) and
			// NotMain only the other one (anatomy 5).
			Assert.Equal(new[] { 4 }, Found(BodyPart.UpperLimb, SharedDB.ImageState.Main));
			Assert.Equal(new[] { 5 }, Found(BodyPart.UpperLimb, SharedDB.ImageState.NotMain));
		}

		Cases SaveCaseWithEverything(SharedDB db, string reference)
		{
			// A new contributor per call means GetCases for one saved case returns only that case,
			// which lets the deletion test tell the kept case from the deleted one.
			var contributor = Guid.NewGuid();
			var saved = db.SaveCase(new Cases { CaseReference = reference, AgeInDays = 3, BirthType = "Single", TermType = "Term", LocalContributorGuid = contributor, MaternalId = "M-1" });
			// The image is tied to the observation by both its row id and its UUID, the same pair
			// GetObservationImageData takes. The four child rows hang off the CaseGUID that
			// SaveCase assigned.
			var observation = db.SaveObservation(new ObservationLog { CaseReference = reference, IDCode = "ID02", ICDCode = "Q02", ObservationNote = "small head" });
			db.SaveObservationImage(new ObservationImageData { ObservationLogId = observation.Id, ObservationLogUUID = observation.ObservationLogUUID, FileName = "a.jpg", Content = new byte[] { 1, 2, 3 } });
			db.SaveRefferal(new Referral { CaseGUID = saved.CaseGUID, ReferralDetails = "genetics" });
			db.SaveCounsellingGiven(new CounsellingGiven { CaseGUID = saved.CaseGUID, CounsellingGivenBy = "Nurse" });
			db.SaveInvestigationsPrenatal(new InvestigationsPrenatal { CaseGUID = saved.CaseGUID, InvestigationPrenatal = "Ultrasound" });
			db.SaveInvestigationsPostnatal(new InvestigationsPostnatal { CaseGUID = saved.CaseGUID, InvestigationPostnatal = "Blood test" });
			return saved;
		}

		[Fact]
		public void CaseWithObservationsAndChildRowsReadsBackTheSame()
		{
			using var db = OpenDb();
			var saved = SaveCaseWithEverything(db, "REF-1");
			Assert.NotEqual(Guid.Empty, saved.CaseGUID);
			// A second case with an existing reference is not saved: SaveCase returns null instead
			// of a row.
			Assert.Null(db.SaveCase(new Cases { CaseReference = "REF-1" }));

			// Cases are read by contributor UUID. The case read back arrives with its observation
			// logs and child row lists filled in.
			var read = Assert.Single(db.GetCases(saved.LocalContributorUUID));
			Assert.Equal(saved.CaseUUID, read.CaseUUID);
			Assert.Equal(3, read.AgeInDays);
			Assert.Equal("M-1", read.MaternalId);
			var observation = Assert.Single(read.ObservationLogs);
			Assert.Equal("small head", observation.ObservationNote);
			Assert.Equal(new byte[] { 1, 2, 3 }, Assert.Single(db.GetObservationImageData(observation.Id, observation.ObservationLogUUID)).Content);
			Assert.Equal("genetics", Assert.Single(read.Referrals).ReferralDetails);
			Assert.Equal("Nurse", Assert.Single(read.CounsellingGivenBy).CounsellingGivenBy);
			Assert.Equal("Ultrasound", Assert.Single(read.InvestigationsPrenatals).InvestigationPrenatal);
			Assert.Equal("Blood test", Assert.Single(read.InvestigationsPostnatals).InvestigationPostnatal);
		}

		[Fact]
		public void DeletingACaseRemovesAllItsData()
		{
			using var db = OpenDb();
			var kept = SaveCaseWithEverything(db, "KEEP");
			var saved = SaveCaseWithEverything(db, "GONE");
			var read = db.GetCases(saved.LocalContributorUUID).Single();

			// The case passed in is the one read back by GetCases, child lists included, not the
			// object SaveCase returned.
			Assert.True(db.DeleteCaseAndAllSubData(read));

			Assert.Empty(db.GetCases(saved.LocalContributorUUID));
			Assert.Empty(db.GetObservationLogs("GONE"));
			Assert.Empty(db.Getreferrals(saved.CaseGUID));
			Assert.Empty(db.GetCounsellingGiven(saved.CaseGUID));
			Assert.Empty(db.GetInvestigationsPrenatal(saved.CaseGUID));
			Assert.Empty(db.GetInvestigationsPostnatal(saved.CaseGUID));
			// One image row remains, the KEEP case's, so deletion removed only the GONE case's
			// image.
			Assert.Equal(1, db.Table<ObservationImageData>().Count());
			Assert.Single(db.GetCases(kept.LocalContributorUUID));
		}

		[Fact]
		public async System.Threading.Tasks.Task CentresAreNotAskedForCodesThatCannotHaveThem()
		{
			using var db = OpenDb();
			db.Insert(new ValidCodes { Code = "3PMB4T7A", AllowPhotos = true });
			var called = false;
			// No centres service has to answer here. The test passes only if no lookup ever
			// reaches the callback.
			var manager = new CentreManager("http://127.0.0.1:9", GlobalClass.AppUUID);
			manager.GetOnlineCentresDelegateCallback = centres => called = true;

			// Null comes back for the basic app code, for a code missing from ValidCodes and for
			// an empty code. No InstitutionInfo row is written in any of the three cases.
			Assert.Null(await manager.CheckUpdateCentres(db, null, "XJNL"));
			Assert.Null(await manager.CheckUpdateCentres(db, null, "ZZZZ9999"));
			Assert.Null(await manager.CheckUpdateCentres(db, null, ""));
			Assert.False(called);
			Assert.Empty(db.Table<InstitutionInfo>().ToList());
		}

		/// <summary>
		/// Row type for the sqlite_master query; the lowercase property name has to match the
		/// column name.
		/// </summary>
		class TableName
		{
			public string name { get; set; }
		}
	}
}
