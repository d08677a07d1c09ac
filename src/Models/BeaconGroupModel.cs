/*
 * Carries a beacon group's id and name with the id of its access level.
 */
using RTLS.Api.Entities;
using System.ComponentModel.DataAnnotations;

namespace RTLS.Api.Models
{
    public class BeaconGroupModel
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public long AccessLevelId { get; set; }
    }
}
