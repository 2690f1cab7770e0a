/*
 * Groups the HCP property descriptors into three PropertySet objects, one each for namespaces,
 * folders and documents, and collects them in AllPropertySets. InitializePropertySets reads the
 * HCPProperties fields, so HCPProperties.InitializeProperties must run first; otherwise
 * AddProperty receives null. The same Property instances are passed to several sets.
 * PropertyToBeExtractedFromCustomMetadata is a separate settable holder of a name, a PropertyType
 * and an expression string.
 */
using System;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmHCPExporter
{
    public static class HCPPropertySets
    {
        internal static PropertySet NamespacePropertySet;
        internal static PropertySet FolderPropertySet;
        internal static PropertySet DocumentPropertySet;

        internal static PropertySet[] AllPropertySets;

        internal static void InitializePropertySets()
        {
            // The namespace and folder sets pass true as the third constructor argument, and the
            // document set passes false.
            NamespacePropertySet = new PropertySet("Namespace Properties", "Properties of a namespace", true);

            // Holds five descriptors: Title, FolderPath, Type, RestPath and URLPathOnHCP. These
            // five also appear in the folder and document sets.
            NamespacePropertySet.AddProperty(HCPProperties.TitleProperty);
            NamespacePropertySet.AddProperty(HCPProperties.FolderPath);
            NamespacePropertySet.AddProperty(HCPProperties.Type);
            NamespacePropertySet.AddProperty(HCPProperties.RestPath);
            NamespacePropertySet.AddProperty(HCPProperties.URLPathOnHCP);

            // Adds change time, owner and status to the namespace five, for eight descriptors in
            // all.
            FolderPropertySet = new PropertySet("Folder Properties", "Properties of a folder", true);

            FolderPropertySet.AddProperty(HCPProperties.TitleProperty);
            FolderPropertySet.AddProperty(HCPProperties.ChangeTimeProperty);
            FolderPropertySet.AddProperty(HCPProperties.OwnerProperty);
            FolderPropertySet.AddProperty(HCPProperties.FolderPath);
            FolderPropertySet.AddProperty(HCPProperties.StatusProperty);
            FolderPropertySet.AddProperty(HCPProperties.Type);
            FolderPropertySet.AddProperty(HCPProperties.RestPath);
            FolderPropertySet.AddProperty(HCPProperties.URLPathOnHCP);

            // Holds thirty descriptors: all eight folder properties plus twenty-two more. These
            // include modified time, file size, parent folder name, web URL and the fields added
            // after the blank line.
            DocumentPropertySet = new PropertySet("Document Properties", "Properties of a document", false);

            DocumentPropertySet.AddProperty(HCPProperties.TitleProperty);
            DocumentPropertySet.AddProperty(HCPProperties.ChangeTimeProperty);
            DocumentPropertySet.AddProperty(HCPProperties.ModifiedProperty);
            DocumentPropertySet.AddProperty(HCPProperties.FileSizeProperty);
            DocumentPropertySet.AddProperty(HCPProperties.OwnerProperty);
            DocumentPropertySet.AddProperty(HCPProperties.FolderPath);
            DocumentPropertySet.AddProperty(HCPProperties.StatusProperty);
            DocumentPropertySet.AddProperty(HCPProperties.ParentFolderName);
            DocumentPropertySet.AddProperty(HCPProperties.WebUrlProperty);
            
            DocumentPropertySet.AddProperty(HCPProperties.Retention);
            DocumentPropertySet.AddProperty(HCPProperties.RetentionClass);
            DocumentPropertySet.AddProperty(HCPProperties.Hash);
            DocumentPropertySet.AddProperty(HCPProperties.Domain);
            DocumentPropertySet.AddProperty(HCPProperties.Dpl);
            DocumentPropertySet.AddProperty(HCPProperties.Ingested);
            DocumentPropertySet.AddProperty(HCPProperties.Version);
            DocumentPropertySet.AddProperty(HCPProperties.Replicated);
            DocumentPropertySet.AddProperty(HCPProperties.Name);
            DocumentPropertySet.AddProperty(HCPProperties.Type);
            DocumentPropertySet.AddProperty(HCPProperties.HashScheme);
            DocumentPropertySet.AddProperty(HCPProperties.Hold);
            DocumentPropertySet.AddProperty(HCPProperties.Shred);
            DocumentPropertySet.AddProperty(HCPProperties.Index);
            DocumentPropertySet.AddProperty(HCPProperties.HasCustomMetadata);
            DocumentPropertySet.AddProperty(HCPProperties.CustomMetadata);
            DocumentPropertySet.AddProperty(HCPProperties.CustomMetadataAnotations);
            DocumentPropertySet.AddProperty(HCPProperties.HasACL);
            DocumentPropertySet.AddProperty(HCPProperties.State);
            DocumentPropertySet.AddProperty(HCPProperties.RestPath);
            DocumentPropertySet.AddProperty(HCPProperties.URLPathOnHCP);

            // Fixed order of namespace, folder, document. The array is rebuilt on each call, like
            // the sets themselves.
            AllPropertySets =
                new PropertySet[]{
                    NamespacePropertySet,
                    FolderPropertySet,
                    DocumentPropertySet
                };
        }
    }

    /// <summary>
    /// Plain data holder with no constructor logic or validation. Until set, Name and Expression
    /// are null and Type holds the enum's default value.
    /// </summary>
    public class PropertyToBeExtractedFromCustomMetadata
    {
        public string Name { get; set; }
        public PropertyType Type { get; set; }
        public string Expression { get; set; }
    }
}
