/*
 * Wraps the HCP REST interface with RestSharp in a static class, so one namespace connection and
 * its credentials are shared process-wide. Connect must come first: it stores the namespace URL
 * and builds the "HCP" Authorization header that every later GET sends through GetRestRequest.
 * Request turns a response into content on HTTP 200, an empty string when versioning is refused,
 * or null with the status description in errormsg. The listing, version and ACL methods pass that
 * text to HCPUtils for XML parsing. DownloadFile and GetMetaDataRequest bypass Request; the latter
 * uses its own base URL and posts a query body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Security.Cryptography;
using System.Net.Security;

using RestSharp;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmHCPExporter
{
    public static class HCPRestAPI
    {
        /// <summary>
        /// Set by Connect even when its probe fails. Each GetRestRequest call uses it as the
        /// RestClient base URL.
        /// </summary>
        private static string NameSpaceUrl { get; set; }

        /// <summary>
        /// Filled from the Server header of the successful probe in Connect. A failed connect
        /// leaves it at its previous value.
        /// </summary>
        public static string ServerVersion { get; private set; }
        /// <summary>
        /// Holds "HCP &lt;base64 user&gt;:&lt;MD5 hex password&gt;". Connect clears it to empty on
        /// failure, so requests made after a failed connect carry an empty Authorization header.
        /// </summary>
        private static string _AuthorizationToken;
        /// <summary>
        /// Starts true. Within this class it is only ever switched off, by Request, once a
        /// namespace reports that the version parameter is unacceptable.
        /// </summary>
        public static bool CheckServerVersion = true;

        #region Data Retrieval Methods

        /// <summary>
        /// Builds a fresh RestClient per call against NameSpaceUrl; requestUrl is resolved relative
        /// to it.
        /// </summary>
        private static IRestResponse GetRestRequest(string requestUrl)
        {
            try
            {
                RestClient client = new RestClient(NameSpaceUrl);

                RestRequest request = new RestRequest(requestUrl, Method.GET);
                // Sends a cookie named redirect with the value false on every GET made through
                // this helper.
                Parameter redirect = new Parameter("redirect", "false", ParameterType.Cookie);
                request.Parameters.Add(redirect);

                request.AddHeader("Authorization", _AuthorizationToken);
                request.AddHeader("Content-Type", "application/xml");


                // Execute reports transport failures in the returned response rather than
                // throwing, so callers must inspect StatusCode.
                return client.Execute(request);

            }
            catch (Exception)
            {

                throw;
            }

        }

        private static void SetAuthorizationToken(string username, string password)
        {

            // Example: user "ab" becomes base64 "YWI=", so the token is "HCP YWI=:" followed by
            // the 32 hex characters of the password's MD5.
            _AuthorizationToken = "HCP " + GetUsernameBase64Encode(username) + ":" + GetPasswordMd5Encode(password);
        }

        private static string GetUsernameBase64Encode(string username)
        {
            // The username is encoded as UTF-8, so non-ASCII names keep their characters, unlike
            // the password below.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
        }

        private static string GetPasswordMd5Encode(string password)
        {
            // Create a new MD5CryptoServiceProvider object.
            using (MD5 md5 = MD5.Create())
            {
                // Convert a string to an ASCII encoded byte array 
                // and compute its hash.
                byte[] input = Encoding.ASCII.GetBytes(password);
                // The input was encoded as ASCII, where each non-ASCII character becomes '?', so
                // passwords that differ only in such characters produce the same hash.
                byte[] hashBytes = md5.ComputeHash(input);

                // Convert the array of hexadecimal values into a 
                // hexadecimal string.
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    // "X2" writes each of the 16 hash bytes as two uppercase hex digits (byte 10
                    // becomes "0A"), giving 32 characters.
                    sb.Append(hashBytes[i].ToString("X2"));
                }

                return sb.ToString();
            }
        }

        private static string Request(string requestUrl, out string errormsg)
        {
            // Assigned before the try, so the out parameter is set on every path.
            errormsg = string.Empty;
            try
            {
                IRestResponse restresponse = GetRestRequest(requestUrl);
                // Only 200 counts as success; other 2xx codes such as 204 fall into the error
                // branch.
                if (restresponse.StatusCode == HttpStatusCode.OK)
                {
                    return restresponse.Content;
                }
                else
                {
                    // SingleOrDefault throws if the response carries two headers with this name.
                    // If there is none, it yields null and the versioning check is skipped.
                    Parameter parameter = restresponse.Headers.SingleOrDefault(s => s.Name == "X-HCP-ErrorMessage");
                    if (parameter != null && parameter.Value != null && parameter.Value.ToString().Contains("Unacceptable parameter: version"))
                    {
                        errormsg = "Versioning is disabled on this namespace";
                        CheckServerVersion = false;
                        // Returns an empty string rather than null, so callers treat this as
                        // success. GetEntryDetails turns "" into an empty list, while errormsg
                        // still explains why.
                        return "";
                    }
                    Log.WriteLine(LogLevel.Debug, "HCPRestAPI", "Error on performing API request for URL: " + requestUrl + " StatusCode: '" + restresponse.StatusCode.ToString() + "' Status Description: " + restresponse.StatusDescription);

                    errormsg = restresponse.StatusDescription;
                    // Null marks failure; the listing methods then log errormsg.
                    return null;
                }

            }
            catch (Exception)
            {

                throw;
            }

        }

        public static bool Connect(string namespaceurl, string username, string password)
        {
            // Both values are stored before the probe, because GetRestRequest reads NameSpaceUrl
            // and the token.
            NameSpaceUrl = namespaceurl;
            SetAuthorizationToken(username, password);


            // Probes "rest/" relative to the namespace URL. Any status other than 200, including a
            // transport failure, returns false.
            IRestResponse restresponse = GetRestRequest("rest/");
            if (restresponse.StatusCode == HttpStatusCode.OK)
            {
                //Namespace version
                ServerVersion = restresponse.Server;

                return true;
            }
            else
            {
                _AuthorizationToken = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Check Over all namespace versioning
        /// </summary>
        public static void CheckNameSpaceVersioning(string docName, string docUrl, out string errormsg)
        {
            try
            {
                // Only the side effects matter: the content is discarded, and errormsg and
                // CheckServerVersion tell the caller whether versioning is enabled.
                docUrl = docUrl + "?version=list";
                Request(docUrl, out errormsg);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get Folder
        /// </summary>
        public static List<APIResponseEntryDetail> GetSubFolders(string folderName, string folderUrl, string logName, out string errormsg)
        {
            List<APIResponseEntryDetail> entryDetails = new List<APIResponseEntryDetail>();
            try
            {
                var response = Request(folderUrl, out errormsg);

                if (response != null)
                {
                    // Keeps only entries whose type attribute parsed as directory.
                    entryDetails = HCPUtils.GetEntryDetails(response).FindAll(s => s.EntryType == APIResponseEntryType.directory);
                }
                else
                {
                    Log.WriteLine(LogLevel.Debug, logName, "Failed retrieving folders of folder '{0}', Error message: '{1}'", folderName, errormsg);
                }

                // A failed request yields an empty list rather than null, so callers must read
                // errormsg to tell a failure from an empty folder.
                return entryDetails;
            }
            catch (Exception)
            {

                throw;
            }

        }

        /// <summary>
        /// Get Files
        /// </summary>
        public static List<APIResponseEntryDetail> GetFolderDocuments(string folderName, string folderUrl, string logName, out string errormsg)
        {
            List<APIResponseEntryDetail> entryDetails = new List<APIResponseEntryDetail>();
            try
            {
                var response = Request(folderUrl, out errormsg);

                if (response != null)
                {
                    // Keeps only object entries; directories and unrecognised types are dropped.
                    entryDetails = HCPUtils.GetEntryDetails(response).FindAll(s => s.EntryType == APIResponseEntryType.@object);
                }
                else
                {
                    Log.WriteLine(LogLevel.Debug, logName, "Failed retrieving Items of folder '{0}', Error message: '{1}'", folderName, errormsg);
                }

                return entryDetails;
            }
            catch (Exception)
            {

                throw;
            }

        }

        /// <summary>
        /// Get file versions
        /// </summary>
        public static List<APIResponseEntryDetail> GetDocumentVersions(string docName, string docUrl, string logName, out string errormsg)
        {
            List<APIResponseEntryDetail> entryDetails = new List<APIResponseEntryDetail>();
            try
            {
                // "?version=list" is appended directly, so docUrl must not already carry a query
                // string.
                docUrl = docUrl + "?version=list";
                var response = Request(docUrl, out errormsg);

                if (response != null)
                {
                    // Each version is listed as an object entry. When versioning is refused,
                    // Request returns "" and the result is an empty list.
                    entryDetails = HCPUtils.GetEntryDetails(response).FindAll(s => s.EntryType == APIResponseEntryType.@object);
                }
                else
                {
                    Log.WriteLine(LogLevel.Debug, logName, "Failed retrieving Versions of item '{0}', Error message: '{1}'", docName, errormsg);
                }

                return entryDetails;
            }
            catch (Exception)
            {

                throw;
            }

        }

        /// <summary>
        /// Get Document acl detail
        /// </summary>
        public static List<APIResponseDocGrantDetail> GetDocumentACL(string docName, string docUrl, string logName, out string errormsg)
        {
            List<APIResponseDocGrantDetail> entryDetails = new List<APIResponseDocGrantDetail>();
            try
            {
                docUrl = docUrl + "?type=acl";
                var response = Request(docUrl, out errormsg);

                if (response != null)
                {
                    entryDetails = HCPUtils.GetDocAclDetails(response);
                }
                else
                {
                    // Unlike the listing methods, a failed ACL fetch is logged at Error level.
                    Log.WriteLine(LogLevel.Error, logName, "Failed retrieving ACL of Item '{0}', Error message: '{1}'", docName, errormsg);
                }

                return entryDetails;
            }
            catch (Exception)
            {

                throw;
            }

        }

        /// <summary>
        /// Get document custom metadata
        /// </summary>
        public static string GetDocumentCustomMetadata(string url, string annotation, out string errormsg)
        {
            try
            {
                // The annotation is appended to the query string unencoded, so it must already be
                // URL-safe.
                url = url + "?type=custom-metadata&annotation=" + annotation;
                var response = Request(url, out errormsg);
                // Returns the raw custom metadata text on success, "" in the versioning case and
                // null on other failures.
                return response;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static byte[] DownloadFile(string requestUrl, out string errormsg)
        {
            try
            {
                errormsg = string.Empty;
                // Calls GetRestRequest directly and so skips Request's X-HCP-ErrorMessage
                // handling. RawBytes keeps the body undecoded, so binary content survives.
                IRestResponse restresponse = GetRestRequest(requestUrl);
                if (restresponse.StatusCode == HttpStatusCode.OK)
                {
                    return restresponse.RawBytes;
                }
                else
                {
                    errormsg = restresponse.StatusDescription;
                    return null;
                }
            }
            catch (Exception)
            {

                throw;
            }


        }

        /// <summary>
        /// To get BuildHcpQuery
        /// </summary>
        public static IRestResponse GetMetaDataRequest(string baseUrl, Folder folder, string query, string changeTimeMilliseconds)
        {
            try
            {
                // Uses the caller's baseUrl instead of NameSpaceUrl, but still sends the token set
                // by Connect.
                RestClient client = new RestClient(baseUrl);
                client.Timeout = -1;
                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", _AuthorizationToken);
                request.AddHeader("Content-Type", "application/xml");
                // The query body is XML, while JSON is requested for the response.
                request.AddHeader("Accept", "application/json");
                request.AddParameter("application/xml", HCPAnalyzer.GetMetaQuery(folder, query, changeTimeMilliseconds), ParameterType.RequestBody);
                IRestResponse restresponse = client.Execute(request);

                // Non-200 responses are only logged. The response is returned either way, so the
                // caller must check StatusCode.
                if (!restresponse.StatusCode.Equals(HttpStatusCode.OK))
                    Log.WriteLine(LogLevel.Debug, "HCPMetaDataQueryAPI", restresponse.StatusCode.ToString() + ", " + restresponse.ErrorMessage);

                return restresponse;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

    }
}
