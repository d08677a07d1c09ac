/*
 * Manages training runs that link beacons and gateways to locals, storing Train records and their
 * child rows through the injected repositories and pushing notifications to every SignalR client.
 * A run is started by TrainStart, which gathers the train's beacon assignments and the broker
 * settings from settings row 1 and marks the train running; CallTrainStart separately launches an
 * external trainer executable. Progress text goes through TrainExecutionProgress, and a run is
 * closed by TrainEnd, which stores results, or by TrainEndFailed, which only clears the running
 * flag. GetAllAsync also expires runs still flagged running after 15 minutes. SwitchCurrentTrain
 * makes a train active by rewriting the settings row, every gateway and every local.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.AspNetCore.SignalR;
using RTLS.Api.Entities;
using RTLS.Api.Helpers;
using RTLS.Api.Hubs;
using RTLS.Api.Models;
using RTLS.Api.Repositories;

namespace RTLS.Api.Services
{
    /// <summary>
    /// Holds no state of its own between calls beyond the injected dependencies; all data lives
    /// behind the repositories, and each method awaits its repository calls one after another.
    /// </summary>
    public class TrainService : ITrainService
    {
        private readonly IRepository<Train> _trainRepository;
        private readonly IRepository<TrainBeaconLocal> _trainBeaconLocalRepository;
        private readonly IFileStorageService _fileStorageService;
        private readonly IRepository<Settings> _parameterRepository;
        private readonly IRepository<TrainGatewaySorted> _trainGatewaySortedRepository;
        private readonly IRepository<TrainLocalMapIndex> _trainLocalMapIndexRepository;
        private readonly IRepository<Beacon> _beaconRepository;
        /// <summary>
        /// These three fields are public, so code holding the service object can reach the gateway
        /// and local repositories and the mapper directly.
        /// </summary>
        public readonly IRepository<Gateway> _gatewayRepository;
        public readonly IRepository<Local> _localRepository;
        public readonly IMapper _mapper;
        private readonly IHubContext<NotificationHub> _notificationHub;

        public TrainService(IRepository<Train> trainRepository,
            IRepository<TrainBeaconLocal> trainBeaconLocalRepository,
            IRepository<TrainGatewaySorted> trainGatewaySortedRepository,
            IRepository<TrainLocalMapIndex> trainLocalMapIndexRepository,
            IRepository<Beacon> beaconRepository,
            IRepository<Settings> parameterRepository,
            IRepository<Gateway> gatewayRepository,
            IRepository<Local> localRepository,
            IFileStorageService fileStorageService,
            IHubContext<NotificationHub> notificationHub,
            IMapper mapper)
        {
            _trainRepository = trainRepository;
            _trainBeaconLocalRepository = trainBeaconLocalRepository;
            _fileStorageService = fileStorageService;
            _parameterRepository = parameterRepository;
            _trainGatewaySortedRepository = trainGatewaySortedRepository;
            _trainLocalMapIndexRepository = trainLocalMapIndexRepository;
            _beaconRepository = beaconRepository;
            _gatewayRepository = gatewayRepository;
            _localRepository = localRepository;
            _notificationHub = notificationHub;
            _mapper = mapper;
        }

        /// <summary>
        /// Returns trains, leaving out those flagged Removed unless includeRemoved is true. Before
        /// returning, any run that has a StartTime, no EndTime, is still flagged IsRunning and
        /// started more than 15 minutes ago is marked not running, saved, and reported to clients
        /// as timed out. For example, a run started at 10:00 and read at 10:16 is expired, while
        /// one read at exactly 10:15 is not, because the comparison is strictly greater.
        /// </summary>
        public async Task<IEnumerable<Train>> GetAllAsync(bool includeRemoved = false)
        {
            var changed = false;
            if (!includeRemoved)
            {
                var result = await _trainRepository.GetAllByConditionAsync(w => w.Removed == false);
                foreach (var train in result.Where(w => w.StartTime != null && w.EndTime == null && w.IsRunning))
                    if ((DateTime.Now - train.StartTime) > new TimeSpan(0, 15, 0))
                    {
                        changed = true;
                        train.IsRunning = false;
                        await _trainRepository.UpdateAsync(train);
                        await TrainExecutionProgress(new TrainExecutionProgressModel
                        {
                            TrainId = train.Id,
                            Step = 1,
                            TotalSteps = 1,
                            Message = "Training Timed Out\nTRAINING FAILED"
                        });
                    }

                // Reloads after any expiry so the returned list comes from storage after the
                // updates; with no expiry the first query's result is returned as is.
                if (changed)
                    result = await _trainRepository.GetAllByConditionAsync(w => w.Removed == false);
                return result;
            }
            else
            {
                // Same expiry pass as above, but over every train including removed ones.
                var result = await _trainRepository.GetAllAsync();
                //verify training in execution
                foreach (var train in result.Where(w => w.StartTime != null && w.EndTime == null && w.IsRunning))
                    if (DateTime.Now - train.StartTime > new TimeSpan(0, 15, 0))
                    {
                        changed = true;
                        train.IsRunning = false;
                        await _trainRepository.UpdateAsync(train);
                        await TrainExecutionProgress(new TrainExecutionProgressModel
                        {
                            TrainId = train.Id,
                            Step = 1,
                            TotalSteps = 1,
                            Message = "Training Timed Out\nTRAINING FAILED"
                        });
                    }

                if (changed)
                    result = await _trainRepository.GetAllAsync();
                return result;
            }
        }

        /// <summary>
        /// Callers in this class treat a null result as "not found" and throw their own
        /// AppException.
        /// </summary>
        public async Task<Train> GetByIdAsync(long id)
        {
            var result = await _trainRepository.GetSingleByIdAsync(id);
            return result;
        }

        /// <summary>
        /// Deletes the row through the repository, unlike MarkAsRemoved, which keeps it and only
        /// sets the Removed flag.
        /// </summary>
        public async Task RemoveAsync(long id)
        {
            await _trainRepository.RemoveAsync(id);
        }

        /// <summary>
        /// Soft delete: throws AppException when the id has no train, otherwise sets Removed, saves
        /// and returns true.
        /// </summary>
        public async Task<bool> MarkAsRemoved(long trainId)
        {
            var train = await _trainRepository.GetSingleByIdAsync(trainId);
            if (train == null)
                throw new AppException("Train not found");
            train.Removed = true;
            await _trainRepository.UpdateAsync(train);
            return true;
        }

        public async Task<long> AddAsync(Train entity)
        {
            var result = await _trainRepository.AddAsync(entity);
            return result.Id;
        }

        public async Task<long> UpdateAsync(Train entity)
        {
            var result = await _trainRepository.UpdateAsync(entity);
            return result.Id;
        }

        public async Task<IEnumerable<TrainBeaconLocal>> GetAllTrainBeaconLocalAsync()
        {
            var result = await _trainBeaconLocalRepository.GetAllAsync();
            return result;
        }

        /// <summary>
        /// Builds display models for one train and one local, looking up each row's beacon
        /// separately to add its Mac and Name.
        /// </summary>
        public async Task<IEnumerable<TrainBeaconLocalModel>> GetAllTrainBeaconLocalByTrainIdAsync(long trainId,
            long localId)
        {
            var trainBeaconLocalModelList = new List<TrainBeaconLocalModel>();
            var result =
                await _trainBeaconLocalRepository.GetAllByConditionAsync(w =>
                    w.TrainId == trainId && w.LocalId == localId);
            foreach (var item in result)
            {
                var beacon = await _beaconRepository.GetSingleByIdAsync(item.BeaconId);
                trainBeaconLocalModelList.Add(new TrainBeaconLocalModel
                {
                    Id = item.Id,
                    TrainId = item.TrainId,
                    BeaconMac = beacon.Mac,
                    BeaconName = beacon.Name,
                    BeaconId = item.BeaconId,
                    LocalId = item.LocalId,
                    Test = item.Test
                });
            }

            return trainBeaconLocalModelList.ToList();
        }

        /// <summary>
        /// With trainId 0, picks a train that has never started or ended; otherwise loads the given
        /// id. Either way a missing train throws AppException. Saving StartTime and IsRunning at
        /// the end opens the 15-minute window that GetAllAsync checks.
        /// </summary>
        public async Task<TrainStartModel> TrainStart(long trainId = 0)
        {
            Train train;
            if (trainId == 0)
            {
                train = await _trainRepository.GetSingleByConditionAsync(w => w.StartTime == null && w.EndTime == null);
                if (train == null)
                    throw new AppException("Train not found.");
                trainId = train.Id;
            }
            else
            {
                train = await _trainRepository.GetSingleByIdAsync(trainId);
                if (train == null)
                    throw new AppException("Train not found.");
            }

            var result = await _trainBeaconLocalRepository.GetAllByConditionAsync(w => w.TrainId == trainId);
            // Only non-manual trains need beacon assignments; a manual train with no rows passes
            // and gets an empty TrainBeaconLocal list.
            if (result.Count == 0 && !train.Manual)
                throw new AppException($"The train {train.Id} - {train.Description} does not have Locals with Beacons to train.");

            var trainBeaconLocalModelList = new List<TrainBeaconLocalModel>();
            if (!train.Manual)
                foreach (var item in result)
                {
                    var beacon = await _beaconRepository.GetSingleByIdAsync(item.BeaconId);
                    // Only TrainId, BeaconMac, LocalId and Test are filled here; Id and BeaconName
                    // stay at their defaults in the start model.
                    trainBeaconLocalModelList.Add(new TrainBeaconLocalModel
                    {
                        TrainId = trainId,
                        BeaconMac = beacon.Mac,
                        LocalId = item.LocalId,
                        Test = item.Test
                    });
                }


            // Broker settings are read from the settings row with id 1; with no row yet, they are
            // the defaults of a new one.
            var parameters = await _parameterRepository.GetSingleByIdAsync(1) ?? new Settings();
            var model = new TrainStartModel
            {
                TrainId = trainId,
                GatewayTime = train.GatewayTime,
                PredictTime = train.PredictTime,
                FilterWidth = train.FilterWidth,
                Manual = train.Manual,
                TrainBeaconLocal = trainBeaconLocalModelList,
                BrokerHost = parameters.BrokerHost,
                BrokerSSL = parameters.BrokerSSL,
                BrokerPort = parameters.BrokerPort
            };
            // The train is marked running only after the model is fully built, so a lookup failure
            // above leaves it unstarted.
            train.StartTime = DateTime.Now;
            train.IsRunning = true;
            await _trainRepository.UpdateAsync(train);
            return model;
        }

        /// <summary>
        /// Closes a run: sets EndTime and clears IsRunning. For a manual train it only registers
        /// gateway MACs not yet known; for other trains it stores the model file, accuracy, sorted
        /// gateways and local map indices, and notifies clients with "trainEnd".
        /// </summary>
        public async Task<Train> TrainEnd(TrainEndModel model)
        {
            var train = await _trainRepository.GetSingleByIdAsync(model.TrainId);
            if (train == null)
                throw new AppException($"Train {model.TrainId} not found");
            train.EndTime = DateTime.Now;
            train.IsRunning = false;
            if (train.Manual)
            {
                var gateways = await _gatewayRepository.GetAllAsync();

                //Add gateways dynamically that was not found, wont be assotiated with a local though.
                // and will have removed = true, by this you can find on Dashboard
                var gateway = new List<Gateway>();
                // Each reported MAC is checked against the gateways loaded before the loop, so a
                // new MAC listed twice in the model is added twice. New ones are saved online but
                // flagged Removed and with no local.
                foreach (var gw in model.TrainGatewaySorted)
                    if (!gateways.Any(w => w.Mac == gw.Mac))
                        gateway.Add(new Gateway {Mac = gw.Mac, OnLine = true, Removed = true});

                await _gatewayRepository.AddRangeAsync(gateway);
            }
            else
            {
                var fileStorage =
                    await _fileStorageService.AddAsync(new FileStorageUploadModel {File = model.ModelFile});
                // The file id stays 0 when the storage service returns no stored file.
                long idFile = 0;
                if (fileStorage != null)
                    idFile = fileStorage.Id;

                train.Accuracy = model.Accuracy;
                train.ModelFileId = idFile;

                // The sorted gateways and local map indices are saved from the model as AutoMapper
                // maps them, and are later read back by SwitchCurrentTrain for non-manual trains.
                await _trainGatewaySortedRepository.AddRangeAsync(_mapper
                    .Map<List<TrainGatewaySorted>>(model.TrainGatewaySorted));
                await _trainLocalMapIndexRepository.AddRangeAsync(_mapper
                    .Map<List<TrainLocalMapIndex>>(model.TrainLocalMapIndex));
                await _notificationHub.Clients.All.SendAsync("OnMessage", new NotificationHubMessageModel
                    {Subject = "trainEnd", Content = null});
            }


            // The train itself is saved last, so if any step above throws, EndTime and the cleared
            // flag are not persisted.
            await _trainRepository.UpdateAsync(train);
            return train;
        }

        /// <summary>
        /// Makes a train the active one. It copies the train's settings into settings row 1, resets
        /// every gateway, then re-enables those listed in the train's sorted gateway rows and
        /// assigns each listed local its map index. Each update is saved at once, so an exception
        /// part-way leaves the earlier changes in place.
        /// </summary>
        public async Task<long> SwitchCurrentTrain(long trainId)
        {
            List<TrainLocalMapIndex> trainLocalMapIndex;
            if (trainId == 0)
                throw new AppException("TrainId can't be Zero");
            var train = await GetByIdAsync(trainId);
            if (train == null)
                throw new AppException("Train not found");

            var parameters = await _parameterRepository.GetSingleByIdAsync(1);
            if (parameters == null)
            {
                // A newly created settings row gets ZAccelerometerThreshold 0 in memory; it is
                // stored by the UpdateAsync below together with the copied fields.
                parameters = await _parameterRepository.AddAsync(new Settings());
                parameters.ZAccelerometerThreshold = 0;
            }

            parameters.CurrentTrainId = trainId;
            parameters.FilterWidth = train.FilterWidth;
            parameters.GatewayTime = train.GatewayTime;
            parameters.PredictTime = train.PredictTime;
            parameters.ModelFileId = train.ModelFileId;
            parameters.Manual = train.Manual;
            await _parameterRepository.UpdateAsync(parameters);

            var trainGatewaySorted =
                await _trainGatewaySortedRepository.GetAllByConditionAsync(w => w.TrainId == trainId);
            // An empty list passes this check; all gateways are then reset and none is re-enabled.
            if (trainGatewaySorted == null)
                throw new AppException("Gateway Sorted not found");

            var gateways = await _gatewayRepository.GetAllAsync();
            // Resetting every gateway first means any gateway not listed for this train ends
            // offline, removed, with LocalId 0 and no order.
            foreach (var gw in gateways)
            {
                gw.Order = null;
                gw.OnLine = false;
                gw.Removed = true;
                gw.LocalId = 0;
                await _gatewayRepository.UpdateAsync(gw);
            }

            var i = 0;
            foreach (var item in trainGatewaySorted)
            {
                //Checking if the gateway already exists
                var gw = await _gatewayRepository.GetSingleByConditionAsync(w => w.Mac == item.Mac);

                if (gw == null)
                    gw = await _gatewayRepository.AddAsync(new Gateway {Mac = item.Mac, Removed = false});
                // Manual trains number gateways by list position, so three rows get orders 0, 1
                // and 2; other trains keep the Order stored in each row.
                gw.Order = train.Manual
                    ? i++
                    : item.Order;
                gw.OnLine = true;
                gw.Removed = false;
                gw.LocalId = item.LocalId;
                await _gatewayRepository.UpdateAsync(gw);
            }

            if (train.Manual)
            {
                i = 0;
                trainLocalMapIndex = new List<TrainLocalMapIndex>();
                // For manual trains the map index is the position in the sorted gateway list.
                // Locals A, A, B give entries (A,0), (A,1), (B,2); the loop below applies them in
                // order, so A ends with MapIndex 1.
                trainGatewaySorted.ForEach(item => { trainLocalMapIndex.Add(new TrainLocalMapIndex {LocalId = item.LocalId, MapIndex = i++}); });
            }
            else
            {
                trainLocalMapIndex = await _trainLocalMapIndexRepository.GetAllByConditionAsync(w => w.TrainId == trainId);
            }

            if (trainLocalMapIndex == null)
                throw new AppException("Local Map Index not found");

            var locals = await _localRepository.GetAllAsync();
            // Clearing every local first means locals not covered by this train end with MapIndex
            // null.
            foreach (var local in locals)
            {
                local.MapIndex = null;
                await _localRepository.UpdateAsync(local);
            }

            foreach (var item in trainLocalMapIndex)
            {
                var local = await _localRepository.GetSingleByIdAsync(item.LocalId);
                // Throwing here happens after settings, gateways and earlier locals are already
                // saved.
                if (local == null)
                    throw new AppException($"Local Id: {item.LocalId} not found");

                // A local that receives an index is also un-removed, so it becomes active again.
                local.MapIndex = item.MapIndex;
                local.Removed = false;
                await _localRepository.UpdateAsync(local);
            }

            return trainId;
        }

        /// <summary>
        /// Returns beacons not flagged Removed and not yet assigned to any local in this train. For
        /// example, if the train uses beacons 2 and 5, every non-removed beacon except 2 and 5 is
        /// returned.
        /// </summary>
        public async Task<List<Beacon>> GetBeaconsNotInTrain(long trainId)
        {
            var trainBeaconLocalList =
                await _trainBeaconLocalRepository.GetAllByConditionAsync(w => w.TrainId == trainId);

            var trainBeaconLocalIdList = trainBeaconLocalList.AsQueryable().Select(s => s.BeaconId).ToArray();
            var beaconList =
                await _beaconRepository.GetAllByConditionAsync(w =>
                    !w.Removed && !trainBeaconLocalIdList.Contains(w.Id));

            return beaconList;
        }

        /// <summary>
        /// Returns gateways whose MAC is not in this train's sorted rows with a non-zero LocalId.
        /// Rows with LocalId 0 do not exclude their gateway, and removed gateways are not filtered
        /// out.
        /// </summary>
        public async Task<List<Gateway>> GetGatewaysNotInTrain(long trainId)
        {
            var trainGatewaySortedList =
                await _trainGatewaySortedRepository.GetAllByConditionAsync(w =>
                    w.TrainId == trainId && w.LocalId != 0);

            var trainGatewaySortedMac = trainGatewaySortedList.AsQueryable().Select(s => s.Mac).ToArray();
            var gatewayList = await _gatewayRepository.GetAllByConditionAsync(w =>
                !trainGatewaySortedMac.Contains(w.Mac));

            return gatewayList;
        }

        //TRAIN_BEACON_LOCAL
        public async Task<TrainBeaconLocal> AddTrainBeaconLocalAsync(TrainBeaconLocal entity)
        {
            var result = await _trainBeaconLocalRepository.AddAsync(entity);
            return result;
        }

        public async Task RemoveTrainBeaconLocalAsync(long id)
        {
            await _trainBeaconLocalRepository.RemoveAsync(id);
        }

        /// <summary>
        /// Toggles whether one beacon assignment is used as test data; the Test flag is passed on
        /// to the trainer in TrainStart's model.
        /// </summary>
        public async Task SetBeaconTest(long trainBeaconLocalId, bool isTest)
        {
            var trainBeaconLocal = await _trainBeaconLocalRepository.GetSingleByIdAsync(trainBeaconLocalId);
            trainBeaconLocal.Test = isTest;
            await _trainBeaconLocalRepository.UpdateAsync(trainBeaconLocal);
        }

        /// <summary>
        /// Launches trainer.exe with the port, train id and auth string as three separate arguments
        /// (a null auth becomes empty) and returns without waiting for it to finish. Each line the
        /// process writes to standard output or error is copied to this process's console.
        /// </summary>
        public void CallTrainStart(int localPort, long trainId, string auth)
        {
            // Not disposed here: disposing the Process would stop forwarding the trainer's output.
            var process = new Process();
            {
                process.StartInfo.FileName = "trainer.exe";
                process.StartInfo.ArgumentList.Add(localPort.ToString());
                process.StartInfo.ArgumentList.Add(trainId.ToString());
                process.StartInfo.ArgumentList.Add(auth ?? string.Empty);

                process.StartInfo.CreateNoWindow = true;
                // Shell execute must be off for standard output and error to be redirected.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.OutputDataReceived += (sender, data) => { Console.WriteLine(data.Data); };
                process.ErrorDataReceived += (sender, data) => { Console.WriteLine(data.Data); };
                Console.WriteLine("starting");
                process.Start();
                // Asynchronous line reading can only begin after Start, and the two handlers above
                // receive lines only once it has begun.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }
        }

        /// <summary>
        /// Relays trainer progress to every client under "OnMessage" with subject "trainProgress".
        /// The model is changed in place, so callers see the substituted message too.
        /// </summary>
        public async Task TrainExecutionProgress(TrainExecutionProgressModel model)
        {
            if (model.Message.Contains("Result by location"))
            {
                // For example, "LOCATIONID3: 0.92" becomes the name of local 3 followed by ":
                // 0.92"; ids with no local row stay as they are.
                var locals = await _localRepository.GetAllAsync();
                // Higher ids first, so that LOCATIONID1 cannot match the start of LOCATIONID12.
                foreach (var local in locals.OrderByDescending(l => l.Id))
                {
                    model.Message = model.Message.Replace("LOCATIONID" + local.Id, local.Name);
                }
            }

            var message = new NotificationHubMessageModel {Subject = "trainProgress", Content = model};
            await _notificationHub.Clients.All.SendAsync("OnMessage", message);
        }

        /// <summary>
        /// Ends a failed run by clearing IsRunning only. EndTime stays null, but because the
        /// timeout check in GetAllAsync needs IsRunning, the run is not reported as timed out
        /// later.
        /// </summary>
        public async Task<Train> TrainEndFailed(int trainId)
        {
            var train = await _trainRepository.GetSingleByIdAsync(trainId);
            if (train == null)
                throw new AppException($"Train {trainId} not found");
            train.IsRunning = false;
            await _trainRepository.UpdateAsync(train);

            // Clients get the same "trainEnd" notice as a successful non-manual end, with no
            // content.
            await _notificationHub.Clients.All.SendAsync("OnMessage", new NotificationHubMessageModel
                { Subject = "trainEnd", Content = null });
            return train;
        }

        //TrainGatewaySorted

        public async Task<TrainGatewaySorted> AddTrainGatewaySortedAsync(TrainGatewaySortedModel entity)
        {
            // Copies the five fields from the model into a new row; the row's own Id is assigned
            // when the repository adds it.
            var trainGatewaySorted = new TrainGatewaySorted
            {
                GatewayId = entity.GatewayId,
                LocalId = entity.LocalId,
                Order = entity.Order,
                Mac = entity.Mac,
                TrainId = entity.TrainId
            };
            var result = await _trainGatewaySortedRepository.AddAsync(trainGatewaySorted);
            return result;
        }

        public async Task RemoveTrainGatewaySortedAsync(long id)
        {
            await _trainGatewaySortedRepository.RemoveAsync(id);
        }

        public async Task<IEnumerable<TrainGatewaySorted>> GetAllTrainGatewaySortedAsync()
        {
            var result = await _trainGatewaySortedRepository.GetAllAsync();
            return result;
        }

        public async Task<IEnumerable<TrainGatewaySorted>> GetAllTrainGatewaySortedByTrainIdAsync(long trainId,
            long localId)
        {
            var trainGatewaySortedModelList = new List<TrainGatewaySortedModel>();

            // Only rows matching both the train and the local are returned, as a list of stored
            // entities.
            var result =
                await _trainGatewaySortedRepository.GetAllByConditionAsync(w =>
                    w.TrainId == trainId && w.LocalId == localId);

            foreach (var item in result)
                trainGatewaySortedModelList.Add(new TrainGatewaySortedModel
                {
                    TrainId = item.TrainId,
                    Mac = item.Mac,
                    GatewayId = item.GatewayId,
                    LocalId = item.LocalId,
                    Order = item.Order
                });

            return result.ToList();
        }
    }
}
