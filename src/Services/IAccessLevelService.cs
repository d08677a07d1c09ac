/*
 * Async create, read, update and remove for AccessLevel entities by long id; add and update return
 * the entity.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RTLS.Api.Entities;

namespace RTLS.Api.Services
{
    public interface IAccessLevelService
    {
        Task<IEnumerable<AccessLevel>> GetAllAsync();
        Task<AccessLevel> AddAsync(AccessLevel entity);
        Task<AccessLevel> UpdateAsync(AccessLevel entity);
        Task<AccessLevel> GetByIdAsync(long id);
        Task RemoveAsync(long id);
    }
}
