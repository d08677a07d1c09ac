/*
 * Keeps uploaded files as byte arrays in repository-backed FileStorage rows and serves them back
 * as MVC file results. Every other method passes straight through to the repository.
 */
using Microsoft.AspNetCore.Mvc;
using RTLS.Api.Entities;
using RTLS.Api.Models;
using RTLS.Api.Repositories;
using RTLS.Api.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace RTLS.Api.Services;

public class FileStorageService : IFileStorageService
{
    private readonly IRepository<FileStorage> _fileStorageRepository;

    public FileStorageService(IRepository<FileStorage> fileStorageRepository)
    {
        _fileStorageRepository = fileStorageRepository;
    }

    public async Task<IEnumerable<FileStorage>> GetAllAsync()
    {
        return await _fileStorageRepository.GetAllAsync();
    }

    public async Task<FileStorage> GetByIdAsync(long id)
    {
        return await _fileStorageRepository.GetSingleByIdAsync(id);
    }

    public async Task RemoveAsync(long id)
    {
        await _fileStorageRepository.RemoveAsync(id);
    }

    /// <summary>
    /// The whole upload is buffered into FileData. Both dates take local server time at insert, and
    /// FileSize comes from the upload's reported length.
    /// </summary>
    public async Task<FileStorage> AddAsync(FileStorageUploadModel model)
    {
        using StreamContent stream = new(model.File.OpenReadStream());

        FileStorage fileStorageEntity = new()
        {
            FileName = model.File.FileName,
            FileData = await stream.ReadAsByteArrayAsync(),
            CreatedDate = DateTime.Now,
            ModifiedDate = DateTime.Now,
            FileSize = model.File.Length,
            ContentType = model.File.ContentType
        };

        return await _fileStorageRepository.AddAsync(fileStorageEntity);
    }

    public async Task<FileStorage> UpdateAsync(FileStorage entity)
    {
        return await _fileStorageRepository.UpdateAsync(entity);
    }

    /// <summary>
    /// Returns null when no row has the id. The MemoryStream is not disposed here because
    /// FileStreamResult disposes it after writing the response.
    /// </summary>
    public async Task<FileStreamResult> GetFileAsync(long fileStorageId, bool download = true)
    {
        FileStreamResult streamResult = null;
        FileStorage fileStorage = await _fileStorageRepository.GetSingleByIdAsync(fileStorageId);

        if (fileStorage != null)
        {
            MemoryStream memoryStream = new(fileStorage.FileData.ToArray());

            streamResult = new FileStreamResult(memoryStream, fileStorage.ContentType);

            //Triggers the file content download on the client side with the original file name.
            await memoryStream.FlushAsync();
            // With download false no file name is set, so the content is sent without an
            // attachment name and its ContentType decides how the client shows it.
            if (download) streamResult.FileDownloadName = fileStorage.FileName;
        }

        return streamResult;
    }

}
