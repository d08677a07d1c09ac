/*
 * Manages beacon groups, the links that place beacons in groups (BeaconBeaconGroup), and access
 * levels given to a group per local (BeaconGroupLocalAccessLevel). Writes go through the generic
 * repositories, while reads that need related entities query DatabaseContext directly with
 * Include. After every write except AddAsync, the service takes the current location list from the
 * beacon-local service and keeps only entries for the affected beacons. For access-level changes
 * it also keeps only entries in the affected local. It then passes that subset back to
 * AddBeaconLocalListAsync. Most of these refresh steps find the affected beacons through
 * GetAllBeaconBeaconGroupsByIdAsync.
 */
using Microsoft.EntityFrameworkCore;
using RTLS.Api.Entities;
using RTLS.Api.Repositories;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RTLS.Api.Services
{
    public class BeaconGroupService : IBeaconGroupService
    {
        /// <summary>
        /// Used for group inserts, updates and deletes; reads with included navigations use
        /// _databaseContext instead.
        /// </summary>
        private readonly IRepository<BeaconGroup> _beaconGroupRepository;
        /// <summary>
        /// Writes and single-row lookups for beacon-to-group links, including the duplicate check
        /// in AddBeaconBeaconGroupAsync.
        /// </summary>
        private readonly IRepository<BeaconBeaconGroup> _beaconBeaconGroupRepository;
        private readonly IRepository<BeaconGroupLocalAccessLevel> _beaconGroupLocalAccessLevelRepository;
        private readonly IRepository<Beacon> _beaconRepository;
        /// <summary>
        /// Supplies the current location list and receives the filtered entries after each change
        /// to membership or access levels.
        /// </summary>
        private readonly IBeaconLocalService _beaconLocalService;
        private readonly DatabaseContext _databaseContext;

        /// <summary>
        /// Only stores the supplied dependencies; nothing is queried here.
        /// </summary>
        public BeaconGroupService(IRepository<BeaconGroup> beaconGroupRepository, IRepository<BeaconBeaconGroup> beaconBeaconGroupRepository, DatabaseContext databaseContext, IRepository<BeaconGroupLocalAccessLevel> beaconGroupLocalAccessLevelRepository, IRepository<Beacon> beaconRepository, IBeaconLocalService beaconLocalService)
        {
            _beaconGroupRepository = beaconGroupRepository;
            _beaconBeaconGroupRepository = beaconBeaconGroupRepository;
            _databaseContext = databaseContext;
            _beaconGroupLocalAccessLevelRepository = beaconGroupLocalAccessLevelRepository;
            _beaconRepository = beaconRepository;
            _beaconLocalService = beaconLocalService;
        }
        /// <summary>
        /// Each group is returned with its AccessLevel navigation loaded.
        /// </summary>
        public async Task<IEnumerable<BeaconGroup>> GetAllAsync() => await _databaseContext.BeaconGroup.Include(i => i.AccessLevel)
             .ToListAsync();

        /// <summary>
        /// Returns null when no group has this id.
        /// </summary>
        public async Task<BeaconGroup> GetByIdAsync(long id) => await _databaseContext.BeaconGroup.Include(i => i.AccessLevel)
             .FirstOrDefaultAsync(i => i.Id == id);

        public async Task RemoveAsync(long id)
        {
            //Actualizar los registros de la tabla RTLSBeaconLocal correspondientes a cada Beacon que tenía anteriormente el BaconGroup  
            var beaconLocalList = await _beaconLocalService.GetCurrentLocation(0);
            // Memberships and locations are read before the group is deleted, so the refresh below
            // still targets the beacons that were in the group.
            var beaconBeaconGroupList = await GetAllBeaconBeaconGroupsByIdAsync(id);
            await _beaconGroupRepository.RemoveAsync(id);
            // Passes only location entries whose BeaconId appears in the group's former
            // memberships; if the group had no members, an empty list is passed.
            await _beaconLocalService.AddBeaconLocalListAsync(beaconLocalList.Where(w => beaconBeaconGroupList.Any(r => r.BeaconId == w.BeaconId)).ToList());
        }

        public async Task<BeaconGroup> AddAsync(BeaconGroup entity)
        {
            // Unlike the other write methods, no location refresh follows, since a new group has
            // no member beacons yet.
            var beaconGroup = await _beaconGroupRepository.AddAsync(entity);
            return beaconGroup;
        }

        public async Task<BeaconGroup> UpdateAsync(BeaconGroup entity)
        {
            // The group is saved first, so the refresh below runs after the change is stored.
            var update = await _beaconGroupRepository.UpdateAsync(entity);

            //Actualizar todos los registros de la tabla RTLSBeaconLocal correspondientes a cada Beacon que tenía anteriormente el BaconGroup  
            var beaconLocalList = await _beaconLocalService.GetCurrentLocation(0);
            // Memberships are looked up by entity.Id, so the caller must supply the id of an
            // existing group.
            var beaconBeaconGroupList = await GetAllBeaconBeaconGroupsByIdAsync(entity.Id);
            await _beaconLocalService.AddBeaconLocalListAsync(beaconLocalList.Where(w => beaconBeaconGroupList.Any(r => r.BeaconId == w.BeaconId)).ToList());

            return update;
        }

        /// <summary>
        /// Loads every link together with both its Beacon and its BeaconGroup.
        /// </summary>
        public async Task<IEnumerable<BeaconBeaconGroup>> GetAllBeaconBeaconGroupAsync()
            => await _databaseContext.BeaconBeaconGroup
                .Include(i => i.Beacon)
                .Include(i => i.BeaconGroup)
                .ToListAsync();
        /// <summary>
        /// Returns null when no link has this id.
        /// </summary>
        public async Task<BeaconBeaconGroup> GetBeaconBeaconGroupByIdAsync(long id)
            => await _databaseContext.BeaconBeaconGroup
                .Include(i => i.Beacon)
                .Include(i => i.BeaconGroup)
                .FirstOrDefaultAsync(i => i.Id == id);

        /// <summary>
        /// Lists every group membership of one beacon, with both sides loaded.
        /// </summary>
        public async Task<IEnumerable<BeaconBeaconGroup>> GetBeaconBeaconGroupByBeaconAsync(long id)
            => await _databaseContext.BeaconBeaconGroup
                .Include(i => i.Beacon)
                .Include(i => i.BeaconGroup)
                .Where(i => i.BeaconId == id)
                .ToListAsync();

        /// <summary>
        /// Returns the groups the given beacon is not yet in, which are the candidates for a new
        /// link; a beacon with no memberships gets every group.
        /// </summary>
        public async Task<IEnumerable<BeaconGroup>> GetBeaconGroupByNotBeaconAsync(long id)
        {
            var beaconGroupswithBeacon = (await GetBeaconBeaconGroupByBeaconAsync(id)).Select(i => i.BeaconGroupId);
            return await _databaseContext.BeaconGroup
             .Where(i => !beaconGroupswithBeacon.Contains(i.Id))
             .ToListAsync();
        }

        /// <summary>
        /// Creates a beacon-to-group link only when the pair is not already linked and both the
        /// beacon and the group exist.
        /// </summary>
        public async Task<BeaconBeaconGroup> AddBeaconBeaconGroupAsync(BeaconBeaconGroup model)
        {
            var exists = await _beaconBeaconGroupRepository.GetSingleByConditionAsync(w => w.BeaconGroupId == model.BeaconGroupId && w.BeaconId == model.BeaconId);
            var beacon = await _beaconRepository.GetSingleByIdAsync(model.BeaconId);
            var beaconGroup = await _beaconGroupRepository.GetSingleByIdAsync(model.BeaconGroupId);
            // For example, linking beacon 5 to group 2 saves a row only if no (2, 5) link exists
            // and both ids resolve.
            if (exists is null && beacon is not null && beaconGroup is not null)
            {
                var addbeaconBeaconGroup = await _beaconBeaconGroupRepository.AddAsync(model);
                //Actualizar el registro de la tabla RTLSBeaconLocal correspondiente a Beacon que por esta actualización reciben los accessLevel del BeaconGroup
                var beaconLocalList = await _beaconLocalService.GetCurrentLocation(0);
                // Only the new member's location entries are refreshed, because the other beacons
                // in the group are unchanged.
                await _beaconLocalService.AddBeaconLocalListAsync(beaconLocalList.Where(w => w.BeaconId == model.BeaconId).ToList());
                return addbeaconBeaconGroup;
            }
            else
            {
                // When the link is a duplicate, or only one side exists, an unsaved object is
                // returned with whichever entities were found and no Id set.
                if (beacon is not null || beaconGroup is not null)
                {
                    return new BeaconBeaconGroup { Beacon = beacon, BeaconGroup = beaconGroup };

                }
                // Reached only when neither the beacon nor the group exists.
                return null;
            }



        }
        public async Task RemoveBeaconBeaconGroupAsync(long id)
        {
            // The link is read before deletion so that its BeaconId is still known for the
            // refresh.
            var beaconBeaconGroup = await _beaconBeaconGroupRepository.GetSingleByIdAsync(id);
            await _beaconBeaconGroupRepository.RemoveAsync(id);

            //Actualizar el registro de la tabla RTLSBeaconLocal correspondiente a Beacon que por esta actualización no recibe accessLevel
            var beaconLocalList = await _beaconLocalService.GetCurrentLocation(0);
            // Refreshes only the unlinked beacon's entries.
            await _beaconLocalService.AddBeaconLocalListAsync(beaconLocalList.Where(w => w.BeaconId == beaconBeaconGroup.BeaconId).ToList());


        }

        /// <summary>
        /// Lists all links of one group with both sides loaded; the refresh steps use this list as
        /// the group's member set.
        /// </summary>
        public async Task<List<BeaconBeaconGroup>> GetAllBeaconBeaconGroupsByIdAsync(long id)
        {
            var result = await _databaseContext.BeaconBeaconGroup
                .Include(i => i.Beacon)
                .Include(i => i.BeaconGroup)
                .Where(w => w.BeaconGroupId == id)
                .ToListAsync();
            return result;
        }

        /// <summary>
        /// Returns beacons that could still be added to the group: not members and not flagged
        /// Removed.
        /// </summary>
        public async Task<List<Beacon>> GetBeaconByNotBeaconGroupAsync(long id)
        {
            var beaconBeaconGroupList = await GetAllBeaconBeaconGroupsByIdAsync(id);
            var beaconsInBeaconGroup = beaconBeaconGroupList.Select(i => i.BeaconId);
            return await _databaseContext.Beacon
             .Where(i => !beaconsInBeaconGroup.Contains(i.Id) && !i.Removed)
             .ToListAsync();
        }

        /// <summary>
        /// Inserts or updates the access level for a (LocalId, BeaconGroupId) pair, keeping at most
        /// one row per pair through this method.
        /// </summary>
        public async Task<BeaconGroupLocalAccessLevel> AddBeaconGroupLocalAccessLevelAsync(BeaconGroupLocalAccessLevel model)
        {
            var exist = await _databaseContext.BeaconGroupLocalAccessLevel.Where(i => i.LocalId == model.LocalId && i.BeaconGroupId == model.BeaconGroupId).FirstOrDefaultAsync();

            BeaconGroupLocalAccessLevel data;
            if (exist is not null)
            {
                // Copying the stored Id onto the incoming model makes the update target the
                // existing row instead of creating a second one.
                model.Id = exist.Id;
                data = await _beaconGroupLocalAccessLevelRepository.UpdateAsync(model);
            }
            else
            {
                data = await _beaconGroupLocalAccessLevelRepository.AddAsync(model);
            }
            //Actualizar todos los registros de la tabla RTLSBeaconLocal correspondientes a cada Beacon que está en el BaconGroup y local actualizado 
            var beaconLocalList = await _beaconLocalService.GetCurrentLocation(0);
            var beaconBeaconGroupList = await GetAllBeaconBeaconGroupsByIdAsync(model.BeaconGroupId);
            // Keeps an entry only if its beacon is in the group and it is at the same local as the
            // access level, so entries at other locals are left alone.
            await _beaconLocalService.AddBeaconLocalListAsync(beaconLocalList.Where(w => beaconBeaconGroupList.Any(r => r.BeaconId == w.BeaconId) && w.LocalId == model.LocalId).ToList());


            return data;
        }

        public async Task<BeaconGroupLocalAccessLevel> UpdateBeaconGroupLocalAccessLevelAsync(BeaconGroupLocalAccessLevel model)
        {
            // Unlike AddBeaconGroupLocalAccessLevelAsync there is no lookup by pair, so the model
            // must already carry the Id of the row to change.
            var update = await _beaconGroupLocalAccessLevelRepository.UpdateAsync(model);

            //Actualizar todos los registros de la tabla RTLSBeaconLocal correspondientes a cada Beacon que está en el BaconGroup y local actualizado 
            var beaconLocalList = await _beaconLocalService.GetCurrentLocation(0);
            var beaconBeaconGroupList = await GetAllBeaconBeaconGroupsByIdAsync(model.BeaconGroupId);
            await _beaconLocalService.AddBeaconLocalListAsync(beaconLocalList.Where(w => beaconBeaconGroupList.Any(r => r.BeaconId == w.BeaconId) && w.LocalId == model.LocalId).ToList());

            return update;
        }
        public async Task RemoveBeaconGroupLocalAccessLevelAsync(long id)
        {
            // The row is read before deletion so its BeaconGroupId and LocalId are still available
            // for the refresh.
            var model = await _beaconGroupLocalAccessLevelRepository.GetSingleByIdAsync(id);

            await _beaconGroupLocalAccessLevelRepository.RemoveAsync(id);

            //Actualizar todos los registros de la tabla RTLSBeaconLocal correspondientes a cada Beacon que estaba en el BaconGroup y el local afectado por la eliminacion

            var beaconLocalList = await _beaconLocalService.GetCurrentLocation(0);
            var beaconBeaconGroupList = await GetAllBeaconBeaconGroupsByIdAsync(model.BeaconGroupId);
            await _beaconLocalService.AddBeaconLocalListAsync(beaconLocalList.Where(w => beaconBeaconGroupList.Any(r => r.BeaconId == w.BeaconId) && w.LocalId == model.LocalId).ToList());


        }

        /// <summary>
        /// Loads every group access level with its Local, BeaconGroup and AccessLevel.
        /// </summary>
        public async Task<IEnumerable<BeaconGroupLocalAccessLevel>> GetAllBeaconGroupLocalAccessLevelAsync()
            => await _databaseContext.BeaconGroupLocalAccessLevel.Include(i => i.Local).Include(i => i.BeaconGroup).Include(i => i.AccessLevel).ToListAsync();

        /// <summary>
        /// Same shape as the full list, limited to one group.
        /// </summary>
        public async Task<IEnumerable<BeaconGroupLocalAccessLevel>> GetBeaconGroupLocalAccessLevelByGroupAsync(long id)
            => await _databaseContext.BeaconGroupLocalAccessLevel.Include(i => i.Local).Include(i => i.BeaconGroup).Include(i => i.AccessLevel).Where(w => w.BeaconGroupId == id).ToListAsync();

        /// <summary>
        /// Same shape as the full list, limited to one local.
        /// </summary>
        public async Task<IEnumerable<BeaconGroupLocalAccessLevel>> GetBeaconGroupLocalAccessLevelByLocalAsync(long id)
            => await _databaseContext.BeaconGroupLocalAccessLevel.Include(i => i.Local).Include(i => i.BeaconGroup).Include(i => i.AccessLevel).Where(w => w.LocalId == id).ToListAsync();
    }
}
