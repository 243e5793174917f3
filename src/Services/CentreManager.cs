using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;


namespace LanleLio
{
    /// <summary>
    /// Downloads an institution's centres and keeps the local copy in step with the server.
    /// </summary>
    public class CentreManager
    {

        /// <summary>
        /// Raised after a sync, with the institution's refreshed centre list, only when the
        /// institution uses centres.
        /// </summary>
        public GetOnlineCentresDelegate GetOnlineCentresDelegateCallback;

        private string baseUrl = "";
        private string appUUID = "";


        public CentreManager(string baseUrl, string appUUID)
        {
            this.baseUrl = baseUrl;
            this.appUUID = appUUID;
        }



        /// <summary>
        /// Unauthenticated GET, with the institution code as the last path segment. Returns null on
        /// no connection, any non-200 status, a network error or unparsable JSON.
        /// </summary>
        public async Task<CentresResponse> CheckCenters(string institutionCode)
        {

            CentresResponse centresResponse = null;

            if (SharedGlobalClass.AndroidDoIHaveInternet())
            {
                try
                {

                    Uri webService = new Uri(baseUrl);

                    using var httpClient = new HttpClient(new Xamarin.Android.Net.AndroidClientHandler())
                    {
                        BaseAddress = webService
                    };

                    var url = SharedGlobalClass.PREApiString(institutionCode, baseUrl) + "/api/Centres/GetCentres/" + institutionCode;

                    var requestMessage = new HttpRequestMessage(HttpMethod.Get, url);


                    HttpResponseMessage responseMessage = await httpClient.SendAsync(requestMessage);

                    if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //E.g Incorrect login 
                    }
                    else
                    {
                        if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            var result = await responseMessage.Content.ReadAsStringAsync();

                            // Unparsable JSON leaves the result null instead of reaching the outer
                            // catch.
                            try
                            {

                                centresResponse = JsonConvert.DeserializeObject<CentresResponse>(result);

                            }
                            catch
                            {

                            }

                        }
                    }
                }
                catch (Exception e)
                {
                    var app = "App Exception: " + e.Message;
                }
            }


