/*
 * Records one audit entry with a description, time, user and three enum classifications. The enums
 * are not mapped; each is persisted through a string property whose getter writes the enum name
 * and whose private setter parses it back with ParseEnum when a row is loaded.
 */
using RTLS.Api.Enums;
using RTLS.Api.Extensions;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace RTLS.Api.Entities
{
    public class SystemLog : BaseEntity
    {
        public string Description { get; set; }
        public DateTime Time { get; set; }
        public long UserId { get; set; }

        [NotMapped]
        public SystemLogTypeEnum SystemLogType { get; set; }

        [NotMapped]
        public SystemLogCategoryEnum SystemLogCategory { get; set; }

        [NotMapped]
        public SystemLogItemEnum SystemLogItem { get; set; }

        /// <summary>
        /// Stored in the SystemLogType column, while the category and item names go to
        /// SystemCategoryType and SystemItemType.
        /// </summary>
        [Column("SystemLogType")]
        public string SystemLogTypeName
        {
            get
            {
                return SystemLogType.ToString();
            }
            private set
            {
                SystemLogType = value.ParseEnum<SystemLogTypeEnum>();
            }
        }

        [Column("SystemCategoryType")]
        public string SystemLogCategoryName
        {
            get
            {
                return SystemLogCategory.ToString();
            }
            private set
            {
                SystemLogCategory = value.ParseEnum<SystemLogCategoryEnum>();
            }
        }

        [Column("SystemItemType")]
        public string SystemLogItemName
        {
            get
            {
                return SystemLogItem.ToString();
            }
            private set
            {
                SystemLogItem = value.ParseEnum<SystemLogItemEnum>();
            }
        }

        public virtual User User { get; set; }
        /// <summary>
        /// BeaconController puts the serialized beacon here, or the id for a removal.
        /// </summary>
        public string NewConfigValue { get; set; }
    }
}
