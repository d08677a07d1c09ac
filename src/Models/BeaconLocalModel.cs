/*
 * Flattened record of a beacon seen at a local at a given time, copying the beacon's and the
 * local's names beside their ids.
 */
using RTLS.Api.Entities;
using System;

namespace RTLS.Api.Models
{
    public class BeaconLocalModel
    {
        public long Id { get; set; }
        public long BeaconId { get; set; }
        public string BeaconMac { get; set; }
        public string BeaconName { get; set; }
        public int BeaconSize { get; set; }
        public bool Authorized { get; set; } 
        public long LocalId { get; set; }
        public string LocalName { get; set; }
        public DateTime Time { get; set; }
        /// <summary>
        /// Defaults to true, so a new instance reads as online unless the caller sets it.
        /// </summary>
        public bool Online { get; set; } = true;
    }
}
