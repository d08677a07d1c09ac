/*
 * Tracks which local each beacon has been placed in. Records are added one at a time or as a list
 * of models, and current positions are read per beacon or filtered by local. History is read as
 * filtered pages or by period with optional filters.
 */
using RTLS.Api.Entities;
using RTLS.Api.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RTLS.Api.Services
{
    public interface IBeaconLocalService
    {
        //--------------BASIC OPERATIONS--------------
        Task<BeaconLocal> AddAsync(BeaconLocal entity);
        Task<bool> AddBeaconLocalListAsync(List<BeaconLocalModel> list);
        Task<IEnumerable<BeaconLocal>> GetAllAsync();
        /// <summary>
        /// localId is nullable yet defaults to 0, so a caller that omits it passes 0, not null.
        /// </summary>
        Task<List<BeaconLocalModel>> GetCurrentLocation(long? localId = 0);
        Task<BeaconLocal> GetCurrentBeaconLocal(long beaconId);
        Task RemoveAsync(long id);
        Task<PaginatedListModel> GetFilteredPaginatedListBeaconLocalHistory(long beaconId, int page, int rowsPerPage, int environmentFilter, int intStatusFilte, DateTime startPeriod, DateTime endPeriod);
        /// <summary>
        /// All filters are nullable, and beaconName defaults to an empty string.
        /// </summary>
        Task<IEnumerable<BeaconLocalModel>> GetByPeriodAsync(DateTime? startPeriod, DateTime? endPeriod, long? beaconId, long? localId, string beaconName = "");
    }
}
