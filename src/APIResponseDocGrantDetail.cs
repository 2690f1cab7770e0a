/*
 * Holds one grant as a name, a type and a list of permission strings; the constructor starts
 * Permissions as an empty list rather than null.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.Common.EcmHCPExporter
{
    public class APIResponseDocGrantDetail
    {
        public APIResponseDocGrantDetail()
        {
            this.Permissions = new List<string>();
        }
        public string Name { get; set; }
        public string Type { get; set; }
        public List<string> Permissions { get; set; }
    }

}
