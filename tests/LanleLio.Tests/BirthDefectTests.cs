/*
 * Drives the birth-defects tab through AppTest. Most tests save a contributor locally, touch
 * points on the baby figure, answer the PIN dialog, and then check the screen dump for the
 * gallery, the preview, the ICD code page, its links and its translations. Do fails a test on the
 * first command that reports an error and shows the screen at that point, so each command here
 * must succeed.
 */
using System.Globalization;
using AndroidHost;
using LanleLio.Droid;
using Xunit;

namespace LanleLio.Tests
{
	public class BirthDefectTests : AppTest
	{
		/// <summary>
		/// Every test begins by cancelling the dialog the app shows on start, so that the commands
		/// that follow act on the main screen.
		/// </summary>
		public BirthDefectTests()
		{
			Do("dialog Cancel");
		}

		[Fact]
		public void TouchingTheHeadAsksForThePinThenOpensItsGalleryWhoseSelectOpensTheCodePage()
		{
			// A touch on a region before anyone has logged in must bring up the PIN dialog (the
			// contributor spinner), not the gallery.
			AddContributor("Ann", "3PMB4T7A");
			Do("tap birthdefectsbtn", "touch newBornFigure 300 60");
			Assert.Contains("#contributorSpinner", Screen);
			Assert.DoesNotContain("#image_grid", Screen);

			// Ann is entry 1 of the spinner because she is the only contributor. Logging in goes
			// straight on to the gallery of the region touched earlier.
			LogIn(1);
			var gallery = Screen;
			Assert.Contains("== MainTabActivity: Head\n", gallery);
			Assert.Contains("GridView #image_grid (4 items)", gallery);
			Assert.Contains("ImageView image q02_microcephaly_thumb", gallery);
			Assert.Contains("ImageView image q00_anencephaly_thumb", gallery);
			Assert.DoesNotContain("#newBornFigure", gallery);

			// Index 1 is the anencephaly thumbnail, the second of the four. Tapping it opens the
			// full-size preview, and its select button leads to the code page for Q00.0.
			Do("tap image_grid 1");
			Assert.Contains("PhotoView #picture_image image full_q00_anencephaly", Screen);

			Do("tap preview_selectButton");
			var page = Screen;
			Assert.Contains("#icddetailpage_icdcode_textview \"Anencephaly (Q00.0)\"", page);
			Assert.DoesNotContain("#image_grid", page);

			// Back walks the stack in order: from the code page to the gallery, then from the
			// gallery to the figure.
			Do("back");
			Assert.Contains("#image_grid", Screen);
			Do("back");
			Assert.Contains("#newBornFigure", Screen);
		}

		[Fact]
		public void ComingBackToTheBirthDefectsTabShowsTheFigure()
		{
			AddContributor("Ann", "3PMB4T7A");
			Do("tap birthdefectsbtn", "touch newBornFigure 300 60");
			LogIn(1);

			// After leaving for the Syndromes tab and coming back, the figure must show again, not
			// the Head gallery that was open when the tab was left.
			Do("menu navigation_biology", "menu navigation_babies");

			Assert.Contains("#newBornFigure", Screen);

			// Back from the babies tab returns to the Syndromes tab, which is still marked as
			// selected.
			Do("back");
			Assert.Contains("item #navigation_biology \"Syndromes\" [selected]", Screen);
			Do("menu navigation_babies");
			Assert.Contains("#newBornFigure", Screen);
		}

		[Fact]
		public void SelectingMicrocephalyOpensTheMicrocephalyScreen()
		{
			AddContributor("Ann", "3PMB4T7A");
			Do("tap birthdefectsbtn", "touch newBornFigure 300 60");
			LogIn(1);

			// Unlike anencephaly in the first test, selecting microcephaly (item 0 of the Head
			// gallery) leads to the head-measurement screen instead of the code page.
			Do("tap image_grid 0", "tap preview_selectButton");

			Assert.Contains("#headmeasurement_1", Screen);
			Assert.DoesNotContain("#icddetailpage_icdcode_textview", Screen);
			Assert.DoesNotContain("#image_grid", Screen);
		}

