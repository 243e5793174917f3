using System;
using Plugin.Connectivity;

namespace LanleLio
{
    public class SharedGlobalClass
    {

        public SharedGlobalClass()
        {

        }


        /// <summary>
        /// Gives the path prefix for the code in the condition below, matched case-insensitively,
        /// unless baseUrl contains either listed host. Any other code gets an empty prefix. A null
        /// code throws.
        /// </summary>
        public static string PREApiString(string institutionCode, string baseUrl)
        {
            //Have set up a extra API for one institution. Right now only this institution code makes use of this API.
            if (institutionCode.ToUpper() == "2AMB4T5" && !baseUrl.Contains("bio-medical") && !baseUrl.Contains("203.0.113.26"))
            {
                return "/ubomi";
            }
            return "";
        }
        public static bool AndroidDoIHaveInternet()
        {
            Boolean isConnected = false;


            // Where the plugin cannot check, the device is assumed online, so requests are tried
            // and left to fail on their own.
            if (!CrossConnectivity.IsSupported)
            {
                isConnected = true;
            }
            else
            {
                isConnected = CrossConnectivity.Current.IsConnected;
            }


            return isConnected;
        }
    }
}
