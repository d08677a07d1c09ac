/*
 * Stores file records created from an upload model. GetFileAsync returns an MVC FileStreamResult
 * for a record id, and download defaults to true.
 */
using RTLS.Api.Entities;
using RTLS.Api.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace RTLS.Api.Services
{
    public interface IFileStorageService
    {
        Task<IEnumerable<FileStorage>> GetAllAsync();
        Task<FileStorage> AddAsync(FileStorageUploadModel model);
        Task<FileStorage> UpdateAsync(FileStorage entity);
        Task<FileStorage> GetByIdAsync(long id);
        Task RemoveAsync(long id);
        Task<FileStreamResult> GetFileAsync(long fileStorageId, bool download = true);
    }
}
