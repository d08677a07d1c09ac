/*
 * Describes a stored file by name, dates, size and content type, and can also carry the uploaded
 * IFormFile itself in File.
 */
using Microsoft.AspNetCore.Http;
using System;

namespace RTLS.Api.Models
{
    public class FileStorageModel
    {
        public long Id { get; set; }
        public string FileName { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public long FileSize { get; set; }  
        public string ContentType { get; set; }
        public IFormFile File { get; set; }

    }
}