		[Fact]
		public void EachRegionOfTheFrontAndTheBackOpensItsOwnGallery()
		{
			AddContributor("Ann", "XJNL");
			Do("tap birthdefectsbtn", "touch newBornFigure 300 60");
			LogIn(1);
			// Closes the Head gallery that opened after log-in, so the loop starts on the figure.
			Do("back");

			// Each entry is a point on the front figure, the region title it must open and one
			// thumbnail in that region's gallery. The pairs for eyes and ears, upper limbs and
			// lower limbs are left and right touches of the same region.
			var front = new[]
			{
				(300, 60, "Head", "q02_microcephaly_thumb"),
				(200, 180, "Eyes and Ears", "q12_cataract_thumb"),
				(380, 180, "Eyes and Ears", "q12_cataract_thumb"),
				(300, 250, "Nose and Mouth", "q36_cleft_lip_thumb"),
				(300, 360, "Chest Wall", "q79_diaphragmatic_hernia_thumb"),
				(300, 490, "Abdomen", "q79_gastroschisis_thumb"),
				(80, 300, "Upper Limbs", "q69_polydactyly_hand_thumb"),
				(500, 300, "Upper Limbs", "q69_polydactyly_hand_thumb"),
				(150, 800, "Lower Limbs", "q66_clubfoot_thumb"),
				(480, 800, "Lower Limbs", "q66_clubfoot_thumb"),
				(320, 650, "Genitourinary", "q54_hypospadias_thumb")
			};
			// After the rotation the back is shown. (300, 650) opens Anus here, while the nearby
			// front point (320, 650) opens Genitourinary.
			var back = new[]
			{
				(300, 650, "Anus", "q42_imperforate_anus_thumb"),
				(300, 400, "Neck and Back", "q05_spina_bifida_thumb")
			};
			foreach (var points in new[] { front, back })
			{
				foreach (var (x, y, region, thumb) in points)
				{
					Do("touch newBornFigure " + x + " " + y);
					Assert.Contains("== MainTabActivity: " + region + "\n", Screen);
					Assert.Contains("ImageView image " + thumb, Screen);
					Do("back");
				}
				// points == front compares the array references, so the rotation happens once,
				// between the front pass and the back pass.
				if (points == front)
				{
					// The rotate control must also change its image to arrow.
					Do("touch doRotateImage 10 10");
					Assert.Contains("#doRotateImage image arrow\n", Screen);
				}
			}
		}

		[Fact]
		public void ATouchOutsideEveryRegionOpensNothing()
		{
			AddContributor("Ann", "3PMB4T7A");
			Do("tap birthdefectsbtn");
			// Nobody logs in here, so a touch on a region would open the PIN dialog. No dialog and
			// no gallery after a touch means it hit no region. The last touch, (300, 60), is the
			// head on the front, but it comes after the rotation and hits nothing on the back.
			foreach (var touch in new[] { "touch newBornFigure 300 570", "touch newBornFigure 590 990", "touch doRotateImage 10 10", "touch newBornFigure 300 60" })
			{
				Do(touch);
				Assert.DoesNotContain("== dialog", Screen);
				Assert.DoesNotContain("#image_grid", Screen);
			}
		}

		[Fact]
		public void TheCodePageShowsItsTextImagesLinksAndWhoLinkAndRegister()
		{
			AddContributor("Ann", "3PMB4T7A");
			// (300, 250) opens the Nose and Mouth gallery, whose item 0 is cleft lip (Q36).
			Do("tap birthdefectsbtn", "touch newBornFigure 300 250");
			LogIn(1);
			Do("tap image_grid 0", "tap preview_selectButton");

			var page = Screen;
			Assert.Contains("#icddetailpage_icdcode_textview \"Cleft lip (Q36)\"", page);
			Assert.Contains("#icddetailpage_description_textview \"A partial or complete split of the upper lip", page);
			Assert.Contains("#icddetaimlageview_iageview image full_q36_cleft_lip", page);
			Assert.Contains("ImageView image q36_cleft_lip_bilateral_thumb", page);
			Assert.Contains("ImageView image q36_cleft_lip_unilateral_thumb", page);
			// The 3PMB4T7A contributor gets the register button and no document checklist. The
			// XJNL test below expects the opposite.
			Assert.Contains("#icddetailpage_register_btn", page);
			Assert.DoesNotContain("#ICDDetailView_DocumentCheckListLabel", page);

			Do("tap icddetaimlageview_iageview");
			Assert.Contains("PhotoView #icddtfapapge_photoview_photiview image full_q36_cleft_lip", Screen);
			Do("tap icdbfhm_jfdjjk", "tap ICDDetailView_DetailPageSWhoDisplayLink");
			Assert.Equal("https://icd.who.int/browse10/2019/en#/Q36", Device.Opened[Device.Opened.Count - 1]);

			// A code named in the description is a link that replaces the page with that code's
			// page. Back restores Q36.
			Do("link ICDDetailView_DescriptionLinksToView Cleft palate (Q35.9)");
			Assert.Contains("#icddetailpage_icdcode_textview \"Cleft palate (Q35.9)\"", Screen);
			Assert.DoesNotContain("Cleft lip (Q36)", Screen);
			Do("back");
			Assert.Contains("Cleft lip (Q36)", Screen);
		}

