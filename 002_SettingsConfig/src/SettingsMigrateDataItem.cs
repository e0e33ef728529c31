/*
 * Captures a name, a section and the text value of an XML element. One constructor takes the
 * section from the tag and the name from a "name" attribute, empty if absent; the other takes the
 * name from the tag and the section from the caller.
 */
using System.Xml.Linq;

namespace SettingsConfig
{
    internal class SettingsMigrateDataItem
    {
        public SettingsMigrateDataItem(XElement el)
        {
            var attr = el.Attribute("name");
            Name = attr != null ? attr.Value : string.Empty;
            Section = el.Name.LocalName;
            Value = el.Value;
        }

        public SettingsMigrateDataItem(XElement el, string section)
        {
            Name = el.Name.LocalName;
            Section = section;
            Value = el.Value;
        }

        public string Name { get; set; }
        public string Section { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            return $"{Name} ({Section}) => {Value}";
        }
    }
}
