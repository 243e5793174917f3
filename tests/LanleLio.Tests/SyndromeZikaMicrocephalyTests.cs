/*
 * Tests the Syndromes tab, which stays behind a PIN log-in. After log-in, each syndrome image
 * opens its ICD page. The congenital Zika page links to related conditions and to the microcephaly
 * assessment. The assessment turns head circumference (whole part plus tenths), gestational age
 * and sex into a severity on a spinner. Registering from these screens opens an observation whose
 * code and notes carry what was entered. A contributor logged in with the XJNL code sees the
 * guidance but none of the record controls.
 */
using AndroidHost;
using LanleLio.Droid;
using Xunit;

namespace LanleLio.Tests
{
	// The Syndromes tab, the congenital Zika pages and the microcephaly assessment.
	public class SyndromeZikaMicrocephalyTests : AppTest
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test begins with the first-run
		/// dialog cancelled, the birth-defects screen open and the navigation_biology tab selected.
		/// </summary>
		public SyndromeZikaMicrocephalyTests()
		{
			Do("dialog Cancel", "tap birthdefectsbtn", "menu navigation_biology");
		}

		/// <summary>
		/// Adds a contributor named Ann with the given code, taps the Syndromes log-in button, and
		/// then finishes the log-in with LogIn(1).
		/// </summary>
		void LogInFromSyndromes(string code)
		{
			AddContributor("Ann", code);
			Do("tap loginToSeeSyndromesBtn");
			LogIn(1);
		}

		/// <summary>
		/// The default code 2AMB4T5 is one of the valid codes the start tests find in a fresh
		/// database. From the Zika page the path goes through a span of czsText2 to the
		/// microcephaly link.
		/// </summary>
		void OpenMicrocephaly(string code = "2AMB4T5")
		{
			LogInFromSyndromes(code);
			Do("tap congenitalZikaSyndromeImageView", "link czsText2 anomalies associated with Zika infection", "tap microcephalyLink");
		}

		/// <summary>
		/// The closing quote makes the match cover the whole selected value of the spinner, not
		/// just its start.
		/// </summary>
		static void AssertSeverity(string severity)
		{
			Assert.Contains("Spinner #indicatesmicrocephaly = \"" + severity + "\"", Screen);
		}

		[Fact]
		public void SyndromesTabShowsOnlyTheLogInUntilThePinThenEachImageOpensItsPage()
		{
			Assert.Contains("#loginToSeeSyndromesBtn", Screen);
			Assert.DoesNotContain("#syndromeImagesLayout", Screen);

			LogInFromSyndromes("2AMB4T5");
			Assert.DoesNotContain("#loginToSeeSyndromesBtn", Screen);

			// Each image is paired with the ICD code shown on its detail page. The check includes
			// the quote after the code, so the code has to end the text.
			var pages = new[]
			{
				("downSyndromeImageView", "(Q90.9)"), ("patauSyndromeImageView", "(Q91.7)"), ("edwardsSyndromeImageView", "(Q91.3)"),
				("skeletalSyndromeImageView", "(Q77.9)"), ("congenitalRubellaSyndromeImageView", "(P35.0)"), ("syndromeOtherImageView", "(Q87.8)"),
				("fetalAlcoholImageView", "(Q86.0)"), ("conjoinedTwinsImageView", "(Q89.4)"), ("acephalusAcardiaImageView", "(Q89.8)"),
				("otherMaternalSyndromesImageView", "(P37.8)"), ("congenitalSkinAnomalies", "(Q82.9)"), ("albinismImageView", "(E70.3)"),
				("cytomegalovirusImageView", "(P35.1)"), ("syphalisImageView", "(A50.9)"), ("toxoPlasmosisImageView", "(P37.1)")
			};
			foreach (var (image, code) in pages)
			{
				Do("tap " + image);
				Assert.Contains("#icddetailpage_icdcode_textview", Screen);
				Assert.Contains(code + "\"", Screen);
				Do("back");
			}

			// The Zika image does not open the shared ICD detail page. It opens its own page with
			// its own heading, so it is checked on its own.
			Do("tap congenitalZikaSyndromeImageView");
			Assert.Contains("TextView #detailZikaHeadtinyLbl \"Congenital Zika Syndrome (CZS) P35.4\"", Screen);
		}

		[Fact]
		public void ZikaLinksOpenTheirScreensAndMaternalEvidenceRegistersWithTheNotes()
		{
			LogInFromSyndromes("2AMB4T5");
			// "link czsText2 …" taps the named span inside the czsText2 text. Each linked screen
			// is checked by the condition and code in its title.
			Do("tap congenitalZikaSyndromeImageView", "link czsText2 anomalies associated with Zika infection", "tap cataractsLink");
			Assert.Contains("\"Congenital cataract (Q12.0)\"", Screen);
			Do("back", "link czsText2 exclusion of other potential causes", "tap rubellaLink");
			Assert.Contains("\"Congenital rubella syndrome (P35.0)\"", Screen);
			Do("back", "link czsText2 exclusion of other potential causes", "link czsText3 other maternal infections");
			Assert.Contains("\"Other maternal infections (P00.2)\"", Screen);
			Do("back", "link czsText2 exclusion of other potential causes", "link czsText12 microcephaly");
			Assert.Contains("\"Microcephaly (Q02)\"", Screen);

			// The laboratory link leaves the app. Device.Opened records the address that was
			// opened, so the test can check it.
			Do("back", "link czsText2 evidence of Zika infection", "link laboratoryLink http://iris.paho.org/xmlui/bitstream/handle/123456789/49518/9789275120194_eng.pdf?sequence=1&isAllowed=y");
			Assert.Contains("http://iris.paho.org/xmlui/bitstream/handle/123456789/49518/9789275120194_eng.pdf?sequence=1&isAllowed=y", Device.Opened);
			// The first register tap only shows the ICDCode dialog. After Ok, the mother-reports
			// box is ticked and a note typed. The observation's notes then start with the (Z20.8)
			// code.
			Do("tap registerDefectBtn");
			Assert.Contains("== dialog: ICDCode", Screen);
			Do("dialog Ok", "tap motherReportsSuspectedZikaNoteCb", "type motherReportsSuspectedZikaNoteText fever in week 10", "tap registerDefectBtn");
			var screen = Screen;
			Assert.Contains("== ObservationDetailActivity", screen);
			Assert.Contains("TextView #observation_detail_icd_code \"Congenital Zika syndrome (P35.4)\"", screen);
			Assert.Contains("EditText #observation_detail_notes \"(Z20.8) fever in week 10\"", screen);
		}

