using System.Xml;
using System.Xml.Serialization;

namespace Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated
{
    /// <summary>
    /// Root of the agent's state-management file; its elements and attributes are kept as read.
    /// </summary>
    [XmlRoot("StateManagement")]
    public class StateManagement
    {
        [XmlAnyElement]
        public XmlElement[] Items { get; set; }

        [XmlAnyAttribute]
        public XmlAttribute[] Attributes { get; set; }
    }

    /// <summary>
    /// Software bundle list per edition.
    /// </summary>
    [XmlRoot("TorritixSoftwareBundle")]
    public class TorritixSoftwareBundle
    {
        [XmlArrayItem("Product")]
        public SoftwareBundleProduct[] ConsumerProducts { get; set; }

        [XmlArrayItem("Product")]
        public SoftwareBundleProduct[] CommercialProducts { get; set; }
    }

    public class SoftwareBundleProduct
    {
        [XmlAnyElement]
        public XmlElement[] Items { get; set; }

        [XmlAnyAttribute]
        public XmlAttribute[] Attributes { get; set; }
    }
}
