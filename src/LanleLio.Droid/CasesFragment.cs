/*
 * Shows a contributor's locally stored cases in a list and lets the user tick cases to delete them
 * or upload them with their observations and images. An upload starts in popupOptionClick. It
 * passes the connectivity and centre check in checkForShowCasesEditing, then on Android 6.0 and
 * later the permission chain checkInternetRegister → GetCurrentPermissionCompatAsync →
 * DoCurrentFunctionAsync. prepareToUploadCase then builds a CaseLogRequest and asks for
 * confirmation, and Uploaddata posts it, stores the returned online GUIDs, sends images, deletes
 * fully confirmed cases and reloads the list. The Cases objects inside adapterList are shared
 * state: each row checkbox writes their Selected flag, which delete and upload read back. OnResume
 * leaves the screen when the global current contributor no longer matches the one captured in
 * OnCreate.
 */
using System.Net;
using System.Text;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Widget;
using System;
using System.Net.Http;
using Xamarin.Android.Net;
using System.Linq;
using static Android.Database.ContentObservable;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Android.Net;
using Google.Android.Material.Snackbar;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Content.PM;
using AndroidX.AppCompat.App;
using System.Threading.Tasks;
using static Android.App.Assist.AssistStructure;
using System.Globalization;
using static Android.App.ActionBar;
using Uri = System.Uri;
using static Android.Provider.ContactsContract.Contacts;
using Google.Android.Material.Badge;
using Plugin.Connectivity;
namespace LanleLio.Droid
{
    public class CasesFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Index 0 is the Internet permission and index 1 the network-state permission;
        /// permissionStates and permissionDeniedText are indexed the same way, and
        /// GetCurrentPermissionCompatAsync picks entries by that shared index.
        /// </summary>
        readonly string[] PermissionsLocation = { Android.Manifest.Permission.Internet, Android.Manifest.Permission.AccessNetworkState };
        readonly string[] permissionOkText =
        {
            "Internet permission Ok",
            "Network permission Ok"
        };
        readonly string[] permissionDeniedText =
        {
            "Internet permission is needed",
            "Network storage write is needed"
        };

        /// <summary>
        /// One flag per entry in PermissionsLocation, set to true once that permission is found
        /// granted; DoCurrentFunctionAsync starts the upload only when every index listed in
        /// positionIndexToCheck has its flag set.
        /// </summary>
        bool[] permissionStates = new bool[2];
        /// <summary>
        /// Indexes into PermissionsLocation to be checked in ascending order; checkInternetRegister
        /// refills it with 0 and 1 before each upload attempt.
        /// </summary>
        List<int> positionIndexToCheck = new List<int>();

        /// <summary>
        /// Bundle key under which NewInstance stores the contributor GUID as a string and OnCreate
        /// reads it back.
        /// </summary>
        public static string LOCALCONTRIBUTORUUID = "LOCALCONTRIBUTORUUID";


        private Button mOptionsBtn;
        private ListView mListView;
        private TextView mCaseErrorMessageLbl;
        Android.Views.View layout;
        int caseId;
        MyCustomListAdapter adapterList;
        /// <summary>
        /// Contributor whose cases are listed and whose tokens and institution code drive the
        /// upload; it is loaded in OnCreate and dereferenced by OnCreateView, ReLoadCases and the
        /// upload methods, so it must be set before the view is created.
        /// </summary>
        Contributor contributor = null;
        /// <summary>
        /// GUID of the global current contributor at creation time, kept so OnResume can detect
        /// that a different contributor has since become current.
        /// </summary>
        private Guid currentLocalContrGuid = Guid.Empty;

        /// <summary>
        /// Stores the GUID in Arguments rather than a field, so OnCreate can read it back whenever
        /// the system recreates the fragment from its arguments.
        /// </summary>
        public static CasesFragment NewInstance(Guid contributorGuid)
        {
            var fragment = new CasesFragment { Arguments = new Bundle() };
            fragment.Arguments.PutString(LOCALCONTRIBUTORUUID, contributorGuid.ToString());
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            if (Arguments != null)
            {
                // When the key is absent the empty GUID string is passed instead of null.
                contributor = MainActivity.Database.GetContributorByUUID(Arguments.GetString(LOCALCONTRIBUTORUUID, Guid.Empty.ToString()));
            }
            // Snapshot taken once; isCurrentContributorTheSameAsBefore never matches Guid.Empty,
            // so if no valid contributor existed at creation, every resume sends the user back to
            // the main menu.
            if (GlobalClass.IsCurrentContributorValid)
            {
                currentLocalContrGuid = GlobalClass.CurrentContributor.LocalContributorGUID;
            }
            else
            {
                currentLocalContrGuid = Guid.Empty;
            }
            GlobalClass.ReloadCaseDetailsFromGlobal=false;
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            Android.Views.View view = inflater.Inflate(Resource.Layout.Cases_fragment, container, false);
            mOptionsBtn = (Button)view.FindViewById(Resource.Id.optionsButton);
            mListView = (ListView)view.FindViewById(Resource.Id.squaddRecordListView);
            mCaseErrorMessageLbl = (TextView)view.FindViewById(Resource.Id.sqauddErorLbl);
            layout = view.FindViewById<LinearLayout>(Resource.Id.l2);

            // Cases are read for the fragment's own contributor, not for
            // GlobalClass.CurrentContributor; a null result is replaced by an empty list so the
            // adapter always gets a list.
            List<Cases> items = MainActivity.Database.GetCases(contributor.LocalContributorUUID);
            if (items == null)
            {
                items = new List<Cases>();
            }

            // A fresh popup menu is built on each click, and the chosen item id is routed to
            // popupOptionClick.
            mOptionsBtn.Click += (sender, e) =>
            {
                PopupMenu menu = new PopupMenu(this.Activity, mOptionsBtn);

                MenuInflater inflater = menu.MenuInflater;
                menu.MenuItemClick += (sender, e) =>
                {
                    popupOptionClick(e.Item.ItemId);
                };
                inflater.Inflate(Resource.Menu.case_list_menu, menu.Menu);
                menu.Show();
            };
            // The adapter keeps this same list instance, so the Selected flags set by row
            // checkboxes stay on these Cases objects for the delete and upload paths to read.
            adapterList = new MyCustomListAdapter(this.Activity, items);
            mListView.Adapter = adapterList;
            mListView.ItemClick += OnListItemClick;
            return view;
        }

