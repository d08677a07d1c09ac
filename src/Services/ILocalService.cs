/*
 * Declares the async contract for Local records: lookup by id, listing that can include removed
 * ones, a string-condition query, add, update and two removal calls.
 */
using RTLS.Api.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RTLS.Api.Services
{
    public interface ILocalService
    {
        Task<IEnumerable<Local>> GetAllAsync(bool includeRemoved = false);
        Task<Local> AddAsync(Local entity);
        Task<Local> UpdateAsync(Local entity);
        Task<Local> GetByIdAsync(long id);
        Task RemoveAsync(long id);
        Task<IEnumerable<Local>> GetAllByConditionAsync(string condition, bool includeRemoved = false);
        Task<bool> MarkAsRemoved(long id);
    }
}
