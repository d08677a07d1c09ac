/*
 * Assigns a beacon, by id and with its MAC and name, to a local within the train given by TrainId,
 * with a Test flag.
 */
namespace RTLS.Api.Models
{
    public class TrainBeaconLocalModel
    {
        public long Id { get; set; }
        public long TrainId { get; set; }
        public string BeaconMac { get; set; }
        public string BeaconName { get; set; }
        public long BeaconId { get; set; }
        public long LocalId { get; set; }
        public bool Test { get; set; }
    }
}
