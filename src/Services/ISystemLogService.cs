/*
 * Declares the async contract for SystemLog records, with category listing and a paged history
 * query besides add, get, update and remove.
 */
using RTLS.Api.Entities;
using RTLS.Api.Enums;
using RTLS.Api.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RTLS.Api.Services
{
    public interface ISystemLogService
    {
        Task<SystemLog> AddAsync(SystemLog entity);
        Task<IEnumerable<SystemLog>> GetAllAsync(SystemLogCategoryEnum category);
        Task<SystemLog> GetByIdAsync(long id);
        /// <summary>
        /// The filters default to empty strings and userId 0, and the category is a string here,
        /// unlike the SystemLogCategoryEnum that GetAllAsync takes.
        /// </summary>
        Task<PaginatedListModel> GetPaginatedListSystemLogHistory(int page, int rowsPerPage, string systemLogCategory = "", string systemLogType = "", string systemLogItem = "", long userId = 0);
        Task RemoveAsync(long id);
        Task<SystemLog> UpdateAsync(SystemLog entity);
    }
}
