/*
 * Links one beacon to one beacon group by their two long ids.
 */
namespace RTLS.Api.Models
{
    public class BeaconBeaconGroupModel
    {
        public long BeaconId { get; set; }
        public long BeaconGroupId { get; set; }
    }
}
