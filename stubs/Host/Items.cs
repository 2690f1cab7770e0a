// Stand-in for the host program's item model: properties, property sets, folders and documents.
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.Common.EcmExporter
{
    public enum PropertyType
    {
        Text, DateTime, Binary, User, Link, Boolean, Bool, Xml, Integer, String, Decimal, Enum, OMTEXT, Unknown
    }

    public class Property
    {
        public Property(string id, string title, PropertyType propertyType) : this(id, title, propertyType, new object[0])
        {
        }

        public Property(string id, string title, PropertyType propertyType, object[] choices)
        {
            Id = id;
            Title = title;
            PropertyType = propertyType;
            Choices = choices;
        }

        public string Id { get; }
        public string Title { get; }
        public PropertyType PropertyType { get; }
        public object[] Choices { get; }
    }

    public class PropertySet
    {
        public PropertySet(string name, string description, bool isFolderPropertySet)
        {
            Name = name;
        }

        public string Name { get; }
        public List<Property> Properties { get; } = new List<Property>();

        public void AddProperty(Property property)
        {
            Properties.Add(property);
        }

        public void AddProperties(IEnumerable<Property> properties)
        {
            Properties.AddRange(properties);
        }

        public Property GetPropertyById(string id)
        {
            return Properties.FirstOrDefault(p => p.Id == id);
        }
    }

    /// <summary>
    /// An item keeps its property values by property id; an unset property reads as null.
    /// </summary>
    public class Item
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        protected Item(Folder parent, string name, PropertySet propertySet)
        {
            Parent = parent;
            Name = name;
            PropertySet = propertySet;
        }

        public string Name { get; }
        public Folder Parent { get; }
        public PropertySet PropertySet { get; }

        public void AddPropertyValue(Property property, object value)
        {
            _values[property.Id] = value;
        }

        public object GetPropertyValue(Property property)
        {
            object value;
            _values.TryGetValue(property.Id, out value);
            return value;
        }
    }

    /// <summary>
    /// A new folder joins its parent's ChildFolders; Path is the names from the root down joined by '/'.
    /// </summary>
    public class Folder : Item
    {
        public Folder(Folder parent, string name, string url, PropertySet propertySet) : base(parent, name, propertySet)
        {
            parent?.ChildFolders.Add(this);
        }

        public List<Folder> ChildFolders { get; } = new List<Folder>();
        public bool HasChildFolders => ChildFolders.Count > 0;
        public string Path => Parent == null ? Name : Parent.Path + "/" + Name;
    }

    public enum DocumentType
    {
        MainDocument
    }

    public class Document : Item
    {
        public Document(Folder parent, string name, string url, PropertySet propertySet, string versionComment, string version,
                        object content, bool isCheckedOut, bool isLocked, DocumentType documentType) : base(parent, name, propertySet)
        {
        }
    }

    public class EcmView
    {
    }
}
