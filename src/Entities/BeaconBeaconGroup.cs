/*
 * Links one beacon to one beacon group by their ids, with navigation properties to both.
 */
namespace RTLS.Api.Entities
{
    public class BeaconBeaconGroup : BaseEntity
    {
        public long BeaconId { get; set; }
        public long BeaconGroupId { get; set; }

        public virtual Beacon Beacon { get; set; }
        public virtual BeaconGroup BeaconGroup { get; set; }
    }
}
