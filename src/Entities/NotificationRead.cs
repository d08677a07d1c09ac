/*
 * Records, per user and notification id, a read time and a deleted flag.
 */
namespace RTLS.Api.Entities
{
    using System;

    public class NotificationRead : BaseEntity
    {
        public long NotificationId { get; set; }
        public long UserId { get; set; }
        public bool Deleted { get; set; }
        public DateTime Time { get; set; }
    }
}
