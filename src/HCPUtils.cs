/*
 * Turns the XML bodies returned by HCPRestAPI into detail objects: GetEntryDetails reads a
 * directory or version listing, and GetDocAclDetails reads an ACL. GetRootFolderName derives a
 * capitalised name from the first host label of a namespace URL. SaveFile writes downloaded bytes
 * to disk. The two parsers rethrow any error, while the last two methods swallow errors and return
 * an empty string or false.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.IO;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmHCPExporter
{
    public enum APIResponseEntryType
    {
        directory, @object, unknown
    }

    public static class HCPUtils
    {
        public static List<APIResponseEntryDetail> GetEntryDetails(string response)
        {
            try
            {
                List<APIResponseEntryDetail> list = new List<APIResponseEntryDetail>();
                // Null or empty content, including the "" that Request returns when versioning is
                // refused, gives an empty list without parsing.
                if (!string.IsNullOrEmpty(response))
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, LoadXml does not fetch external DTDs or entities
                    // referenced by the response.
                    doc.XmlResolver = null;
                    doc.LoadXml(response);
                    // Selects only direct children of the root named entry; deeper elements are
                    // not visited.
                    var entries = doc.DocumentElement.SelectNodes("entry");
                    if (entries != null)
                    {
                        foreach (XmlNode entry in entries)
                        {
                            // If urlName, utf8Name or type is missing, the indexer returns null
                            // and .Value throws, which aborts the whole list.
                            string uri = entry.Attributes["urlName"].Value;
                            string name = entry.Attributes["utf8Name"].Value;
                            APIResponseEntryType etype = APIResponseEntryType.unknown;
                            // On failure, TryParse leaves etype at the default value 0, which is
                            // directory. That is why it is reset to unknown explicitly.
                            if (!Enum.TryParse<APIResponseEntryType>(entry.Attributes["type"].Value, out etype))
                                etype = APIResponseEntryType.unknown;
                            APIResponseEntryDetail details = new APIResponseEntryDetail(name, etype, uri);

                            //Store all Attributes in the Dictionary.
                            foreach (XmlAttribute attr in entry.Attributes)
                            {
                                // Every attribute, including the three read above, is copied under
                                // its own name.
                                details.Attributes.Add(attr.Name, attr.Value);
                            }

                            list.Add(details);
                        }
                    }

                }

                return list;
            }
            catch (Exception)
            {

                throw;
            }
        }

        public static List<APIResponseDocGrantDetail> GetDocAclDetails(string response)
        {
            try
            {
                List<APIResponseDocGrantDetail> list = new List<APIResponseDocGrantDetail>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                // Unlike GetEntryDetails, there is no empty check: null or empty content makes
                // LoadXml throw, and the exception is rethrown.
                doc.LoadXml(response);

                var entries = doc.DocumentElement.SelectNodes("grant");
                if (entries != null)
                {
                    foreach (XmlNode entry in entries)
                    {
                        // Each grant needs a grantee with name and type children; if one is
                        // missing, a NullReferenceException is thrown.
                        XmlNode grantee = entry.SelectSingleNode("grantee");
                        APIResponseDocGrantDetail details = new APIResponseDocGrantDetail()
                        {
                            Name = grantee.SelectSingleNode("name").InnerText,
                            Type = grantee.SelectSingleNode("type").InnerText
                        };

                        XmlNode permissions = entry.SelectSingleNode("permissions");
                        // A grant without a permissions element still yields an entry, with an
                        // empty permission list.
                        if (permissions != null)
                        {
                            foreach (XmlNode permission in permissions.SelectNodes("permission"))
                            {
                                details.Permissions.Add(permission.InnerText);
                            }
                        }


                        list.Add(details);
                    }

                }

                return list;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get root folder name
        /// </summary>
        public static string GetRootFolderName(string namespaceurl)
        {
            try
            {
                var httpstartposition = namespaceurl.IndexOf(@"//");
                var domainnameendposition = namespaceurl.IndexOf(@".");

                if (httpstartposition == -1)
                    return string.Empty;

                if (domainnameendposition == -1)
                    return string.Empty;

                int domainnamestartposition = httpstartposition + 2;
                // A "." at or before the host start gives an empty result. This check also
                // guarantees at least one character for Substring(0, 1).
                if (domainnamestartposition >= domainnameendposition)
                    return string.Empty;

                var domainname = namespaceurl.Substring(domainnamestartposition, (domainnameendposition - domainnamestartposition));
                return (domainname.Substring(0, 1).ToUpper()) + (domainname.Substring(1).ToLower());
            }
            catch (Exception)
            {
            }

            // Reached only through the empty catch, for example when the URL is null.
            return string.Empty;
        }

        public static bool SaveFile(byte[] rawByte, string name, string destinationPath, string filename)
        {
            // Joins destinationPath and filename with a backslash. FileMode.Create overwrites an
            // existing file before the whole array is written.
            try
            {
                //Save file
                using (var stream = new FileStream(destinationPath + "\\" + filename, FileMode.Create, FileAccess.Write))
                {
                    stream.Write(rawByte, 0, rawByte.Length);
                    return true;
                }

            }
            catch (Exception ex)
            {
                // Any failure ends here and returns false, including a null array or a missing
                // destination folder. name is used only in this log message.
                Log.WriteLine(LogLevel.Error, "HCPUtils", "DownloadItem(): Failed downloading item '{0}'", name, ex);
            }

            return false;
        }

    }
}
