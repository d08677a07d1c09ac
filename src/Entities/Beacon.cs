/*
 * Holds a beacon's name, MAC string, size, battery value and flags for online, tracked, removed
 * and offline notification.
 */
namespace RTLS.Api.Entities
{
    public class Beacon : BaseEntity
    {
        public string Name { get; set; }
        public string Mac { get; set; }
        public bool OnLine { get; set; }
        public bool Tracked { get; set; }
        public bool Removed { get; set; }
        public bool NotifyOffline { get; set; }
        public int Size { get; set; }
        public int Battery { get; set; }
    }
}
