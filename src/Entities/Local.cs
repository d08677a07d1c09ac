/*
 * Describes a local that can nest under a parent through ParentLocalId and can be a map carrying a
 * Base64 image, with optional X/Y position, map index and front local id. It references its
 * current access level by id and navigation property, and carries a removed flag and two
 * local-wide notification flags.
 */
namespace RTLS.Api.Entities
{
    public class Local : BaseEntity
    {
        public string Name { get; set; }
        public long CurrentAccessLevelId { get; set; }
        public long? ParentLocalId { get; set; }
        public bool IsMap { get; set; }
        public string MapImageBase64 { get; set; }
        public double? XPosition { get; set; }
        public double? YPosition { get; set; }
        public bool Removed { get; set; }
        public bool ForceAllNotification { get; set; }
        public bool NotifyAllRegularization { get; set; }
        public int? MapIndex { get; set; }
        public long? FrontLocalId { get; set; }
    public virtual AccessLevel DefaultAccessLevel { get; set; }
        public virtual AccessLevel CurrentAccessLevel { get; set; }
        public virtual Local ParentLocal { get; set; }

    }
}