		[Fact]
		public void MicrocephalyGuidanceLinksOpenAndRegisterCarriesTheAssessment()
		{
			OpenMicrocephaly();
			Do("link microtext3 other maternal infections");
			Assert.Contains("\"Other congenital infections (P37.8)\"", Screen);

			Do("back", "tap howtomeasurehead_link", "link intergrowthHeadTrainingVideoLink https://www.youtube.com/watch?v=HjOxS0hkPBU");
			Do("back", "tap measureheadcirc_link", "link thresholdsWhoStandardsLink https://www.who.int/childgrowth/standards/hc_for_age/en/", "link thresholdsIntergrowthLink girls", "link thresholdsIntergrowthLink boys");
			Assert.Equal(new[]
			{
				"https://www.youtube.com/watch?v=HjOxS0hkPBU",
				"https://www.who.int/childgrowth/standards/hc_for_age/en/",
				"https://intergrowth21.tghn.org/site_media/media/medialibrary/2017/03/GROW_Newborn-zs-girls_hc_Table.pdf",
				"https://intergrowth21.tghn.org/site_media/media/medialibrary/2017/03/GROW_Newborn-zs-boys_hc_Table.pdf"
			}, Device.Opened);

			// The circumference is typed as a whole part of 30 and tenths of 4, which the notes
			// show as 30.4. Sex pick 2 shows as "F", birthweight pick 1 shows as "<2500 g", and
			// the disproportion item and typed text are added as extra lines.
			Do("back", "type headmeasurement_1 30", "type headmeasurement_2 4", "type agegestationatbirth_1 40", "pick sexofbaby 2",
				"pick birthweight 1", "pick headdisproportionatelysmall 1", "type describeneurological hypertonia", "tap registerdefectbtn");
			var screen = Screen;
			Assert.Contains("TextView #observation_detail_icd_code \"Microcephaly (Q02)\"", screen);
			Assert.Contains("EditText #observation_detail_notes \"Head circumference: 30.4\\nGestational Age: 40 weeks\\nSex: F\\nHead circumference indicates: Microcephaly\\nBirthweight: <2500 g\\nhead disproportionately small\\nhypertonia\"", screen);
		}

		[Fact]
		public void SeverityTurnsOnTheTenthsForBoysAndGirlsAndNeedsEveryInput()
		{
			OpenMicrocephaly();
			// At 40 weeks, sex pick 1 gives 30.7 as severe and 30.8 as microcephaly. Pick 2 gives
			// 30.3 as severe, 30.4 as microcephaly and 33.4 as none. At 41 weeks, pick 3 with 31.0
			// gives microcephaly. A blank age or blank tenths gives "Insufficient data".
			Do("type headmeasurement_1 30", "type headmeasurement_2 7", "type agegestationatbirth_1 40", "pick sexofbaby 1");
			AssertSeverity("Severe microcephaly");
			Do("type headmeasurement_2 8");
			AssertSeverity("Microcephaly");

			Do("pick sexofbaby 2", "type headmeasurement_2 3");
			AssertSeverity("Severe microcephaly");
			Do("type headmeasurement_2 4");
			AssertSeverity("Microcephaly");
			Do("type headmeasurement_1 33");
			AssertSeverity("No microcephaly");

			Do("type agegestationatbirth_1 41", "pick sexofbaby 3", "type headmeasurement_1 31", "type headmeasurement_2 0");
			AssertSeverity("Microcephaly");

			Do("type agegestationatbirth_1 ");
			AssertSeverity("Insufficient data");
			Do("type agegestationatbirth_1 40", "type headmeasurement_2 ");
			AssertSeverity("Insufficient data");
		}

		[Fact]
		public void HowToMeasureAfterTheSessionEndedAsksForThePinAndThenOpens()
		{
			OpenMicrocephaly();
			// Putting a new, empty Contributor in place of the current one acts as an ended
			// session, so the link asks for the PIN before it opens.
			GlobalClass.CurrentContributor = new Contributor();

			Do("tap howtomeasurehead_link");
			Assert.Contains("== dialog", Screen);
			LogIn(1);
			Assert.Contains("#intergrowthHeadTrainingVideoLink", Screen);
		}

		[Fact]
		public void BasicCodeContributorSeesTheGuidanceWithoutTheRecordPanels()
		{
			// A contributor logged in with XJNL can reach both guidance pages, but the record
			// button, the record panel and the register button are not shown.
			LogInFromSyndromes("XJNL");
			Do("tap congenitalZikaSyndromeImageView");
			Assert.Contains("#czsText2", Screen);
			Assert.DoesNotContain("#recordZikaEvidenceBtn", Screen);

			Do("link czsText2 anomalies associated with Zika infection", "tap microcephalyLink");
			Assert.Contains("#howtomeasurehead_link", Screen);
			Assert.DoesNotContain("#recordlinearlayoutview", Screen);
			Assert.DoesNotContain("#registerdefectbtn", Screen);
		}
	}
}
