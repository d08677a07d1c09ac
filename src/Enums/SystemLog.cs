/*
 * Three enums classify each system log entry by category, affected item kind and severity; user
 * account changes use Configuration, User and Info.
 */
namespace RTLS.Api.Enums
{
    public enum SystemLogCategoryEnum
    {
        RTLS,
        Trainer,
        Configuration,
        User
    }
    
    public enum SystemLogItemEnum
    {
        Beacon,
        Local,
        Map,
        BeaconGroup,
        Training,
        User
    }
    
    public enum SystemLogTypeEnum
    {
        Error,
        Warning,
        Info,
        Success
    }
}
