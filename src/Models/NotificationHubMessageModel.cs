/*
 * Message envelope with a Subject string and a Content of any object type.
 */
namespace RTLS.Api.Models
{
    public class NotificationHubMessageModel
    {
        public string Subject { get; set; }
        public object Content { get; set; }
    }
}
