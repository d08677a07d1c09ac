/*
 * Payload that starts a train, carrying its timing and filter settings, the manual flag, broker
 * connection fields and the beacon-to-local assignments in TrainBeaconLocal.
 */
using System.Collections.Generic;

namespace RTLS.Api.Models
{
    public class TrainStartModel
    {
        public long TrainId { get; set; }
        public decimal GatewayTime { get; set; }
        public decimal PredictTime { get; set; }
        public decimal FilterWidth { get; set; }
        public bool Manual { get; set; }
        public string BrokerHost { get; set; }
        public int BrokerPort { get; set; }
        public bool BrokerSSL { get; set; }
        public IList<TrainBeaconLocalModel> TrainBeaconLocal { get; set; }
    }
}
