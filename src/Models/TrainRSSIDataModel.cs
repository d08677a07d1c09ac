/*
 * One RSSI reading for a train, tying a beacon and a gateway to an integer value with two
 * timestamps; GatewayTime is a DateTime here, not a decimal setting.
 */
using System;

namespace RTLS.Api.Models
{
    public class TrainRSSIDataModel
    {
        public long TrainId { get; set; }
        public long BeaconId { get; set; }
        public long GatewayId { get; set; }
        public DateTime Time { get; set; }
        public DateTime GatewayTime { get; set; }
        public int RSSIValue { get; set; }
    }
}
