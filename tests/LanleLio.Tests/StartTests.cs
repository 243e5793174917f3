/*
 * Tests what the app does when it starts. On a fresh start it shows the menu, tagline and version,
 * builds the database with its app info, ICD codes, valid codes and videos, and opens a first-run
 * dialog. Other tests check that an up-to-date database is left alone on restart, that an older
 * DbVersion is brought forward, and that an unreadable database file ends in the start error
 * dialog.
 */
using System.IO;
using System.Linq;
using AndroidHost;
using Xunit;

namespace LanleLio.Tests
{
	public class StartTests : AppTest
	{
		[Fact]
		public void FirstStartBuildsTheDatabaseShowsTheMenuAndPromptsForVideosOnce()
		{
			var screen = Screen;
			// Each menu button shows up in the screen dump as "Button #id", so a match on that
			// prefix is enough to find it.
			foreach (var button in new[] { "#birthdefectsbtn", "#howtouse", "#observationlogbtn", "#registerlogin", "#about" })
			{
				Assert.Contains("Button " + button, screen);
			}
			Assert.Contains("TextView #apptagline \"Global birth defects", screen);
			Assert.Contains("TextView #appversion \"Version 2.38", screen);
			Assert.Contains("== dialog: Important", screen);

			var info = Db.GetAppInfo();
			Assert.Equal(49, info.DbVersion);
			Assert.Equal("2.38", info.AppVersion);
			Assert.True(Db.Table<ICDCodes>().Count() > 0);
			// The codes are sorted before the compare, so the order the rows are stored in does
			// not matter.
			Assert.Equal(new[] { "2AMB4T5", "3PMB4T7A", "ABCD4321", "XJNL" }, Db.Table<ValidCodes>().ToList().Select(v => v.Code).OrderBy(c => c));
			Assert.True(Db.GetVideos(true).Count > 0);

			// Cancelling the first-run dialog must close it, and a second start must not show it
			// again.
			Do("dialog Cancel");
			Assert.DoesNotContain("== dialog", Screen);

			// The code is deleted before the restart. If the start rebuilt the codes table on a
			// current database, the code would come back and the last assert would fail.
			Db.Delete<ValidCodes>("2AMB4T5");
			Phone.Start();
			Assert.DoesNotContain("== dialog", Screen);
			Assert.False(Db.IsValidCode("2AMB4T5"));
		}

		[Fact]
		public void DownloadOnTheFirstRunPromptOpensTheVideosTab()
		{
			Do("dialog Download");
			Assert.Contains("== MainTabActivity", Screen);
			Assert.Contains("#videoList", Screen);
		}

		[Fact]
		public void AnOlderDatabaseGetsWhatTheVersionLadderSays()
		{
			// DbVersion is set back to 30 and rows are damaged or removed. After the restart, the
			// deleted code and the real ICD titles must be back, but video 1 must still be
			// missing. So, going up from 30, codes and titles are rewritten while video rows are
			// not restored.
			Db.Execute("UPDATE AppInfo SET DbVersion = 30");
			Db.Delete<ValidCodes>("2AMB4T5");
			Db.Execute("UPDATE ICDCodes SET TitleText = 'stale'");
			Db.Execute("DELETE FROM Videos WHERE VideoId = 1");

			Phone.Start();

			Assert.Equal(49, Db.GetAppInfo().DbVersion);
			Assert.True(Db.IsValidCode("2AMB4T5"));
			Assert.DoesNotContain(Db.Table<ICDCodes>().ToList(), c => c.TitleText == "stale");
			Assert.Null(Db.GetVideo(1));
		}

		[Fact]
		public void ADatabaseThatCannotBeReadShowsTheStartError()
		{
			// The connection is closed before the file is overwritten with 4096 'x' characters,
			// which is not a readable database.
			Db.Close();
			File.WriteAllText(SharedDB.DataBaseFilePath, new string('x', 4096));

			Phone.Start();

			Assert.Contains("== dialog: start  Error", Screen);
		}
	}
}
