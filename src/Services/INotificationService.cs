/*
 * Declares the async contract for Notification records, covering per-user read state, unread
 * listing, sized batches and a last-seen lookup besides add, get, update and remove.
 */
using RTLS.Api.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RTLS.Api.Services
{
    public interface INotificationService
    {
        Task<Notification> AddAsync(Notification entity);
        Task<IEnumerable<Notification>> GetAllAsync(bool includeRemoved = false, long userId = 0);
        Task<IEnumerable<Notification>> GetAllUnreadAsync(long userId);
        Task<Notification> GetByIdAsync(long id);
        /// <summary>
        /// N is an int count, and id and userId both default to 0, so a caller can pass only the
        /// set size.
        /// </summary>
        Task<IEnumerable<Notification>> GetSetByIdAsync(int N, long id = 0, long userId = 0, bool includeRemoved = false);
        Task MarkAsReadAsync(long notificationId, long userId, bool delete = false);
        Task MarkAsUnReadAsync(long notificationReadId, long userId);
        Task RemoveAsync(long id);
        Task<Notification> UpdateAsync(Notification entity);
        Task<long> GetLastSeen(long userId);
    }
}
