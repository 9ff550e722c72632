using System.IO;
using System.Xml;

namespace Torritix.Obviria.FrameworkCore.Xml
{
    /// <summary>
    /// Reads an XML file that is still being appended to (such as the activity log): a document
    /// that ends early ends the read instead of throwing.
    /// </summary>
    public sealed class TolerantXmlTextReader : XmlTextReader
    {
        public TolerantXmlTextReader(Stream xmlStream, Stream plainStream, string xsdFilePathName)
            : base(xmlStream)
        {
            DtdProcessing = DtdProcessing.Prohibit;
        }

        /// <summary>
        /// Reads the file from a copy in memory, so callers that never dispose the reader do not keep
        /// the file open.
        /// </summary>
        public static new XmlReader Create(string filePathName)
        {
            byte[] content;
            using (var stream = File.Open(filePathName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                content = memory.ToArray();
            }
            return new TolerantXmlTextReader(new MemoryStream(content), null, null);
        }

        public override bool Read()
        {
            try
            {
                return base.Read();
            }
            catch (XmlException)
            {
                // The writer has not finished the document yet: what was read so far is all there is.
                return false;
            }
        }
    }
}
