/*
 * Notification record for output, holding text, time and the enum type together with a separate
 * string name for that type.
 */
using RTLS.Api.Entities;
using System;

namespace RTLS.Api.Models
{
    public class NotificationModel
    {
        public long Id { get; set; }
        public string NotificationText { get; set; }
        public DateTime Time { get; set; }
        public NotificationTypeEnum NotificationType { get; set; } 
        public string NotificationTypeName { get; set; }
    }
}
