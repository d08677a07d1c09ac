/*
 * Gateway create, read, update and remove by long id, plus lookup by MAC. UpdateOnlineAsync sets
 * the online flag by MAC and returns the gateway.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RTLS.Api.Entities;

namespace RTLS.Api.Services
{
    public interface IGatewayService
    {
        Task<Gateway> AddAsync(Gateway entity);
        Task<IEnumerable<Gateway>> GetAllAsync(bool includeRemoved = false);
        Task<Gateway> GetByIdAsync(long id);
        Task<Gateway> GetByMacAsync(string mac);
        Task RemoveAsync(long id);
        Task<Gateway> UpdateAsync(Gateway entity);
        Task<Gateway> UpdateOnlineAsync(string mac, bool online);
    }
}
