/*
 * Manages beacon groups and two kinds of linked records. BeaconBeaconGroup rows join beacons to
 * groups. BeaconGroupLocalAccessLevel rows can be queried by group or by local. Each section
 * offers add, remove and lookups by long id, and the last two methods pair beacons and groups in
 * either direction.
 */
using RTLS.Api.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RTLS.Api.Services
{
    public interface IBeaconGroupService
    {
        //--------------BEACONGROUP--------------
        Task<IEnumerable<BeaconGroup>> GetAllAsync();
        Task<BeaconGroup> AddAsync(BeaconGroup entity);
        Task<BeaconGroup> UpdateAsync(BeaconGroup entity);
        Task<BeaconGroup> GetByIdAsync(long id);
        Task RemoveAsync(long id);

        //--------------BEACONGROUP-BEACON--------------
        Task<IEnumerable<BeaconBeaconGroup>> GetAllBeaconBeaconGroupAsync();
        /// <summary>
        /// Returns a sequence, so one beacon id may match several link rows.
        /// </summary>
        Task<IEnumerable<BeaconBeaconGroup>> GetBeaconBeaconGroupByBeaconAsync(long id);
        Task<BeaconBeaconGroup> AddBeaconBeaconGroupAsync(BeaconBeaconGroup model);
        Task RemoveBeaconBeaconGroupAsync(long id);
        Task<BeaconBeaconGroup> GetBeaconBeaconGroupByIdAsync(long id);
        /// <summary>
        /// Returns a list of link rows for an id, whereas GetBeaconBeaconGroupByIdAsync returns a
        /// single row.
        /// </summary>
        Task<List<BeaconBeaconGroup>> GetAllBeaconBeaconGroupsByIdAsync(long id);

        //--------------BEACONGROUPACCESSLOCAL--------------
        Task<BeaconGroupLocalAccessLevel> AddBeaconGroupLocalAccessLevelAsync(BeaconGroupLocalAccessLevel model);
        Task<BeaconGroupLocalAccessLevel> UpdateBeaconGroupLocalAccessLevelAsync(BeaconGroupLocalAccessLevel entity);
        Task RemoveBeaconGroupLocalAccessLevelAsync(long id);
        Task<IEnumerable<BeaconGroupLocalAccessLevel>> GetAllBeaconGroupLocalAccessLevelAsync();
        /// <summary>
        /// The group and local lookups each filter the same rows by a different long id.
        /// </summary>
        Task<IEnumerable<BeaconGroupLocalAccessLevel>> GetBeaconGroupLocalAccessLevelByGroupAsync(long id);
        Task<IEnumerable<BeaconGroupLocalAccessLevel>> GetBeaconGroupLocalAccessLevelByLocalAsync(long id);

        //--------------MISC--------------
        Task<List<Beacon>> GetBeaconByNotBeaconGroupAsync(long beaconGroupId);
        /// <summary>
        /// Counterpart of the method above it: this one takes a long id and returns groups, while
        /// that one takes a group id and returns beacons.
        /// </summary>
        Task<IEnumerable<BeaconGroup>> GetBeaconGroupByNotBeaconAsync(long id);
    }
}
