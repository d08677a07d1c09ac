/*
 * Defines a training run and the rows linked to it: beacon-to-location assignments, gateway
 * ordering, location map indexes and collected RSSI readings. Train stores run timing, accuracy
 * and filter settings and derives a status string from its start and end times, and each child row
 * points back to it by TrainId.
 */
using RTLS.Api.Enums;
using System;

namespace RTLS.Api.Entities
{
    public class Train : BaseEntity
    {
        public string Description { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public decimal? Accuracy { get; set; }
        public decimal GatewayTime { get; set; }
        public decimal PredictTime { get; set; }
        public decimal FilterWidth { get; set; }
        public long? ModelFileId { get; set; }
        public bool Removed { get; set; }
        public bool IsRunning { get; set; }
        public bool Manual { get; set; }
        /// <summary>
        /// Read-only and derived: with no EndTime it gives NotStarted or NotEnded depending on
        /// StartTime, and any EndTime gives Ended even if StartTime is null; for example StartTime
        /// set with EndTime null yields "NotEnded".
        /// </summary>
        public string Status
        {
            get
            {
                if (!EndTime.HasValue)
                    if (!StartTime.HasValue)
                        return TrainStatusEnum.NotStarted.ToString();
                    else
                        return TrainStatusEnum.NotEnded.ToString();
                else
                    return TrainStatusEnum.Ended.ToString();
            }
        }
        public virtual FileStorage ModelFile { get; set; }
    }

    /// <summary>
    /// Links one beacon to one Local within a Train, with a Test flag per row.
    /// </summary>
    public class TrainBeaconLocal : BaseEntity
    {
        public long TrainId { get; set; }
        public long BeaconId { get; set; }
        public long LocalId { get; set; }
        public bool Test { get; set; }

        public virtual Train Train { get; set; }
        public virtual Beacon Beacon { get; set; }
        public virtual Local Local { get; set; }
    }

    public class TrainGatewaySorted : BaseEntity
    {
        public long TrainId { get; set; }
        public long GatewayId { get; set; }
        public string Mac { get; set; }
        /// <summary>
        /// Order gives the gateway's position within the run's list.
        /// </summary>
        public int Order { get; set; }
        public long LocalId { get; set; }

        public virtual Train Train { get; set; }
    }

    public class TrainLocalMapIndex : BaseEntity
    {
        public long TrainId { get; set; }
        public long LocalId { get; set; }
        public int MapIndex { get; set; }

        public virtual Train Train { get; set; }
        public virtual Local Local { get; set; }
    }

    public class TrainRSSIData : BaseEntity
    {
        public long TrainId { get; set; }
        public long BeaconId { get; set; }
        public long GatewayId { get; set; }
        public DateTime Time { get; set; }
        /// <summary>
        /// Each reading keeps two timestamps, Time and the gateway's own GatewayTime, with the
        /// signal strength as an int.
        /// </summary>
        public DateTime GatewayTime { get; set; }
        public int RSSIValue { get; set; }

        public virtual Beacon Beacon { get; set; }
        public virtual Gateway Gateway { get; set; }
        public virtual Train Train { get; set; }
    }
}
