/*
 * Beacon create, read, update and remove by long id, lookup and battery updates by MAC string, and
 * a separate MarkAsRemoved returning a bool. Both GetAllAsync include flags default to false.
 */
using RTLS.Api.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RTLS.Api.Services
{
    public interface IBeaconService
    {
        Task<IEnumerable<Beacon>> GetAllAsync(bool includeRemoved = false, bool includeNotTracked = false);
        Task<Beacon> AddAsync(Beacon entity);
        Task<Beacon> UpdateAsync(Beacon entity);
        Task<Beacon> GetByIdAsync(long id);
        Task RemoveAsync(long id);
        Task<bool> MarkAsRemoved(long beaconId);
        Task<Beacon> GetByMacAsync(string mac);
        Task setBattery(string mac, int battery);
    }
}
