/*
 * Tests the examination-videos tab against a local stub server: downloading one video or all of
 * them, checking the saved bytes, playing a video, and what happens when the server cannot be
 * reached. It also tests the How to use and About web pages: their in-page links open app tabs,
 * PIN-protected screens and local guides, and the page file is chosen by the UI language.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using GbddcStub;
using LanleLio.Droid;
using Xunit;

namespace LanleLio.Tests
{
	public class VideoHelpAboutTests : AppTest
	{
		// Videos.json names the README's server address; here the server runs on a free port.
		static void PointVideosAt(string url)
		{
			// Both bound parameters replace every match of the default server address in
			// OnlinePath, so all video rows point at the given server.
			Db.Execute("UPDATE Videos SET OnlinePath = replace(OnlinePath, ?, ?)", GbddcServer.DefaultUrl, url);
		}

		/// <summary>
		/// Saved videos are looked up under SharedDB.VideoLocation by their local file name.
		/// </summary>
		static string VideoFile(string name) => Path.Combine(SharedDB.VideoLocation, name);

		[Fact]
		public void VideosAreListedDownloadedOneByOneOrAllFromTheServerAndPlayed()
		{
			PointVideosAt(Server.Url);
			Do("dialog Download");
			Assert.Contains("ListView #videoList (3 items)", Screen);
			Assert.Contains("TextView #videoCountLbl \"(0/3) \"", Screen);

			// Tapping a video that is not downloaded asks first, and Yes downloads it.
			Do("tap videoList 0");
			Assert.Contains("== dialog: Video not downloaded", Screen);
			Do("dialog Yes");
			Assert.True(Db.GetVideo(1).LocalFileExists);
			var served = new MemoryStream();
			// The same file is fetched straight from the server and compared byte for byte with
			// the saved copy.
			new HttpClient().Send(new HttpRequestMessage(HttpMethod.Get, Server.Url + "/videos/examination_head.mp4")).Content.ReadAsStream().CopyTo(served);
			Assert.Equal(served.ToArray(), File.ReadAllBytes(VideoFile("examination_head.mp4")));
			Assert.Contains("TextView #videoCountLbl \"(1/3) \"", Screen);

			Do("tap downloadAllBtn");
			// Video 3 is not in GetVideos(true), since the Assert.All above would fail if it were.
			// It stays with no local file.
			Assert.All(Db.GetVideos(true), v => Assert.True(v.LocalFileExists && File.Exists(VideoFile(v.LocalFileName)), v.Title));
			Assert.False(Db.GetVideo(3).LocalFileExists);
			Assert.False(File.Exists(VideoFile("measuring_head_old.mp4")));
			Assert.Contains("TextView #videoCountLbl \"(3/3) \"", Screen);
			Assert.DoesNotContain("#downloadAllBtn", Screen);
			Assert.DoesNotContain("\"Not downloaded\"", Screen);

			// A downloaded video opens its player and starts playing with no dialog.
			Do("tap videoList 1");
			Assert.DoesNotContain("== dialog", Screen);
			Assert.Contains("TextView #videoTitle \"Newborn examination: limbs, back and spine\"", Screen);
			Assert.Contains("VideoView #videoView video " + VideoFile("examination_limbs.mp4") + " [playing]", Screen);
		}

		[Fact]
		public void ADownloadFromAStoppedServerShowsTheErrorAndTheVideoStaysNotDownloaded()
		{
			// Port 0 lets the OS pick a free port. Stopping the listener leaves that port with
			// nothing listening, so the download attempts cannot connect.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var stopped = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			PointVideosAt(stopped);

			// Console output is captured to look for the logged error. It is put back in finally
			// so a failed step does not leave it redirected.
			var log = new StringWriter();
			var console = Console.Out;
			Console.SetOut(log);
			try
			{
				Do("dialog Download", "tap videoList 0", "dialog Yes", "tap downloadAllBtn");
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Contains("ERROR: ", log.ToString());
			Assert.False(Db.GetVideo(1).LocalFileExists);
			Assert.Contains("TextView #videoCountLbl \"(0/3) \"", Screen);
			Assert.DoesNotContain("\"Downloaded\"", Screen);
			// After the failure the download-all button must not be stuck in its disabled state.
			Assert.DoesNotContain("#downloadAllBtn \"Download all\" [disabled]", Screen);

			Do("tap videoList 0");
			Assert.Contains("== dialog: Video not downloaded", Screen);
			Assert.DoesNotContain("VideoView", Screen);
		}

		[Fact]
		public void HowToUseLoadsInThePhonesLanguageAndItsLinksOpenTheTabsTheCaseLogRegistrationAndTheGuides()
		{
			// Ana's code lets each later PIN prompt be answered with LogIn(1).
			AddContributor("Ana", "ABCD4321");
			Do("dialog Cancel", "tap howtouse");
			Assert.Contains("WebView #webview url file:///android_asset/html/English_howtousethisapp.html \"How to use the app\"", Screen);

			// The web page links are named by their target. VideoTab and ExaminationTab both land
			// on the Examination videos tab.
			Do("link webview SyndromesTab");
			Assert.Contains("== MainTabActivity: Syndrome", Screen);
			Assert.Contains("item #navigation_biology \"Syndromes\" [selected]", Screen);
			Do("back", "link webview VideoTab");
			Assert.Contains("ListView #videoList (3 items)", Screen);
			Assert.Contains("item #navigation_activity \"Examination videos\" [selected]", Screen);
			Do("back", "link webview ExaminationTab");
			Assert.Contains("item #navigation_activity \"Examination videos\" [selected]", Screen);

			// The case log and registration links both ask for the PIN before their screen opens.
			Do("back", "link webview ObservationLog");
			Assert.Contains("== dialog", Screen);
			LogIn(1);
			Assert.Contains("== CasesActivity", Screen);
			Do("back", "link webview RegisterTab");
			LogIn(1);
			Assert.Contains("== RegisterLoginActivity", Screen);
			Assert.Contains("EditText #contributor_name \"Ana\"", Screen);
			Do("back");

			var guides = new[]
			{
				("howtoregister.html", "How to register"),
				("howtonavigate.html", "How to navigate"),
				("howtorecord.html", "How to record a birth defect"),
				("howtodocumentchecklist.html", "The document check list"),
				("goodpractice.html", "Good practice"),
				("communicatingwithfamily.html", "Communicating with the family"),
			};
			// Each guide opens in LocalWebviewActivity from the asset file whose name is the
			// language prefix followed by the link name.
			foreach (var (page, title) in guides)
			{
				Do("link webview " + page);
				Assert.Contains("== LocalWebviewActivity: " + title, Screen);
				Assert.Contains("WebView #localwebview url file:///android_asset/html/English_" + page + " \"" + title + "\"", Screen);
				Do("back");
			}

			var culture = CultureInfo.CurrentUICulture;
			// Under pt-BR the pages load with the Portuguese_ prefix, but the checklist still
			// loads its English_ file. The old culture is restored in finally.
			CultureInfo.CurrentUICulture = new CultureInfo("pt-BR");
			try
			{
				Do("back", "tap howtouse");
				Assert.Contains("url file:///android_asset/html/Portuguese_howtousethisapp.html \"Como usar o aplicativo\"", Screen);
				Do("link webview howtorecord.html");
				Assert.Contains("url file:///android_asset/html/Portuguese_howtorecord.html \"Como registrar um defeito congênito\"", Screen);
				Do("back", "link webview howtodocumentchecklist.html");
				Assert.Contains("url file:///android_asset/html/English_howtodocumentchecklist.html", Screen);
			}
			finally
			{
				CultureInfo.CurrentUICulture = culture;
			}
		}

		[Fact]
		public void AboutLoadsItsPageAndItsLinksOpenTheSyndromesTabAndRegistrationAfterThePin()
		{
			AddContributor("Ana", "ABCD4321");
			Do("dialog Cancel", "tap about");
			Assert.Contains("WebView #about_webview url file:///android_asset/html/English_about.html \"About GBDDC\"", Screen);

			Do("link about_webview SyndromesTab");
			Assert.Contains("== MainTabActivity: Syndrome", Screen);
			Assert.Contains("item #navigation_biology \"Syndromes\" [selected]", Screen);

			// The registration link keeps the About screen open until the PIN is given.
			Do("back", "link about_webview RegisterTab");
			Assert.Contains("== AboutActivity", Screen);
			LogIn(1);
			Assert.Contains("== RegisterLoginActivity", Screen);
			Assert.Contains("EditText #contributor_name \"Ana\"", Screen);
		}
	}
}
