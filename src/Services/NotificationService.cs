/*
 * Serves notifications and each user's read state, and pushes new or changed notifications to
 * every connected SignalR client. All users share one notification table. Per-user state lives in
 * NotificationRead rows: a row marks a notification as read, and its Deleted flag also hides it
 * from that user's lists. The list queries use the database context directly so they can filter on
 * those rows. Single-row reads and writes go through the repositories, and AddAsync and
 * MarkAsUnReadAsync then broadcast an "OnMessage" event with subject notificationUpdate.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using RTLS.Api.Entities;
using RTLS.Api.Hubs;
using RTLS.Api.Models;
using RTLS.Api.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RTLS.Api.Services
{
    public class NotificationService : INotificationService
    {
        private readonly IRepository<Notification> _notificationRepository;
        private readonly IRepository<NotificationRead> _notificationReadRepository;
        private readonly DatabaseContext _databaseContext;
        private readonly IHubContext<NotificationHub> _notificationHub;

        public NotificationService(IRepository<Notification> notificationRepository, DatabaseContext databaseContext, IRepository<NotificationRead> notificationReadRepository, IHubContext<NotificationHub> notificationHub)
        {
            _notificationRepository = notificationRepository;
            _databaseContext = databaseContext;
            _notificationReadRepository = notificationReadRepository;
            _notificationHub = notificationHub;
        }

        public async Task<IEnumerable<Notification>> GetAllAsync(bool includeRemoved = false, long userId = 0)
        {
            // A user Id of 0 means no user, so every notification is returned, newest Time first,
            // and includeRemoved has no effect.
            if (userId == 0)
            {
                var notificationbyUser = await _databaseContext.Notification.OrderByDescending(o => o.Time).ToListAsync();
                return notificationbyUser;
            }

            var notifRemoved = new List<long>();
            if (!includeRemoved)
            {
                // The Ids this user has hidden are loaded into memory first, and EF Core turns the
                // Contains below into an SQL IN list. With includeRemoved the list stays empty and
                // nothing is excluded.
                notifRemoved = _databaseContext.NotificationRead.Where(w => w.UserId == userId && w.Deleted).Select(w => w.NotificationId).ToList();
            }

            var notification = await _databaseContext.Notification.Where(w => !notifRemoved.Contains(w.Id)).OrderByDescending(o => o.Time).ToListAsync();
            return notification;
        }

        public async Task<IEnumerable<Notification>> GetAllUnreadAsync(long userId)
        {
            var readIds = _databaseContext.NotificationRead.Where(w => w.UserId == userId).Select(notificationRead => notificationRead.NotificationId).ToList();
            // A notification counts as unread only when its Id is above the highest Id the user
            // has any read row for, hidden rows included. With no rows the cutoff is 0. Example:
            // rows for Ids 3 and 7 give a cutoff of 7, so Ids 8 and up come back and Id 5 does
            // not.
            var lastRead = readIds.Count() == 0 ? 0 : readIds.Max();

            var notifications = await _databaseContext.Notification.Where(w => w.Id > lastRead).OrderByDescending(o => o.Time).ToListAsync();

            return notifications;
        }

        public async Task<Notification> GetByIdAsync(long id)
        {
            var notification = await _notificationRepository.GetSingleByIdAsync(id);
            return notification;
        }

        /// <summary>
        /// Pages by Id, newest first: id is the smallest Id already shown, and 0 starts from the
        /// top. Example: N=10 and id=50 return up to ten notifications with Id below 50, such as 49
        /// down to 40. This orders by Id, while GetAllAsync orders by Time.
        /// </summary>
        public async Task<IEnumerable<Notification>> GetSetByIdAsync(int N, long id = 0, long userId = 0, bool includeRemoved = false)
        {
            if (userId == 0)
            {
                if (id == 0)
                {
                    var query1 = await _databaseContext.Notification.OrderByDescending(i => i.Id).Take(N).ToListAsync();
                    return query1;
                }
                var queryAll = await _databaseContext.Notification.Where(w => w.Id < id).OrderByDescending(i => i.Id).Take(N).ToListAsync();

                return queryAll;
            }

            var notifRemoved = new List<long>();
            if (!includeRemoved)
            {
                // Hidden Ids are excluded before Take, so hidden rows do not make a page shorter
                // than N.
                notifRemoved = _databaseContext.NotificationRead.Where(w => w.UserId == userId && w.Deleted).Select(w => w.NotificationId).ToList();
            }

            if (id == 0)
            {
                var query1 = await _databaseContext.Notification.Where(w => !notifRemoved.Contains(w.Id)).OrderByDescending(i => i.Id).Take(N).ToListAsync();
                return query1;
            }
            var query = await _databaseContext.Notification.Where(w => w.Id < id && !notifRemoved.Contains(w.Id)).OrderByDescending(i => i.Id).Take(N).ToListAsync();

            return query;
        }

        public async Task RemoveAsync(long id)
        {
            await _notificationRepository.RemoveAsync(id);
        }

        public async Task<Notification> AddAsync(Notification entity)
        {
            // The entity the repository returns is the one that is broadcast and returned.
            entity = await _notificationRepository.AddAsync(entity);

            var notificationList = new List<Notification>();

            notificationList.Add(entity);

            var messageModel = new NotificationHubMessageModel()
            {
                Subject = "notificationUpdate",
                Content = notificationList
            };

            await _notificationHub.Clients.All.SendAsync("OnMessage", messageModel);

            return entity;
        }

        public async Task<Notification> UpdateAsync(Notification entity)
        {
            var notification = await _notificationRepository.UpdateAsync(entity);
            return notification;
        }

        public async Task MarkAsReadAsync(long notificationId, long userId, bool delete = false)
        {
            // Each call adds a new row without looking for an existing one, so repeated calls
            // leave several rows for the same pair. delete=true marks the notification as both
            // read and hidden.
            await _notificationReadRepository.AddAsync(new NotificationRead()
            {
                NotificationId = notificationId,
                UserId = userId,
                Time = DateTime.Now,
                Deleted = delete
            });
        }

        public async Task MarkAsUnReadAsync(long notificationId, long userId)
        {
            var notification = await GetByIdAsync(notificationId);
            // Every read row for this pair is removed, which also clears the hidden flag. The
            // notification is loaded before the removal so that it can be broadcast.
            var notificationReads = await _notificationReadRepository.GetAllByConditionAsync((w) => w.NotificationId == notificationId && w.UserId == userId);
            foreach (var notificationRead in notificationReads)
            {
                await _notificationReadRepository.RemoveAsync(notificationRead.Id);
            }

            // Sent as a one-item list, like every other notificationUpdate.
            var messageModel = new NotificationHubMessageModel()
            {
                Subject = "notificationUpdate",
                Content = new List<Notification> { notification }
            };

            await _notificationHub.Clients.All.SendAsync("OnMessage", messageModel);
        }
        /// <summary>
        /// Returns the highest NotificationId among the user's read rows, or 0 when there are none,
        /// which is the same cutoff GetAllUnreadAsync uses.
        /// </summary>
        public async Task<long> GetLastSeen(long userId)
        {
            var query = await _notificationReadRepository.GetAllByConditionAsync((w) => w.UserId == userId);
            var query2 = query.OrderByDescending(w => w.NotificationId).FirstOrDefault();
            if(query2 == null)
            {
                return 0;
            }

            return query2.NotificationId;
        }
    }
}
