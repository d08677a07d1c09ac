/*
 * Reports how far a train has progressed, as a step count, a total and a message.
 */
using System;

namespace RTLS.Api.Models
{
    public class TrainExecutionProgressModel
    {
        public long TrainId { get; set; }
        public int Step { get; set; }
        public int TotalSteps { get; set; }
        /// <summary>
        /// Step over TotalSteps as a fraction rounded to two places, e.g. Step 1 of 3 gives 0.33;
        /// the division is in double, so TotalSteps 0 gives Infinity, or NaN when Step is also 0.
        /// </summary>
        public double Percent { get { return Math.Round((double)Step / TotalSteps, 2); } }
        public string Message { get; set; } 
    }
}
