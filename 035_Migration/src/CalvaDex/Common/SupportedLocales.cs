using Migration;
using System.Diagnostics.CodeAnalysis;

namespace CalvaDex.Common
{
    /// <summary>
    /// Configuration section handler that turns each child element of the section into a
    /// LocaleEntry.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SupportedLocales : System.Configuration.IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, System.Xml.XmlNode section)
        {
            var localeList = new System.Collections.Generic.List<LocaleEntry>();

            // Every child element must carry both "location" and "code" attributes; otherwise the
            // indexer returns null and reading Value throws. Non-element nodes are skipped.
            foreach (System.Xml.XmlNode node in section?.ChildNodes)
            {
                if (node.NodeType != System.Xml.XmlNodeType.Element)
                {
                    continue;
                }

                localeList.Add(new LocaleEntry()
                {
                    location = node.Attributes["location"].Value,
                    Code = node.Attributes["code"].Value
                });
            }

            return localeList;
        }
    }
}
