/*
 * Severity levels for notifications, numbered 0 to 3 from danger to success.
 */
namespace RTLS.Api.Entities
{
    public enum NotificationTypeEnum
    {
        danger,
        warning,
        info,
        success
    }
}
