/*
 * Binds a beacon group to a local and an access level by id, with two notification flags; the
 * three ids carry [Required] for model validation.
 */
using System.ComponentModel.DataAnnotations;

namespace RTLS.Api.Models
{
    public class BeaconGroupLocalAccessLevelModel
    {
        public long Id { get; set; }

        [Required]
        public long BeaconGroupId { get; set; }
        [Required]
        public long LocalId { get; set; }
        [Required]
        public long AccessLevelId { get; set; }
        public bool ForceNotification { get; set; }  
        public bool NotifyRegularization { get; set; }

    }
}
