/*
 * Records that a beacon was at a local at a given time, with online and authorized flags and the
 * beacon's size and name stored beside the ids.
 */
namespace RTLS.Api.Entities
{
    using System;
    public class BeaconLocal : BaseEntity
    {
        public long BeaconId { get; set; }
        public long LocalId { get; set; }
        public DateTime Time { get; set; }
        public bool Online { get; set; }
        public bool Authorized { get; set; }
        public int BeaconSize { get; set; }
        public string BeaconName { get; set; }

        public virtual Beacon Beacon { get; set; }
        public virtual Local Local { get; set; }
    }
}
