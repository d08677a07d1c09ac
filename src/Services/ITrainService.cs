/*
 * Declares the contract for Train records and their runs: CRUD, links to beacon-locals and sorted
 * gateways, beacons and gateways not yet in a train, and start, progress, end and failure
 * reporting.
 */
using RTLS.Api.Entities;
using RTLS.Api.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RTLS.Api.Services
{
    public interface ITrainService
    {
        /// <summary>
        /// AddAsync and UpdateAsync return a long, not the Train itself as the other services' add
        /// and update methods do.
        /// </summary>
        Task<long> AddAsync(Train entity);
        Task<TrainBeaconLocal> AddTrainBeaconLocalAsync(TrainBeaconLocal model);
        /// <summary>
        /// The only synchronous member; it takes the same localPort and auth pair as
        /// IRtlsService.StartAsync, plus a train id.
        /// </summary>
        void CallTrainStart(int localPort, long trainId, string auth);
        Task<IEnumerable<Train>> GetAllAsync(bool includeRemoved = false);
        Task<IEnumerable<TrainBeaconLocal>> GetAllTrainBeaconLocalAsync();
        Task<IEnumerable<TrainBeaconLocalModel>> GetAllTrainBeaconLocalByTrainIdAsync(long trainId, long localId);
        Task<List<Beacon>> GetBeaconsNotInTrain(long trainId);
        Task<List<Gateway>> GetGatewaysNotInTrain(long trainId);
        Task<Train> GetByIdAsync(long id);
        Task RemoveAsync(long id);
        Task RemoveTrainBeaconLocalAsync(long id);        
        Task SetBeaconTest(long trainBeaconLocalId, bool isTest);
        Task<long> SwitchCurrentTrain(long trainId);        
        Task<Train> TrainEnd(TrainEndModel model);
        Task TrainExecutionProgress(TrainExecutionProgressModel model);
        /// <summary>
        /// trainId defaults to 0, so this can be called with no argument.
        /// </summary>
        Task<TrainStartModel> TrainStart(long trainId = 0);
        Task<long> UpdateAsync(Train entity);
        /// <summary>
        /// It takes an int id, while every other id here is a long.
        /// </summary>
        Task<Train> TrainEndFailed(int trainId);
        Task<bool> MarkAsRemoved(long id);
        Task<IEnumerable<TrainGatewaySorted>> GetAllTrainGatewaySortedAsync();
        Task<IEnumerable<TrainGatewaySorted>> GetAllTrainGatewaySortedByTrainIdAsync(long trainId, long localId);
        Task<TrainGatewaySorted> AddTrainGatewaySortedAsync(TrainGatewaySortedModel model);
        Task RemoveTrainGatewaySortedAsync(long id);
    }
}
