/*
 * Declares the JSON data contracts read from upload server responses, with every field kept as a
 * string.
 */
using System.Runtime.Serialization;

namespace Torritix.Services.SupportAssist.FileUpload
{
    [DataContract]
    public class FileUploadAcceptableFileTypesResponse
    {
        [DataMember(Name = "AcceptableFileTypes")]
        public string AcceptableFileTypes { get; set; }

        [DataMember(Name = "Description")]
        public string Description { get; set; }

        [DataMember(Name = "MaxFileSize")]
        public string MaxFileSize { get; set; }

        [DataMember(Name = "SessionFileCount")]
        public string SessionFileCount { get; set; }

        [DataMember(Name = "Status")]
        public string Status { get; set; }
    }

    [DataContract]
    public class FileUploadResponse
    {
        /// <summary>
        /// As a string, a non-numeric Code deserializes without error; the upload path parses it
        /// with int.TryParse.
        /// </summary>
        [DataMember(Name = "Code")]
        public string Code { get; set; }

        [DataMember(Name = "Message")]
        public string Message { get; set; }

        /// <summary>
        /// The JSON key FileToken maps onto Id, which UploadFileWithInfo copies into FusId only
        /// when Code parses to 10.
        /// </summary>
        [DataMember(Name = "FileToken")]
        public string Id { get; set; }
    }
}