        /// <summary>
        /// Upload goes through the centre check first and only then through the permission chain;
        /// delete removes every ticked case from the database and from the list.
        /// </summary>
        private async void popupOptionClick(int itemid)
        {
            if (itemid == Resource.Id.upLoadOption)
            {
                if (await checkForShowCasesEditing())
                {
                    checkInternetRegister();
                }
            }
            else if (itemid == Resource.Id.deleteDataOption)
            {
                
                // Walks backwards so RemoveAt inside DeleteItemAt does not shift indexes still to
                // be visited; for example, with ticked items at 1 and 3, removing 3 first leaves
                // item 1 at index 1.
                for (int i = adapterList.Items.Count-1; i >=0 ; i--)
                {
                    if (adapterList.Items[i].Selected)
                    {
                        // The row is removed only when the database delete reports success, so a
                        // case that fails to delete stays visible and ticked.
                        if (MainActivity.Database.DeleteCaseAndAllSubData(adapterList.Items[i]))
                        {
                        
                            // DeleteItemAt checks the reference again, so it removes the row only
                            // if index i still holds this case.
                            adapterList.DeleteItemAt(i, (adapterList.Items[i].CaseReference));
                        }
                    }
                }
                // A single refresh after all removals rather than one per deleted row.
                adapterList.NotifyDataSetChanged();


            }
        }

        /// <summary>
        /// When the connectivity plugin is not supported on the platform the device is treated as
        /// online, so the upload path is not blocked there.
        /// </summary>
        public bool DoIHaveInternet()
        {
            if (!CrossConnectivity.IsSupported) return true;
            return CrossConnectivity.Current.IsConnected;
        }

