/*
 * Stores system log entries, replaces location placeholders in their text with local names, and
 * pages through the entries with optional filters. A log in the User category is also copied into
 * a Notification. That notification is stored and broadcast to every SignalR client as a one-item
 * notificationUpdate message before the log itself is added. The filtered listing builds a text
 * predicate for the repository, then counts the matches and returns one page ordered by Time,
 * newest first.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using RTLS.Api.Entities;
using RTLS.Api.Enums;
using RTLS.Api.Hubs;
using RTLS.Api.Models;
using RTLS.Api.Repositories;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace RTLS.Api.Services
{
    public class SystemLogService : ISystemLogService
    {
        private readonly IRepository<SystemLog> _systemLogRepository;
        public readonly IRepository<Local> _localRepository;
        private readonly IRepository<Notification> _notificationRepository;
        private readonly IHubContext<NotificationHub> _notificationHub;

        public SystemLogService(IRepository<SystemLog> systemLogRepository, IRepository<Local> localRepository, IRepository<Notification> notificationRepository, IHubContext<NotificationHub> notificationHub)
        {
            _systemLogRepository = systemLogRepository;
            _localRepository = localRepository;
            _notificationRepository = notificationRepository;
            _notificationHub = notificationHub;
        }

        public async Task<IEnumerable<SystemLog>> GetAllAsync(SystemLogCategoryEnum category)
        {
            var systemLogs = await _systemLogRepository.GetAllAsync();
            return systemLogs;
        }

        public async Task<SystemLog> GetByIdAsync(long id)
        {
            var systemLog = await _systemLogRepository.GetSingleByIdAsync(id);
            return systemLog;
        }

        public async Task RemoveAsync(long id)
        {
            await _systemLogRepository.RemoveAsync(id);
        }

        public async Task<SystemLog> AddAsync(SystemLog entity)
        {
            // Placeholders of the form LOCATIONID followed by an Id are replaced with the local's
            // name. Example: "LOCATIONID12" becomes the name of local 12. The replace is textual,
            // so higher Ids go first and LOCATIONID1 cannot match the start of LOCATIONID12.
            if (entity.Description.Contains("Result by location"))
            {
                var localList = await _localRepository.GetAllAsync();

                foreach (var local in localList.OrderByDescending(l => l.Id))
                {
                    entity.Description = entity.Description.Replace("LOCATIONID" + local.Id.ToString(), local.Name);
                }
            }

            // Time is set before the notification is built, so the notification and the log carry
            // the same timestamp.
            entity.Time = System.DateTime.Now;

            if (entity.SystemLogCategory == SystemLogCategoryEnum.User)
            {
                // Without a hub context, User logs create no notification at all, not even a
                // stored one.
                if (_notificationHub != null)
                {
                    var notificationList = new List<Notification>();

                    var notification = new Notification()
                    {
                        NotificationText = entity.Description,
                        Time = entity.Time
                    };

                    // Maps the log type to a notification type. Any type outside these four cases
                    // leaves NotificationType at its default value.
                    switch (entity.SystemLogType)
                    {
                        case SystemLogTypeEnum.Error:
                            notification.NotificationType = NotificationTypeEnum.danger; break;
                        case SystemLogTypeEnum.Warning:
                            notification.NotificationType = NotificationTypeEnum.warning; break;
                        case SystemLogTypeEnum.Info:
                            notification.NotificationType = NotificationTypeEnum.info; break;
                        case SystemLogTypeEnum.Success:
                            notification.NotificationType = NotificationTypeEnum.success; break;
                    }

                    notificationList.Add(notification);

                    // The notification is stored and broadcast before the log is added, so if the
                    // log insert below fails, the notification stays in place.
                    await _notificationRepository.AddRangeAsync(notificationList);

                    var messageModel = new NotificationHubMessageModel()
                    {
                        Subject = "notificationUpdate",
                        Content = notificationList
                    };

                    await _notificationHub.Clients.All.SendAsync("OnMessage", messageModel);
                }
            }

            var systemLog = await _systemLogRepository.AddAsync(entity);
            return systemLog;
        }

        public async Task<SystemLog> UpdateAsync(SystemLog entity)
        {
            // Applies the same placeholder replacement as AddAsync. Time is not reset on update.
            if (entity.Description.Contains("Result by location"))
            {
                var localList = await _localRepository.GetAllAsync();

                foreach (var local in localList.OrderByDescending(l => l.Id))
                {
                    entity.Description = entity.Description.Replace("LOCATIONID" + local.Id.ToString(), local.Name);
                }
            }

            var systemLog = await _systemLogRepository.UpdateAsync(entity);

            return systemLog;
        }

        public async Task<PaginatedListModel> GetPaginatedListSystemLogHistory(int page, int rowsPerPage, string systemLogCategory = "", string systemLogType = "", string systemLogItem = "", long userId = 0)
        {
            // An always-true seed, so every filter below can be appended starting with &&.
            var conditions = "w.Id==w.Id";
            if (!string.IsNullOrEmpty(systemLogCategory))
            {
                // Parsing ignores case, and a name that is not an enum member makes Enum.Parse
                // throw ArgumentException. Formatting the parsed value writes its declared name
                // into the predicate.
                var logCategory = (SystemLogCategoryEnum)(System.Enum.Parse(typeof(SystemLogCategoryEnum), systemLogCategory, true));
                conditions += string.Format(" && w.SystemLogCategoryName=='{0}'", logCategory);
            }
            if (!string.IsNullOrEmpty(systemLogType))
            {
                // Example: "error" parses to Error, so the predicate compares SystemLogTypeName
                // with 'Error'.
                var logType = (SystemLogTypeEnum)(System.Enum.Parse(typeof(SystemLogTypeEnum), systemLogType, true));
                conditions += string.Format(" && w.SystemLogTypeName=='{0}'", logType);
            }
            if (!string.IsNullOrEmpty(systemLogItem))
            {
                var logItem = (SystemLogItemEnum)(System.Enum.Parse(typeof(SystemLogItemEnum), systemLogItem, true));
                conditions += string.Format(" && w.SystemLogItemName=='{0}'", logItem);
            }
            if (userId != 0)
            {
                // A userId of 0 applies no user filter.
                conditions += string.Format(" && w.UserId=='{0}'", userId);
            }

            // Include loads each log's User along with the page. The query does not run until
            // Count and ToListAsync below.
            var logs = _systemLogRepository.GetAllByConditionZAsync(conditions).Include(i => i.User).OrderByDescending(r => r.Time);


            // Pages are 1-based: page 3 with 10 rows per page skips 20 rows.
            var start = page * rowsPerPage - rowsPerPage;
            // Counts the filtered query before paging, so TotalRows covers every matching log.
            var rows = logs.Count();
            // Pages below is a ceiling division: 25 rows at 10 per page gives (25 + 9) / 10 = 3. A
            // rowsPerPage of 0 throws on that division.
            var paginatedList = await logs.Skip(start).Take(rowsPerPage).ToListAsync();

            //Build pagination analytics
            var paginatedSystemLogHistory = new PaginatedListModel()
            {
                Page = page,
                RowsPerPage = rowsPerPage,
                Pages = (rows + rowsPerPage - 1) / rowsPerPage,
                TotalRows = rows,
                PageRows = paginatedList.Count,
                Result = paginatedList
            };
            return paginatedSystemLogHistory;
        }
    }
}
