/*
 * Maps a local to a map index within a train; MapIndex here is a long.
 */
using System.ComponentModel.DataAnnotations;

namespace RTLS.Api.Models
{
    public class TrainLocalMapIndexModel
    {
        public long TrainId { get; set; }
        public long LocalId { get; set; }
        public long MapIndex { get; set; }  
    }
}
