/*
 * Wraps a single uploaded IFormFile for an upload request.
 */
using Microsoft.AspNetCore.Http;

namespace RTLS.Api.Models
{
    public class FileStorageUploadModel
    {
        public IFormFile File { get; set; }
    }
}
