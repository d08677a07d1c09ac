/*
 * Holds system-wide configuration: gateway, prediction and filter timings, an accelerometer
 * threshold, a manual flag, message-broker connection details and optional links to a model file
 * and the current Train.
 */
using RTLS.Api.Extensions;

namespace RTLS.Api.Entities
{
    public class Settings : BaseEntity
    {
        public decimal GatewayTime { get; set; }
        public decimal PredictTime { get; set; }
        public decimal FilterWidth { get; set; }
        public long? ModelFileId { get; set; }
        public long? CurrentTrainId { get; set; }
        public decimal ZAccelerometerThreshold { get; set; }
        public bool Manual { get; set; }
        public string BrokerHost { get; set; }
        public int BrokerPort { get; set; }
        public bool BrokerSSL { get; set; }

        public virtual FileStorage ModelFile { get; set; }
        public virtual Train CurrentTrain { get; set; }
    }
}