            return centresResponse;
        }

        /// <summary>
        /// This method will make use of the institution code to retrieve data for an institution and all the associated centres
        /// </summary>
        /// <returns>The update centres.</returns>
        /// <param name="database">Database.</param>
        /// <param name="dbInstitution">Db institution.</param>
        /// <param name="instCodeToSearch">Inst code to search.</param>
        public async Task<CentresResponse> CheckUpdateCentres(SharedDB database, InstitutionInfo dbInstitution, string instCodeToSearch)
        {
            // Returns null and changes nothing locally unless the code is exactly 8 characters, a
            // connection exists, the code is known locally and the download succeeds.
            CentresResponse centresResponse = null;
            bool doIHaveInternet = false;

            //First of all we need to check if there is any internet
            doIHaveInternet = SharedGlobalClass.AndroidDoIHaveInternet();

            // A null code throws here on .Length, so callers must pass a string.
            if (instCodeToSearch != "" && instCodeToSearch.Length == 8)
            {
                //Check if there is internet
                if (doIHaveInternet)
                {
                    //We lok the local database to see if this institution is valid.
                    if (database.ValidCode(instCodeToSearch) != null)
                    {
                        //Here there is internet so we need to check the online api for the centresinformatio and then save them
                        centresResponse = await CheckCenters(instCodeToSearch);

                        //In cases where we are a new contributor and we can not add a pin. We create a temp institution so that we can update the database
                        if (dbInstitution == null && centresResponse != null)
                        {
                            // No stored institution was passed in, so one is built from the code
                            // and the server's UUID. The centres can then be linked to it and
                            // saved.
                            dbInstitution = new InstitutionInfo();
                            dbInstitution.InstitutionCode = instCodeToSearch;
                            dbInstitution.InstitutionUUID = centresResponse.InstitutionUUID;
                        }

                        //Now we have the centre response. We should set the general institution settings
                        if (centresResponse != null)
                        {
                            dbInstitution.CentreLabelName = centresResponse.CentreLabelName;
                            dbInstitution.CentresLabelName = centresResponse.CentresLabelName;
                            dbInstitution.DefaultCentreUUID = centresResponse.DefaultCentreUUID;
                            dbInstitution.UsesCentres = centresResponse.UsesCentres;
                            // The institution row is saved before any centre so the centres'
                            // InstitutionUUID refers to a stored row.
                            database.SaveInstitutionInfo(dbInstitution);


                            // Snapshot of the local centres taken before the server's copies are
                            // saved. Entries still left in it after matching are treated as
                            // removed on the server.
                            var dbCentres = database.Centres(dbInstitution.InstitutionUUID);

                            //We add the inst code 
                            if (centresResponse != null)
                            {

                                foreach (var centre in centresResponse.Centres)
                                {
                                    centre.InstitutionUUID = dbInstitution.InstitutionUUID;
                                    database.SaveCentre(centre);

                                    //Remove the local version fro the deletion check
                                    foreach (Centre localCentre in dbCentres)
                                    {
                                        if (localCentre.CentreUUID == centre.CentreUUID)
                                        {
                                            dbCentres.Remove(localCentre);
                                            // Ends the inner loop right after the removal, so the
                                            // collection is not enumerated again after being
                                            // changed.
                                            break;
                                        }
                                    }
                                }

                            }


                            //Works through the deletion list.
                            foreach (Centre localCentre in dbCentres)
                            {
                                // Centres gone from the server are marked inactive, not deleted,
                                // so rows that refer to them stay valid.
                                localCentre.Active = false;
                                database.SaveCentre(localCentre);
                            }

                            if (dbInstitution != null)
                            {
                                //This populates the centres of the institution
                                dbInstitution.Centres = database.Centres(centresResponse.InstitutionUUID);

                                if (dbInstitution.UsesCentres && GetOnlineCentresDelegateCallback != null)
                                {
                                    GetOnlineCentresDelegateCallback(dbInstitution.Centres);
                                }
                            }



                        }




                    }


                }
            }

            return centresResponse;
        }



        /// <summary>
        /// This api will download all the centres attached to an institution. This should be called after enter the institution code
        /// </summary>
        /// <returns>The centers.</returns>
        /// <param name="baseUrl">Base url.</param>
        /// <param name="contributor">Contributor.</param>
        /// <param name="appUUID">App identifier.</param>
        public async Task<CentresResponse> CheckCentersOld(string baseUrl, Contributor contributor, string appUUID)
        {

            // Starts as an empty object instead of null, so callers always get a non-null result,
            // even when nothing was downloaded.
            CentresResponse centresResponse = new CentresResponse();

            if (SharedGlobalClass.AndroidDoIHaveInternet())
            {
                try
                {

                    Uri webService = new Uri(baseUrl);

                    // Uses the default handler, not the Android one used by the other calls.
                    using var httpClient = new HttpClient()
                    {
                        BaseAddress = webService
                    };

                    var url = SharedGlobalClass.PREApiString(contributor.InstitutionCode, baseUrl) + "/api/Centres/GetCentres";


                    httpClient.DefaultRequestHeaders.Add("Authentication", "GBDDC " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(string.Format("{0}:{1}:{2}", contributor.UserAppTokenU, contributor.UserAppTokenP, appUUID))));



                    var requestMessage = new HttpRequestMessage(HttpMethod.Post, url);
                    // Sent as form fields, not JSON. The server receives the institution UUID
                    // rather than the code.
                    var formContent = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("requestInstitutionUUID", contributor.InstitutionUUID)
                    });


                    requestMessage.Content = formContent;


                    HttpResponseMessage responseMessage = await httpClient.SendAsync(requestMessage);

                    if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        //E.g Incorrect login 
                    }
                    else
                    {
                        if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            var result = await responseMessage.Content.ReadAsStringAsync();

                            try
                            {

                                centresResponse = JsonConvert.DeserializeObject<CentresResponse>(result);

                            }
                            catch
                            {

                            }

                        }
                    }
                }
                catch (Exception e)
                {
                    var app = "App Exception: " + e.Message;
                }
            }
            return centresResponse;
        }
    }
}
