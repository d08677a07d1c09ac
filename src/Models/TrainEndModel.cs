/*
 * Payload that closes a train: the uploaded model file, an accuracy value, and the gateway
 * ordering and local map-index lists tied to that train.
 */
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;

namespace RTLS.Api.Models
{
    public class TrainEndModel
    {
        public long TrainId { get; set; }
        public IFormFile ModelFile { get; set; }
        public decimal Accuracy { get; set; }
        public IEnumerable<TrainGatewaySortedModel> TrainGatewaySorted { get; set; }
        public IEnumerable<TrainLocalMapIndexModel> TrainLocalMapIndex { get; set; }

    }
}
