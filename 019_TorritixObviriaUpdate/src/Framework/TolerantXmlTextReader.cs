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

        public static new XmlReader Create(string filePathName)
        {
            var stream = File.Open(filePathName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new TolerantXmlTextReader(stream, null, null) { _OwnsStream = stream };
        }

        private Stream _OwnsStream;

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

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
                _OwnsStream?.Dispose();
        }
    }
}