        /// <summary>
        /// Returns true only when online and at least one of these holds: the current contributor
        /// already has a centre, the server says the institution does not use centres, or the
        /// centre lookup returns null. When centres are required and none is set, it shows an
        /// explanatory dialog and returns false; offline it returns false with no message.
        /// </summary>
        private async Task<bool> checkForShowCasesEditing()
        {
            bool okToShowUpload = false;
            if (DoIHaveInternet())
            {

                // The centre is read from GlobalClass.CurrentContributor, while the web API domain
                // for the lookup below comes from the fragment's contributor.
                if (GlobalClass.CurrentContributor.ContributorCentreGuid != Guid.Empty)
                {
                    okToShowUpload = true;
                }
                else
                {
                    var centreManager = new CentreManager(GlobalClass.BaseWebApiURLDomain(contributor.InstitutionCode), GlobalClass.AppUUID);
                    var centresResponse = await centreManager.CheckCenters(GlobalClass.CurrentContributor.InstitutionCode);
                    if (centresResponse != null)
                    {
                        if (centresResponse.UsesCentres==false)
                        {
                            okToShowUpload = true;
                        }
                        else if (centresResponse.UsesCentres==true)
                        {

                            // Default wording used when the server supplies no centre label; the
                            // value fills the title format string once and the message format
                            // string twice.
                            string centreNamePlural = " centre ";
                            if (!String.IsNullOrEmpty(centresResponse.CentreLabelName))
                            {
                                centreNamePlural = centresResponse.CentreLabelName;
                            }

                            var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this.Activity);
                            builder.SetTitle(string.Format(Resources.GetString(Resource.String.centrerequiredtitle), centreNamePlural));
                            builder.SetMessage(string.Format(Resources.GetString(Resource.String.centrerequiredmess), centreNamePlural, centreNamePlural));
                            builder.SetPositiveButton("Ok", (senderAlert, args) => {
                                return;
                            });
                            builder.Create().Show();
                        }
                    }
                    else
                    {
                        // A null centre response counts as permission to upload rather than as a
                        // block.
                        okToShowUpload = true;
                    }
                }


            }
            return okToShowUpload;
        }


        /// <summary>
        /// Posts the whole CaseLogRequest in one call. On success it writes each returned online
        /// case and observation GUID onto the local records, then uploads every image whose
        /// OnlinePhotoId is not positive as its own multipart request, awaited one at a time.
        /// Afterwards it deletes local cases that are fully confirmed and reloads the list. Status
        /// and error text build up in errMessage and imageErrMessage and appear in a single dialog
        /// at the end, shown on every path including exceptions.
        /// </summary>
        public async Task Uploaddata(CaseLogRequest clreq)

        {
            // Becomes the dialog title; on a normal 200 response it stays empty and only the
            // message text is shown.
            string errMessageHeader = "";
            string errMessage = "";
            string imageErrMessage = "";
            // Set once any case gets its online GUID saved; it gates the cleanup and reload after
            // the try block and stays true even if a later step throws.
            bool reloadTheCases = false;

            try
            {

                // Both tokens must be present and parse as non-empty GUIDs; new Guid throws on
                // malformed text, and the catch block appends that exception message.
                if (!String.IsNullOrEmpty(contributor.UserAppTokenU) && !String.IsNullOrEmpty(contributor.UserAppTokenP))
                {
                    var tokenUGuid = new Guid(contributor.UserAppTokenU);
                    var tokenPGuid = new Guid(contributor.UserAppTokenP);
                    if (tokenUGuid != Guid.Empty && tokenPGuid != Guid.Empty)
                    {
                        // The endpoint is a relative path, resolved against client.BaseAddress
                        // when the request is sent.
                        var endPoint = GlobalClass.PREApiString(contributor.InstitutionCode) + "/api/Cases/UploadCase";
                        var baseUri = new Uri(GlobalClass.BaseWebApiURLDomain(contributor.InstitutionCode));

                        // One institution code, compared case-insensitively through ToUpper, is
                        // sent to a base address read from the GBDDC_PARTNER_URL environment
                        // variable when it is set, with a different path prefix for the endpoint.
                        if (contributor.InstitutionCode.ToUpper() == "2AMB4T5")
                        {
                            baseUri = new Uri(System.Environment.GetEnvironmentVariable("GBDDC_PARTNER_URL") ?? "https://partner-upload.example");
                            endPoint = "/ubomi/api/Cases/UploadCase";
                        }

                        var handler = new AndroidClientHandler();


                        // One client serves the case post and all image posts, and is disposed
                        // when the enclosing block ends.
                        using var client = new HttpClient(handler);

                        client.BaseAddress = baseUri;
                        // The header value is the scheme word GBDDC followed by the Base64 of the
                        // ASCII text "tokenU:tokenP:AppUUID"; for example, tokens a and b with app
                        // id c encode the string "a:b:c".
                        client.DefaultRequestHeaders.Add("Authentication", "GBDDC " + Convert.ToBase64String(Encoding.ASCII.GetBytes($"{contributor.UserAppTokenU}:{contributor.UserAppTokenP}:{GlobalClass.AppUUID}")));

                        // Fills in the contributor's centre only on logs that have none, so a
                        // centre already set on a log is kept.
                        if (GlobalClass.CurrentContributor.ContributorCentreGuid!=Guid.Empty)
                        {
                            foreach (var lg in clreq.CaseLogs)
                            {
                                if (lg.ContributorCentreGuid == Guid.Empty)
                                {
                                    lg.ContributorCentreGuid = GlobalClass.CurrentContributor.ContributorCentreGuid;
                                }
                            }
                        }


                        // Serialised after the centre fill-in, so the posted JSON carries those
                        // centres.
                        string jsonStr = JsonConvert.SerializeObject(clreq);

                        var req = new HttpRequestMessage(HttpMethod.Post, endPoint)
                        {
                            Content = new StringContent(jsonStr, System.Text.Encoding.UTF8, "application/json")
                        };

                        var response = await client.SendAsync(req);

                        // Only 401 and 200 get their own branches; any other status lands in the
                        // "Upload error" branch with the status name appended.
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            errMessageHeader = "Registration Unauthorised";
                            errMessage = errMessage + "\nRegistration required, Please go to registration tab";

                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            // Shown only while the response is being processed; it is cleared
                            // again before the dialog.
                            mCaseErrorMessageLbl.Text = "Uploading";
                            var contentJson = await response.Content.ReadAsStringAsync();

                            CaseLogResponse caseLogResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<CaseLogResponse>(contentJson);

                            // These counters are compared with the request's expected totals at
                            // the end to choose between the finished and the possibly-incomplete
                            // message.
                            int onlineCaseUUIDCount=0;
                            int onlineObservationUUIDCount = 0;
                            int photosAlreadyuploaded = 0;
                            int photosUploadedThisGo = 0;
                            int totalExpectedImages = 0;

                            if (caseLogResponse !=null)
                            {
                                // Server error text is added after a newline only when errMessage
                                // already holds text, so the first entry has no leading newline.
                                if (caseLogResponse.ErrorMessage != "")
                                {
                                    errMessage = errMessage + (errMessage == "" ? "" : "\n") + caseLogResponse.ErrorMessage;
                                }




                                // Nested matching: each request case is matched by upload UUID
                                // against the response cases, then each local observation against
                                // that case's observation responses; both inner loops break at the
                                // first match, so any later duplicate in the response is ignored.
                                if (caseLogResponse.IsSuccess)
                                {
                                    //store the guids
                                    List<ObservationPhotoRequest> photosToUpload = new List<ObservationPhotoRequest>();
                                    foreach (var uploadedCase in clreq.CaseLogs)
                                    {


                                        foreach (var cs in caseLogResponse.CaseLogs)
                                        {
                                            if (uploadedCase.CaseGUID == cs.UploadCaseUUID)
                                            {
                                                // The online GUID is saved per case before its
                                                // observations are processed, so a case whose images
                                                // later fail is still stored as online.
                                                uploadedCase.OnlineCaseGUID = cs.OnlineCaseUUID;

                                                MainActivity.Database.SaveCase(uploadedCase);
                                                reloadTheCases = true;
                                                // Counted only when the echoed upload UUID is
                                                // non-empty; a case with an empty local CaseGUID can
                                                // still match an empty response entry, but it does
                                                // not count toward the expected total.
                                                if (cs.UploadCaseUUID != Guid.Empty)
                                                {
                                                    onlineCaseUUIDCount++;
                                                }

                                                foreach (var lg in uploadedCase.ObservationLogs)
                                                {
                                                    foreach (var ob in cs.ObservationResponses)
                                                    {
                                                        if (lg.ObservationlogGUID == ob.UploadObservationUUID)
                                                        {
                                                            // A different online GUID on an observation that
                                                            // already had one means its confirmed images are set
                                                            // back to unconfirmed with OnlinePhotoId 0, so the
                                                            // image loop below sends them again.
                                                            if (lg.OnlineObservationlogGUID != Guid.Empty && lg.OnlineObservationlogGUID != ob.OnlineObservationUUID)
                                                            {
                                                                //indicates that the server has been wiped
                                                                //thus reset the status of all images to not confirmed - they will be uploaded again
                                                                var imageDataList = MainActivity.Database.GetObservationImageData(lg.Id, lg.ObservationLogUUID.ToString());
                                                                if (imageDataList != null)
                                                                {
                                                                    foreach(var tmpImgData in imageDataList)
                                                                    {
                                                                        if(tmpImgData.ConfirmedUploaded)
                                                                        {
                                                                            tmpImgData.OnlinePhotoId = 0;
                                                                            tmpImgData.ConfirmedUploaded = false;
                                                                            MainActivity.Database.SaveObservationImage(tmpImgData);
                                                                        }
                                                                    }
                                                                }
                                                            }

                                                            // Each matched observation with a non-empty upload
                                                            // UUID queues one ObservationPhotoRequest carrying
                                                            // the local id and UUID plus the online case and
                                                            // observation GUIDs; the image-specific fields are
                                                            // filled in per image later.
                                                            if (ob.UploadObservationUUID != Guid.Empty)
                                                            {
                                                                onlineObservationUUIDCount++;
                                                                var photoRequest = new ObservationPhotoRequest();
                                                                photoRequest.ObservationId = lg.Id;
                                                                photoRequest.ObservationUUID = lg.ObservationlogGUID;
                                                                photoRequest.OnlineCaseUUID = cs.OnlineCaseUUID;
                                                                photoRequest.OnlineObservationUUID = ob.OnlineObservationUUID;
                                                                photosToUpload.Add(photoRequest);
                                                            }


                                                            // Saved whether or not the UUID was empty, so the
                                                            // observation always records the online GUID the
                                                            // server returned for it.
                                                            lg.OnlineObservationlogGUID = ob.OnlineObservationUUID;
                                                            MainActivity.Database.SaveObservation(lg);
                                                            break;
                                                        }
                                                    }
                                                }
                                                break;
                                            }



                                        }
                                    }


                                    int totalUplaodedImages = 0;

                                    // The image endpoint follows the same rules as the case
                                    // endpoint, including the single institution override; the
                                    // client's base address is already set.
                                    endPoint = GlobalClass.PREApiString(contributor.InstitutionCode)+ "/api/Cases/UploadObservationImageV2";
                                    if (contributor.InstitutionCode.ToUpper() == "2AMB4T5")
                                    {
                                        endPoint = "/ubomi/api/Cases/UploadObservationImageV2";
                                    }

                                    // Every image of a queued observation adds to
                                    // totalExpectedImages; images whose OnlinePhotoId is above
                                    // zero are counted as already uploaded and not sent again.
                                    foreach (var photoRequest in photosToUpload)
                                    {
                                        var imgDataLst = MainActivity.Database.GetObservationImageData(photoRequest.ObservationId, photoRequest.ObservationUUID.ToString());
                                        if (imgDataLst != null)
                                        {
                                            totalExpectedImages += imgDataLst.Count;

                                            foreach (var imgData in imgDataLst)
                                            {
                                                if (imgData.OnlinePhotoId >0)
                                                {
                                                    photosAlreadyuploaded++;
                                                }
                                                else
                                                {


                                                    // The same request object is overwritten for each
                                                    // image and serialised at once, so each post carries
                                                    // only that image's id, name, video flag and MIME
                                                    // type.
                                                    photoRequest.UploadedId = imgData.Id;
                                                    photoRequest.Name = imgData.FileName;
                                                    photoRequest.Video = imgData.Video;
                                                    photoRequest.MimeType = imgData.MimeType;



                                                    string photoReqStr = JsonConvert.SerializeObject(photoRequest);

                                                    var uplaodPhotoReq = new HttpRequestMessage(HttpMethod.Post, endPoint);
                                                    // Turns off the Expect: 100-continue handshake, so
                                                    // the body is sent straight after the headers.
                                                    uplaodPhotoReq.Headers.ExpectContinue = false;

                                                    // The multipart body has two parts: the raw bytes
                                                    // under "thisIsTheImage" with the file name, and the
                                                    // JSON photo request under
                                                    // "thisIsThePhotoRequestData" with the image id as
                                                    // its file name.
                                                    var multiContent = new MultipartFormDataContent("----MyGreatBoundary");

                                                    var file = new ByteArrayContent(imgData.Content);
                                                    file.Headers.Add("Content-Type", "application/octet-stream");
                                                    multiContent.Add(file, "thisIsTheImage", imgData.FileName);
                                                    multiContent.Add(new StringContent(photoReqStr), "thisIsThePhotoRequestData", imgData.Id.ToString());
                                                    uplaodPhotoReq.Content = multiContent;

                                                    // When one image fails, a status line is added to
                                                    // imageErrMessage and the loop goes on with the next
                                                    // image.
                                                    var responsePhoto = await client.SendAsync(uplaodPhotoReq);

                                                    if (responsePhoto.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                                                    {
                                                        imageErrMessage = imageErrMessage + "\nPhotos: " + responsePhoto.StatusCode.ToString();
                                                    }
                                                    else if (responsePhoto.StatusCode == System.Net.HttpStatusCode.OK)
                                                    {
                                                        string photoResJson = await responsePhoto.Content.ReadAsStringAsync();
                                                        PhotosStoredDTO stored = JsonConvert.DeserializeObject<PhotosStoredDTO>(photoResJson);
                                                        // Only a positive returned id marks the image as
                                                        // confirmed and counts it; the image record is saved
                                                        // in either case.
                                                        if (stored.OnlinePhotoId > 0)
                                                        {
                                                            imgData.OnlinePhotoId = stored.OnlinePhotoId;
                                                            imgData.ConfirmedUploaded = true;
                                                            totalUplaodedImages++;
                                                            photosUploadedThisGo++;
                                                        }
                                                        MainActivity.Database.SaveObservationImage(imgData);
                                                    }
                                                    else
                                                    {
                                                        imageErrMessage = imageErrMessage + "\nPhotos: " + responsePhoto.StatusCode.ToString();

                                                    }
                                                }

                                            }


                                        }

                                    }

                                    // The count line goes into imageErrMessage, which is added to
                                    // the dialog text on every 200 response.
                                    if (totalUplaodedImages > 0)
                                    {
                                        imageErrMessage = imageErrMessage + "\nPhotos/videos Uploaded:(" + totalUplaodedImages.ToString() + ")";
                                    }

                                }


                            }

                            // The finished text is set only when no error text has been gathered
                            // and both counts match the request; for example, 2 cases with 5
                            // observations need counts of 2 and 5. Otherwise the message holds
                            // only image lines, if any.
                            if (errMessage.Trim() == "")
                            {
                                if (clreq.ExpectedCases == onlineCaseUUIDCount && clreq.ExpectedObservationLogs == onlineObservationUUIDCount)
                                {
                                    // Remaining images are expected minus already uploaded minus
                                    // uploaded now; for example, 6 − 2 − 4 = 0 gives "Upload
                                    // Finished", while 6 − 2 − 3 = 1 gives the possibly-incomplete
                                    // text.
                                    if(totalExpectedImages - photosAlreadyuploaded - photosUploadedThisGo <=0)
                                    {
                                        errMessage = "Upload Finished";
                                    }
                                    else
                                    {
                                        errMessage = "Upload Finished but may be in complete";

                                    }
                                }
                                
                            }
                            errMessage = errMessage + imageErrMessage;

                            mCaseErrorMessageLbl.Text = "";

                            if (GlobalClass.CurrentContributor != null)
                            {
                                // Usage tracking is sent after every 200 response, whether or not
                                // the server reported IsSuccess.
                                AppAnalyticsTracking appAnalyticsTracking = new AppAnalyticsTracking(GlobalClass.BaseWebApiURLDomain(GlobalClass.CurrentContributor.InstitutionCode), GlobalClass.AppUUID);
                                appAnalyticsTracking.AppUsageTrackingMultipleUpdate(MainActivity.Database, GlobalClass.CurrentContributor, true);
                            }

                        }
                        else
                        {
                            errMessageHeader = "Upload error";
                            errMessage = errMessage + "\n" + response.StatusCode.ToString();


                        }
                    }
                    else
                    {
                        errMessageHeader = "Registration Required";
                        errMessage = errMessage + "\nRegistration required, Please go to registration tab";
                    }

                }
                else
                {
                    errMessageHeader = "Registration Required";
                    errMessage = errMessage + "\nRegistration required, Please go to registration tab";

                }
            
            
            }
            catch (Exception ex)
            {

                // The exception text is added without setting a header, so the dialog title keeps
                // whatever was set before the failure.
                errMessage = errMessage + "\n" + ex.Message;

            }



            // Cleanup runs only when at least one case got an online GUID; the inner check repeats
            // the same flag.
            if (reloadTheCases)
            {
                // delete cases that are uploaded to the online system  

                if(reloadTheCases)
                {
                    // A case is deleted locally only when it has an online GUID, every one of its
                    // observations has an online GUID and every image of those observations is
                    // confirmed; otherwise it stays in place for a later upload.
                    foreach (var uploadedCase in clreq.CaseLogs)
                    {
                        bool imageUploadsRemain = false;
                        bool observationUploadsRemain = false;
                        // Observations are reloaded from the database by CaseUUID, so the checks
                        // see the saves made above rather than the in-memory request.
                        var obsFrCase = MainActivity.Database.GetObservationLogsFromCaseUUID(uploadedCase.CaseUUID);
                        foreach(var tmpOb in obsFrCase)
                        {
                            if(tmpOb.OnlineObservationlogGUID==Guid.Empty)
                            {
                                observationUploadsRemain = true;
                                break;
                            }
                            // The break inside the image loop leaves only that loop; later
                            // observations are still scanned, but imageUploadsRemain stays true
                            // once set.
                            var imgs = MainActivity.Database.GetObservationImageData(tmpOb.Id, tmpOb.ObservationLogUUID);

                            foreach(var tmpImg in imgs)
                            {
                                if(tmpImg.ConfirmedUploaded==false)
                                {
                                    imageUploadsRemain = true;
                                    break;
                                }

                            }


                        }




                        if (uploadedCase.OnlineCaseGUID!=Guid.Empty && imageUploadsRemain==false && observationUploadsRemain == false)
                        {
                            MainActivity.Database.DeleteCaseAndAllSubData(uploadedCase);
                        }

                    }
                }
                mCaseErrorMessageLbl.Text = "";
                // Rebuilds the adapter, so deleted cases disappear and the options button's
                // visibility follows the new count.
                ReLoadCases();
            }



            // Shown on every path, even when both title and message are empty.
            var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this.Activity);
            builder.SetTitle(errMessageHeader);
            builder.SetMessage(errMessage);
            builder.SetPositiveButton("Ok", (senderAlert, args) => {
                return;
            });
            builder.Create().Show();

        }

        /// <summary>
        /// Replaces the adapter instead of refreshing it, so tick state comes from the freshly
        /// loaded Cases objects; the options button is hidden while the list is empty.
        /// </summary>
        private void ReLoadCases()
        {
            List<Cases> items = MainActivity.Database.GetCases(this.contributor.LocalContributorUUID);
            adapterList = new MyCustomListAdapter(this.Activity, items);
            mListView.Adapter = adapterList;
            if (items.Count == 0)
            {
                mOptionsBtn.Visibility = ViewStates.Invisible;
            }
            else
            {
                mOptionsBtn.Visibility = ViewStates.Visible;
            }
        }


        /// <summary>
        /// Returns true for item ids 0, 1 and 2 and false for any other id, with no further effect.
        /// </summary>
        public bool optionsItemSelected(PopupMenu.MenuItemClickEventArgs item)
        {

            switch (item.Item.ItemId)
            {
                case 0:
                    return true;
                case 1:
                    return true;
                case 2:
                    return true;
                default:
                    break;
            }
            return false;
        }


        /// <summary>
        /// The case is read through the sender's current adapter, so it stays correct after
        /// ReLoadCases has replaced the adapter.
        /// </summary>
        void OnListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var listView = (sender as ListView);
            var selectedItem = ((MyCustomListAdapter)listView.Adapter).Items[e.Position];
            this.ShowCase(selectedItem.CaseReference);
        }
        /// <summary>
        /// A null or empty reference shows an error dialog instead of opening the case; otherwise
        /// ObservationLogActivity receives the reference as an intent extra.
        /// </summary>
        void ShowCase(string caseReference)
        {
            if (caseReference == "" || caseReference == null)
            {
                var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this.Activity);
                builder.SetTitle("Case Error");
                builder.SetMessage("The Case was not found in the local database.");
                builder.SetPositiveButton("Ok", (senderAlert, args) => {
                    return;
                });
                builder.Create().Show();
                return;
            }
            var intent = new Intent(Activity, typeof(ObservationLogActivity));

            intent.PutExtra(ObservationLogActivity.CASEREFERENCE, caseReference);
            StartActivity(intent);
        }

        /// <summary>
        /// Below API level 23 there are no runtime permissions, so upload preparation starts
        /// directly; from 23 on, indexes 0 and 1 are queued and the check chain starts at index 0.
        /// </summary>
        private async void checkInternetRegister()
        {
            int currentapiVersion = (int)Build.VERSION.SdkInt;
            if (currentapiVersion < 23)
            {
                prepareToUploadCase();

            }
            else
            {
                positionIndexToCheck = new List<int>();
                positionIndexToCheck.Add(0);
                positionIndexToCheck.Add(1);
                GetCurrentPermissionCompatAsync(0);
            }
        }


        /// <summary>
        /// If either app token GUID is empty, explains which registration step is missing;
        /// otherwise collects the ticked cases and their observations into a CaseLogRequest and
        /// asks for confirmation before calling Uploaddata. When offline it shows a network error
        /// dialog.
        /// </summary>
        private async void prepareToUploadCase()
        {
            if (DoIHaveInternet())
            {

                if (contributor.UserAppTokenUGUID == Guid.Empty || contributor.UserAppTokenPGUID == Guid.Empty)
                {
                    string msg = "";
                    // The outer condition guarantees that one of these two branches sets msg; the
                    // text depends on whether the contributor has any online id yet.
                    if (contributor.OnlineContributorGUID == Guid.Empty)
                    {
                        msg = "You need to register as a valid institution before you can upload data";
                    }
                    else if (contributor.UserAppTokenUGUID == Guid.Empty || contributor.UserAppTokenPGUID == Guid.Empty)
                    {
                        msg = "You need to register with the onine service before you can upload. Please go to sign in /register to complete the process";

                    }

                    var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this.Activity);
                    builder.SetTitle("Sign in Error");
                    builder.SetMessage(msg);
                    builder.SetPositiveButton("Ok", (senderAlert, args) => {
                        return;
                    });
                    builder.Create().Show();


                }
                else
                {
                    List<Cases> caselogs = new List<Cases>();
                    int numExpectedObservations = 0;
                    // Scanning from the end means the request lists ticked cases in reverse of
                    // their list order.
                    for (int i = adapterList.Items.Count - 1; i >= 0; i--)
                    {
                        if (adapterList.Items[i].Selected)
                        {
                            // gather the observations
                            adapterList.Items[i].ObservationLogs = MainActivity.Database.GetObservationLogs(adapterList.Items[i].CaseReference);
                            // The observation count comes from the freshly loaded logs and is
                            // added to the request total.
                            adapterList.Items[i].ExpectedObservationsForCase = adapterList.Items[i].ObservationLogs.Count;
                            numExpectedObservations += adapterList.Items[i].ExpectedObservationsForCase;
                            caselogs.Add(adapterList.Items[i]);
                        }
                    }

                    var clreq = new CaseLogRequest();

                    clreq.CaseLogs = caselogs.ToArray();
                    int expectedPhotos = 0;
                    foreach (var cs in clreq.CaseLogs)
                    {
                        int expPhotosPerObs = 0;
                        foreach (var ob in cs.ObservationLogs)
                        {
                            // The description is blanked on the observation objects placed in the
                            // request, so that field is sent empty.
                            ob.ObservationDescription = "";
                            var observationImages = MainActivity.Database.GetObservationImageData(ob.Id, ob.ObservationLogUUID);
                            // Image counts are recorded per observation, summed per case, then
                            // summed into the request's ExpectedPhotos.
                            ob.ExpectedPhotosForObservation = observationImages.Count;
                            expPhotosPerObs += observationImages.Count;
                        }

                        expectedPhotos += expPhotosPerObs;

                    }
                    clreq.ExpectedCases = clreq.CaseLogs.Length;
                    clreq.ExpectedPhotos = expectedPhotos;
                    clreq.ExpectedObservationLogs = numExpectedObservations;

                    clreq.DontFailOnPhotoFail = false;
                    double appVersion = 0;
                    // Parsed with en-US culture, so a version such as "2.5" reads as 2.5 on any
                    // device locale; text that does not parse, such as "1.2.3", leaves AppVersion
                    // unset.
                    if (double.TryParse(MainActivity.Database.GetAppInfo().AppVersion, NumberStyles.Any, new CultureInfo("en-US"), out appVersion))
                    {
                        clreq.AppVersion = appVersion;
                    }


                    var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this.Activity);
                    builder.SetTitle(Resource.String.uploadalertheader);
                    builder.SetMessage(Resource.String.uploadalertbody);
                    builder.SetPositiveButton("Ok", (senderAlert, args) => {
                        // Uploaddata is started from the button handler without being awaited; its
                        // outcome appears in its own dialog.
                        Uploaddata(clreq);
                        return;
                    });
                    builder.SetNegativeButton(Resource.String.cancel, (senderAlert, args) => {
                        return;
                    });
                    builder.Create().Show();
                }
            }
            else
            {
                var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this.Activity);
                builder.SetTitle("Network Error");
                builder.SetMessage("You we can't connect to the internet right now");
                builder.SetPositiveButton("Ok", (senderAlert, args) => {
                    return;
                });
                builder.Create().Show();

            }
            // Runs on every path; GetView builds the ICD code text from each case's
            // ObservationLogs, which are filled in above for ticked cases.
            adapterList.NotifyDataSetChanged();
        }




        /// <summary>
        /// A granted permission is recorded and the chain moves on through DoCurrentFunctionAsync;
        /// otherwise permissions are requested, after a snackbar with an OK action when the system
        /// says a rationale should be shown.
        /// </summary>
        private async Task GetCurrentPermissionCompatAsync(int index)
        {
            var permission = PermissionsLocation[index];
            // Check if a permission has already been granted. If so, all is good and
            // the corresponding action for the requested permission can be performed.

            if (ContextCompat.CheckSelfPermission(this.Activity, permission) == Permission.Granted)
            {
                permissionStates[index] = true;
                await DoCurrentFunctionAsync(index);
                return;
            }

            // Permission has not been granted and must be requested.
            if (ActivityCompat.ShouldShowRequestPermissionRationale(this.Activity, permission))
            {
                // Provide an additional rationale to the user if the permission was not granted
                // and the user would benefit from additional context for the use of the permission.
                // For example if the user has previously denied the permission.


                Snackbar.Make(layout, permissionDeniedText[index],
                    Snackbar.LengthIndefinite).SetAction("OK", new System.Action<View>((View v) =>
                    {
                        this.RequestPermissions(PermissionsLocation, index);
                        // Request the permission again.

                    })).Show();

            }
            else
            {


                // Requests the whole PermissionsLocation array and passes the current index as the
                // request code.
                this.RequestPermissions(PermissionsLocation, index);
            }
        }

        /// <summary>
        /// Starts the upload when every queued index is granted; otherwise checks the first queued
        /// index greater than the current one, so the chain walks from 0 to 1.
        /// </summary>
        private async Task DoCurrentFunctionAsync(int index)
        {
            bool areAllTrue = true;
            for (int i = 0; i < positionIndexToCheck.Count; i++)
            {
                if (permissionStates[positionIndexToCheck[i]] == false)
                {
                    areAllTrue = false;
                    break;
                }
            }
            if (areAllTrue)
            {
                prepareToUploadCase();
            }
            else
            {
                for (int i = 0; i < positionIndexToCheck.Count; i++)
                {
                    Android.Util.Log.Info("LOGFLOW", "Observation Detail check if more permissions needed positionIndexToCheck[i] " + i.ToString());

                    if (positionIndexToCheck[i] > index)
                    {
                        Android.Util.Log.Info("LOGFLOW", "Observation Detail calling GetCurrentPermissionCompatAsync" + i.ToString());
                        await GetCurrentPermissionCompatAsync(positionIndexToCheck[i]);
                        break;
                    }
                }

            }




        }

        /// <summary>
        /// OnPause and OnStop report the fragment as inactive to GlobalClass; OnStart and OnResume
        /// report it as active.
        /// </summary>
        public override void OnPause()
        {
            GlobalClass.ResumedOrPaused(false, "CasesFragment");
            base.OnPause();
        }
        public override void OnStop()
        {
            GlobalClass.ResumedOrPaused(false, "CasesFragment");
            base.OnStop();
        }

        public override void OnStart()
        {
            base.OnStart();
            GlobalClass.ResumedOrPaused(true, "CasesFragment");

            // Reloads when the global flag is set; the flag is not cleared here.
            if (GlobalClass.ReloadCasesList)
            {
                ReLoadCases();
            }

        }

        public override void OnResume()
        {
            base.OnResume();
            GlobalClass.ResumedOrPaused(true, "CasesFragment");

            // Leaves the screen when the current contributor differs from the one captured at
            // creation, or when none was valid then.
            if(!isCurrentContributorTheSameAsBefore())
            {
                returnToMainMenu();
            }

        }


        /// <summary>
        /// Resets the global current case and the observation being edited to new empty objects,
        /// then starts MainActivity with ClearTop so activities above an existing MainActivity in
        /// the task are closed.
        /// </summary>
        private void returnToMainMenu()
        {
            GlobalClass.CurrentCase = new Cases();
            GlobalClass.EditingObservationLog = new ObservationLog();
            var intent = new Intent(this.Activity, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
        }

        /// <summary>
        /// True only when the global contributor is valid and non-null and its GUID, compared as a
        /// string, equals a non-empty snapshot taken in OnCreate.
        /// </summary>
        private bool isCurrentContributorTheSameAsBefore()
        {
            bool returnBool = false;
            if (GlobalClass.IsCurrentContributorValid)
            {
                if (GlobalClass.CurrentContributor != null)
                {
                    if (GlobalClass.CurrentContributor.LocalContributorGUID.ToString() == currentLocalContrGuid.ToString() && currentLocalContrGuid != Guid.Empty)
                    {
                        //Must be the same
                        returnBool = true;
                    }
                }
            }
            return returnBool;
        }



        public HttpClientHandler GetInsecureHandler()
        {
            HttpClientHandler handler = new HttpClientHandler();
            handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) =>
            {
                if (cert != null && cert.Issuer.Equals("CN=localhost") && message?.RequestUri != null && message.RequestUri.IsLoopback)
                    return true;
                return errors == System.Net.Security.SslPolicyErrors.None;
            };
            return handler;
        }
        /// <summary>
        /// Keeps a row's child views in the row's Tag, so recycled rows skip the FindViewById
        /// lookups.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public TextView CaseReference { get; set; }
            public TextView Date { get; set; }
            public TextView ICDCodes { get; set; }
            public CheckBox CaseCheckbox { get; set; }
        }




        /// <summary>
        /// Adapter over the caller's list of Cases: deletions change that list directly, and each
        /// row's checkbox writes Selected back onto its Cases object.
        /// </summary>
        public class MyCustomListAdapter : BaseAdapter<Cases>
        {
            List<Cases> items;
            Context context;
            public MyCustomListAdapter(Context context, List<Cases> items)
            {
                this.context = context;
                this.items = items;
            }
            /// <summary>
            /// This constructor leaves context null; GetView inflates from parent.Context and the
            /// listener only stores the context, so rows still render.
            /// </summary>
            public MyCustomListAdapter( List<Cases> cases)
            {

                this.items = cases;
            }


            public List<Cases> Items => items;
            /// <summary>
            /// Removes the item only when the reference at that index matches, and returns false
            /// with no change otherwise; it does not notify the list view.
            /// </summary>
            public bool DeleteItemAt(int index, string casereference)
            {
                bool removedOK = false;
                if (items[index].CaseReference == casereference)
                {
                    items.RemoveAt(index);
                    removedOK = true;
                }

                return removedOK;


            }
            /// <summary>
            /// Returns true whether or not the case was found in the list.
            /// </summary>
            public bool DeleteItem(Cases theCase)
            {
                items.Remove(theCase);
                return true;
            }


            public override Cases this[int position]
            {
                get { return items[position]; }
            }

            public override int Count
            {
                get { return items.Count; }
            }

            /// <summary>
            /// The position doubles as the id, so ids change whenever earlier rows are removed.
            /// </summary>
            public override long GetItemId(int position)
            {
                return position;
            }

            public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
            {
                Android.Views.View view = convertView;
                // A row is inflated and given its ViewHolder only when no recycled view is
                // supplied.
                if (view == null)
                {
                    view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.list_row_case, parent, false);
                    TextView txtCaseReference = view.FindViewById<TextView>(Resource.Id.caseReference);
                    TextView txtDate = view.FindViewById<TextView>(Resource.Id.dateLbl);
                    TextView txtICDCodes = view.FindViewById<TextView>(Resource.Id.icdcodesLbl);
                    CheckBox chkCaseSelected = view.FindViewById<CheckBox>(Resource.Id.caseSelectorChkBox);
                    // The checkbox is made unfocusable so taps on the rest of the row still raise
                    // the list's item click, while the box itself stays clickable.
                    chkCaseSelected.Focusable = false;
                    chkCaseSelected.FocusableInTouchMode = false;
                    chkCaseSelected.Clickable = true;
                    view.Tag = new ViewHolder() { CaseReference = txtCaseReference, Date = txtDate, ICDCodes = txtICDCodes, CaseCheckbox = chkCaseSelected };

                }

                var holder = (ViewHolder)view.Tag;
                holder.CaseReference.Text = items[position].CaseReference;
                // CaseDate is stored in UTC, converted to the device's local zone and shown with
                // the default ToString format.
                holder.Date.Text = new DateTimeConverter().ConvertUTCToLocalTimeZone(items[position].CaseDate).ToString();

                string icdcodes = "";

                // Joins the ICD codes of the case's observations with ", "; for example, codes A
                // and B give "A, B". ObservationLogs must be non-null here.
                foreach (var tmpObs in items[position].ObservationLogs)
                {
                    if (icdcodes != "")
                    {
                        icdcodes = icdcodes + ", ";
                    }
                    icdcodes = icdcodes + tmpObs.ICDCode;
                }
                holder.ICDCodes.Text = icdcodes;
                // The old listener is removed before Checked is set, because on a recycled row it
                // would otherwise copy this row's state onto the case the row showed before.
                holder.CaseCheckbox.SetOnCheckedChangeListener(null);
                holder.CaseCheckbox.Checked = items[position].Selected;
                holder.CaseCheckbox.SetOnCheckedChangeListener(new CheckedChangeListener(context, items[position]));
                if (items[position].OnlineCaseGUID != Guid.Empty)
                {
                    // Cases that already have an online GUID get a tinted background; all others
                    // get white.
                    view.SetBackgroundColor(Android.Graphics.Color.Argb(255, 231, 255, 241));

                }
                else
                {
                    view.SetBackgroundColor(Android.Graphics.Color.White);

                }
                return view;
            }
            /// <summary>
            /// Created in each GetView call for a single Cases object; it copies the checkbox state
            /// into that object's Selected flag, which the delete and upload paths read.
            /// </summary>
            private class CheckedChangeListener : Java.Lang.Object, CompoundButton.IOnCheckedChangeListener
            {
                private Context context;
                private Cases item;

                public CheckedChangeListener(Context context, Cases item)
                {
                    this.context = context;
                    this.item = item;
                }

                public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
                {
                    item.Selected = isChecked;

                }
            }
        }
    }
}
