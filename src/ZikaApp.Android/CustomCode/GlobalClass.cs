/*
 * Holds app-wide static state that screens share: the case and observation log being edited, the
 * signed-in contributor, and reload flags that one screen sets for another to read. It also
 * supplies fixed colours, institution-code checks, the API domain and language ids taken from the
 * UI culture. Lifecycle callbacks must report to ResumedOrPaused, which discards the contributor
 * when the app comes back after more than ten minutes away. Clone makes deep copies through a JSON
 * round trip.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Timers;
using System.Linq;
using Newtonsoft.Json;

namespace LanleLio.Droid
{
    public class GlobalClass
    {
        /// <summary>
        /// Starts as an empty Cases rather than null; MainMenuFragment replaces it with a fresh
        /// instance whenever its view is built or a new recording starts.
        /// </summary>
        private static Cases currentCase = new Cases();
        private static ObservationLog editingObservationLog = new ObservationLog();
        private static bool finishedLaunching = false;
        private static bool promptDownloadVideo = false;
        public GlobalClass()
        {

        }

        public static Cases CurrentCase
        {
            get
            {
                return currentCase;
            }
            set
            {
                currentCase = value;
            }
        }

        public static ObservationLog EditingObservationLog
        {
            get
            {
                return editingObservationLog;
            }
            set
            {
                editingObservationLog = value;
            }
        }

        public static bool FinishedLaunching
        {
            get
            {
                return finishedLaunching;
            }
            set
            {
                finishedLaunching = value;
            }
        }

        public static bool PromptDownloadVideo
        {
            get
            {
                return promptDownloadVideo;
            }
            set
            {
                promptDownloadVideo = value;
            }
        }

        public static Color ZikaRed
        {
            get { return Color.Rgb(176, 43, 24); }
        }

        public static string ZikaRedHex
        {
            get { return "B02B18"; }
        }

        public static Color ZikaOrange
        {
            get { return Color.Rgb(240, 77, 34); }
        }

        public static string ZikaOrangeHex
        {
            get { return "F04D22"; }
        }

        public static Color ZikaBlue
        {
            get { return Color.Rgb(0, 151, 184); }
        }

        public static string ZikaBlueHex
        {
            get { return "0097B8"; }
        }

        public static string AppUUID
        {
            get
            {
                return "00000000-0000-0000-0000-000000000000";
            }
        }
        public static string BasicAppInsitutionCode
        {
            get { return "XJNL"; }
        }



        public static int CurrentTermsId
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Both are fixed to false; MainMenuFragment ORs BuildUbomi with the institution check, so
        /// only the institution code can switch on the alternate tagline and logo.
        /// </summary>
        public static bool BuildUbomi => false;
        public static bool BuildFennovo => false;



        /// <summary>
        /// The institution code is not used; the domain comes from the GBDDC_API_URL environment
        /// variable when it is set, otherwise from the built-in default.
        /// </summary>
        public static string BaseWebApiURLDomain(string institutionCode)
        {
            return System.Environment.GetEnvironmentVariable("GBDDC_API_URL") ?? "https://dataapi.clinicsite.example";
        }

        /// <summary>
        /// Gives "/ubomi" only for institution 2AMB4T5, compared in upper case, and only when the
        /// domain contains neither "clinicsite" nor the listed IP; every other case gives "". With
        /// the default domain the result is "" because it contains "clinicsite". A null code throws
        /// from ToUpper.
        /// </summary>
        public static string PREApiString(string institutionCode)
        {
            var str = "";
            if (institutionCode.ToUpper() == "2AMB4T5" && !(BaseWebApiURLDomain(institutionCode).Contains("clinicsite") || BaseWebApiURLDomain(institutionCode).Contains("203.0.113.26")))
                str = "/ubomi";
            return str;
        }

        /// <summary>
        /// Compares case-insensitively by upper-casing, so "abcd4321" also matches; a null code
        /// throws.
        /// </summary>
        public static bool UsesExtraCaseFields(string instCode)
        {
            return instCode.ToUpper() == "3PMB4T7A" || instCode.ToUpper() == "ABCD4321";
        }

        private static Contributor currentContributor = new Contributor();

        /// <summary>
        /// Starts four hours in the past so that the first resume counts as a long absence and
        /// resets the contributor.
        /// </summary>
        private static DateTime lastTimePaused = DateTime.Now.AddHours(-4);

        public static Contributor CurrentContributor
        {
            get
            {
                return currentContributor;
            }
            set
            {
                currentContributor = value;
            }
        }

        /// <summary>
        /// Each call records the current time, whether the app is pausing or resuming. On a resume,
        /// a gap of more than 600 seconds since the last recorded call replaces the contributor
        /// with a new Contributor. Example: last call at 10:00, resume at 10:11, so 660 s &gt; 600
        /// and the contributor is reset. A resume at 10:05 keeps it and restarts the clock.
        /// </summary>
        public static void ResumedOrPaused(bool resumed, string from = "")
        {
            if (resumed)
            {
                if (lastTimePaused < DateTime.Now.AddSeconds(-600))
                {
                    currentContributor = new Contributor();
                }
            }
            Console.WriteLine("resumedOrPaused: " + resumed.ToString() + "   " + (from != "" ? from + "   " : "") + (new TimeSpan(DateTime.Now.Ticks).TotalSeconds - new TimeSpan(lastTimePaused.Ticks).TotalSeconds).ToString());
            lastTimePaused = DateTime.Now;
        }

        /// <summary>
        /// Valid only when a contributor exists and its LocalContributorGUID is not Guid.Empty.
        /// </summary>
        public static bool IsCurrentContributorValid
        {
            get
            {
                if (currentContributor == null)
                {
                    return false;
                }

                if (currentContributor.LocalContributorGUID != System.Guid.Empty)
                    return true;

                return false;
            }
        }

        private static bool reloadCasesList = false;

        public static bool ReloadCasesList
        {
            get
            {
                return reloadCasesList;
            }
            set
            {
                reloadCasesList = value;
            }
        }


        private static bool reloadCaseDetailsFromGlobal = false;

        public static bool ReloadCaseDetailsFromGlobal
        {
            get
            {
                return reloadCaseDetailsFromGlobal;
            }
            set
            {
                reloadCaseDetailsFromGlobal = value;
            }
        }


        private static Guid lastUsedLocalContributorGuid = Guid.Empty;

        public static Guid LastUsedLocalContributorGuid
        {
            get
            {
                return lastUsedLocalContributorGuid;
            }
            set
            {
                lastUsedLocalContributorGuid = value;
            }
        }

        private static int languageid = 1;

        /// <summary>
        /// Recomputed from the current UI culture on every read: es gives 2, pt gives 3, fr gives
        /// 4, and any other language gives 1. The backing field only keeps the last result.
        /// </summary>
        public static int LanguageId
        {
            get
            {
                string twoletterlang = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                languageid = 1;
                if (twoletterlang.ToLower() == "es")
                {
                    languageid = 2;
                }
                else if (twoletterlang.ToLower() == "pt")
                {
                    languageid = 3;
                }
                else if (twoletterlang.ToLower() == "fr")
                {
                    languageid = 4;
                }

                return languageid;
            }
        }

        /// <summary>
        /// This is only used for the Files names that appear in the video info table in the database
        /// </summary>

        private static string languageStringNameForFiles = "English";

        /// <summary>
        /// Uses the same culture mapping as LanguageId, but returns English language names and
        /// defaults to "English".
        /// </summary>
        public static string LanguageStringNameForFiles
        {
            get
            {
                string twoletterlang = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                if (twoletterlang.ToLower() == "es")
                {
                    languageStringNameForFiles = "Spanish";
                }
                else if (twoletterlang.ToLower() == "pt")
                {
                    languageStringNameForFiles = "Portuguese";
                }
                else if (twoletterlang.ToLower() == "fr")
                {
                    languageStringNameForFiles = "French";
                }
                else
                {
                    languageStringNameForFiles = "English";
                }

                return languageStringNameForFiles;
            }
        }


        private static bool reloadObservationList = false;

        public static bool ReloadObservationList
        {
            get
            {
                return reloadObservationList;
            }
            set
            {
                reloadObservationList = value;
            }
        }

        /// <summary>
        /// Deep-copies by serializing to JSON and reading it back, so the copy holds only what
        /// Json.NET writes with default settings. A null source returns default(T).
        /// </summary>
        public static T Clone<T>(T source)
        {
            // This checks the [Serializable] marker on the type even though the copy uses JSON,
            // and it runs before the null check, so a null source of an unmarked type still
            // throws.
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException("The type must be serializable.", "source");
            }

            // Don't serialize a null object, simply return the default for that object
            if (Object.ReferenceEquals(source, null))
            {
                return default(T);
            }

            var json = JsonConvert.SerializeObject(source);
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
