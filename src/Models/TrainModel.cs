/*
 * Train record with description, optional start and end times and accuracy, decimal timing and
 * filter settings, an optional model file id, and Removed and Manual flags.
 */
using System;

namespace RTLS.Api.Models
{
    public class TrainModel
    {
        public long Id { get; set; }
        public string Description { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public decimal? Accuracy { get; set; }
        public decimal GatewayTime { get; set; }
        public decimal PredictTime { get; set; }
        public decimal FilterWidth { get; set; }
        public long? ModelFileId { get; set; }
        public bool Removed { get; set; }
        public bool Manual { get;  set; }
    }
}
