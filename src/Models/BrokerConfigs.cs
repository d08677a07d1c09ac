/*
 * Holds a broker host, port and SSL switch as one settings group.
 */
namespace RTLS.Api.Models
{
    public class BrokerConfigs
    {
        public string BrokerHost { get; set; }
        public int BrokerPort { get; set; }
        public bool BrokerSSL { get; set; } 
    }
}
