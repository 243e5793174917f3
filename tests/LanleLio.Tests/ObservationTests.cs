/*
 * Drives the app's screens through scripted steps, then checks both the text dump of the screen
 * and the rows left in the database. Each test starts with the opening dialog cancelled and adds a
 * contributor. It then reaches the observation detail page either through an ICD code page
 * (Anencephaly on the head) or through the Other link, with the PIN asked on the way. Institutions
 * whose codes use extra case fields get the extended case form; the others get the standard one.
 * Photos and QR codes are made as real image files in the test's home folder and handed to the
 * camera step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AndroidHost;
using LanleLio.Droid;
using SkiaSharp;
using Xunit;

namespace LanleLio.Tests
{
	public class ObservationTests : AppTest
	{
		/// <summary>
		/// Cancels the dialog that is open at the start of every test, before any step here runs.
		/// </summary>
		public ObservationTests()
		{
			Do("dialog Cancel");
		}

		[Fact]
		public void RegisterOnACodePageSavesTheExtendedCaseWithItsRowsAndOpensItAgainTheSame()
		{
			// 3PMB4T7A gets the extended form but is not a sandbox code, so no sandbox banner is
			// shown. The gender spinner is not on screen yet; it is picked only after the touch on
			// the baby's details title.
			AddExtendedContributor("3PMB4T7A");
			OpenAnencephalyRegister();
			Assert.DoesNotContain("#observation_detail_sandbox_title_message", Screen);
			Assert.DoesNotContain("#observation_detail_fennovo_gender", Screen);

			// The first referral is added and then deleted at index 0, so only the second referral
			// typed must be saved. The head circumference is typed with a comma and must end up as
			// 33.5. The two investigation picks end up as one prenatal row (Ultrasound) and one
			// postnatal row (Karyotype).
			Do("type observation_detail_reference CASE-1",
				"pick observation_detail_facility_spinner 2",
				"tap observation_detail_fennovo_patientdob_btn",
				"tap standardization_details_preview_select",
				"touch observation_detail_fennovo_section_detail_of_baby_title_title 1 1",
				"pick observation_detail_fennovo_outcome 1",
				"pick observation_detail_fennovo_gender 2",
				"pick observation_detail_fennovo_gestationalage 4",
				"type observation_detail_fennovo_birthweight 2600",
				"type observation_detail_fennovo_headcircumference 33,5",
				"type observation_detail_fennovo_maternalid M-77",
				"pick observation_detail_fennovo_ethnicity_ethnicity_spinner 1",
				"pick observation_detail_fennovo_historyofgenericconditions_spinner 1",
				"type observation_detail_fennovo_historyofgenericconditions_details Uncle with cleft lip",
				"pick observation_detail_fennovo_referred 1",
				"type observation_detail_fennovo_referral_details Surgery",
				"tap observation_detail_fennovo_referral_add_btn",
				"tap observation_detail_fennovo_refferal_delete_btn 0");
			// The deleted referral's text must no longer appear anywhere on screen.
			Assert.DoesNotContain("\"Surgery\"", Screen);
			Do("type observation_detail_fennovo_referral_details Paediatric surgery",
				"pick observation_detail_fennovo_counselling_spinner 4",
				"pick observation_detail_fennovo_investigations_spinner 3",
				"pick observation_detail_fennovo_investigations_spinner 2 1",
				"type observation_detail_notes Open skull vault",
				"tap observation_detail_register_btn");

			// Registering shows the saved dialog, and the rows are checked while it is still open.
			Assert.Contains("== dialog: Observation saved\n  \"The observation has been registered.\"", Screen);
			var saved = Db.Table<Cases>().Single();
			// Spinner choices are stored as their display texts, such as the facility name and the
			// ethnicity label, not as positions.
			Assert.Equal(("CASE-1", "Zola Community Health Centre", "M-77", "Black African", "Live birth", "Female", "37-41 weeks"),
				(saved.CaseReference, saved.Facility, saved.MaternalId, saved.Ethnicity, saved.OutcomeOfBirth, saved.Gender, saved.GestationalAge));
			// The date-of-birth picker was accepted as offered, so the stored date of birth is
			// today. The weight is stored as a whole number and the head circumference as a
			// decimal.
			Assert.Equal((2600, 33.5m, "Yes", "Uncle with cleft lip", "Yes", DateTime.Now.Date),
				(saved.Weight, saved.HeadCircumference, saved.HistoryOfGeneticCondition, saved.HistoryOfGeneticConditionDetails, saved.Referral, saved.PatientDOB.Value.Date));
			var log = Db.Table<ObservationLog>().Single();
			// The observation is linked to the case by CaseUUID and carries the Anencephaly codes
			// from the code page.
			Assert.Equal((saved.CaseUUID, "Q00.0", "ID00", "Open skull vault"), (log.CaseUUID, log.ICDCode, log.IDCode, log.ObservationNote));
			// Each child row is found by the case's GUID, and Single also proves that only one of
			// each was kept.
			Assert.Equal("Paediatric surgery", Db.Table<Referral>().Single(r => r.CaseGUID == saved.CaseGUID).ReferralDetails);
			Assert.Equal("Genetic counsellor", Db.Table<CounsellingGiven>().Single(r => r.CaseGUID == saved.CaseGUID).CounsellingGivenBy);
			Assert.Equal("Ultrasound", Db.Table<InvestigationsPrenatal>().Single(r => r.CaseGUID == saved.CaseGUID).InvestigationPrenatal);
			Assert.Equal("Karyotype", Db.Table<InvestigationsPostnatal>().Single(r => r.CaseGUID == saved.CaseGUID).InvestigationPostnatal);

			// Reopens the same observation from the log list to check that every saved field is
			// shown again.
			Do("dialog OK", "tap observation_detail_main_menu_btn", "tap observationlogbtn", "tap squaddRecordListView 0", "tap mLogs_Listview 0",
				"touch observation_detail_fennovo_section_detail_of_baby_title_title 1 1");
			var again = Screen;
			// Each entry is the screen-dump form of one view and its text. On reopening, the
			// reference becomes read-only, the head circumference reads 33.5 with a dot, and the
			// button reads Update instead of Register.
			foreach (var shown in new[]
			{
				"TextView #observation_detail_reference_readonly \"CASE-1\"",
				"Spinner #observation_detail_facility_spinner = \"Zola Community Health Centre\"",
				"Spinner #observation_detail_fennovo_outcome = \"Live birth\"",
				"Spinner #observation_detail_fennovo_gender = \"Female\"",
				"Spinner #observation_detail_fennovo_gestationalage = \"37-41 weeks\"",
				"EditText #observation_detail_fennovo_birthweight \"2600\"",
				"EditText #observation_detail_fennovo_headcircumference \"33.5\"",
				"EditText #observation_detail_fennovo_maternalid \"M-77\"",
				"Spinner #observation_detail_fennovo_ethnicity_ethnicity_spinner = \"Black African\"",
				"EditText #observation_detail_fennovo_historyofgenericconditions_details \"Uncle with cleft lip\"",
				"EditText #observation_detail_fennovo_referral_details \"Paediatric surgery\"",
				"Spinner #observation_detail_fennovo_counselling_spinner = \"Genetic counsellor\"",
				"Spinner #observation_detail_fennovo_investigations_spinner = \"Ultrasound\"",
				"Spinner #observation_detail_fennovo_investigations_spinner = \"Karyotype\"",
				"EditText #observation_detail_notes \"Open skull vault\"",
				"Button #observation_detail_register_btn \"Update\""
			})
			{
				Assert.Contains(shown, again);
			}
		}

		[Fact]
		public void TheOtherLinkRecordsAnIDOtherObservationWithTheStandardCaseDetails()
		{
			// 2AMB4T5 does not use extended fields, so the standard form with age, sex, birth type
			// and term type is shown.
			AddContributor("Bo", "2AMB4T5");
			OpenOther();
			// The Other link opens the page with the Other code already filled in and the
			// translations section present.
			Assert.Contains("TextView #observation_detail_icd_code \"Other (Other)\"", Screen);
			Assert.Contains("#observation_detail_notes_icd_translations_title", Screen);

			// Position 1 for sex and birth type and position 2 for term type become Male, Live
			// birth and Preterm in the rows checked below.
			Do("type observation_detail_reference B-7",
				"type observation_detail_age 3",
				"pick observation_detail_standard_sexgender 1",
				"pick observation_detail_standard_birth_type 1",
				"pick observation_detail_standard_term_type 2",
				"type observation_detail_notes Extra digit on the left foot",
				"tap observation_detail_register_btn");

			Assert.Contains("== dialog: Observation saved", Screen);
			var saved = Db.Table<Cases>().Single();
			Assert.Equal(("B-7", 3, "Male", "Live birth", "Preterm"), (saved.CaseReference, saved.AgeInDays, saved.Gender, saved.BirthType, saved.TermType));
			var log = Db.Table<ObservationLog>().Single();
			// An Other observation is stored with the IDOther code and parent anatomy id 50.
			Assert.Equal((saved.CaseUUID, "Other", "IDOther", 50, "Extra digit on the left foot"),
				(log.CaseUUID, log.ICDCode, log.IDCode, log.ParentAnatomyId, log.ObservationNote));
			// Once the observation exists, the photo and video buttons appear for this
			// contributor, whose photo rights were not turned off.
			Do("dialog OK");
			Assert.Contains("Button #observation_detail_take_photo", Screen);
			Assert.Contains("Button #fragment_observation_btn_take_video", Screen);
		}

		[Fact]
		public void AnEmptyReferenceAndOneThatAnotherCaseHasAreRefused()
		{
			// A case with reference B-7 exists before the page opens, which makes the second
			// registration attempt a duplicate.
			var contributor = AddContributor("Bo", "2AMB4T5");
			Db.SaveCase(new Cases { CaseReference = "B-7", LocalContributorGuid = contributor.LocalContributorGUID });
			OpenOther();

			// An empty reference is refused with its own error dialog.
			Do("tap observation_detail_register_btn");
			Assert.Contains("== dialog: Observation Record Error\n  \"You need to supply a valid reference\"", Screen);

			// Every required field is now filled, so only the duplicate reference stands in the
			// way.
			Do("dialog Ok",
				"type observation_detail_reference B-7",
				"type observation_detail_age 5",
				"pick observation_detail_standard_birth_type 1",
				"pick observation_detail_standard_term_type 1",
				"tap observation_detail_register_btn");
			// The duplicate is refused. The existing case stays the only one, no observation is
			// written, and the page stays in Register mode.
			Assert.Contains("== dialog: Case error\n  \"A case with this reference already exists on this device.", Screen);
			Assert.Single(Db.Table<Cases>().ToList());
			Assert.Empty(Db.Table<ObservationLog>().ToList());
			Assert.Contains("Button #observation_detail_register_btn \"Register\"", Screen);
		}

		[Fact]
		public void AContributorWithoutPhotoRightsGetsNoPhotoOrVideoButtons()
		{
			// Turning off AllowPhotos on the saved contributor is enough to hide both media
			// buttons.
			var contributor = AddContributor("Bo", "2AMB4T5");
			contributor.AllowPhotos = false;
			Db.SaveContributor(contributor);
			OpenOther();
			Do("type observation_detail_reference B-8", "type observation_detail_age 1", "pick observation_detail_standard_birth_type 1",
				"pick observation_detail_standard_term_type 1", "tap observation_detail_register_btn", "dialog OK");

			// The observation is still saved and a new observation can be started; only the photo
			// and video buttons are missing.
			Assert.Single(Db.Table<ObservationLog>().ToList());
			Assert.Contains("#observation_detail_new_observation_btn", Screen);
			Assert.DoesNotContain("#observation_detail_take_photo", Screen);
			Assert.DoesNotContain("#fragment_observation_btn_take_video", Screen);
		}

		[Fact]
		public void ObservationsAreAddedToTheCaseGivenAnotherCodeScannedAndDeleted()
		{
			AddExtendedContributor("3PMB4T7A");
			OpenAnencephalyRegister();
			// The camera step is given a QR image before the scan button is tapped. The decoded
			// text fills the reference field, so SaveExtended skips typing one.
			Do("camera " + QrCode("QR-CASE-9"), "tap observation_detail_barcode_scan_btn");
			Assert.Contains("EditText #observation_detail_reference \"QR-CASE-9\"", Screen);
			SaveExtended("first look");

			// New observation returns to the body figure tab. Choosing another code there and
			// registering adds a second observation to the same case, whose reference is shown
			// read-only.
			Do("tap observation_detail_new_observation_btn");
			Assert.Contains("== MainTabActivity", Screen);
			Do("touch newBornFigure 300 70", "tap image_grid 2", "tap preview_selectButton", "tap icddetailpage_register_btn");
			Assert.Contains("TextView #observation_detail_reference_readonly \"QR-CASE-9\"", Screen);
			Do("tap observation_detail_register_btn", "dialog OK");
			var kase = Db.Table<Cases>().Single();
			// Both observations point at the one case: the first from the Anencephaly page and the
			// second from image 2 of the head.
			Assert.Equal(new[] { "Q00.0", "Q01.9" }, Db.Table<ObservationLog>().ToList().Where(l => l.CaseUUID == kase.CaseUUID).Select(l => l.ICDCode).OrderBy(c => c));

			// Kept so the id, UUID and notes can be compared after the code change.
			var first = Db.Table<ObservationLog>().Single(l => l.ICDCode == "Q00.0");
			Do("tap observation_detail_main_menu_btn", "tap observationlogbtn", "tap squaddRecordListView 0");
			// The log list order is not assumed. The row showing Q00.0 is found in the screen
			// dump, and its index is tapped.
			var rows = Screen.Split('\n').Where(l => l.Contains("#cellview_icd ")).ToList();
			// Changing the code goes back through the body figure; image 3 of the head gives the
			// new code.
			Do("tap mLogs_Listview " + rows.FindIndex(l => l.Contains("\"Q00.0\"")), "tap observation_detail_change_observation_icd_code",
				"touch newBornFigure 300 70", "tap image_grid 3", "tap preview_selectButton", "tap icddetailpage_register_btn");
			// Notes typed before the code change stay on the page.
			Assert.Contains("EditText #observation_detail_notes \"first look\"", Screen);
			Do("tap observation_detail_register_btn");
			Assert.Contains("\"The observation has been updated.\"", Screen);
			// The change updates the same row: same id and UUID, same notes and case, and new
			// codes Q03.9 and ID03. The count of two shows no third observation was added.
			var changed = Db.Table<ObservationLog>().Single(l => l.Id == first.Id);
			Assert.Equal(("Q03.9", "ID03", first.ObservationLogUUID, "first look", kase.CaseUUID),
				(changed.ICDCode, changed.IDCode, changed.ObservationLogUUID, changed.ObservationNote, changed.CaseUUID));
			Assert.Equal(2, Db.Table<ObservationLog>().Count());

			// Orientation 0 gives a JPEG without an EXIF block. Yes in the photo dialog stores it
			// against the changed observation.
			Do("dialog OK", "camera " + Jpeg(0), "tap observation_detail_take_photo", "dialog Yes");
			Assert.Single(Db.Table<ObservationImageData>().ToList(), i => i.ObservationLogId == first.Id);
			// Confirming the delete removes the observation and its image row, leaves the other
			// observation, and closes the detail page.
			Do("tap observation_detail_delete_observation_btn");
			Assert.Contains("== dialog: Delete observation", Screen);
			Do("dialog Yes");
			Assert.Null(Db.Table<ObservationLog>().FirstOrDefault(l => l.Id == first.Id));
			Assert.Single(Db.Table<ObservationLog>().ToList());
			Assert.Empty(Db.Table<ObservationImageData>().ToList());
			Assert.DoesNotContain("ObservationDetailActivity", Screen);
		}

		[Fact]
		public void PhotosAndVideosAreStoredShownPreviewedPlayedAndDeleted()
		{
			// ABCD4321 is the sandbox code: a banner says its data is not used, and there is no
			// photo button until the observation is saved.
			AddExtendedContributor("ABCD4321");
			OpenAnencephalyRegister();
			Assert.Contains("TextView #observation_detail_sandbox_title_message \"SANDBOX: test institution, data is not used\"", Screen);
			Assert.DoesNotContain("#observation_detail_take_photo", Screen);
			SaveExtended("");

			Do("camera " + Jpeg(0), "tap observation_detail_take_photo");
			Assert.Contains("== dialog: Take photo", Screen);
			Do("dialog Yes");
			// The stored photo is marked as not a video, with MimeType image/jpg and the saved
			// observation's id. It appears on screen at its 200x100 size.
			var photo = Db.Table<ObservationImageData>().Single();
			Assert.Equal((false, "image/jpg", Db.Table<ObservationLog>().Single().Id), (photo.Video, photo.MimeType, photo.ObservationLogId));
			Assert.Contains("ImageView image bitmap 200x100", Screen);

			// The clip file is written to the home folder and given to the camera step for the
			// video button.
			var clip = Path.Combine(Home, "clip.mp4");
			File.WriteAllBytes(clip, new byte[] { 0, 0, 0, 24, 102, 116, 121, 112, 105, 115, 111, 109 });
			Do("camera " + clip, "tap fragment_observation_btn_take_video", "dialog Yes");
			var video = Db.Table<ObservationImageData>().Single(i => i.Video);
			// The video bytes are stored unchanged with MimeType video/mp4. A 320x240 thumbnail is
			// stored beside them and shown on screen.
			Assert.Equal(File.ReadAllBytes(clip), video.Content);
			Assert.Equal("video/mp4", video.MimeType);
			using (var thumbnail = SKBitmap.Decode(video.ThumbnailContent))
			{
				Assert.Equal((320, 240), (thumbnail.Width, thumbnail.Height));
			}
			Assert.Contains("ImageView image bitmap 320x240", Screen);

			// Index 1 of the image strip first opens the photo preview, which has no play button.
			// After the photo is deleted, the same index shows the video.
			Do("tap observation_detail_scrollImageLayout 1");
			Assert.Contains("PhotoView #observation_detail_photoPreview image bitmap 200x100", Screen);
			Assert.DoesNotContain("#observation_detail_video_preview_play", Screen);
			// Deleting from the preview removes only the photo row; the video row stays.
			Do("tap observation_detail_photo_preview_delete", "dialog OK");
			Assert.Equal(new[] { video.Id }, Db.Table<ObservationImageData>().ToList().Select(i => i.Id));
			Assert.DoesNotContain("ImageView image bitmap 200x100", Screen);

			// The play button on the video preview opens VideoPlayerActivity, which plays the file
			// named by the stored FileName from a watchvideos folder.
			Do("tap observation_detail_scrollImageLayout 1", "tap observation_detail_video_preview_play");
			Assert.IsType<VideoPlayerActivity>(Phone.Top);
			Assert.Matches("VideoView #videoView video .*/watchvideos/" + video.FileName + " \\[playing\\]", Screen);
		}

		[Fact]
		public void APhotoIsStoredAsAJpegTurnedAsItsExifOrientationSays()
		{
			AddContributor("Bo", "2AMB4T5");
			OpenOther();
			Do("type observation_detail_reference B-9", "type observation_detail_age 1", "pick observation_detail_standard_birth_type 1",
				"pick observation_detail_standard_term_type 1", "tap observation_detail_register_btn", "dialog OK");

			// This photo carries EXIF orientation 6.
			Do("camera " + Jpeg(6), "tap observation_detail_take_photo", "dialog Yes");

			// The stored bytes begin with the JPEG start marker and decode as JPEG.
			var stored = Db.Table<ObservationImageData>().Single().Content;
			Assert.Equal(new byte[] { 0xFF, 0xD8 }, stored.Take(2));
			using (var codec = SKCodec.Create(new MemoryStream(stored)))
			{
				Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
			}
			using (var image = SKBitmap.Decode(stored))
			{
				// The 200x100 input becomes 100x200, with the red left half now at the top and the
				// blue right half at the bottom. The pixel thresholds leave a margin for JPEG
				// colour loss.
				Assert.Equal((100, 200), (image.Width, image.Height));
				Assert.True(image.GetPixel(50, 40).Red > 200 && image.GetPixel(50, 40).Blue < 60, "the left (red) half turned to the top");
				Assert.True(image.GetPixel(50, 160).Blue > 200 && image.GetPixel(50, 160).Red < 60, "the right (blue) half turned to the bottom");
			}
			Assert.Contains("ImageView image bitmap 100x200", Screen);
		}

		// A contributor of an institution with extended case fields, at the centre registration gave them.
		static void AddExtendedContributor(string code)
		{
			// Only 3PMB4T7A gets the first centre; any other code gets the second. Both centres
			// are active, and the contributor is tied to the chosen centre's UUID.
			var centre = code == "3PMB4T7A"
				? new Centre { CentreUUID = new Guid("953a754a-871e-4d63-96b7-054707c48e53"), InstitutionUUID = new Guid("0ef78013-1e2b-4f96-ba21-65c7e3a8ccaa"), CentreName = "Chris Hani Baragwanath Academic Hospital", Active = true }
				: new Centre { CentreUUID = new Guid("4f2a9d61-3c7b-4e85-b1d0-8a6e5c2f9b37"), InstitutionUUID = new Guid("ccc22660-fc47-4989-857b-2c1eb217c8ad"), CentreName = "Test Research Centre North", Active = true };
			Db.SaveCentre(centre);
			var contributor = AddContributor("Ann", code);
			contributor.ContributorCentreGuid = centre.CentreUUID;
			Db.SaveContributor(contributor);
		}

		// Birth defects, the head, Anencephaly, its code page, Register; the PIN is asked on the way.
		static void OpenAnencephalyRegister()
		{
			// The PIN request comes after the touch on the figure's head, so LogIn runs between
			// that touch and the image choice. Image 1 is Anencephaly, as the final check
			// confirms.
			Do("tap birthdefectsbtn", "touch newBornFigure 300 70");
			LogIn(1);
			Do("tap image_grid 1", "tap preview_selectButton", "tap icddetailpage_register_btn");
			Assert.Contains("TextView #observation_detail_icd_code \"Anencephaly (Q00.0)\"", Screen);
		}

		static void OpenOther()
		{
			// The Other link also asks for the PIN; after it, the detail page must be open.
			Do("tap birthdefectsbtn", "touch otherOtherBabyLink 1 1");
			LogIn(1);
			Assert.Contains("== ObservationDetailActivity", Screen);
		}

		// What an extended case needs: its reference (unless scanned), a facility and the baby's date of birth (today).
		static void SaveExtended(string note)
		{
			// The reference field shows its hint only while it is empty, which is the case unless
			// a QR scan has filled it.
			if (Screen.Contains("EditText #observation_detail_reference hint"))
			{
				Do("type observation_detail_reference CASE-2");
			}
			// Facility and date of birth (today, accepted as offered) are the other required
			// fields; the note may be empty.
			Do("pick observation_detail_facility_spinner 1", "tap observation_detail_fennovo_patientdob_btn", "tap standardization_details_preview_select",
				"type observation_detail_notes " + note, "tap observation_detail_register_btn");
			Assert.Contains("== dialog: Observation saved", Screen);
			Do("dialog OK");
		}

		string QrCode(string text)
		{
			// ZXing renders the text as a 300x300 QR code with a two-module margin, as raw 32-bit
			// pixels.
			var writer = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 300, Height = 300, Margin = 2 } };
			var pixels = writer.Write(text);
			// Bgra8888 matches the byte order BarcodeWriterPixelData writes, so the pixels are
			// copied straight into the bitmap and then saved as a PNG.
			using (var image = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
			{
				System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, image.GetPixels(), pixels.Pixels.Length);
				return Write("qr.png", image.Encode(SKEncodedImageFormat.Png, 100).ToArray());
			}
		}

		// A 200x100 camera JPEG, left half red, right half blue, with an EXIF block holding the orientation (none for 0).
		string Jpeg(int orientation)
		{
			byte[] jpeg;
			using (var image = new SKBitmap(200, 100))
			using (var canvas = new SKCanvas(image))
			{
				canvas.DrawRect(new SKRect(0, 0, 100, 100), new SKPaint { Color = SKColors.Red });
				canvas.DrawRect(new SKRect(100, 0, 200, 100), new SKPaint { Color = SKColors.Blue });
				// The image is drawn and encoded first; any EXIF block is spliced in afterwards.
				jpeg = image.Encode(SKEncodedImageFormat.Jpeg, 95).ToArray();
			}
			if (orientation == 0)
			{
				return Write("photo.jpg", jpeg);
			}
			// Builds a little-endian TIFF body: a header with magic 42 and first-directory offset
			// 8, then one directory entry for EXIF tag 0x0112 (orientation) as a single SHORT
			// value, then a zero offset that ends the directory chain. The body is 26 bytes long.
			var tiff = new List<byte>();
			void U16(int v) { tiff.Add((byte)v); tiff.Add((byte)(v >> 8)); }
			void U32(int v) { U16(v & 0xFFFF); U16(v >> 16); }
			tiff.AddRange(new byte[] { (byte)'I', (byte)'I' });
			U16(42); U32(8);
			U16(1); U16(0x0112); U16(3); U32(1); U16(orientation); U16(0); U32(0);
			// The APP1 length counts its own two length bytes, the six-byte Exif header and the
			// TIFF body: 2 + 6 + 26 = 34, written high byte first.
			var length = 2 + 6 + tiff.Count;
			var app1 = new List<byte> { 0xFF, 0xE1, (byte)(length >> 8), (byte)length, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0 };
			app1.AddRange(tiff);
			// APP1 is inserted right after the two-byte JPEG start marker, ahead of the rest of
			// the encoded image.
			return Write("photo" + orientation + ".jpg", jpeg.Take(2).Concat(app1).Concat(jpeg.Skip(2)).ToArray());
		}

		string Write(string name, byte[] content)
		{
			// Files go under the per-test home folder, so they are removed with it when the test
			// ends.
			var path = Path.Combine(Home, name);
			File.WriteAllBytes(path, content);
			return path;
		}
	}
}
