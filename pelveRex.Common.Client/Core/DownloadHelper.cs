using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Xml;

namespace pelveRex.Common.Client.Core
{
    /// <summary>
    /// Downloads catalog XML documents from the catalog server at DorreRaConfig.Url.
    /// </summary>
    public static class DownloadHelper
    {
        private static readonly Dictionary<string, XmlDocument> Downloaded = new Dictionary<string, XmlDocument>();

        /// <summary>
        /// Downloads and parses the catalog named by <paramref name="param"/>. With
        /// <paramref name="useCache"/> a document already downloaded from the same address in this
        /// process is returned instead. Download and parse errors are thrown to the caller.
        /// </summary>
        public static XmlDocument GetXmlDocument(DownloadXMLParam param, bool useCache)
        {
            var url = DorreRaConfig.Url.TrimEnd('/') + "/" + param.RelativePath;
            lock (Downloaded)
            {
                if (useCache && Downloaded.TryGetValue(url, out var cached))
                    return cached;
            }

            var document = new XmlDocument();
            using (var client = new WebClient())
            using (Stream response = client.OpenRead(url))
            using (Stream body = param.IsCompressed ? new GZipStream(response, CompressionMode.Decompress) : response)
            {
                document.Load(body);
            }

            lock (Downloaded)
            {
                Downloaded[url] = document;
            }
            return document;
        }
    }
}
