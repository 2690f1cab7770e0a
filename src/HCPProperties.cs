/*
 * Declares the property descriptors the HCP exporter works with, as static Property fields that
 * stay null until InitializeProperties assigns them. Each descriptor is built from two strings and
 * a PropertyType. HCPPropertySets.InitializePropertySets adds these same objects to its sets, so
 * InitializeProperties must run first. Calling it again creates new instances, and sets built
 * earlier keep referring to the old ones.
 */
using System;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmHCPExporter
{
    public static class HCPProperties
    {
        internal static Property TitleProperty;
        internal static Property ChangeTimeProperty;
        internal static Property ModifiedProperty;
        internal static Property FileSizeProperty;
        internal static Property OwnerProperty;
        internal static Property FolderPath;
        internal static Property StatusProperty;
        internal static Property ParentFolderName;
        internal static Property WebUrlProperty;

        /// <summary>
        /// Apart from Type, which every set includes, the descriptors in this group that
        /// HCPPropertySets uses go only into the document property set.
        /// </summary>
        internal static Property Retention;
        internal static Property RetentionClass;
        internal static Property Hash;
        internal static Property Domain;
        internal static Property Dpl;
        internal static Property Ingested;
        internal static Property Replicated;
        internal static Property Url;
        internal static Property Name;
        internal static Property Type;
        internal static Property HashScheme;
        internal static Property Hold;
        internal static Property Shred;
        internal static Property Index;
        internal static Property HasCustomMetadata;
        internal static Property CustomMetadata;
        internal static Property CustomMetadataAnotations;
        internal static Property HasACL;

        /// <summary>
        /// State and Version are added only to the document property set.
        /// </summary>
        internal static Property State;
        internal static Property Version;

        /// <summary>
        /// RestPath and URLPathOnHCP, together with TitleProperty, FolderPath and Type, are the
        /// five descriptors that every set in HCPPropertySets contains.
        /// </summary>
        internal static Property RestPath;
        internal static Property URLPathOnHCP;

        internal static void InitializeProperties()
        {
            // The first string does not always match the field name, for example "restURL" for
            // RestPath and "HCPURLPath" for URLPathOnHCP. Its casing also varies: "Ingested",
            // "Name" and "State" start with a capital letter.
            TitleProperty = new Property("title", "Title", PropertyType.Text);
            ChangeTimeProperty = new Property("changeTime", "Change Time", PropertyType.DateTime);
            ModifiedProperty = new Property("modified", "Modified", PropertyType.DateTime);
            FileSizeProperty = new Property("fileSize", "File Size", PropertyType.Binary);
            OwnerProperty = new Property("owner", "Owner", PropertyType.User);
            FolderPath = new Property("folderPath", "Folder Path", PropertyType.Link);
            StatusProperty = new Property("status", "Status", PropertyType.Text);
            ParentFolderName = new Property("parentFolderName", "Parent Folder Name", PropertyType.Text);
            WebUrlProperty = new Property("weburl", "Web Url", PropertyType.Link);
            Retention = new Property("retention", "Retention", PropertyType.Text);
            RetentionClass = new Property("retentionClass", "Retention Class", PropertyType.Text);
            Hash = new Property("hash", "Hash", PropertyType.Text);
            Domain = new Property("domain", "Domain", PropertyType.Text);
            Dpl = new Property("dpl", "Dpl", PropertyType.Text);
            Ingested = new Property("Ingested", "Ingested", PropertyType.DateTime);
            // Version is assigned here although it is declared further down. The order of
            // assignments in this method has no effect, because no step reads another field.
            Version = new Property("version", "Version", PropertyType.Text);
            Replicated = new Property("replicated", "Replicated", PropertyType.Boolean);
            Url = new Property("url", "Url", PropertyType.Text);
            Name = new Property("Name", "Name", PropertyType.Text);
            Type = new Property("type", "Type", PropertyType.Text);
            HashScheme = new Property("hashScheme", "HashScheme", PropertyType.Text);
            Hold = new Property("hold", "Hold", PropertyType.Boolean);
            Shred = new Property("shred", "Shred", PropertyType.Boolean);
            Index = new Property("index", "Index", PropertyType.Boolean);
            HasCustomMetadata = new Property("hasCustomMetadata", "Has CustomMetadata", PropertyType.Boolean);
            // CustomMetadata is the only descriptor typed PropertyType.Xml. The flag-like fields
            // Replicated, Hold, Shred, Index, HasCustomMetadata and HasACL are Boolean.
            CustomMetadata = new Property("customMetadata", "Custom Metadata", PropertyType.Xml);
            CustomMetadataAnotations = new Property("customMetadataAnotations", "Custom Metadata Anotations", PropertyType.Text);
            HasACL = new Property("hasACL", "HasACL", PropertyType.Boolean);
            State = new Property("State", "State", PropertyType.Text);
            RestPath = new Property("restURL", "Rest URL", PropertyType.Text);
            URLPathOnHCP = new Property("HCPURLPath", "HCP URL Path", PropertyType.Text);
        }
    }
}
