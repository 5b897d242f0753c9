using System.Xml.Linq;

namespace SettingsManager
{
    /// <summary>
    /// Finds and adds the named section elements of the settings tree, under a given parent or
    /// under the root.
    /// </summary>
    internal class SectionUtils
    {
        private XElement root_;

        public SectionUtils(XElement root)
        {
            root_ = root;
        }

        public XElement Section(string sectionName, XElement parent = null)
        {
            return (parent ?? root_).Element(sectionName);
        }

        public XElement CreateSection(string sectionName, XElement parent = null)
        {
            XElement section = new XElement(sectionName);
            (parent ?? root_).Add(section);
            return section;
        }
    }
}
