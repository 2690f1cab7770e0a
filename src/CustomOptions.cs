/*
 * Defines the exporter's option set and two ways to obtain it. CustomOptions is serialized to XML
 * through Utils, and its three Get methods change only the Password element of that XML: they
 * either drop it or replace it with the Utils.EncryptString or Utils.DecryptString result, and in
 * the last two cases read a fresh CustomOptions back. CustomOptionsParser builds an instance from
 * a configuration XmlNode, reading each setting from an attribute or from a child element of the
 * same name.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmHCPExporter
{
    [Serializable]
    public class CustomOptions : ICustomOptions
    {
        public string NamespaceUrl;
        public string Username;
        public string Password;
        /// <summary>
        /// The parser below sets neither this nor TimeZoneInfoId, so parsed options carry false and
        /// null for them.
        /// </summary>
        public bool RememberPassword;
        public bool ExportACL;
        public bool ExportVersions;
        public bool ExportCustomMetadata;
        public string TimeZoneInfoId;
        public bool FilterVersions;

        /// <summary>
        /// Returns the serialized fields without the root wrapper and without the Password element,
        /// as a run of sibling elements such as NamespaceUrl and Username; the XPath expects the
        /// root element to be named CustomOptions.
        /// </summary>
        public string GetPasswordFreeCustomOptions()
        {
            string customOptions = Utils.SerializeToXml(this);
            XmlDocument customerOptionsDocument = new XmlDocument();
            customerOptionsDocument.LoadXml(customOptions);
            XPathNavigator xPathNavigator = customerOptionsDocument.CreateNavigator();
            XPathNavigator passwordNode = xPathNavigator.SelectSingleNode("CustomOptions/Password");
            // The element may be missing, so it is removed only when found.
            if (passwordNode != null)
                passwordNode.DeleteSelf();
            return xPathNavigator.SelectSingleNode("CustomOptions").InnerXml;
        }

        /// <summary>
        /// Returns a new CustomOptions whose Password holds the encrypted form; this instance's
        /// fields are not touched, because only the XML text is changed before it is read back.
        /// </summary>
        public object GetPasswordEncryptedCustomOptions()
        {
            string customOptions = Utils.SerializeToXml(this);
            XmlDocument customerOptionsDocument = new XmlDocument();
            customerOptionsDocument.LoadXml(customOptions);
            XPathNavigator xPathNavigator = customerOptionsDocument.CreateNavigator();
            XPathNavigator passwordNode = xPathNavigator.SelectSingleNode("CustomOptions/Password");
            if (passwordNode != null)
                passwordNode.SetValue(Utils.EncryptString(passwordNode.Value));
            // OuterXml keeps the CustomOptions root so DeserializeFromXml can rebuild the type,
            // unlike the InnerXml returned by GetPasswordFreeCustomOptions.
            return Utils.DeserializeFromXml(xPathNavigator.SelectSingleNode("CustomOptions").OuterXml, typeof(CustomOptions));
        }
        /// <summary>
        /// Same round trip as the encrypted variant, with Utils.DecryptString applied to the stored
        /// Password value instead.
        /// </summary>
        public object GetPasswordDecryptedCustomOptions()
        {
            string customOptions = Utils.SerializeToXml(this);
            XmlDocument customerOptionsDocument = new XmlDocument();
            customerOptionsDocument.LoadXml(customOptions);
            XPathNavigator xPathNavigator = customerOptionsDocument.CreateNavigator();
            XPathNavigator passwordNode = xPathNavigator.SelectSingleNode("CustomOptions/Password");
            if (passwordNode != null)
                passwordNode.SetValue(Utils.DecryptString(passwordNode.Value));
            return Utils.DeserializeFromXml(xPathNavigator.SelectSingleNode("CustomOptions").OuterXml, typeof(CustomOptions));
        }
    }

    /// <summary>
    /// Used where options come from an XML configuration node rather than the wizard; unspecified
    /// booleans default to true for the three Export flags and to false for FilterVersions, and
    /// strings default to empty.
    /// </summary>
    class CustomOptionsParser : ICustomOptionsParser
    {
        #region ICustomOptionsParser Members

        public object GetCustomOptions(XmlNode node)
        {
            return new CustomOptions
            {
                ExportACL = GetBoolValue(node, "ExportACL", true),
                ExportVersions = GetBoolValue(node, "ExportVersions", true),
                ExportCustomMetadata = GetBoolValue(node, "ExportCustomMetadata", true),
                Username = GetStringValue(node, "Username", ""),
                Password = GetStringValue(node, "Password", ""),
                NamespaceUrl = GetStringValue(node, "NamespaceUrl", ""),
                FilterVersions = GetBoolValue(node, "FilterVersions", false)
            };
        }

        #endregion


        /// <summary>
        /// Checks the attribute first: a non-empty attribute decides alone, parsed by bool.TryParse
        /// (case-insensitive True or False), or else the default is used. A missing or empty
        /// attribute falls through to a child element of the same name. Example: ExportACL="" with
        /// a child element ExportACL holding false gives false, while ExportACL="yes" gives the
        /// default true without ever reading the element.
        /// </summary>
        private static bool GetBoolValue(XmlNode node, string name, bool defaultVal)
        {
            bool val;
            // XmlNode.Attributes is null for nodes that are not elements, so node must be an
            // element here and in GetStringValue.
            XmlAttribute attr = node.Attributes[name];
            if (attr != null)
            {
                string sVal = attr.Value;
                if (!String.IsNullOrEmpty(sVal))
                {
                    if (bool.TryParse(sVal, out val))
                    {
                        return val;
                    }
                    return defaultVal;
                }
            }
            XmlNode valNode = node.SelectSingleNode(name);
            if (valNode != null)
            {
                if (bool.TryParse(valNode.InnerText, out val))
                {
                    return val;
                }
                return defaultVal;
            }
            return defaultVal;
        }

        /// <summary>
        /// Unlike GetBoolValue, any attribute that exists wins even when it is empty: Username=""
        /// returns an empty string even if a Username child element holds a value. InnerText joins
        /// all text beneath the child element.
        /// </summary>
        private static string GetStringValue(XmlNode node, string name, string defaultVal)
        {
            XmlAttribute attr = node.Attributes[name];
            if (attr != null)
            {
                return attr.Value;
            }
            XmlNode valNode = node.SelectSingleNode(name);
            if (valNode != null)
            {
                return valNode.InnerText;
            }
            return defaultVal;
        }
    }
}
