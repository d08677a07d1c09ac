/*
 * Records where tracked beacons are and serves that data back. Incoming readings go through
 * AddBeaconLocalListAsync. It resolves each beacon and decides whether the beacon's groups may be
 * in the reported local. It then collects history rows, notifications and a live update. History
 * is saved and the per-beacon last-local table is upserted from the same rows, then notifications
 * and updates are broadcast over the SignalR hub. GetCurrentBeaconLocal supplies the previous
 * state that offline and regularization notices compare against. GetCurrentLocation reads the
 * last-local table, while the two history queries read BeaconLocal rows and add rows dated at the
 * period's start and end.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using RTLS.Api.Entities;
using RTLS.Api.Helpers;
using RTLS.Api.Hubs;
using RTLS.Api.Models;
using RTLS.Api.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace RTLS.Api.Services
{
    /// <summary>
    /// Keeps no state between calls beyond the injected services; every list and hub message is
    /// built per call.
    /// </summary>
    public class BeaconLocalService : IBeaconLocalService
    {
        private readonly IRepository<BeaconLocal> _beaconLocalRepository;
        /// <summary>
        /// Holds one row per beacon: both add paths set its Id to the beacon id, so each upsert
        /// replaces that beacon's previous last location.
        /// </summary>
        private readonly IRepository<BeaconLastLocal> _beaconLastLocalRepository;
        private readonly IRepository<Beacon> _beaconRepository;
        private readonly IRepository<Notification> _notificationRepository;
        private readonly IRepository<Local> _localRepository;
        private readonly ILocalPropertiesService _localPropertiesService;
        /// <summary>
        /// Used directly where a query needs Include of related entities or filters the
        /// repositories do not express.
        /// </summary>
        private readonly DatabaseContext _databaseContext;
        /// <summary>
        /// Sends to every connected client; all messages go out under the method name OnMessage,
        /// with a Subject that tells notification lists apart from location updates.
        /// </summary>
        private readonly Microsoft.AspNetCore.SignalR.IHubContext<NotificationHub> _notificationHub;

        public BeaconLocalService(
            IRepository<BeaconLocal> beaconLocalRepository,
            IRepository<Beacon> beaconRepository,
            IRepository<Notification> notificationRepository,
            IRepository<Local> localRepository,
            ILocalPropertiesService localPropertiesService,
            DatabaseContext databaseContext,
            Microsoft.AspNetCore.SignalR.IHubContext<NotificationHub> notificationHub, IRepository<BeaconLastLocal> beaconLastLocalRepository)
        {
            _beaconLocalRepository = beaconLocalRepository;
            _beaconRepository = beaconRepository;
            _localRepository = localRepository;
            _localPropertiesService = localPropertiesService;
            _notificationRepository = notificationRepository;
            _databaseContext = databaseContext;
            _notificationHub = notificationHub;
            _beaconLastLocalRepository = beaconLastLocalRepository;
        }

        public async Task<IEnumerable<BeaconLocal>> GetAllAsync()
        {
            return await _beaconLocalRepository.GetAllAsync();
        }

        public async Task<BeaconLocal> GetByIdAsync(long id)
        {
            return await _beaconLocalRepository.GetSingleByIdAsync(id);
        }

        /// <summary>
        /// Deletes only the history row; the beacon's row in the last-local table is left as it
        /// was.
        /// </summary>
        public async Task RemoveAsync(long id)
        {
            await _beaconLocalRepository.RemoveAsync(id);
        }

        /// <summary>
        /// Validates both references before writing anything. A missing beacon always fails. A
        /// missing local fails only for an online reading, while an offline one is moved to local
        /// 1. Both problems are joined into one AppException message, for example "Beacon, Local
        /// not found".
        /// </summary>
        public async Task<BeaconLocal> AddAsync(BeaconLocal entity)
        {
            var beacon = await _beaconRepository.GetSingleByIdAsync(entity.BeaconId);
            string exceptionMessage = "";
            if (beacon == null)
            {
                exceptionMessage = "Beacon";
            }

            var local = await _localRepository.GetSingleByIdAsync(entity.LocalId);
            if (local == null)
            {
                if (entity.Online)
                {
                    exceptionMessage += (string.IsNullOrEmpty(exceptionMessage) ? "" : ", ") + "Local not found";
                }
                else
                {
                    entity.LocalId = 1;
                }
            }

            if (!string.IsNullOrEmpty(exceptionMessage))
            {
                throw new AppException(exceptionMessage);
            }

            // The upsert runs before the history insert and uses the beacon id as its key, so the
            // beacon keeps a single last-local row.
            await _beaconLastLocalRepository.AddOrUpdateAsync(new BeaconLastLocal
            {
                 Id= entity.BeaconId,
                Authorized = entity.Authorized,
                Beacon = entity.Beacon,
                BeaconId = entity.BeaconId,
                BeaconName = entity.BeaconName,
                BeaconSize = entity.BeaconSize,
                Local = entity.Local,
                LocalId = entity.LocalId,
                Online = entity.Online,
                Time = entity.Time
            });

            return await _beaconLocalRepository.AddAsync(entity);
        }

        /// <summary>
        /// Processes a batch of readings in order, collecting errors instead of stopping. After the
        /// loop, history and last-local rows are saved, then notifications are saved and broadcast,
        /// and only then is the joined error message thrown. The beaconLocalUpdate broadcast
        /// therefore happens only when no reading failed. Returns true whenever it does not throw.
        /// </summary>
        public async Task<bool> AddBeaconLocalListAsync(List<BeaconLocalModel> list)
        {
            string exceptionMessage = "";
            bool hasException = false;
            List<BeaconLocal> beaconLocalList = new List<BeaconLocal>();
            List<BeaconLocalModel> beaconLocalUpdateList = new List<BeaconLocalModel>();
            List<Notification> notificationList = new List<Notification>();
            // One time for the whole batch, so every history row from this call carries the same
            // Time.
            DateTime time = DateTime.Now;

            foreach (var item in list)
            {
                // Each reading is checked on its own, so an error in one does not drop the rest.
                hasException = false;
                Beacon beacon;
                if (item.BeaconMac != null)
                {
                    // Normalizes the MAC before matching: after upper-casing, the pattern removes
                    // every character that is not A-Z or 0-9, so "aa:bb-0c" becomes "AABB0C". The
                    // resolved id is written back into the item, or 0 when no beacon matches.
                    beacon = await _beaconRepository.GetSingleByConditionAsync(w => w.Mac == Regex.Replace(item.BeaconMac.ToUpper(), "(?![A-Z]|[0-9]).", string.Empty));
                    item.BeaconId = beacon?.Id ?? 0;
                }
                else
                {
                    // Without a MAC the item is looked up by id, and its MAC is filled in from the
                    // beacon when one is found.
                    beacon = await _beaconRepository.GetSingleByIdAsync(item.BeaconId);
                    item.BeaconMac = beacon?.Mac;
                }
                // Starts at int.MinValue so the first group's level always replaces it when the
                // maximum is taken below.
                int AccessLevelValue = int.MinValue;
                bool forceNotification = false;
                bool notifyRegularization = false;

                // Readings for untracked beacons are skipped entirely. They produce no history, no
                // notifications and no update message. An unknown beacon only adds to the message.
                if (beacon == null || beacon.Tracked)
                {
                    if (beacon == null)
                    {
                        hasException = true;
                        if (!string.IsNullOrEmpty(exceptionMessage))
                        {
                            exceptionMessage += ", ";
                        }
                        // The message names the upper-cased MAC or the id, and entries from
                        // several readings are joined by commas.
                        exceptionMessage += item.BeaconMac != null ? $"Beacon Mac {item.BeaconMac.ToUpper()} not found in database" : $"BeaconId {item.BeaconId} not found in database";
                        continue;
                    }

                    Local local;
                    bool authorized;

                    // A LocalId of 0 or a reading with Online false is treated as offline. The
                    // beacon is marked offline in the database, and a synthetic Offline local with
                    // level int.MinValue stands in for the real one. The authorization comparison
                    // below always passes against that level.
                    if (item.LocalId == 0 || !item.Online)
                    {
                        beacon.OnLine = false;
                        item.Online = false;

                        await _beaconRepository.UpdateAsync(beacon);

                        authorized = true; //avoid infraction notification
                        local = new Local()
                        {
                            CurrentAccessLevel = new AccessLevel() { LevelValue = int.MinValue },
                            Name = "Offline",
                            IsMap = false,
                            Removed = false
                        };
                    }
                    else
                    {
                        item.Online = true;
                        // Loads the local with its CurrentAccessLevel, which the authorization
                        // comparison reads. A missing local records an error, and the item then
                        // adds nothing else.
                        local = _databaseContext.Local.Include(i => i.CurrentAccessLevel).Where(w => w.Id == item.LocalId).FirstOrDefault();
                        if (local == null)
                        {
                            hasException = true;
                            if (!string.IsNullOrEmpty(exceptionMessage))
                            {
                                exceptionMessage += ", ";
                            }
                            exceptionMessage += $"LocalId {item.LocalId} not found in database";
                        }
                    }

                    if (!hasException)
                    {
                        //get all related beaconBeaconGroup from beaconId
                        var beaconbeaconGroups = await _databaseContext.BeaconBeaconGroup.Include(i => i.BeaconGroup.AccessLevel).Where(w => w.BeaconId == beacon.Id).ToListAsync();
                        // Fetches in one query any per-group overrides of the access level that
                        // the beacon's groups have for the reported local.
                        var beaconGroupLocalAccessLevels = await _databaseContext.BeaconGroupLocalAccessLevel.Include(i => i.AccessLevel).Where(w => beaconbeaconGroups.Select((bbGroup, index) => bbGroup.BeaconGroupId).Contains(w.BeaconGroupId) && w.LocalId == item.LocalId).ToListAsync();

                        // Each group contributes its override for this local if one exists,
                        // otherwise its own default level, and the highest value wins. Example:
                        // group A defaults to 2 with an override of 5 here and group B defaults to
                        // 3, so the beacon gets 5.
                        foreach (var beaconGroup in beaconbeaconGroups)
                        {
                            var beaconGroupLocalAccessLevel = beaconGroupLocalAccessLevels.Where(val => val.BeaconGroupId == beaconGroup.BeaconGroupId).FirstOrDefaultDynamic();
                            if (beaconGroupLocalAccessLevel != null)
                            {
                                if (beaconGroupLocalAccessLevel.AccessLevel.LevelValue > AccessLevelValue)
                                    AccessLevelValue = beaconGroupLocalAccessLevel.AccessLevel.LevelValue;
                            }
                            else if (beaconGroup.BeaconGroup.AccessLevel.LevelValue > AccessLevelValue)
                                AccessLevelValue = beaconGroup.BeaconGroup.AccessLevel.LevelValue;
                        }

                        // A beacon in no group gets level 0, so it is authorized only where the
                        // local's current level is 0 or lower.
                        if (beaconbeaconGroups.Count == 0)
                        {
                            AccessLevelValue = 0;
                        }

                        // Entry notices are forced either by the local itself or by any group
                        // override for this local that asks for them.
                        if (local.ForceAllNotification)
                        {
                            forceNotification = true;
                        }
                        else
                        {
                            forceNotification = beaconGroupLocalAccessLevels.Any(val => val.ForceNotification);
                        }

                        authorized = (AccessLevelValue >= local.CurrentAccessLevel.LevelValue);

                        // The previous state comes from the newest history row. A beacon without
                        // history gets the default from GetCurrentBeaconLocal, which is authorized
                        // and has no Local, so no regularization notice follows.
                        var previousBeaconLocal = await GetCurrentBeaconLocal(beacon.Id);
                        // Regularization is judged by the previous local. It notifies for every
                        // beacon when that local says so. Otherwise it notifies only when one of
                        // the beacon's groups has a NotifyRegularization override for that
                        // previous local.
                        if (!(previousBeaconLocal.Local?.NotifyAllRegularization ?? false))
                        {

                            var beaconGroupLocalAccessLevel = await _databaseContext.BeaconGroupLocalAccessLevel.Include(i => i.AccessLevel).Where(w => beaconbeaconGroups.Select((bbGroup, index) => bbGroup.BeaconGroupId).Contains(w.BeaconGroupId) && w.LocalId == previousBeaconLocal.LocalId).ToListAsync();
                            notifyRegularization = beaconGroupLocalAccessLevel.Any(val => val.NotifyRegularization);
                        }
                        else
                        {
                            notifyRegularization = true;
                        }

                        if (item.Online)
                        {
                            if (!beacon.OnLine)
                            {
                                beacon.OnLine = item.Online;

                                await _beaconRepository.UpdateAsync(beacon);
                            }

                            // Online readings are stored against the reported local, and the
                            // beacon row is written only when its online flag actually changes.
                            beaconLocalList.Add(new BeaconLocal()
                            {
                                BeaconId = beacon.Id,
                                LocalId = item.LocalId,
                                BeaconName = beacon.Name,
                                Time = time,
                                Online = item.Online,
                                Authorized = authorized,
                                BeaconSize = beacon.Size
                            });
                        }
                        else
                        {
                            // Offline readings keep the previous local id, so history still shows
                            // where the beacon was last seen. An offline notice is raised only on
                            // the change from online, and only for beacons with NotifyOffline.
                            beaconLocalList.Add(new BeaconLocal()
                            {
                                BeaconId = beacon.Id,
                                LocalId = previousBeaconLocal.LocalId,
                                BeaconName = beacon.Name,
                                Time = time,
                                Online = item.Online,
                                Authorized = authorized,
                                BeaconSize = beacon.Size
                            });

                            if (previousBeaconLocal.Online)
                            {
                                if (beacon.NotifyOffline)
                                {
                                    notificationList.Add(new Notification()
                                    {
                                        NotificationText = "Beacon " + beacon.Name + " is offline.",
                                        NotificationType = NotificationTypeEnum.danger,
                                        Time = DateTime.Now
                                    });
                                }
                            }
                        }

                        // Round-trips the batch time through its current-culture string, which
                        // drops fractions of a second from the time sent to clients; the stored
                        // rows keep the full value.
                        var timeParsed = DateTime.Parse(time.ToString());

                        // The update carries the item's LocalId as processed and the resolved
                        // local's name, which is "Offline" for offline readings.
                        beaconLocalUpdateList.Add(new BeaconLocalModel()
                        {
                            BeaconId = beacon.Id,
                            LocalId = item.LocalId,
                            BeaconMac = beacon.Mac,
                            BeaconName = beacon.Name,
                            BeaconSize = beacon.Size,
                            Time = timeParsed,
                            LocalName = local.Name,
                            Online = item.Online,
                            Authorized = authorized,
                        });

                        // A regularization notice fires when the previous row was unauthorized and
                        // the beacon is now authorized or has moved to another local, provided
                        // notifyRegularization is set. Example: unauthorized in local 4, now
                        // authorized in local 4 gives a notice; still unauthorized in local 4
                        // gives none.
                        if ((!previousBeaconLocal.Authorized && (authorized || (previousBeaconLocal.LocalId != item.LocalId)))
                            && notifyRegularization)
                        {
                            notificationList.Add(new Notification()
                            {
                                NotificationText = "Beacon " + beacon.Name + " is not infringing on local " + previousBeaconLocal.Local.Name + " anymore.",
                                NotificationType = NotificationTypeEnum.success,
                                Time = DateTime.Now
                            });
                        }

                        // An unauthorized entry always raises a danger notice. An authorized one
                        // raises an info notice only when forced, so the two never fire for the
                        // same reading.
                        if (!authorized)
                        {
                            notificationList.Add(new Notification()
                            {
                                NotificationText = "Beacon " + beacon.Name + " is in the unauthorized local " + local.Name + ".",
                                NotificationType = NotificationTypeEnum.danger,
                                Time = DateTime.Now
                            });
                        }
                        else if (forceNotification)
                        {
                            notificationList.Add(new Notification()
                            {
                                NotificationText = "Beacon " + beacon.Name + " entered local " + local.Name + ".",
                                NotificationType = NotificationTypeEnum.info,
                                Time = DateTime.Now
                            });
                        }
                    }
                }
            }

            // History rows and last-local upserts are each written as one batch, with the
            // last-local rows built from the same history rows and keyed by beacon id.
            if (beaconLocalList.Count > 0)
            {
                await _beaconLocalRepository.AddRangeAsync(beaconLocalList);

                await _beaconLastLocalRepository.AddOrUpdateRangeAsync(beaconLocalList.Select(entity=> new BeaconLastLocal
                {
                    Id = entity.BeaconId,
                    Authorized = entity.Authorized,
                    Beacon = entity.Beacon,
                    BeaconId = entity.BeaconId,
                    BeaconName = entity.BeaconName,
                    BeaconSize = entity.BeaconSize,
                    Local = entity.Local,
                    LocalId = entity.LocalId,
                    Online = entity.Online,
                    Time = entity.Time
                }).ToList());
            }

            // Notifications are persisted and broadcast before any error is thrown, so valid
            // readings still notify clients when others in the batch failed.
            if (notificationList.Count > 0)
            {
                await _notificationRepository.AddRangeAsync(notificationList);
                var message = new NotificationHubMessageModel()
                {
                    Subject = "notificationUpdate",
                    Content = notificationList
                };
                await _notificationHub.Clients.All.SendAsync("OnMessage", message);
            }

            // Thrown after all saves, so readings that passed are kept while callers see the
            // exception instead of true.
            if (!string.IsNullOrEmpty(exceptionMessage))
            {
                throw new AppException(exceptionMessage);
            }

            // Reached only when no reading failed, because the throw above leaves the method
            // first.
            if (beaconLocalUpdateList.Count > 0)
            {
                var message = new NotificationHubMessageModel()
                {
                    Subject = "beaconLocalUpdate",
                    Content = beaconLocalUpdateList
                };
                await _notificationHub.Clients.All.SendAsync("OnMessage", message);
            }

            return true;
        }

        /// <summary>
        /// Builds the current position of each tracked beacon from the last-local table. Offline
        /// entries report local 0 and the name "Offline", even though the row keeps the last local
        /// id. With localId above 0, only beacons currently in that local are returned. With null
        /// or 0, every tracked, non-removed beacon is returned, with an offline placeholder for
        /// those that have no last-local row.
        /// </summary>
        public async Task<List<BeaconLocalModel>> GetCurrentLocation(long? localId = 0)
        {
            IQueryable<BeaconLocalModel> list;

            // Loads every last-local row with its local and beacon, then filters and projects in
            // memory.
            var beaconLocalList = await _databaseContext.BeaconLastLocal.Include(i => i.Local).Include(i=>i.Beacon).ToListAsync();

            list = beaconLocalList.Where(w => !w.Local.Removed && !w.Beacon.Removed && w.Beacon.Tracked)
                    .Select(s => new BeaconLocalModel()
                    {
                        BeaconId = s.Beacon.Id,
                        BeaconMac = s.Beacon.Mac,
                        BeaconName = s.BeaconName,
                        BeaconSize= s.BeaconSize,
                        LocalId = s.Online ? s.LocalId : 0,
                        Time = s.Time,
                        LocalName = s.Online ? s.Local.Name : "Offline",
                        Online = s.Online,
                        Authorized = s.Authorized,
                    }).AsQueryable();


            var result = list.ToList();

            if (localId > 0)
            {
                // Offline entries have LocalId 0 at this point, so filtering by a local never
                // returns offline beacons.
                result = result.Where(w => w.LocalId == localId).ToList();

            }else
            {
                //Load only tracked beacons of BeaconsOnLocal
                var beaconList = await _databaseContext.Beacon.Where(w => w.Tracked && !w.Removed).ToListAsync();

                foreach (var beacon in beaconList)
                {
                    // A beacon with no last-local row is shown offline, authorized and timed now.
                    if (result.Where(f => f.BeaconId == beacon.Id).FirstOrDefault() == null)
                    {
                        result.Add(new BeaconLocalModel()
                        {
                            BeaconId = beacon.Id,
                            BeaconMac = beacon.Mac,
                            BeaconName = beacon.Name,
                            BeaconSize = beacon.Size,
                            LocalId = 0,
                            Time = DateTime.Now,
                            LocalName = "Offline",
                            Online = false,
                            Authorized = true
                        });
                    }
                }

            }
              
            return result;
        }

        /// <summary>
        /// Returns the beacon's newest history row by Time, with its Local loaded. When no row
        /// exists, it returns an unsaved default that is offline, authorized, in local 1 and has a
        /// null Local. Callers rely on the result never being null.
        /// </summary>
        public async Task<BeaconLocal> GetCurrentBeaconLocal(long beaconId)
        {
            var result = new BeaconLocal()
            {
                BeaconId = beaconId,
                LocalId = 1,
                Authorized = true,
                Online = false
            };

            var current = await _databaseContext.BeaconLocal.Where(w => w.BeaconId == beaconId).Include(i => i.Local).OrderByDescending(o => o.Time).FirstOrDefaultAsync();

            if (current != null)
            {
                result = current;
            }

            return result;
        }

        /// <summary>
        /// Returns one page of a beacon's history in a period, ordered by descending id. It also
        /// returns the newest matching row from before the period, shown with the period's start as
        /// its time so the page shows the state at the start. The page number is 1-based, and the
        /// page count is rounded up: 45 rows at 20 per page gives (45 + 19) / 20 = 3.
        /// </summary>
        public async Task<PaginatedListModel> GetFilteredPaginatedListBeaconLocalHistory(long beaconId, int page, int rowsPerPage, int environmentFilter, int intStatusFilter, DateTime startPeriod, DateTime endPeriod)
        {
            // Starts above any id found so the first in-period row always lowers it; an empty
            // period leaves it at int.MaxValue.
            long firstInPeriodId = int.MaxValue;
            var lastOneBeforeStart = -1L;

            // A future end is clamped to now.
            if (DateTime.Now < endPeriod)
            {
                endPeriod = DateTime.Now;
            }

            // environmentFilter -1 keeps every local, while any other value keeps only online rows
            // in that local. intStatusFilter 0 keeps all rows, 1 online, 2 offline and 3
            // unauthorized; any other value keeps nothing.
            var queryResult = _databaseContext.BeaconLocal.Include(i => i.Local).Include(i => i.Beacon).OrderByDescending(o => o.Id).Where(w => w.BeaconId == beaconId).Where(w => ((w.LocalId == environmentFilter) && w.Online) || (environmentFilter == -1)).Where(w => (intStatusFilter == 0) || ((intStatusFilter == 1) && w.Online) || ((intStatusFilter == 2) && !w.Online) || ((intStatusFilter == 3) && !w.Authorized));
            // Both period bounds are exclusive here.
            var listInPeriod = queryResult.Where(w => (w.Time > startPeriod) && (w.Time < endPeriod));

            // Enumerates the in-period rows only to find their smallest id.
            foreach (var item in listInPeriod)
            {
                if (item.Id < firstInPeriodId)
                {
                    firstInPeriodId = item.Id;
                }
            }


            // The query is ordered by descending id, so the first id below that minimum that is
            // not after the start is the newest matching row before the period, also when the
            // period is empty.
            foreach (var item in queryResult)
            {
                if (item.Id < firstInPeriodId && item.Time <= startPeriod)
                {
                    lastOneBeforeStart = item.Id;
                    break;
                }
            }


            // The row before the period is matched by id, so it joins the in-period rows under the
            // same filters. The value -1 means none was found, and then it adds nothing.
            var list = queryResult.Where(w => (w.Time > startPeriod) && (w.Time < endPeriod) || (lastOneBeforeStart != -1 && w.Id == lastOneBeforeStart))
                         .Select(s => new BeaconLocalModel()
                         {
                             Id = s.Id,
                             BeaconId = s.Beacon.Id,
                             BeaconMac = s.Beacon.Mac,
                             BeaconName = s.BeaconName,
                             BeaconSize = s.BeaconSize,
                             LocalId = s.Online ? s.LocalId : 0,
                             Time = s.Id == lastOneBeforeStart ? startPeriod : s.Time,
                             LocalName = s.Online ? s.Local.Name : "Offline",
                             Online = s.Online,
                             Authorized = s.Authorized,
                         }).AsQueryable();

            // Converts the 1-based page into a skip count: page 3 with 20 rows per page skips 40.
            var first = (page * rowsPerPage) - rowsPerPage;
            var rows = list.Count();
            var resultList = await list.Skip(first).Take(rowsPerPage).ToListAsync();

            return new PaginatedListModel()
            {
                Page = page,
                RowsPerPage = rowsPerPage,
                Pages = (rows + rowsPerPage - 1) / rowsPerPage,
                TotalRows = rows,
                PageRows = resultList.Count,
                Result = resultList
            };
        }

        /// <summary>
        /// Returns history for all beacons or one beacon, optionally limited to a local and its
        /// descendants and to a beacon name, as a timeline per beacon. The timeline has an opening
        /// row at startPeriod with the state before the period, the stored rows inside it, and a
        /// closing row at endPeriod that repeats the last known state. Opening and stored rows are
        /// ordered by id, and closing rows follow them.
        /// </summary>
        public async Task<IEnumerable<BeaconLocalModel>> GetByPeriodAsync(DateTime? startPeriod, DateTime? endPeriod, long? beaconId, long? localId, string beaconName = "")
        {
            // Clamps a future end to now; a null end stays null because the comparison is false.
            if (DateTime.Now < endPeriod)
            {
                endPeriod = DateTime.Now;
            }

            IEnumerable<BeaconLocalModel> result = (new List<BeaconLocalModel>().AsQueryable());
            //get localdescendentList
            List<long> localDescendentIds = new List<long>();
            // Without a local filter the descendant list stays empty, and the checks below ignore
            // it because they test localId for null.
            if (localId != null)
            {
                localDescendentIds = await _localPropertiesService.GetDescendantsAsync(localId.Value);
            }

            //if local period is not null get last one tag before startPeriod
            if (startPeriod != null)
            {
                //Get all
                var beaconList = await _databaseContext.Beacon.Where(w => beaconId == null || w.Id == beaconId).ToListAsync();

                // For each beacon, the newest row by id that is strictly before startPeriod
                // becomes an opening row dated startPeriod. It is kept only when its local passes
                // the local filter.
                foreach (var beacon in beaconList)
                {

                    var lastValueBeforeStartPeriod = _databaseContext.BeaconLocal.OrderBy(o => o.Id).Include(i => i.Local).Where(w => (w.BeaconId == beacon.Id) && ((beaconName == "") || (w.BeaconName == beaconName)))
                        .LastOrDefault(w => w.Time < startPeriod);
                    if (lastValueBeforeStartPeriod != null)
                    {
                        if ((localId == null) || (localDescendentIds.Contains(lastValueBeforeStartPeriod.LocalId)))
                        {

                            result = result.Append(new BeaconLocalModel()
                            {
                                Id = lastValueBeforeStartPeriod.Id,
                                BeaconId = lastValueBeforeStartPeriod.Beacon.Id,
                                BeaconMac = lastValueBeforeStartPeriod.Beacon.Mac,
                                BeaconName = lastValueBeforeStartPeriod.BeaconName,
                                LocalId = lastValueBeforeStartPeriod.Online ? lastValueBeforeStartPeriod.LocalId : 0,
                                Time = startPeriod.GetValueOrDefault(),
                                LocalName = lastValueBeforeStartPeriod.Online ? lastValueBeforeStartPeriod.Local.Name : "Offline",
                                Online = lastValueBeforeStartPeriod.Online,
                                Authorized = lastValueBeforeStartPeriod.Authorized,
                            });
                        }
                    }
                }

            }

            // Unlike the paged history, both period bounds are inclusive here. The local filter
            // tests the stored LocalId, also for offline rows that are reported as local 0.
            var list = _databaseContext.BeaconLocal.Include(i => i.Local).Include(i => i.Beacon).OrderByDescending(o => o.Id).Where(w => ((w.BeaconId == beaconId) || beaconId == null) && ((w.BeaconName == beaconName) || (beaconName == ""))
                        && ((localDescendentIds.Contains(w.LocalId)) || localId == null)
                        && (startPeriod == null || (w.Time >= startPeriod))
                        && (endPeriod == null || (w.Time <= endPeriod)))
                        .Select(s => new BeaconLocalModel()
                        {
                            Id = s.Id,
                            BeaconId = s.Beacon.Id,
                            BeaconMac = s.Beacon.Mac,
                            BeaconName = s.BeaconName,
                            LocalId = s.Online ? s.LocalId : 0,
                            Time = s.Time,
                            LocalName = s.Online ? s.Local.Name : "Offline",
                            Online = s.Online,
                            Authorized = s.Authorized
                        }).AsQueryable();

            // Merges the opening rows with the stored rows and sorts them by id. The sequence
            // stays lazy, so each later enumeration, including every Count and LastOrDefault
            // below, runs the database query again.
            result = result.Concat(list).OrderBy(w => w.Id);

            // Closing rows are added only when an end is given.
            if (endPeriod != null)
            {
                //Get all
                var beaconList = await _databaseContext.Beacon.Where(w => beaconId == null || w.Id == beaconId).ToListAsync();

                foreach (var beacon in beaconList)
                {
                    var localItem = result.Where(w => w.BeaconId == beacon.Id);
                    // A beacon with nothing in the result gets two offline placeholders, with ids
                    // 1 and int.MaxValue, at startPeriod and endPeriod, but only when no local
                    // filter is set. A null startPeriod yields DateTime's default value.
                    if (localItem.Count() == 0)
                    {
                        if (localId == null)
                        {
                            result = result.Append(new BeaconLocalModel()
                            {
                                Id = 1,
                                BeaconId = beacon.Id,
                                BeaconMac = beacon.Mac,
                                BeaconName = beacon.Name,
                                LocalId = 0,
                                Time = startPeriod.GetValueOrDefault(),
                                LocalName = "Offline",
                                Online = false,
                                Authorized = true
                            });
                            result = result.Append(new BeaconLocalModel()
                            {
                                Id = int.MaxValue,
                                BeaconId = beacon.Id,
                                BeaconMac = beacon.Mac,
                                BeaconName = beacon.Name,
                                LocalId = 0,
                                Time = endPeriod.GetValueOrDefault(),
                                LocalName = "Offline",
                                Online = false,
                                Authorized = true
                            });
                        }
                    }
                    else
                    {
                        // The beacon's row with the highest id in the id-ordered sequence is
                        // copied as the closing row, with id int.MaxValue and time endPeriod.
                        var lastValue = localItem.LastOrDefault();

                        BeaconLocalModel addendBeaconLocalModel;

                        if (lastValue != null)
                        {
                            addendBeaconLocalModel = new BeaconLocalModel()
                            {
                                Online = lastValue.Online,
                                Authorized = lastValue.Authorized,
                                LocalName = lastValue.LocalName,
                                LocalId = lastValue.LocalId,
                                BeaconId = lastValue.BeaconId,
                                BeaconMac = lastValue.BeaconMac,
                                BeaconName = lastValue.BeaconName,
                                Id = int.MaxValue,
                                Time = endPeriod.GetValueOrDefault()

                            };
                        }
                        else
                        {
                            addendBeaconLocalModel = new BeaconLocalModel()
                            {
                                Id = int.MaxValue,
                                Time = endPeriod.GetValueOrDefault(),
                                Authorized = true,
                                BeaconId = beacon.Id,
                                BeaconMac = beacon.Mac,
                                BeaconName = beacon.Name,
                                LocalId = 0,
                                LocalName = "Offline",
                                Online = false
                            };

                        }

                        result = result.Append(addendBeaconLocalModel);
                    }
                }

            }

            return result.ToList();
        }
    }
}
