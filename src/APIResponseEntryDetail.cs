/*
 * Describes one listed entry by name, type and URL, together with a string-to-string attribute map
 * that callers can fill in.
 */
using System.Collections.Generic;

namespace Talnelio.Common.EcmHCPExporter
{
    public class APIResponseEntryDetail
    {
        /// <summary>
        /// The path argument is stored as EntryUrl exactly as given, and the attribute map is
        /// created empty so entries can be added at once.
        /// </summary>
        public APIResponseEntryDetail(string entryName, APIResponseEntryType entryType, string path)
        {
            this.EntryName = entryName;
            this.EntryType = entryType;
            this.EntryUrl = path;
            this.Attributes = new Dictionary<string, string>();

        }

        public string EntryName
        {
            get;
            set;
        }
        public APIResponseEntryType EntryType
        {
            get;
            set;
        }
        public string EntryUrl
        {
            get;
            set;
        }

        public Dictionary<string,string> Attributes { get; set; }
    }

}
