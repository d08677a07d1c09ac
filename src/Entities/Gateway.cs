/*
 * Describes a gateway by MAC string, optional order, owning local id and online and removed flags.
 */
namespace RTLS.Api.Entities
{
    public class Gateway : BaseEntity
    {
        public string Mac { get; set; }
        public int? Order { get; set; }
        public long LocalId { get; set; }
        public bool OnLine { get; set; }
        public bool Removed { get; set; }
    }
}
