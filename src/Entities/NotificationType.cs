/*
 * Holds a notification type's description and badge text.
 */
namespace RTLS.Api.Entities
{
    public class NotificationType : BaseEntity
    {
        public string Description { get; set; }
        public string Badge { get; set; }
    }
}
