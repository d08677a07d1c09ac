/*
 * Keeps a stored file's name, raw bytes, byte size, content type and creation and modification
 * timestamps.
 */
namespace RTLS.Api.Entities
{
    using System;

    public class FileStorage : BaseEntity
    {
        public string FileName { get; set; }
        public byte[] FileData { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public long FileSize { get; set; }
        public string ContentType { get; set; }
    }
}
