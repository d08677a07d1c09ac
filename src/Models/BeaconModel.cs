/*
 * Beacon record for the API, with name, MAC and size marked required for model validation, plus
 * online, tracked, removed and notification flags and a battery value.
 */
using System.ComponentModel.DataAnnotations;

namespace RTLS.Api.Models
{
    public class BeaconModel
    {
        public long Id { get;  set; }
        [Required]
        public string Name { get; set; }
        [Required]
        public string Mac { get; set; }
        [Required]
        public bool OnLine { get; set; }  
        [Required]
        public bool Tracked { get; set; }
        [Required]
        public bool Removed { get; set; }
        public bool NotifyOffline { get; set; }
        [Required]
        public int Size { get; set; }
        public int Battery { get; set; }
    }
}
