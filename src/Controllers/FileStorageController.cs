/*
 * Stores, lists, removes and serves uploaded files through IFileStorageService. Listing and
 * metadata reads need a signed-in user, while upload, deletion and download need the admin role.
 * Uploads arrive as form data bound to FileStorageUploadModel and go to the service without
 * mapping.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RTLS.Api.Entities;
using RTLS.Api.Models;
using RTLS.Api.Services;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RTLS.Api.Controllers
{
    [ProducesResponseType(typeof(FileStorageModel), 200)]
    public class FileStorageController : BaseController
    {
        readonly IFileStorageService _fileStorageService;

        public FileStorageController(
            IFileStorageService fileStorageService, 
            AutoMapper.IMapper mapper
            ) : base(mapper)
        {
            _fileStorageService = fileStorageService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<FileStorage>), 200)]
        [Authorize]
        public async Task<IActionResult> GetFileStorage()
        {
            var fileStorages = await _fileStorageService.GetAllAsync();
            return Ok(fileStorages);
        }

        [HttpGet("{id}")]
        [ProducesResponseType(typeof(FileStorage), 200)]
        [Authorize]
        public async Task<IActionResult> GetFileStorage(long id)
        {
            var fileStorage = await _fileStorageService.GetByIdAsync(id);
            return Ok(fileStorage);
        }

        [HttpPost]
        [ProducesResponseType(typeof(FileStorage), 200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PostFileStorage([FromForm] FileStorageUploadModel model)
        {
            // [FromForm] binds the fields and file of a multipart/form-data request into the
            // model, which is passed to the service as is.
            var fileStorageResult = await _fileStorageService.AddAsync(model);

            return Ok(fileStorageResult);
        }

        [HttpDelete("{id}")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> DeleteFileStorage(long id)
        {
            await _fileStorageService.RemoveAsync(id);
            return Ok();
        }

        [HttpGet("download/{fileStorageId}")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> Download(long fileStorageId)
        {
            var result = await _fileStorageService.GetFileAsync(fileStorageId, true);
            // File() sends from the stream's current position, so the stream is rewound to 0
            // first. A stream left at its end after being filled would otherwise give an empty
            // download. The content type and the download name come from the service result.
            result.FileStream.Position = 0;
            return File(result.FileStream, result.ContentType, result.FileDownloadName);
        }
    }
}
