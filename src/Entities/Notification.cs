/*
 * Stores a notification's text and time; its type is kept in the database as text while code works
 * with an enum.
 */
namespace RTLS.Api.Entities
{
    using RTLS.Api.Extensions;
    using System;
    using System.ComponentModel.DataAnnotations.Schema;

    public class Notification : BaseEntity
    {
        public string NotificationText { get; set; }
        public DateTime Time { get; set; }

        /// <summary>
        /// Only this string is mapped, to the NotificationType column: reading gives the enum
        /// member's name, and loading parses it case-insensitively through ParseEnum, which throws
        /// if the text names no member.
        /// </summary>
        [Column("NotificationType")]
        public string NotificationTypeName
        {
            get
            {
                return NotificationType.ToString();
            }
            private set 
            {
                this.NotificationType = value.ParseEnum<NotificationTypeEnum>();
            }
        }
        [NotMapped]
        public NotificationTypeEnum NotificationType { get; set; }
    }
}
