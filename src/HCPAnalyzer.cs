/*
 * Builds query text fragments and an XML query request for a search service, and walks folder
 * trees through a REST wrapper to gather object size strings. CreateBasicPropertiesQuery and
 * CreateCustomMetaDataQuery turn an array of filter values and a condition operator into query
 * syntax. Ranges are written as "[a TO b]", with "*" for an open end. GetMetaQuery appends a
 * change-time bound and an optional path clause, then wraps the query in a queryRequest document.
 * The two recursive walkers list a folder's documents, add sizes to a caller-supplied collection,
 * then descend into subfolders, logging and skipping failures per document and per subfolder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmHCPExporter
{
    /// <summary>
    /// Holds no fields besides the LogName constant, so every method works only on its arguments,
    /// the REST helper and the collections passed in.
    /// </summary>
    public static class HCPAnalyzer
    {

        /// <summary>
        /// Passed as the log source to every Log.WriteLine and HCPRestAPI call in this class.
        /// </summary>
        internal const string LogName = "HCPExporter";
        /// <summary>
        /// Returns a fragment that starts with a colon followed by the value expression; a property
        /// type the switch does not handle yields just ":". Index 0 is the single or lower value
        /// and index 1 the upper value, so InRange needs at least two elements and every other
        /// branch at least one.
        /// </summary>
        public static string CreateBasicPropertiesQuery(PropertyType propertyType, Array filterValueProcessesValues,
                                                        ConditionOperator conditionOperator)
        {
            string fv = string.Empty;
            fv += ":";

            switch (propertyType)
            {
                case PropertyType.DateTime:
                    if (conditionOperator == ConditionOperator.InRange)
                    {
                        // Each date is written as yyyy-MM-dd, a literal T, then HH:mm:ss, so
                        // seconds are the finest unit and milliseconds are dropped.
                        string FromDate = ((DateTime)filterValueProcessesValues.GetValue(0)).ToString("yyyy-MM-dd") +
                                          "T" + ((DateTime)filterValueProcessesValues.GetValue(0)).ToString("HH:mm:ss");
                        string ToDate = ((DateTime)filterValueProcessesValues.GetValue(1)).ToString("yyyy-MM-dd") + "T" +
                                        ((DateTime)filterValueProcessesValues.GetValue(1)).ToString("HH:mm:ss");
                        fv += "[" + FromDate + " TO " + ToDate + "]";
                    }
                    else if (conditionOperator == ConditionOperator.GreaterEquals)
                    {
                        string FromDate = ((DateTime)filterValueProcessesValues.GetValue(0)).ToString("yyyy-MM-dd") +
                                          "T" + ((DateTime)filterValueProcessesValues.GetValue(0)).ToString("HH:mm:ss");
                        // GreaterEquals leaves the upper end open, giving ":[from TO * ]".
                        fv += "[" + FromDate + " TO * ]";
                    }
                    else if (conditionOperator == ConditionOperator.LessEquals)
                    {
                        string ToDate = ((DateTime)filterValueProcessesValues.GetValue(0)).ToString("yyyy-MM-dd") + "T" +
                                        ((DateTime)filterValueProcessesValues.GetValue(0)).ToString("HH:mm:ss");
                        // LessEquals leaves the lower end open, giving ":[ * TO to ]".
                        fv += "[ * TO " + ToDate + " ]";
                    }
                    else
                    {
                        string ToDate = ((DateTime)filterValueProcessesValues.GetValue(0)).ToString("yyyy-MM-dd") + "T" +
                                        ((DateTime)filterValueProcessesValues.GetValue(0)).ToString("HH:mm:ss");
                        // Any other operator, Equals included, matches the single timestamp as
                        // quoted text.
                        fv += "\"" + ToDate + "\"";
                    }
                    break;

                case PropertyType.Integer:

                    // Integers are added unquoted; ranges and comparisons are written as for dates.
                    if (conditionOperator == ConditionOperator.InRange)
                        fv += "[" + filterValueProcessesValues.GetValue(0) + " TO " + filterValueProcessesValues.GetValue(1) + "]";
                    else if (conditionOperator == ConditionOperator.GreaterEquals)
                        fv += "[" + filterValueProcessesValues.GetValue(0) + " TO * ]";
                    else if (conditionOperator == ConditionOperator.LessEquals)
                        fv += "[ * TO " + filterValueProcessesValues.GetValue(0) + " ]";
                    else
                        fv += (filterValueProcessesValues.GetValue(0)).ToString();
                    break;

                // These six types share one branch, so Decimal, Boolean and Enum values take the
                // string path too; in the Equals, wildcard and fallback branches the value is cast
                // straight to string and must already be a string in the array, or the cast
                // throws.
                case PropertyType.Text:
                case PropertyType.User:
                case PropertyType.String:
                case PropertyType.Decimal:
                case PropertyType.Boolean:
                case PropertyType.Enum:
                    if (conditionOperator == ConditionOperator.Equals)
                    {
                        fv += "\"" + (string)filterValueProcessesValues.GetValue(0) + "\"";
                    }
                    else if ((conditionOperator == ConditionOperator.StartsWith) ||
                             (conditionOperator == ConditionOperator.EndsWith))
                    {
                        // StartsWith becomes a trailing wildcard, e.g. ":abc*", and EndsWith a leading one, ":*abc".
                        fv += conditionOperator == ConditionOperator.EndsWith ? "*" + (string)filterValueProcessesValues.GetValue(0) : (string)filterValueProcessesValues.GetValue(0) + "*";
                    }
                    else if ((conditionOperator == ConditionOperator.In) ||
                             (conditionOperator == ConditionOperator.NotIn))
                    {
                        string fvs = string.Empty;
                        // Each value is prefixed with " +" and left unquoted, so values a and b
                        // give ":( +a +b)"; In and NotIn produce the same text here.
                        fvs = FilterHelpers.ObjectToStringArray(filterValueProcessesValues).Aggregate(fvs,
                                                                                                      (current, str) =>
                                                                                                      current + " +" +
                                                                                                      str);
                        fv += "(" + fvs + ")";
                    }
                    else
                    {
                        // Remaining operators fall back to an exact quoted match, the same as
                        // Equals.
                        fv += "\"" + (string)filterValueProcessesValues.GetValue(0) + "\"";
                    }
                    break;
                // OMTEXT supports only list and exact matching, so StartsWith and EndsWith get
                // quoted exact text here rather than wildcards.
                case PropertyType.OMTEXT:
                    if ((conditionOperator == ConditionOperator.In) ||
                        (conditionOperator == ConditionOperator.NotIn))
                    {
                        string fvs = string.Empty;
                        fvs = FilterHelpers.ObjectToStringArray(filterValueProcessesValues).Aggregate(fvs,
                                                                                                      (current, str) =>
                                                                                                      current + " +" +
                                                                                                      str);
                        fv += "(" + fvs + ")";
                    }
                    else
                    {
                        fv += "\"" + (string)filterValueProcessesValues.GetValue(0) + "\"";
                    }
                    break;

            }
            return fv;
        }


        /// <summary>
        /// Builds one customMetadataContent clause per value, wrapping each value as
        /// "propertyId.value.propertyId" in quotes, and places the include text verbatim before
        /// every clause.
        /// </summary>
        public static string CreateCustomMetaDataQuery(Array filterValueProcessesValues,
                                                       ConditionOperator conditionOperator, string include,
                                                       string propertyId)
        {
            string fv = string.Empty;
            if (conditionOperator == ConditionOperator.In || conditionOperator == ConditionOperator.NotIn)
            {
                // For include " +", propertyId p and values a and b, the result is `
                // +customMetadataContent:"p.a.p" +customMetadataContent:"p.b.p"`; In and NotIn are
                // treated alike.
                fv = FilterHelpers.ObjectToStringArray(filterValueProcessesValues).Aggregate(fv,
                                                                                             (current, str) =>
                                                                                             current + include +
                                                                                             "customMetadataContent:\"" +
                                                                                             propertyId + "." + str +
                                                                                             "." + propertyId + "\"");
            }
            else
            {
                // Other operators use only the first value, which must be a string; an empty array
                // makes GetValue(0) throw.
                fv += include + "customMetadataContent:\"" + propertyId + "." +
                      (string)filterValueProcessesValues.GetValue(0) + "." + propertyId + "\"";
            }
            return fv;
        }

        /// <summary>
        /// Adds the change-time bound to the caller's query, restricts it to the folder's path when
        /// the folder is a directory, and wraps everything in a queryRequest body sorted by
        /// changeTimeMilliseconds with verbose output.
        /// </summary>
        public static string GetMetaQuery(Folder folder,string query, string changeTimeMilliseconds)
        {
            String fullpath = folder.Path;
            // The range is open at the top, so it selects objects from changeTimeMilliseconds
            // onward; the value is inserted as given.
            query += " +changeTimeMilliseconds:[" + changeTimeMilliseconds + " TO *]";
            // The path clause is added only when the type property reads exactly "directory";
            // other folders get just the time filter.
            if (folder.GetPropertyValue(HCPProperties.Type).ToString() == "directory")
            {
                // Drops everything before the first '/', so "ns/docs/a" becomes "/docs/a"; a path
                // with no '/' makes IndexOf return -1 and Remove throw.
                fullpath = fullpath.Remove(0, fullpath.IndexOf('/'));
                query += " +objectPath:\"" + fullpath+ "\"";
            }
            return "<queryRequest><object><query>" + query +
                        "</query><sort>changeTimeMilliseconds</sort><verbose>true</verbose></object></queryRequest>";
        }

        /// <summary>
        /// Adds the size attribute of every version of every document, then recurses into each
        /// subfolder unless hasChildren is true. Duplicate size strings are kept. Recursive calls
        /// always pass false, so hasChildren limits only the top call.
        /// </summary>
        public static void RecursiveAllVersionsObjectsOfFoldersUsingRestApiForAllVersions(string folderName, string folderRestPath,
ICollection<string> countSize, bool hasChildren = false)
        {
            string statusCodeDocuments, statusCodeFolders;

            // The listing call sits outside the try, so a failure here leaves this method; in a
            // recursive call the parent's loop catches and logs it.
            foreach (var document in HCPRestAPI.GetFolderDocuments(folderName, folderRestPath, LogName, out statusCodeDocuments))
            {
                // A failure on one document is logged and the loop moves on, and sizes already
                // added for that document's earlier versions stay in countSize.
                try
                {
                    // get all versions of document.
                    string statusCodeDocumentVersion;
                    // A document's version path is the folder's REST path plus "/" and the
                    // document's URL segment.
                    foreach (APIResponseEntryDetail version in HCPRestAPI.GetDocumentVersions(document.EntryUrl, folderRestPath + "/" + document.EntryUrl, LogName, out statusCodeDocumentVersion))
                    {
                        countSize.Add(version.Attributes["size"]);
                    }

                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.ERROR, LogName, "Failed retrieving items of folder '{0}''", folderName, ex);
                }

            }
            // stop recursion this folder has children and dont don't drill down
            if (hasChildren)
            {
                return;
            }

            // for each folder go recursively on all folders and count the sizes.
            foreach (APIResponseEntryDetail currentSubFolder in HCPRestAPI.GetSubFolders(folderName, folderRestPath, LogName, out statusCodeFolders))
            {
                // The inner try-catch is for allowing access to other folders has the no enough permissions.
                try
                {
                    // The child REST path appends the entry's URL segment, while the entry's name
                    // is passed as folderName.
                    string subFolderRestPath = folderRestPath + "/" + currentSubFolder.EntryUrl;
                    RecursiveAllVersionsObjectsOfFoldersUsingRestApiForAllVersions(currentSubFolder.EntryName, subFolderRestPath, countSize, false);
                }
                catch (Exception ex)
                {
                    // statusCodeFolders holds the status of this folder's GetSubFolders call, not
                    // one from the failed child.
                    Log.WriteLine(LogLevel.ERROR, LogName, "Failed retrieving sub-folders of folder '{0}', Error message: '{1}'", folderName, statusCodeFolders, ex);
                }
            }
        }



        /// <summary>
        /// Follows the same walk as the all-versions method but counts one size per document. It
        /// also records in allSubFolders the REST path of every subfolder reached.
        /// </summary>
        public static void RecursiveObjectAndSubFolderOfFoldersUsingRestApiForCurrentVersion(string folderName, string folderRestPath, ICollection<string> allSubFolders,
                                                                                            ICollection<string> countSize, bool hasChildren = false)
        {
            string statusCodeDocuments, statusCodeFolders;

            foreach (var document in HCPRestAPI.GetFolderDocuments(folderName, folderRestPath, LogName, out statusCodeDocuments))
            {
                try
                {
                    // get current version of document.
                    string statusCodeDocumentVersion;
                    List<APIResponseEntryDetail> documentVersions = HCPRestAPI.GetDocumentVersions(document.EntryUrl, folderRestPath + "/" + document.EntryUrl, LogName, out statusCodeDocumentVersion);

                    // The last entry of the version list is taken as the current version; a
                    // document with no versions listed falls back to the size on its own folder
                    // entry.
                    if (documentVersions.Count() > 0)
                    {
                        // just current version of object.
                        APIResponseEntryDetail version = documentVersions[(documentVersions.Count() - 1)];
                        countSize.Add(version.Attributes["size"]);
                    }
                    else
                    {
                        countSize.Add(document.Attributes["size"]);
                    }

                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.ERROR, LogName, "Failed retrieving current version of items of folder '{0}''", folderName, ex);
                }

            }

            // stop recursion this folder has children and dont don't drill down
            if (hasChildren)
            {
                return;
            }
            
            // for each folder go recursively on all folders and count the sizes.
            foreach (APIResponseEntryDetail currentSubFolder in HCPRestAPI.GetSubFolders(folderName, folderRestPath, LogName, out statusCodeFolders))
            {
                // The inner try-catch is for allowing access to other folders has the no enough permissions.
                try
                {
                    string subFolderRestPath = folderRestPath + "/" + currentSubFolder.EntryUrl;
                    // The path is recorded before recursing, so it stays in allSubFolders even if
                    // walking that subfolder fails; the starting folder itself is never added.
                    allSubFolders.Add(subFolderRestPath);
                    // Here the entry's URL segment, not its name, is passed as folderName.
                    RecursiveObjectAndSubFolderOfFoldersUsingRestApiForCurrentVersion(currentSubFolder.EntryUrl, subFolderRestPath, allSubFolders, countSize, false);
                }
                catch (Exception ex)
                {
                    // As in the all-versions walk, the logged status comes from this folder's
                    // subfolder listing.
                    Log.WriteLine(LogLevel.ERROR, LogName, "Failed retrieving sub-folders of folder '{0}', Error message: '{1}'", folderName, statusCodeFolders, ex);
                }
            }
            
        }


    }
}
