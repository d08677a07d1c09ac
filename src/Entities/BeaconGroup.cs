/*
 * Names a group of beacons and ties it to one access level.
 */
namespace RTLS.Api.Entities
{
    public class BeaconGroup : BaseEntity
    {
        public string Name { get; set; }
        public long AccessLevelId { get; set; }

        public virtual AccessLevel AccessLevel { get; set; }

    }
}
