/*
 * Creates the app's SQLite schema when constructed and then serves as its data access layer. It
 * covers coded reference data with translations, images and linked codes; cases with their
 * observation logs, image data, referrals, counselling and investigations; contributors,
 * institutions and centres; and videos with their files on disk. Most methods take a private lock
 * and use the inherited Table, Insert, Update and Delete. Several instead run raw SQL on a
 * short-lived second connection opened on DataBaseFilePath. Saves mostly branch on the key, Update
 * when it is nonzero and Insert when it is zero, often re-reading the new row by a UUID
 * afterwards. Deleting a case removes observations and their images first, then the case's loaded
 * child rows, then the case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SQLite;
using System.Linq;
using System.Globalization;

namespace LanleLio
{
    /// <summary>
    /// Inherits SQLiteConnection, so every inherited CreateTable, DropTable, Table, Insert, Update
    /// and Delete call here acts on the file whose path was passed to the constructor, not
    /// necessarily on DataBaseFilePath.
    /// </summary>
    public class SharedDB : SQLiteConnection
	{
        /// <summary>
        /// Read-only view of a public static field that any caller, and databaseVersion(), can
        /// overwrite, so the value is shared by every instance.
        /// </summary>
        public static int CurrentDbVersion { get { return currentDbVersion; } }
        
        /// <summary>
        /// Starts at 12 until databaseVersion() copies the stored AppInfo version into it; the
        /// constructor's ObservationLog recovery reads this field rather than the stored row.
        /// </summary>
        public static int currentDbVersion = 12;

        /// <summary>
        /// Per-instance lock object. C# locks are re-entrant on the same thread, so methods that
        /// call other locking methods here (GetCase calling GetObservationLogs, for instance) do
        /// not deadlock.
        /// </summary>
        object locker = new object();
        /// <summary>
        /// The second base argument stores DateTime values as ticks, matching the
        /// storeDateTimeAsTicks: true used by the raw-query connections. Failures in the two try
        /// blocks are reported through message instead of being thrown; the last three CreateTable
        /// calls sit outside any try and can throw out of the constructor.
        /// </summary>
        public SharedDB(string path, ref string message) : base(path, true)
        {
            try
            {
                // AppInfo is created and read first because its stored version decides whether the
                // two coded-data tables below are dropped before being recreated.
                CreateTable<AppInfo>();
                AppInfo thisAppInfo = GetAppInfo();

                //if it's a source data update then version number will go back to let's say not 12 (sourcedataversion) - so update the descriptions again
                if (thisAppInfo != null && thisAppInfo.DbVersion < 12)
                {
                    // A stored DbVersion of 11, for example, drops both tables so they are
                    // recreated empty just below. With 12 or more, or with no AppInfo row on a
                    // fresh database, nothing is dropped.
                    DropTable<ICDCodes>();
                    DropTable<ICDImage>();
                }

                // For tables that already exist, sqlite-net's CreateTable leaves the rows in place
                // and adds any columns the mapped type has gained. If one call throws, every
                // CreateTable after it in this block is skipped.
                CreateTable<ICDCodes>();
                CreateTable<ICDImage>();
                CreateTable<DescriptionTranslation>();
                CreateTable<ICDAssociatedCode>();
                CreateTable<ICDDescriptionLinkToCode>();
                CreateTable<ValidCodes>();
                CreateTable<ObservationImageData>();
                CreateTable<Cases>();
                CreateTable<Referral>();
                CreateTable<CounsellingGiven>();
                CreateTable<InvestigationsPrenatal>();
                CreateTable<InvestigationsPostnatal>();
                CreateTable<DocumentCheckListSimple>();
                CreateTable<InstitutionInfo>();
                CreateTable<Centre>();
            }
            catch (Exception ex)
            {
                // Overwrites message with the first failure; the second try block appends to it.
                message = ex.Message;
            }

            // Kept in its own try so that a failure creating ObservationLog does not stop the
            // later tables from being created.
            try
            {
                CreateTable<ObservationLog>();
            }
            catch (Exception ex)
            {
                // Tests the shared static value, not the stored AppInfo version. With its initial
                // 12, the table is left as it is and only the message records the failure.
                if (currentDbVersion < 8)
                {
                    DropTable<ObservationLog>();
                    CreateTable<ObservationLog>();
                }
                // Appended directly with no separator, so two messages run together in the text.
                message = message + ex.Message;
            }

            CreateTable<TranslationTable>();
            CreateTable<Contributor>();
            CreateTable<VideoInfo>();
        }

        /// <summary>
        /// Recomputed on each read from the user's Personal folder. The raw-query methods open
        /// their second connection on this path whatever path the instance itself was given.
        /// </summary>
        public static string DataBaseFilePath
        {
            get
            {
                string sqliteFilename = "GBDDC.db3";
                string docsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                return Path.Combine(docsFolder, sqliteFilename);
            }
        }


        /// <summary>
        /// Returns -1 when there is no AppInfo row. Otherwise it returns the stored DbVersion and,
        /// as a side effect, copies it into the shared static currentDbVersion for every instance.
        /// </summary>
        public int databaseVersion()
        {
            var version = -1;

            lock (locker)
            {
                var thisAppInfo = Table<AppInfo>().FirstOrDefault();
                if (thisAppInfo != null)
                {
                    version = thisAppInfo.DbVersion;
                    currentDbVersion = thisAppInfo.DbVersion;
                }
            }

            return version;
        }
        /// <summary>
        /// Returns the first AppInfo row, or null when the table is empty.
        /// </summary>
        public AppInfo GetAppInfo()
        {
            lock (locker)
            {
                return Table<AppInfo>().FirstOrDefault();
            }
        }

        /// <summary>
        /// Only the row with Id 1 is written. Any other Id returns the argument unchanged without
        /// touching the database, so the caller cannot tell from the result whether it was saved.
        /// </summary>
        public AppInfo UpdateAppInfo(AppInfo thiAppInfo)
        {
            lock(locker)
            {
                if (thiAppInfo.Id == 1)
                {
                    Update(thiAppInfo);
                }
            }

            return thiAppInfo;
        }
        /// <summary>
        /// Loads the whole table into a list inside the lock, so enumeration does not touch the
        /// database afterwards.
        /// </summary>
        public IEnumerable<ICDCodes> GetICDCodes()
        {
            lock (locker)
            {
                return (from i in Table<ICDCodes>() select i).ToList();
            }
        }

        /// <summary>
        /// Matching is case-insensitive because both sides are upper-cased, so "ab1" finds a stored
        /// "AB1". For langId other than 1, a translation row found for the code overwrites
        /// TitleText and Description on the returned object only; nothing is written back.
        /// </summary>
        public ICDCodes GetICDCode(string id, int langId = 1)
        {
            lock (locker)
            {
                var thisCode = Table<ICDCodes>().FirstOrDefault(x => x.IDCode.ToUpper() == id.ToUpper());

                if (thisCode != null && langId != 1)
                {
                    var thisDescTrans = GetDescriptionTranslated(thisCode.IDCode, langId);

                    if (thisDescTrans != null)
                    {
                        thisCode.TitleText = thisDescTrans.TermTranslated;
                        thisCode.Description = thisDescTrans.DescriptionTranslated;
                    }
                }

                return thisCode;
            }
        }

        /// <summary>
        /// Returns the rows linked to idCode. MainDescriber comes from the LEFT JOINed code row, so
        /// a linked code with no matching code row has NULL there and is returned only for
        /// AssociatedState.All, because NULL fails both the "= 1" and "= 0" filters.
        /// </summary>
        public List<ICDAssociatedCode> GetICDAssociatedCodes(string idCode, AssociatedState state)
        {
            lock (locker)
            {
                List<ICDAssociatedCode> theAssociatedCodes = null;
                // An empty string adds no condition, which is how All and any unlisted enum value
                // return every link.
                string andAsoc = "";

                switch (state)
                {
                    case AssociatedState.All:
                        break;
                    case AssociatedState.MainDescriber:
                        andAsoc = " AND ICDCodes.MainDescriber = 1 ";
                        break;
                    case AssociatedState.JustIcdCode:
                        andAsoc = " AND ICDCodes.MainDescriber = 0 ";
                        break;
                    default:
                        break;
                }

                // A new connection is opened and disposed on each call, separate from this
                // instance's own connection.
                using (var conn = new SQLiteConnection(DataBaseFilePath, storeDateTimeAsTicks: true))
                {
                    // idCode is bound as a parameter; only one of the fixed filter strings above
                    // is concatenated into the SQL.
                    theAssociatedCodes = (conn.Query<ICDAssociatedCode>("SELECT ICDAssociatedCode.* FROM ICDAssociatedCode LEFT JOIN ICDCodes ON ICDAssociatedCode.AssociatedIdCode = ICDCodes.IdCode WHERE ICDAssociatedCode.IdCode = ? " + andAsoc , idCode)).ToList();
                }

                return theAssociatedCodes;
            }
        }

        /// <summary>
        /// Each link gets its display title in two steps: first the stored English title of the
        /// linked code, then, for langId other than 1, the translated term if one exists. If
        /// neither lookup finds a row, LinkTitleText keeps whatever the row already held.
        /// </summary>
        public List<ICDDescriptionLinkToCode> GetICDDescriptionLinkToCodes(string idCode, int langId = 1)
        {
            lock (locker)
            {
                List<ICDDescriptionLinkToCode> theDescLinks = null;
                using (var conn = new SQLiteConnection(DataBaseFilePath, storeDateTimeAsTicks: true))
                {
                    theDescLinks = (conn.Query<ICDDescriptionLinkToCode>("SELECT * FROM ICDDescriptionLinkToCode WHERE IdCode = ?", idCode)).ToList();

                    foreach (var descLink in theDescLinks)
                    {
                        // Language 1 is passed explicitly so this lookup yields the untranslated
                        // title; the translation overlay is applied separately just below.
                        var thisDescEn = GetICDCode(descLink.LinkIdCode, 1); 
                        if (thisDescEn != null)
                        {
                            descLink.LinkTitleText = thisDescEn.TitleText;
                        }

                        if (langId != 1)
                        {
                            var thisDescTrans = GetDescriptionTranslated(descLink.LinkIdCode, langId);

                            if (thisDescTrans != null)
                            {
                                descLink.LinkTitleText = thisDescTrans.TermTranslated;

                            }
                        }
                    }
                }
                return theDescLinks;
            }
        }

        /// <summary>
        /// Returns every translation row for every language as a materialised list.
        /// </summary>
        public IEnumerable<DescriptionTranslation> GetDescriptionTranslations()
        {
            lock (locker)
            {
                return (from i in Table<DescriptionTranslation>() select i).ToList();
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison on IdCode, unlike GetICDCode, which upper-cases both
        /// sides. Returns null when the code has no translation for that language.
        /// </summary>
        public DescriptionTranslation GetDescriptionTranslated(string id, int languageId)
        {
            lock (locker)
            {
                return Table<DescriptionTranslation>().FirstOrDefault(x => x.IdCode == id && x.LanguageId == languageId);
            }
        }

        /// <summary>
        /// Loads every video first and filters in memory. With activeOnly true only rows whose
        /// Active is true remain; with false every row is returned, active or not. The lock is
        /// taken inside GetVideosDb, not here.
        /// </summary>
        public List<VideoInfo> GetVideos(bool activeOnly)
        {
            var videos = new List<VideoInfo>();

            if (activeOnly)
            {
                videos = GetVideosDb().ToList<VideoInfo>().FindAll(x => x.Active == activeOnly);
            }
            else
            {
                videos = GetVideosDb().ToList<VideoInfo>();
            }

            return videos;
        }

        /// <summary>
        /// Returns the video with this key, or null when none exists.
        /// </summary>
        public VideoInfo GetVideo(int id)
        {
            lock (locker)
            {
                return Table<VideoInfo>().FirstOrDefault(x => x.VideoId == id);
            }
        }

        /// <summary>
        /// Reconciles the video table with the Videos folder in two passes. The first pass sets
        /// LocalFileExists on each row according to whether its file name is on disk and saves
        /// every row. The second pass deletes each file in the folder that no row names. Example:
        /// rows "a.mp4" and "c.mp4", disk holds "a.mp4" and "b.mp4": a is flagged true, c false,
        /// and b.mp4 is deleted. The returned list carries the updated flags.
        /// </summary>
        public List<VideoInfo> ManageStorageVids()
        {
            var thisVids = GetVideosDb().ToList<VideoInfo>();

            var filesOnDisk = GetVideoFileNamesOnFilesSystem();
            var filesForDelete = new List<string>();

            var fileInDbCheck = new List<string>();
            var videoNotOnFile = new List<VideoInfo>();

            //check if video file exists 
            foreach (var thisVid in thisVids)
            {
                // Every row's name is recorded, including rows whose file is missing. Matching is
                // an exact, case-sensitive comparison of bare file names.
                fileInDbCheck.Add(thisVid.LocalFileName);

                if (filesOnDisk.Contains(thisVid.LocalFileName))
                {
                    thisVid.LocalFileExists = true;
                }
                else
                {
                    videoNotOnFile.Add(thisVid);
                    thisVid.LocalFileExists = false;
                }

                // Every row is saved even if its flag did not change; SaveVideoInfo takes its
                // Update branch when VideoId is nonzero.
                SaveVideoInfo(thisVid);
            }


            //the file OnDisk is not linked to a video
            foreach (var fileName in filesOnDisk)
            {
                if (!fileInDbCheck.Contains(fileName))
                {
                    // Deletes permanently with no lock and no error handling. If a delete throws,
                    // the remaining unlinked files stay on disk and no list is returned.
                    File.Delete(Path.Combine(VideoLocation, fileName));
                }
            }

            return thisVids;
        }
        /// <summary>
        /// A nonzero VideoId is updated and the same object returned. A zero VideoId is inserted,
        /// and the row is then re-read using videoInfo.VideoId as it stands after Insert.
        /// </summary>
        public VideoInfo SaveVideoInfo(VideoInfo videoInfo)
        {
            lock (locker)
            {
                if (videoInfo.VideoId != 0)
                {
                    Update(videoInfo);
                    return videoInfo;
                }
                else
                {
                    var inresult = Insert(videoInfo);

                    var theVidInfo = Table<VideoInfo>().FirstOrDefault(x => x.VideoId == videoInfo.VideoId);

                    return theVidInfo;
                }
            }
        }

        /// <summary>
        /// Creates the Videos folder under Personal on any read where it is missing, so callers can
        /// list or write files there straight away.
        /// </summary>
        public static string VideoLocation
        {
            get
            {
                var pathVideos = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Videos");
                if (!Directory.Exists(pathVideos))
                {
                    Directory.CreateDirectory(pathVideos);
                }
                return pathVideos;
            }
        }

        /// <summary>
        /// Keeps only the file names without the folder, so they compare directly with
        /// LocalFileName.
        /// </summary>
        private List<string> GetVideoFileNamesOnFilesSystem()
        {
            string[] filePaths = Directory.GetFiles(VideoLocation);

            var fileNames = new List<string>();

            foreach (var file in filePaths)
            {
                fileNames.Add(Path.GetFileName(file));
            }

            return fileNames;
        }

        /// <summary>
        /// Materialised inside the lock so the query runs while the lock is held.
        /// </summary>
        private IEnumerable<VideoInfo> GetVideosDb()
        {
            lock (locker)
            {
                return (from i in Table<VideoInfo>() select i).ToList();
            }
        }

        /// <summary>
        /// A nonzero Id is simply updated. A new log gets a UUID not yet present in the table and a
        /// fresh UTC ObservationDate, replacing any date the caller set. It is then inserted and
        /// re-read by that UUID. The stored Id is copied onto the argument, and the re-read row is
        /// returned.
        /// </summary>
        public ObservationLog SaveObservation(ObservationLog observationLog)
        {
            lock (locker)
            {
                if (observationLog.Id != 0)
                {
                    Update(observationLog);
                    return observationLog;
                }
                else
                {

                    Guid myGuid = Guid.NewGuid();
                    string guidString = myGuid.ToString();
                    var haveUniqueGuid = false;

                    // Repeats until a generated GUID is absent from the table, so normally only
                    // one query runs.
                    while (!haveUniqueGuid)
                    {
                        var theOberservationLog = Table<ObservationLog>().FirstOrDefault(x => x.ObservationLogUUID == guidString);
                        if (theOberservationLog == null)
                        {
                            haveUniqueGuid = true;
                        }
                        else
                        {
                            myGuid = Guid.NewGuid();
                            guidString = myGuid.ToString();
                        }
                    }

                    observationLog.ObservationLogUUID = myGuid.ToString();
                    observationLog.ObservationDate = DateTime.UtcNow;

                    var inresult = Insert(observationLog);

                    var savedLog = Table<ObservationLog>().FirstOrDefault(x => x.ObservationLogUUID == guidString);

                    // Giving the argument its stored Id means a later SaveObservation with the
                    // same object takes the Update branch instead of inserting again.
                    observationLog.Id = savedLog.Id;

                    var refreshResults = GetObservationLogs(observationLog.CaseReference);

                    return savedLog;
                }
            }
        }

        /// <summary>
        /// Updates when Id is nonzero, otherwise inserts. In both cases it returns item.Id as it
        /// stands after the call.
        /// </summary>
        public int SaveObservationImage(ObservationImageData item)
        {
            lock (locker)
            {
                if (item.Id != 0)
                {
                    Update(item);
                    return item.Id;
                }
                else
                {
                    Insert(item);
                    return item.Id;
                }
            }
        }

        /// <summary>
        /// Returns the observation log with this primary key, or null.
        /// </summary>
        public ObservationLog GetObservationLog(int id)
        {
            lock (locker)
            {
                return Table<ObservationLog>().FirstOrDefault(x => x.Id == id);
            }
        }

        /// <summary>
        /// Looks up by the UUID assigned in SaveObservation, or returns null.
        /// </summary>
        public ObservationLog GetObservationLog(string observationUUID)
        {
            lock (locker)
            {
                return Table<ObservationLog>().FirstOrDefault(x => x.ObservationLogUUID == observationUUID);
            }
        }

        /// <summary>
        /// Raw query on a second connection. CaseReference is compared as given, without the
        /// upper-casing GetCase applies.
        /// </summary>
        public List<ObservationLog> GetObservationLogs(string caseReference)
        {
            lock (locker)
            {
                List<ObservationLog> observationLogs = null;

                using (var conn = new SQLiteConnection(DataBaseFilePath, storeDateTimeAsTicks: true))
                {
                    observationLogs = (conn.Query<ObservationLog>("SELECT * FROM ObservationLog WHERE CaseReference = ?", caseReference)).ToList();
                }
                return observationLogs;
            }
        }

        /// <summary>
        /// Same pattern as GetObservationLogs but keyed on the caseUUID column.
        /// </summary>
        public List<ObservationLog> GetObservationLogsFromCaseUUID(string caseUUID)
        {
            lock (locker)
            {
                List<ObservationLog> observationLogs = null;

                using (var conn = new SQLiteConnection(DataBaseFilePath, storeDateTimeAsTicks: true))
                {
                    observationLogs = (conn.Query<ObservationLog>("SELECT * FROM ObservationLog WHERE caseUUID = ?", caseUUID)).ToList();
                }
                return observationLogs;
            }
        }

        /// <summary>
        /// Returns every observation log through a separate connection.
        /// </summary>
        public List<ObservationLog> GetAllObservationLogs()
        {
            lock (locker)
            {
                List<ObservationLog> observationLogs = null;

                using (var conn = new SQLiteConnection(DataBaseFilePath, storeDateTimeAsTicks: true))
                {
                    observationLogs = (conn.Query<ObservationLog>("SELECT * FROM ObservationLog  ")).ToList();
                }
                return observationLogs;
            }
        }

        /// <summary>
        /// Both the log Id and the log UUID must match, so images whose UUID differs from their
        /// log's are not returned.
        /// </summary>
        public List<ObservationImageData> GetObservationImageData(int logId, string observationLogUUID)
        {
            lock (locker)
            {
                return Table<ObservationImageData>().Where(s => s.ObservationLogId == logId && s.ObservationLogUUID == observationLogUUID).ToList();
            }
        }

        /// <summary>
        /// The image is returned only when its Id and its log UUID both match; otherwise the result
        /// is null.
        /// </summary>
        public ObservationImageData GetObservationImage(int imageId, string observationUUID)
        {
            lock (locker)
            {
                return Table<ObservationImageData>().FirstOrDefault(x => x.Id == imageId && x.ObservationLogUUID == observationUUID);
            }
        }

        /// <summary>
        /// Returns one row per distinct ObservationReference, ordered by ROWID.
        /// </summary>
        [Obsolete]
        public List<ObservationLog> GetObservationSubject()
        {
            lock (locker)
            {
                List<ObservationLog> observations = null;

                using (var conn = new SQLiteConnection(DataBaseFilePath, storeDateTimeAsTicks: true))
                {
                    observations = (conn.Query<ObservationLog>("SELECT * FROM ObservationLog GROUP By ObservationReference HAVING Min(ROWID) ORDER BY ROWID")).ToList();
                }

                return observations;
            }
        }

        /// <summary>
        /// For each case of this contributor, five more queries attach children. Observation logs
        /// are looked up by CaseReference; referrals, counselling and both investigation kinds are
        /// looked up by CaseGUID.
        /// </summary>
        public List<Cases> GetCases(string contributorUUID)
        {
            lock (locker)
            {
                var cases = Table<Cases>().Where(i => i.LocalContributorUUID == contributorUUID).ToList();
                foreach (var kase in cases)
                {
                    kase.ObservationLogs = GetObservationLogs(kase.CaseReference);

                    kase.Referrals = Getreferrals(kase.CaseGUID);
                    kase.CounsellingGivenBy = GetCounsellingGiven(kase.CaseGUID);
                    kase.InvestigationsPrenatals = GetInvestigationsPrenatal(kase.CaseGUID);
                    kase.InvestigationsPostnatals = GetInvestigationsPostnatal(kase.CaseGUID);
                }
                return cases;
            }
        }

        /// <summary>
        /// A nonzero Id is updated. For a new case, a unique CaseUUID and a UTC CaseDate are set on
        /// the argument before the duplicate check. The check is case-insensitive on CaseReference,
        /// so a new "ab1" is refused when "AB1" exists. A refused case returns null without
        /// inserting, yet the argument already carries its UUID and date.
        /// </summary>
        public Cases SaveCase(Cases thisCase)
        {
            lock (locker)
            {
                if (thisCase.Id != 0)
                {
                    Update(thisCase);
                    return thisCase;
                }
                else
                {
                    Guid myGuid = Guid.NewGuid();
                    string guidString = myGuid.ToString();
                    var haveUniqueGuid = false;

                    while (!haveUniqueGuid)
                    {
                        var theCase = Table<Cases>().FirstOrDefault(x => x.CaseUUID == guidString);
                        if (theCase == null)
                        {
                            haveUniqueGuid = true;
                        }
                        else
                        {
                            myGuid = Guid.NewGuid();
                            guidString = myGuid.ToString();
                        }
                    }

                    thisCase.CaseUUID = myGuid.ToString();
                    thisCase.CaseDate = DateTime.UtcNow;

                    // GetCase also loads the existing case's children, so this check runs several
                    // queries when a match exists.
                    var haveCaseAlready = GetCase(thisCase.CaseReference);
                    if (haveCaseAlready == null)
                    {
                        Insert(thisCase);

                        var theCase = Table<Cases>().FirstOrDefault(x => x.CaseUUID == guidString);
                        // Copies the stored key onto the argument so saving it again takes the
                        // Update branch.
                        thisCase.Id = theCase.Id;

                        return theCase;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the case row by primary key. Child rows stay unless DeleteCaseAndAllSubData
        /// is used.
        /// </summary>
        public int DeleteCase(Cases theCase)
        {
            lock (locker)
            {
                return Delete<Cases>(theCase.Id);

            }
        }

        /// <summary>
        /// Deletes by the row's Id and returns the number of rows removed.
        /// </summary>
        public int DeleteObservationImageData(ObservationImageData imageData)
        {
            lock (locker)
            {
                return Delete<ObservationImageData>(imageData.Id);
            }

        }

        /// <summary>
        /// Same as DeleteObservationImageData but takes the key directly.
        /// </summary>
        public int DeleteObservationImageDataById(int imageDataId)
        {
            lock (locker)
            {
                return Delete<ObservationImageData>(imageDataId);
            }

        }

        /// <summary>
        /// Deletes the log's images first, each under its own lock, adding their counts to the
        /// caller's imageDeleted. It then returns the number of log rows removed, normally 1.
        /// </summary>
        public int DeleteObservationLog(ObservationLog observation, ref int imageDeleted)
        {
            var thisObservatonImages = GetObservationImageData(observation.Id, observation.ObservationLogUUID);
            foreach (var img in thisObservatonImages)
            {
                imageDeleted += DeleteObservationImageData(img);
            }


            lock (locker)
            {
                return Delete<ObservationLog>(observation.Id);
            }
        }

        /// <summary>
        /// Order: observation logs and their images, found by CaseReference; then referrals,
        /// counselling and investigations taken from the case object's own lists; then the case
        /// row. Those lists must be filled, as GetCase and GetCases do, or the foreach loops throw.
        /// Counts are accumulated but the result is true on every path that completes, and failures
        /// surface as exceptions.
        /// </summary>
        public bool DeleteCaseAndAllSubData(Cases theCase)
        {
            var imageDeleted = 0;
            var observationDeleted = 0;
            var deletedTheCase = 0;

            var theObservations = GetObservationLogs(theCase.CaseReference);
            foreach (var obs in theObservations)
            {
                observationDeleted += DeleteObservationLog(obs, ref imageDeleted);
            }


            // Only rows in the lists loaded earlier are removed; rows added for this case after
            // loading remain.
            foreach (var thisReferral in theCase.Referrals)
            {
                DeleteReferral(thisReferral);
            }

            foreach (var thisCounselling in theCase.CounsellingGivenBy)
            {
                DeleteCounsellingGiven(thisCounselling);
            }

            foreach (var thisInvestigationsPrenatal in theCase.InvestigationsPrenatals)
            {
                DeleteInvestigationsPrenatal(thisInvestigationsPrenatal);
            }
            foreach (var thisInvestigationsPostnatal in theCase.InvestigationsPostnatals)
            {
                DeleteInvestigationsPostnatal(thisInvestigationsPostnatal);
            }

            deletedTheCase += DeleteCase(theCase);
            return true;
        }

        /// <summary>
        /// Returns every referral whose CaseGUID equals the argument.
        /// </summary>
        public List<Referral> Getreferrals(Guid caseuuid)
        {
            lock (locker)
            {
                return Table<Referral>().Where(i => i.CaseGUID == caseuuid).ToList();
            }
        }

        /// <summary>
        /// Always inserts, so passing an already saved referral adds a second row. Returns item.Id
        /// as it stands after Insert.
        /// </summary>
        public int SaveRefferal(Referral item)
        {
            lock (locker)
            {
                Insert(item);
                return item.Id;
            }
        }

        public int DeleteReferral(Referral referral)
        {
            lock (locker)
            {
                return Delete<Referral>(referral.Id);

            }
        }

        /// <summary>
        /// Re-queries the case's referrals and deletes them one at a time. Example: three stored
        /// referrals yield 3.
        /// </summary>
        public int DeleteAllReferrals(Guid caseGUID)
        {
            var allForCase = Getreferrals(caseGUID);
            var deleteCount = 0;
            foreach (var thisOne in allForCase)
            {
                deleteCount += DeleteReferral(thisOne);
            }
            return deleteCount;
        }

        /// <summary>
        /// Returns every counselling row whose CaseGUID equals the argument.
        /// </summary>
        public List<CounsellingGiven> GetCounsellingGiven(Guid caseuuid)
        {
            lock (locker)
            {
                return Table<CounsellingGiven>().Where(i => i.CaseGUID == caseuuid).ToList();
            }
        }

        /// <summary>
        /// Always inserts, never updates, and returns item.Id after Insert.
        /// </summary>
        public int SaveCounsellingGiven(CounsellingGiven item)
        {
            lock (locker)
            {
                Insert(item);
                return item.Id;
            }
        }

        public int DeleteCounsellingGiven(CounsellingGiven counselling)
        {
            lock (locker)
            {
                return Delete<CounsellingGiven>(counselling.Id);

            }
        }

        /// <summary>
        /// Re-queries and deletes each row, returning the sum of per-row delete counts.
        /// </summary>
        public int DeleteAllCounsellingGiven(Guid caseGUID)
        {
            var allForCase = GetCounsellingGiven(caseGUID);
            var deleteCount = 0;
            foreach (var thisOne in allForCase)
            {
                deleteCount += DeleteCounsellingGiven(thisOne);
            }
            return deleteCount;
        }

        /// <summary>
        /// Returns every prenatal investigation row for this CaseGUID.
        /// </summary>
        public List<InvestigationsPrenatal> GetInvestigationsPrenatal(Guid caseuuid)
        {
            lock (locker)
            {
                return Table<InvestigationsPrenatal>().Where(i => i.CaseGUID == caseuuid).ToList();
            }
        }

        /// <summary>
        /// Always inserts, never updates, and returns item.Id after Insert.
        /// </summary>
        public int SaveInvestigationsPrenatal(InvestigationsPrenatal item)
        {
            lock (locker)
            {
                Insert(item);
                return item.Id;
            }
        }

        public int DeleteInvestigationsPrenatal(InvestigationsPrenatal investigationsPrenatal)
        {
            lock (locker)
            {
                return Delete<InvestigationsPrenatal>(investigationsPrenatal.Id);

            }
        }

        /// <summary>
        /// Re-queries and deletes each prenatal row, returning the total removed.
        /// </summary>
        public int DeleteAllInvestigationsPrenatal(Guid caseGUID)
        {
            var allForCase = GetInvestigationsPrenatal(caseGUID);
            var deleteCount = 0;
            foreach (var thisOne in allForCase)
            {
                deleteCount += DeleteInvestigationsPrenatal(thisOne);
            }
            return deleteCount;
        }

        /// <summary>
        /// Returns every postnatal investigation row for this CaseGUID.
        /// </summary>
        public List<InvestigationsPostnatal> GetInvestigationsPostnatal(Guid caseuuid)
        {
            lock (locker)
            {
                return Table<InvestigationsPostnatal>().Where(i => i.CaseGUID == caseuuid).ToList();
            }
        }

        /// <summary>
        /// Always inserts, never updates, and returns item.Id after Insert.
        /// </summary>
        public int SaveInvestigationsPostnatal(InvestigationsPostnatal item)
        {
            lock (locker)
            {
                Insert(item);
                return item.Id;
            }
        }

        public int DeleteInvestigationsPostnatal(InvestigationsPostnatal investigationsPostnatal)
        {
            lock (locker)
            {
                return Delete<InvestigationsPostnatal>(investigationsPostnatal.Id);

            }
        }

        /// <summary>
        /// Re-queries and deletes each postnatal row, returning the total removed.
        /// </summary>
        public int DeleteAllInvestigationsPostnatal(Guid caseGUID)
        {
            var allForCase = GetInvestigationsPostnatal(caseGUID);
            var deleteCount = 0;
            foreach (var thisOne in allForCase)
            {
                deleteCount += DeleteInvestigationsPostnatal(thisOne);
            }
            return deleteCount;
        }

        /// <summary>
        /// Case-insensitive lookup. A matching row whose Code is null or empty counts as not valid.
        /// </summary>
        public bool IsValidCode(string code)
        {
            lock (locker)
            {
                var thisValidCode = Table<ValidCodes>().FirstOrDefault(x => x.Code.ToUpper() == code.ToUpper());
                if (thisValidCode != null && !string.IsNullOrEmpty(thisValidCode.Code))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same test as IsValidCode but returns the matching row, or null.
        /// </summary>
        public ValidCodes ValidCode(string code)
        {
            lock (locker)
            {
                var thisValidCode = Table<ValidCodes>().FirstOrDefault(x => x.Code.ToUpper() == code.ToUpper());
                if (thisValidCode != null && !string.IsNullOrEmpty(thisValidCode.Code))
                {
                    return thisValidCode;
                }
            }
            return null;
        }

        /// <summary>
        /// True only when the code is valid and is not the one code excluded here; the comparison
        /// is case-insensitive.
        /// </summary>
        public bool DoesInstitutionCodeAllowRecording(string code)
        {
            var doesIt = false;

            lock (locker)
            {
                var thisValidCode = Table<ValidCodes>().FirstOrDefault(x => x.Code.ToUpper() == code.ToUpper());
                if (thisValidCode != null && !string.IsNullOrEmpty(thisValidCode.Code) && thisValidCode.Code.ToUpper() != "XJNL")
                {
                    doesIt = true;
                }
            }

            return doesIt;
        }

        /// <summary>
        /// Adds the row's AllowPhotos flag to the same three tests as
        /// DoesInstitutionCodeAllowRecording.
        /// </summary>
        public bool DoesInstitutionCodeAllowPhotos(string code)
        {
            var doesIt = false;

            lock (locker)
            {
                var thisValidCode = Table<ValidCodes>().FirstOrDefault(x => x.Code.ToUpper() == code.ToUpper());
                if (thisValidCode != null && !string.IsNullOrEmpty(thisValidCode.Code) && thisValidCode.Code.ToUpper() != "XJNL" && thisValidCode.AllowPhotos)
                {
                    doesIt = true;
                }
            }

            return doesIt;
        }

        /// <summary>
        /// Reads only the Sandbox flag of a valid code; the code excluded in the two checks above
        /// is not excluded here.
        /// </summary>
        public bool IsInstitutionCodeSandbox(string code)
        {
            var doesIt = false;

            lock (locker)
            {
                var thisValidCode = Table<ValidCodes>().FirstOrDefault(x => x.Code.ToUpper() == code.ToUpper());
                if (thisValidCode != null && !string.IsNullOrEmpty(thisValidCode.Code) && thisValidCode.Sandbox)
                {
                    doesIt = true;
                }
            }

            return doesIt;
        }

        /// <summary>
        /// The lookup matches contributorName exactly, with case, while the exclusion compares
        /// case-insensitively. Example: stored "abc": ("abc", "ABC") gives false, ("abc", "xyz")
        /// gives true, and ("ABC", "xyz") gives false because the lookup finds nothing.
        /// </summary>
        public bool DoesContributorNameAlreadyExist(string contributorName, string andNotThisName)
        {
            var doesIt = false;

            lock (locker)
            {
                var theContributor = Table<Contributor>().FirstOrDefault(x => x.ContributorName == contributorName);
                if (theContributor != null && !string.IsNullOrEmpty(theContributor.ContributorName) && theContributor.ContributorName.ToUpper() != andNotThisName.ToUpper())
                {
                    doesIt = true;
                }
            }

            return doesIt;
        }

        
        /// <summary>
        /// The query matches case-insensitively without trimming, then the found value is compared
        /// again after trimming. So stored "AB" matches "ab", while stored " AB" does not match
        /// "ab" because the query already fails.
        /// </summary>
        public bool DoesCaseReferenceExist(string caseReference)
        {
            var doesIt = false;

            lock (locker)
            {
                var thisCase = Table<Cases>().FirstOrDefault(x => x.CaseReference.ToUpper() == caseReference.ToUpper());
                if (thisCase != null && !string.IsNullOrEmpty(thisCase.CaseReference) && thisCase.CaseReference.Trim().ToUpper() == caseReference.Trim().ToUpper())
                {
                    doesIt = true;
                }
            }

            return doesIt;
        }

        /// <summary>
        /// Case-insensitive on CaseReference. Children are attached only when CaseGUID is
        /// non-empty; otherwise the case comes back with its child lists as the mapping left them.
        /// </summary>
        public Cases GetCase(string caseReference)
        {
            Cases result = null;

            lock (locker)
            {

                result = Table<Cases>().FirstOrDefault(x => x.CaseReference.ToUpper() == caseReference.ToUpper());

                if (result != null && result.CaseGUID != Guid.Empty)
                {
                    result.ObservationLogs = GetObservationLogs(result.CaseReference);

                    result.Referrals = Getreferrals(result.CaseGUID);
                    result.CounsellingGivenBy = GetCounsellingGiven(result.CaseGUID);
                    result.InvestigationsPrenatals = GetInvestigationsPrenatal(result.CaseGUID);
                    result.InvestigationsPostnatals = GetInvestigationsPostnatal(result.CaseGUID);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns all contributors as a list.
        /// </summary>
        public List<Contributor> GetContributors()
        {
            lock (locker)
            {
                return (from i in Table<Contributor>() select i).ToList();
            }
        }

        /// <summary>
        /// Exact match on the PIN string; returns the first match or null.
        /// </summary>
        public Contributor GetContributorByPin(string pin)
        {
            lock (locker)
            {
                return Table<Contributor>().FirstOrDefault(x => x.ContributorPin == pin);
            }
        }

        /// <summary>
        /// Returns the contributor with this local UUID, or null.
        /// </summary>
        public Contributor GetContributorByUUID(string localContributorUUID)
        {
            lock (locker)
            {
                return Table<Contributor>().FirstOrDefault(x => x.LocalContributorUUID == localContributorUUID);
            }
        }

        /// <summary>
        /// A nonzero Id is updated. Otherwise the row is inserted and re-read by
        /// LocalContributorUUID, so the caller must set a UUID no other contributor uses, or
        /// another row may be returned.
        /// </summary>
        public Contributor SaveContributor(Contributor thisContributor)
        {
            lock (locker)
            {
                if (thisContributor.Id != 0)
                {
                    Update(thisContributor);
                    return thisContributor;
                }
                else
                {
                    Insert(thisContributor);

                    //this should just work, because new
                    var theContributor = Table<Contributor>().FirstOrDefault(x => x.LocalContributorUUID == thisContributor.LocalContributorUUID);
                    return theContributor;
                }
            }
        }

        /// <summary>
        /// Deletes by primary key and returns the number of rows removed.
        /// </summary>
        public int DeleteContributor(Contributor contributor)
        {
            lock (locker)
            {
                return Delete<Contributor>(contributor.Id);

            }
        }

        /// <summary>
        /// Returns the InstitutionGUID of the first contributor with this institution code and a
        /// non-empty GUID, or Guid.Empty when there is none.
        /// </summary>
        public Guid InstitutionGUIDForCodeFromOtherContributors(string institutionCode)
        {
            lock (locker)
            {
                var guidForCode = Guid.Empty;

                var thisContributor = Table<Contributor>().FirstOrDefault(x => x.InstitutionCode == institutionCode && x.InstitutionGUID != Guid.Empty);
                if (thisContributor != null)
                {
                    guidForCode = thisContributor.InstitutionGUID;
                }

                return guidForCode;
            }
        }

        /// <summary>
        /// Looks up by InstitutionCode and, when found, attaches the centres whose InstitutionUUID
        /// matches; returns null otherwise.
        /// </summary>
        public InstitutionInfo InstitutionInfoWithCentres(string institutionCode)
        {
            lock (locker)
            {
                var theInstitution = Table<InstitutionInfo>().FirstOrDefault(x => x.InstitutionCode == institutionCode);
                if (theInstitution != null)
                {
                    theInstitution.Centres = Centres(theInstitution.InstitutionUUID);
                }
                return theInstitution;
            }
        }

        /// <summary>
        /// Returns false without saving when InstitutionUUID is empty. Whether a row exists is
        /// decided by InstitutionCode, while Update itself targets the mapped primary key. The
        /// result is true when the write affected at least one row.
        /// </summary>
        public bool SaveInstitutionInfo(InstitutionInfo institutionInfo)
        {
            if (institutionInfo.InstitutionUUID == Guid.Empty)
            {
                return false;
            }

            lock (locker)
            {
                // Also loads the centres, an extra query used here only as an existence check.
                var theInstitutionInfo = InstitutionInfoWithCentres(institutionInfo.InstitutionCode);
                if (theInstitutionInfo != null)
                {
                    var savedin = Update(institutionInfo);
                    return savedin > 0;
                }
                else
                {
                    var sqlresult = Insert(institutionInfo);
                    var doneTest = Table<InstitutionInfo>().FirstOrDefault(x => x.InstitutionUUID == institutionInfo.InstitutionUUID);
                    return sqlresult > 0;
                }
            }
        }

        /// <summary>
        /// Centres with an empty CentreUUID are never returned, even when asked for Guid.Empty.
        /// </summary>
        public Centre Centre(Guid centreGUID)
        {
            lock (locker)
            {
                var result = Guid.Empty;
                return Table<Centre>().FirstOrDefault(x => x.CentreUUID == centreGUID && x.CentreUUID != Guid.Empty);
            }
        }

        /// <summary>
        /// Returns every centre belonging to this institution UUID.
        /// </summary>
        public List<Centre> Centres(Guid institutionGUID)
        {
            lock (locker)
            {
                return Table<Centre>().Where(i => i.InstitutionUUID == institutionGUID).ToList();
            }
        }

        /// <summary>
        /// Returns false when CentreUUID is empty. Otherwise it updates if a centre with that UUID
        /// exists and inserts if not, returning whether any row was affected.
        /// </summary>
        public bool SaveCentre(Centre centre)
        {
            if (centre.CentreUUID == Guid.Empty)
            {
                return false;
            }

            lock (locker)
            {
                var thisCentre = Centre(centre.CentreUUID);
                if (thisCentre != null)
                {
                    var savedin = Update(centre);
                    return savedin > 0;
                }
                else
                {
                    var sqlresult = Insert(centre);
                    var doneTest = Table<Centre>().FirstOrDefault(x => x.CentreUUID == centre.CentreUUID);
                    return sqlresult > 0;
                }
            }
        }

        public string GetTranslation(string englishPhase, int languageId)
        {
            lock (locker)
            {
                return englishPhase;
            }
        }

        /// <summary>
        /// For four BodyPart values the query matches two fixed anatomy ids; any other parentid is
        /// used for both parameters, so the OR reduces to one condition. Example: parentid 7, if
        /// not one of the four, queries anatomyId = 7 twice. The inner join drops images whose code
        /// has no code row, and results are ordered by the code's SO column.
        /// </summary>
        public List<ICDImage> GetICDImages(int parentid, ImageState state)
        {
            lock (locker)
            {
                List<ICDImage> theImages = null;
                using (var conn = new SQLiteConnection(DataBaseFilePath, storeDateTimeAsTicks: true))
                {
                    string andImage = "";
                    var parentidInner = parentid;
                    var parentidOuter = parentid;

                    if (parentid == (int)BodyPart.UpperLimb)  // 13 to 04
                        {
                            parentidInner = 4;
                            parentidOuter = 5;
                    }
                    else if (parentid == (int)BodyPart.LowerLimb)  // 14 to 11
                        {
                            parentidInner = 11;
                            parentidOuter = 9;
                    }
                    else if (parentid == (int)BodyPart.EarAndEye) // 12 to 12
                    {
                        parentidInner = 12;
                        parentidOuter = 29;
                    }
                    else if (parentid == (int)BodyPart.NoseAndMouth) // 8 to 8
                    {
                        parentidInner = 8;
                        parentidOuter = 29;
                    }

                    // ImageState filter; All and any unlisted value add no condition.
                    switch (state)
                    {
                        case ImageState.All:
                            break;
                        case ImageState.Main:
                            andImage = " AND ICDImage.MainImage = 1 ";
                            break;
                        case ImageState.NotMain:
                            andImage = " AND ICDImage.MainImage = 0 ";
                            break;
                        default:
                            break;
                    }

                    // SQLite identifiers are case-insensitive, so the differing spellings of the
                    // table and column names all refer to the same objects.
                    theImages = (conn.Query<ICDImage>("SELECT ICDIMage.* FROM ICDIMage INNER JOIN ICDcodes ON IcdIMage.IDCOde = ICDCodes.IDcode WHERE (IcdIMage.anatomyId = ? OR IcdIMage.anatomyId = ?) " + andImage + " ORDER BY ICDCodes.SO", parentidInner, parentidOuter)).ToList();
                }
                return theImages;
            }
        }

        /// <summary>
        /// Images of one code, ordered by sortOrder and then by image id so rows with equal
        /// sortOrder keep a stable order.
        /// </summary>
        public List<ICDImage> GetICDImages(string idCode, ImageState state)
        {
            lock (locker)
            {
                List<ICDImage> theImages = null;
                using (var conn = new SQLiteConnection(DataBaseFilePath, storeDateTimeAsTicks: true))
                {
                    string andImage = "";
                    
                    switch (state)
                    {
                        case ImageState.All:
                            break;
                        case ImageState.Main:
                            andImage = " AND ICDImage.MainImage = 1 ";
                            break;
                        case ImageState.NotMain:
                            andImage = " AND ICDImage.MainImage = 0 ";
                            break;
                        default:
                            break;
                    }

                    theImages = (conn.Query<ICDImage>("SELECT * FROM ICDIMage   WHERE ICDIMage.IDCode = ?  " + andImage + " ORDER BY sortOrder, icdImageId ", idCode)).ToList();
                }
                return theImages;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on IDCode; returns the first main image or null.
        /// </summary>
        public ICDImage GetICDImageMain(string idCode)
        {
            lock (locker)
            {
                return Table<ICDImage>().FirstOrDefault(x => x.IDCode == idCode && x.MainImage == true);
            }
        }

        /// <summary>
        /// Unlike GetICDCode, this matches IDCode exactly, with case, and applies no translation.
        /// </summary>
        public ICDCodes GetICDCodes(string idCode)
        {
            lock (locker)
            {
                return Table<ICDCodes>().FirstOrDefault(x => x.IDCode == idCode);
            }
        }

        /// <summary>
        /// Returns the whole associated-code table.
        /// </summary>
        public IEnumerable<ICDAssociatedCode> GetICDAssociatedCodes()
        {
            lock (locker)
            {
                return (from i in Table<ICDAssociatedCode>() select i).ToList();
            }
        }

        /// <summary>
        /// Returns every description link row.
        /// </summary>
        public IEnumerable<ICDDescriptionLinkToCode> GetDescriptions()
        {
            lock (locker)
            {
                return (from i in Table<ICDDescriptionLinkToCode>() select i).ToList();
            }
        }

        /// <summary>
        /// Builds a sorted list of English country names from the regions of all specific cultures,
        /// with duplicates skipped. A blank entry is added and sorts first. The two names added by
        /// hand are not checked against the list, so either would appear twice if the region data
        /// already contained it.
        /// </summary>
        public List<string> Countries()
        {
            var countries = new List<string>();
            countries.Add(""); // blank row at start
            foreach (var ci in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                // A specific culture's name always carries a region, so RegionInfo can be built
                // from it.
                var ri = new RegionInfo(ci.Name);
                if (!countries.Contains(ri.EnglishName))
                    countries.Add(ri.EnglishName);
            }
            //should be in there anyway but for as it's not coming through from the query
            countries.Add("Burkino Faso");
            countries.Add("Uganda");

            // The default string comparer orders "" before any non-empty name, keeping the blank
            // row at index 0.
            countries = countries.OrderBy(q => q).ToList();
            return countries;
        }


        /// <summary>
        /// Returns a fixed set of facility names built in two groups. They are merged behind a
        /// blank entry and sorted alphabetically, so the grouping is not visible in the result.
        /// </summary>
        public List<string> UbomiFacilities()
        {
            var ubomi_Health_PHCFacilities = new List<string>();
            ubomi_Health_PHCFacilities.Add("Chiawelo ANC");
            ubomi_Health_PHCFacilities.Add("Crosby ANC");
            ubomi_Health_PHCFacilities.Add("Discoverers CHC");
            ubomi_Health_PHCFacilities.Add("Esselen Street ANC");
            ubomi_Health_PHCFacilities.Add("Gugulethu MOU");
            ubomi_Health_PHCFacilities.Add("Hillbrow CHC");
            ubomi_Health_PHCFacilities.Add("Jeppes ANC");
            ubomi_Health_PHCFacilities.Add("KwaMakhutha ANC");
            ubomi_Health_PHCFacilities.Add("Lilian Ngoyi ANC");
            ubomi_Health_PHCFacilities.Add("Rahima Moosa ANC");
            ubomi_Health_PHCFacilities.Add("Sophiatown ANC");
            ubomi_Health_PHCFacilities.Add("Umlazi D ANC");
            ubomi_Health_PHCFacilities.Add("Umlazi U21 ANC");
            ubomi_Health_PHCFacilities.Add("Yeoville ANC");

            var ubomi_Hospital_Facilities = new List<string>();
            ubomi_Hospital_Facilities.Add("Albert Luthuli Hospital");
            ubomi_Hospital_Facilities.Add("Bheki Mhlangeni Hospital");
            ubomi_Hospital_Facilities.Add("Charlotte Maxeke Hospital");
            ubomi_Hospital_Facilities.Add("Chiawelo MOU");
            ubomi_Hospital_Facilities.Add("Chris Hani Baragwanath Hospital");
            ubomi_Hospital_Facilities.Add("Discoverers MOU");
            ubomi_Hospital_Facilities.Add("Edenvale Hospital");
            ubomi_Hospital_Facilities.Add("Groote Schuur Hospital");
            ubomi_Hospital_Facilities.Add("KwaMakhutha MOU");
            ubomi_Hospital_Facilities.Add("Lilian Ngoyi MOU");
            ubomi_Hospital_Facilities.Add("Mowbray Maternity Hospital");
            ubomi_Hospital_Facilities.Add("Prince Mshiyeni Memorial Hospital");
            ubomi_Hospital_Facilities.Add("Rahima Moosa Hospital");
            ubomi_Hospital_Facilities.Add("Shandukani MOU");
            ubomi_Hospital_Facilities.Add("South Rand Hospital");
            ubomi_Hospital_Facilities.Add("Umlazi D MOU");
            ubomi_Hospital_Facilities.Add("Umlazi U21 MOU");

            // Seeded with "" so that, after sorting, the first entry is blank.
            List<string> facilities = new List<string>() { "" };
            facilities.AddRange(ubomi_Health_PHCFacilities);
            facilities.AddRange(ubomi_Hospital_Facilities);
            facilities = facilities.OrderBy(q => q).ToList();
            return facilities;
        }

        /// <summary>
        /// Case-insensitive match of IDCODE against idCode.
        /// </summary>
        public List<DocumentCheckListSimple> GetDocumentCheckListSimple(string idCode)
        {
            lock (locker)
            {

                return Table<DocumentCheckListSimple>().Where(i => i.IDCODE.ToUpper() == idCode.ToUpper()).ToList();
            }
        }

        /// <summary>
        /// Values start at 1, so default(ImageState) is 0; the GetICDImages switches treat 0 like
        /// All and add no filter.
        /// </summary>
        public enum ImageState
        {
            All = 1,
            Main = 2,
            NotMain = 3
        }

        /// <summary>
        /// As with ImageState, 0 falls to the switch's default branch and returns all linked codes.
        /// </summary>
        public enum AssociatedState
        {
            All = 1,
            MainDescriber = 2,
            JustIcdCode = 3
        }

    }
}
