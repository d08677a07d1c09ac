/*
 * Places one gateway, by id and MAC, at an Order position for a local within a train.
 */
namespace RTLS.Api.Models
{
    public class TrainGatewaySortedModel
    {
        public long TrainId { get; set; }
        public long GatewayId { get; set; }
        public string Mac { get; set; }
        public int Order { get; set; }
        public long LocalId { get; set; }
    }
}