		[Fact]
		public void TheCodePageIsTranslatedWhereATranslationExistsForTheLanguage()
		{
			// The UI culture is restored in finally, so a failed assert does not leave Portuguese
			// set for what runs afterwards.
			var language = CultureInfo.CurrentUICulture;
			CultureInfo.CurrentUICulture = new CultureInfo("pt-BR");
			try
			{
				AddContributor("Ann", "3PMB4T7A");
				Do("tap birthdefectsbtn", "touch newBornFigure 300 250");
				LogIn(1);
				Do("tap image_grid 0", "tap preview_selectButton");
				Assert.Contains("#icddetailpage_icdcode_textview \"Fenda labial (Q36)\"", Screen);
				Assert.Contains("#icddetailpage_description_textview \"Fenda parcial ou completa do lábio superior", Screen);

				// Cleft palate is still expected in English under pt-BR, so a code without a
				// translation shows its English text.
				Do("link ICDDetailView_DescriptionLinksToView Cleft palate (Q35.9)");
				Assert.Contains("#icddetailpage_icdcode_textview \"Cleft palate (Q35.9)\"", Screen);
			}
			finally
			{
				CultureInfo.CurrentUICulture = language;
			}
			// With the culture restored, two backs reach the gallery, and reopening Q36 shows
			// English again. So the language is taken when the page opens.
			Do("back", "back", "tap image_grid 0", "tap preview_selectButton");
			Assert.Contains("#icddetailpage_icdcode_textview \"Cleft lip (Q36)\"", Screen);
		}

		[Fact]
		public void WhoMayNotRecordSeesTheDocumentChecklistAndNoRegister()
		{
			AddContributor("Ann", "XJNL");
			Do("tap birthdefectsbtn", "touch newBornFigure 300 250");
			LogIn(1);
			Do("tap image_grid 0", "tap preview_selectButton");

			// The XJNL contributor gets no register button. The document checklist label opens the
			// questions on the cleft instead.
			Assert.DoesNotContain("#icddetailpage_register_btn", Screen);
			Do("tap ICDDetailView_DocumentCheckListLabel");
			Assert.Contains("Is the cleft on one side or both sides?", Screen);
		}

		[Fact]
		public void TheTabIdsOfOtherScreensOpenTheTabsTheyName()
		{
			// Web-view links named by a tab id open that tab. Nobody is logged in, so the
			// Syndromes tab shows its log-in prompt.
			Do("tap about", "link about_webview SyndromesTab");
			Assert.Contains("#navigation_biology \"Syndromes\" [selected]", Screen);
			Assert.Contains("#loginToSeeSyndromesLayout", Screen);

			// Two backs leave the Syndromes tab and the About page. The How to use page names the
			// video tab the same way.
			Do("back", "back", "tap howtouse", "link webview VideoTab");
			Assert.Contains("#navigation_activity \"Examination videos\" [selected]", Screen);
			Assert.Contains("#videoList", Screen);

			// Back from the video tab returns to the How to use page, whose SyndromesTab link must
			// work too.
			Do("back", "link webview SyndromesTab");
			Assert.Contains("#navigation_biology \"Syndromes\" [selected]", Screen);
		}
	}
}
