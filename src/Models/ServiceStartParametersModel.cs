/*
 * Start parameters for a service: timing and filter settings as decimals, an optional model file
 * id, an accelerometer threshold, a manual flag, broker connection fields, and the beacons, locals
 * and gateways to use.
 */
using RTLS.Api.Entities;
using System.Collections.Generic;

namespace RTLS.Api.Models
{
    public class ServiceStartParametersModel
    {
        public decimal GatewayTime { get; set; }
        public decimal PredictTime { get; set; }
        public decimal FilterWidth { get; set; }
        public long? ModelFileId { get; set; }
        public decimal ZAccelerometerThreshold { get; set; }
        public bool Manual { get; set; }
        public string BrokerHost { get; set; }
        public int BrokerPort { get; set; }
        public bool BrokerSSL { get; set; }

        /// <summary>
        /// These three collections hold entity types from RTLS.Api.Entities, not the API model
        /// classes.
        /// </summary>
        public IEnumerable<Beacon> Beacons { get; set; }
        public IEnumerable<Local> Locals { get; set; }
        public IEnumerable<Gateway> Gateways { get; set; }
    }
}
