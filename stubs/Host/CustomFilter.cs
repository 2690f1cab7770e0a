// Stand-in for the host program's custom filter section of its app config:
// <customFilterPropertySection><filterProperties><add id="" name="" type=""><choices><add choice=""/></choices></add></filterProperties></customFilterPropertySection>
using System.Configuration;

namespace Talnelio.Common.EcmExporter.Config.CustomFilter
{
    public class CustomFilterSection : ConfigurationSection
    {
        [ConfigurationProperty("filterProperties")]
        public ElementCollection<FilterPropertyElement> FilterProperties => (ElementCollection<FilterPropertyElement>)this["filterProperties"];
    }

    public class FilterPropertyElement : ConfigurationElement
    {
        [ConfigurationProperty("id", IsRequired = true)]
        public string Id => (string)this["id"];

        [ConfigurationProperty("name")]
        public string Name => (string)this["name"];

        [ConfigurationProperty("type")]
        public string Type => (string)this["type"];

        [ConfigurationProperty("choices")]
        public ElementCollection<ChoiceElement> Choices => (ElementCollection<ChoiceElement>)this["choices"];
    }

    public class ChoiceElement : ConfigurationElement
    {
        [ConfigurationProperty("choice")]
        public string choice => (string)this["choice"];
    }

    public class ElementCollection<T> : ConfigurationElementCollection where T : ConfigurationElement, new()
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new T();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return element;
        }
    }
}
