/*
 * Describes a local, which may be a map, with its current access level, optional parent and front
 * locals, map image text, position and map index, and two flags that apply notification settings
 * to all.
 */
using System.ComponentModel.DataAnnotations;

namespace RTLS.Api.Models
{
    public class LocalModel
    {
        public long Id { get; set; }

        [Required]
        public string Name { get; set; }
        /// <summary>
        /// Because this id is nullable, [Required] makes validation reject a request that leaves it
        /// null.
        /// </summary>
        [Required]
        public long? CurrentAccessLevelId { get; set; }
        [Required]
        public bool IsMap { get; set; } = false;
        public long? ParentLocalId { get; set; }
        public long? FrontLocalId { get; set; }
        /// <summary>
        /// Starts as null, so a local without an image sends no map data.
        /// </summary>
        public string MapImageBase64 { get; set; } = null;
        public double? XPosition { get; set; }
        public double? YPosition { get; set; }
        public int? MapIndex { get; set; }
        public bool ForceAllNotification { get; set; }
        public bool NotifyAllRegularization { get; set; }
    }
}
