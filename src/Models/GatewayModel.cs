/*
 * Carries a gateway's id and MAC address with its online and removed flags.
 */
namespace RTLS.Api.Models
{
    public class GatewayModel
    {
        public long Id { get; set; }
        public string Mac { get; set; }
        public bool OnLine { get; set; } 
        public bool Removed { get; set; }
    }
}
