/*
 * Assigns an access level to a beacon group within one local, with two notification flags; each id
 * has a matching navigation property.
 */
namespace RTLS.Api.Entities
{
    public class BeaconGroupLocalAccessLevel : BaseEntity
    {
        public long BeaconGroupId { get; set; }
        public long LocalId { get; set; }
        public long AccessLevelId { get; set; }
        public bool ForceNotification { get; set; }
        public bool NotifyRegularization { get; set; }

        public virtual BeaconGroup BeaconGroup { get; set; }
        public virtual Local Local { get; set; }
        public virtual AccessLevel AccessLevel { get; set; }
    }
}
