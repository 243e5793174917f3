/*
 * Opens the shared database at startup, compares the stored schema version with 49, and reloads
 * reference tables from bundled JSON assets when the stored version is older. Each version range
 * turns on a set of flags. Each set flag deletes the matching table rows and inserts the
 * deserialized asset contents. A final step rewrites the single AppInfo row so the next launch
 * skips the reload. The open database is kept in a static field that other screens read through
 * MainActivity.Database. When seeding succeeds, the video download prompt and launch flags are set
 * on GlobalClass and the main menu fragment is attached; any exception instead shows an error
 * dialog and no menu is added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using AndroidX.AppCompat.App;

namespace LanleLio.Droid
{
    /// <summary>
    /// SingleTask keeps a single instance of this activity in its task, and the screen is fixed to
    /// portrait.
    /// </summary>
    [Activity(Label = "GBDDC", Icon = "@mipmap/icon", LaunchMode = LaunchMode.SingleTask, MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity
    {

        /// <summary>
        /// Assigned in OnCreate and read statically by other screens such as
        /// PathwayCollectionViewFragment, so it is usable only after this activity has created it.
        /// </summary>
        public static SharedDB Database;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            try 
            {
                string id = "";
                // The constructor may write a non-empty value into id; only a non-empty id
                // together with a full reset leads to the warning dialog below.
                Database = new SharedDB(SharedDB.DataBaseFilePath, ref id);

                // A null result means no AppInfo row exists yet, which is treated as a fresh
                // install and refreshes everything.
                AppInfo infoRefresh = Database.GetAppInfo();
                bool refreshICD = false;
                bool refreshValidCodes = false;
                bool redoObservationData = false;
                bool refreshTranslations = false;
                bool refreshVideo = false;
                bool resetAppInfo = false;
                if (infoRefresh == null)
                {
                    //fresh installation
                    refreshICD = true;
                    refreshValidCodes = true;
                    redoObservationData = true;
                    refreshTranslations = true;
                    refreshVideo = true;
                    resetAppInfo = true;
                }
                else
                {
                    // Branches are ordered by ascending upper bound, so only the first range that
                    // holds applies. For example, a stored DbVersion of 30 falls into the < 38
                    // branch and reloads valid codes and ICD data. A version of 45 reloads only
                    // ICD data, and 49 or higher leaves every flag false, so nothing is reloaded.
                    if (infoRefresh.DbVersion < 2)
                    {
                        //updated from 1
                        refreshICD = true;
                        refreshValidCodes = true;
                        redoObservationData = true;
                        refreshTranslations = true;
                        refreshVideo = true;
                        resetAppInfo = true;
                    }
                    else if (infoRefresh.DbVersion < 5)
                    {
                        //updated from 2,3,4
                        refreshValidCodes = true;
                        refreshICD = true;
                        redoObservationData = true;
                        refreshTranslations = true;
                        refreshVideo = true;
                        resetAppInfo = true;
                    }
                    else if (infoRefresh.DbVersion < 13)
                    {
                        refreshValidCodes = true;
                        refreshICD = true;
                        refreshTranslations = true;
                        refreshVideo = true;
                        resetAppInfo = true;
                    }
                    else if (infoRefresh.DbVersion < 16)
                    {
                        refreshValidCodes = true;
                        refreshICD = true;
                        refreshVideo = true;
                        resetAppInfo = true;
                    }
                    else if (infoRefresh.DbVersion < 28)
                    {
                        refreshValidCodes = true;
                        refreshICD = true;
                        resetAppInfo = true;
                    }
                    else if (infoRefresh.DbVersion < 38)
                    {
                        refreshValidCodes = true;
                        refreshICD = true;
                        resetAppInfo = true;
                    }
                    else if (infoRefresh.DbVersion < 41)
                    {
                        refreshValidCodes = true;
                        refreshICD = true;
                        resetAppInfo = true;
                    }
                    else if (infoRefresh.DbVersion < 49)
                    {
                        refreshICD = true;
                        resetAppInfo = true;
                    }
                }

                // Shown only when a full reset is pending and the database constructor reported an
                // id. Show returns at once, so the reloads below run before the user taps either
                // button.
                if ( redoObservationData && id != "")
                {

                    var builder = new Android.App.AlertDialog.Builder(this);

                    builder.SetTitle("Database  Error");
                    builder.SetMessage("The app is currently in development and this new installation has: " + id + " The database will be cleaned of all data to clear this problem. Alternatively click cancel and reinstall the previous version of the app to review data you do not wish to lose");

                    builder.SetPositiveButton("Ok", (senderAlert, args) =>
                    {
                    });

                    builder.SetNegativeButton("Cancel", (senderAlert, args) =>
                    {
                        // This runs only after the user taps Cancel, by which time the startup
                        // code below has already finished.
                        redoObservationData = false;
                    });

                    Dialog dialog = builder.Create();

                    dialog.Show();
                }

                // Reloads all ICD reference data from the bundled storage.json asset, which is
                // deserialized before any table is touched.
                if (refreshICD)
                {
                    var path = "storage.json";
                    ICDJSONStorage jsonContent = null;
                    using (System.IO.TextReader tr = new StreamReader(Android.App.Application.Context.Assets.Open(path)))
                    {
                        var source = tr.ReadToEnd();
                        jsonContent = (ICDJSONStorage)JsonConvert.DeserializeObject(source, typeof(ICDJSONStorage));
                    }

                    // Each DROP is wrapped separately, so a missing table or other failure is
                    // swallowed and the next DROP still runs.
                    try
                    {
                        Database.CreateCommand("DROP TABLE Pathways").ExecuteNonQuery();
                    }
                    catch (Exception ex) { string msg = ex.Message; }

                    try
                    {
                        Database.CreateCommand("DROP TABLE ICDCodeImages").ExecuteNonQuery();
                    }
                    catch (Exception ex) { string msg = ex.Message; }

                    try
                    {
                        Database.CreateCommand("DROP TABLE DocumentCheckListMinor").ExecuteNonQuery();
                    }
                    catch (Exception ex) { string msg = ex.Message; }

                    try
                    {
                        Database.CreateCommand("DROP TABLE DocumentCheckListMajor").ExecuteNonQuery();
                    }
                    catch (Exception ex) { string msg = ex.Message; }

                    // These deletes are not wrapped, so a failure here falls through to the outer
                    // catch and startup stops with the error dialog. Rows are cleared before
                    // inserting so the reload does not add duplicates.
                    Database.CreateCommand("DELETE FROM ICDCodes").ExecuteNonQuery();
                    Database.CreateCommand("DELETE FROM ICDImage").ExecuteNonQuery();
                    Database.CreateCommand("DELETE FROM ICDAssociatedCode").ExecuteNonQuery();
                    Database.CreateCommand("DELETE FROM ICDDescriptionLinkToCode").ExecuteNonQuery();
                    Database.CreateCommand("DELETE FROM DescriptionTranslation").ExecuteNonQuery();
                    Database.CreateCommand("DELETE FROM DocumentCheckListSimple").ExecuteNonQuery();
                    
                    Database.InsertAll(jsonContent.ICDCodeList);
                    Database.InsertAll(jsonContent.ICDImageList);
                    Database.InsertAll(jsonContent.ICDAssociatedCodeList);
                    Database.InsertAll(jsonContent.ICDDescriptionLinkToCodeList);
                    Database.InsertAll(jsonContent.DescriptionTranslations);
                    Database.InsertAll(jsonContent.DocumentCheckListSimple);
                }

                // Valid codes come from validcodes2.json, and the table is emptied before the
                // asset is read.
                if (refreshValidCodes)
                {
                    var path = "validcodes2.json";
                    List<ValidCodes> jsonContent;

                    Database.CreateCommand("DELETE FROM ValidCodes").ExecuteNonQuery();
                    using (System.IO.TextReader tr = new System.IO.StreamReader(Application.Context.Assets.Open(path)))
                    {
                        var source = tr.ReadToEnd();
                        jsonContent = (List<ValidCodes>)JsonConvert.DeserializeObject(source, typeof(List<ValidCodes>));
                    }
                    Database.InsertAll(jsonContent);
                }

                // Replaces all TranslationTable rows with the contents of translations.json.
                if (refreshTranslations)
                {
                    var path = "translations.json";
                    List<TranslationTable> jsonContent;

                    Database.CreateCommand("DELETE FROM TranslationTable").ExecuteNonQuery();
                    using (System.IO.TextReader tr = new StreamReader(Android.App.Application.Context.Assets.Open(path)))
                    {
                        var source = tr.ReadToEnd();
                        jsonContent = (List<TranslationTable>)JsonConvert.DeserializeObject(source, typeof(List<TranslationTable>));
                    }
                    Database.InsertAll(jsonContent);
                }

                // Replaces all Videos rows with the contents of Videos.json.
                if (refreshVideo)
                {
                    var path = "Videos.json";
                    List<VideoInfo> jsonContent;

                    Database.CreateCommand("DELETE FROM Videos").ExecuteNonQuery();
                    using (System.IO.TextReader tr = new System.IO.StreamReader(Android.App.Application.Context.Assets.Open(path)))
                    {
                        var source = tr.ReadToEnd();
                        jsonContent = (List<VideoInfo>)JsonConvert.DeserializeObject(source, typeof(List<VideoInfo>));
                    }
                    Database.InsertAll(jsonContent);
                }

                // Writes the single AppInfo row with Id 1 and DbVersion 49, the value the version
                // checks above compare against, so the next launch takes no refresh branch.
                // DownloadPrompted is false when the video list was just reloaded, which makes the
                // app prompt for the download again.
                if (resetAppInfo)
                {
                    Database.CreateCommand("DELETE FROM AppInfo").ExecuteNonQuery();
                    AppInfo info = new AppInfo();
                    info.DbVersion = 49;
                    info.AppVersion = "2.38";
                    info.Id = 1;
                    info.DownloadPrompted = !refreshVideo;
                    Database.Insert(info);
                }

                // Read back from the database, so when no reset happened the stored
                // DownloadPrompted value decides whether to prompt.
                GlobalClass.PromptDownloadVideo = !Database.GetAppInfo().DownloadPrompted;

                GlobalClass.FinishedLaunching = true;

                // Added to the activity's root content view only when startup gets this far
                // without an exception.
                AndroidX.Fragment.App.Fragment fragment = MainMenuFragment.NewInstance();
                SupportFragmentManager.BeginTransaction().Add(Android.Resource.Id.Content, fragment).Commit();
            }
            catch (Exception e)
            {
                // Any exception from opening the database, reading assets or writing tables ends
                // up here. The message is shown and no menu fragment is attached.
                var builder = new Android.App.AlertDialog.Builder(this);

                builder.SetTitle("start  Error");
                builder.SetMessage(e.Message);
                builder.SetPositiveButton("Ok", (senderAlert, args) =>
                {
                });

                Dialog dialog = builder.Create();

                dialog.Show();
            }
        }
    }


}
