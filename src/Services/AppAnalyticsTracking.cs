/*
 * Sends app-usage counts for locally stored contributors to a remote web API and records locally
 * when each contributor was last reported. AppUsageTrackingMultipleUpdate runs on a background
 * task. It reads the app version and the contributors from SharedDB and picks the ones that are
 * due. It then passes them to AppUsageTrackingMultipleCaller, which posts them as one JSON batch,
 * and afterwards stamps and saves each contributor the server echoes back. Both request paths
 * share the base URL and app UUID given to the constructor and check connectivity before any
 * network use. When connectivity reporting is unsupported, they treat the device as online.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;


namespace LanleLio
{
    /// <summary>
    /// String labels grouped for callers; nothing in this class reads them.
    /// </summary>
    public class AnalyticsConstants
    {
        public const string BASIC = "Basic Login";
        public const string SURVEILLANCE = "Surveillance";
        public const string LOGIN = "Login";
        public const string REGISTERED = "Registered";
    }
    public class AppAnalyticsTracking
    {
        /// <summary>
        /// Used both as the HttpClient BaseAddress and as input to SharedGlobalClass.PREApiString,
        /// which can add a path prefix for one institution unless the URL contains certain host
        /// text.
        /// </summary>
        private string baseUrl = "";
        /// <summary>
        /// Becomes the third colon-separated part of the Base64 credential sent in the
        /// Authentication header.
        /// </summary>
        private string appUUID = "";


        public AppAnalyticsTracking(string baseUrl, string appUUID)
        {
            this.baseUrl = baseUrl;
            this.appUUID = appUUID;
        }


        /// <summary>
        /// Posts one contributor's usage record in the background; the caller gets no result, and
        /// the response body and AppCountLastUpdatedOnline are never touched.
        /// </summary>
        [Obsolete]
        public void AppUsageTrackingUpdate(string institutionCode, Contributor contributor, double appVersion)
        {
            Task.Run(() =>
            {
                //All replies will go here
                if (SharedGlobalClass.AndroidDoIHaveInternet())
                {
                    try
                    {

                        //Setup the Rest Client and URL before calling it
                        Uri webService = new Uri(baseUrl);

                        // The client and its Android native handler are disposed when the try
                        // block exits, after the response has been received.
                        using var httpClient = new HttpClient(new Xamarin.Android.Net.AndroidClientHandler())
                        {
                            BaseAddress = webService
                        };

                        //Fill in username and password
                        httpClient.DefaultRequestHeaders.Add("Authentication", "GBDDC " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(string.Format("{0}:{1}:{2}", contributor.UserAppTokenU, contributor.UserAppTokenP, appUUID))));

                        // With an empty prefix this is just the relative path, resolved against
                        // BaseAddress.
                        var url = SharedGlobalClass.PREApiString(institutionCode, baseUrl) + "/api/AppUsageTrackingUpdate/";

                        //Application Tracking
                        var trackingRequest = new AppUsageTrackingRequest
                        {
                            ContributorPin = contributor.ContributorPin,
                            ContributorCountry = contributor.ContributorCountry,
                            AuthenticationCount = contributor.AuthenticationCount,
                            AppVersion = appVersion

                        };

                        var jsonContent = JsonConvert.SerializeObject(trackingRequest);


                        var requestMessage = new HttpRequestMessage(HttpMethod.Post, url);
                        requestMessage.Content = new StringContent(jsonContent, Encoding.UTF8, "application/json");

                        // Blocks the pool thread started by Task.Run until the server answers.
                        HttpResponseMessage responseMessage = httpClient.SendAsync(requestMessage).Result;

                        if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            //E.g Incorrect login 
                        }
                    }


                            catch (Exception e)
                            {
                            // Any failure in URI parsing, sending or serialization ends here, so
                            // it never surfaces beyond this background task.
                            var app = "App Exception: " + e.Message;
                        }





                    }
                return;

            }).ConfigureAwait(false);
        }




        /// <summary>
        /// Fire-and-forget: the Task is not returned, so callers cannot await completion or observe
        /// errors.
        /// </summary>
        public void AppUsageTrackingMultipleUpdate(SharedDB database, Contributor selectedContributorDetails, bool overrideLasUpdateRule)
        {
            Task.Run(() =>
            {

                double appVersion = 0.0;

                // Parsing with en-US means "2.5" yields 2.5 even on devices whose culture uses a
                // comma as the decimal separator; an unparsable value leaves appVersion at 0.
                double.TryParse(database.GetAppInfo().AppVersion, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"), out appVersion);

                //Get new contributors
                List<Contributor> allContributors = database.GetContributors();


                // Only contributors that pass the due check below are copied here, carrying both
                // online and local UUIDs so the server can match them.
                List<AppUsageTracking> onlyAddtheNewContributors = new List<AppUsageTracking>();

                // A contributor is due when the override flag is set or its
                // AppCountLastUpdatedOnline is more than 30 days before now; for example, 45 days
                // ago is sent and 10 days ago is skipped.
                foreach (var contributor in allContributors)
                {

                    //if the last called date was less than 30 days ago then proceed
                    if (overrideLasUpdateRule || contributor.AppCountLastUpdatedOnline < DateTime.Now.AddDays(-30))
                    {
                        onlyAddtheNewContributors.Add(
                               new AppUsageTracking()
                               {
                                   AppVersion = appVersion,
                                   OnlineContributorUUID = contributor.OnlineContributorUUID,
                                   LocalContributorUUID = contributor.LocalContributorUUID,
                                   ContributorCountry = contributor.ContributorCountry,
                                   ContributorPin = contributor.ContributorPin,
                                   AuthenticationCount = contributor.AuthenticationCount

                               });
                    }
                }

                // With no due contributors, no network call is made.
                if (onlyAddtheNewContributors.Count > 0)
                {
                    // Runs synchronously on this background thread and yields null when offline,
                    // on a non-OK status or on any exception, in which case no dates are updated.
                    AppUsageTrackingMultipleResponse returnedResponse = AppUsageTrackingMultipleCaller(onlyAddtheNewContributors, selectedContributorDetails);

                    //We have reached te batch limit
                    if (returnedResponse != null && returnedResponse.AppUsageTrackingResults != null)
                    {
                        // Only contributors echoed in the response get a new date, so any the
                        // server leaves out stay due and are resent on the next run.
                        foreach (var item in returnedResponse.AppUsageTrackingResults)
                        {
                            foreach (var updateCon in allContributors)
                            {
                                //If it is match then we can
                                if (item.OnlineContributorUUID == updateCon.OnlineContributorUUID)
                                {
                                    // Uses local time, matching the DateTime.Now comparison in the
                                    // due check above.
                                    updateCon.AppCountLastUpdatedOnline = DateTime.Now;

                                    database.SaveContributor(updateCon);

                                    // Stops at the first contributor with that online UUID; any
                                    // later duplicates keep their old date.
                                    break;
                                }
                            }


                        }
                    }



                }


                return;

            });
        }




        /// <summary>
        /// Performs the actual batch POST, using the selected contributor's tokens and institution
        /// code for every entry in the list.
        /// </summary>
        private AppUsageTrackingMultipleResponse AppUsageTrackingMultipleCaller(List<AppUsageTracking> appUsageTracking, Contributor contributor)
        {

            AppUsageTrackingMultipleResponse appUsageTrackingMultipleResponse = null;

            if (SharedGlobalClass.AndroidDoIHaveInternet())
            {
                try
                {

                    //Setup the Rest Client and URL before calling it
                    Uri webService = new Uri(baseUrl);

                    // The Authentication header carries UserAppTokenU, UserAppTokenP and appUUID
                    // joined by colons, ASCII-encoded and Base64-encoded after a fixed scheme
                    // word.
                    using var httpClient = new HttpClient(new Xamarin.Android.Net.AndroidClientHandler())
                    {
                        BaseAddress = webService
                    };

                    //Fill in username and password
                    httpClient.DefaultRequestHeaders.Add("Authentication", "GBDDC " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(string.Format("{0}:{1}:{2}", contributor.UserAppTokenU, contributor.UserAppTokenP, appUUID))));

                    var url = SharedGlobalClass.PREApiString(contributor.InstitutionCode, baseUrl) + "/api/AppUsageTrackingMultipleUpdate/";



                    // The whole list is serialized as a single JSON array in one request body.
                    var jsonContent = JsonConvert.SerializeObject(appUsageTracking);


                    var requestMessage = new HttpRequestMessage(HttpMethod.Post, url);
                    requestMessage.Content = new StringContent(jsonContent, Encoding.UTF8, "application/json");

                    HttpResponseMessage responseMessage = httpClient.SendAsync(requestMessage).Result;

                    if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //E.g Incorrect login 
                    }
                    else
                    {


                        // Only a 200 OK is read; every other status leaves the result null.
                        if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            var result = responseMessage.Content.ReadAsStringAsync().Result;


                            // A malformed body throws here and is caught below, so the method
                            // still returns null.
                            appUsageTrackingMultipleResponse = JsonConvert.DeserializeObject<AppUsageTrackingMultipleResponse>(result);

                        }

                    }

                }
                catch (Exception e)
                {
                    var app = "App Exception: " + e.Message;

                }





            }

            // Null here means no usable reply for whatever reason, so callers must null-check
            // before using the results.
            return appUsageTrackingMultipleResponse;




        }




    }
}
