using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using RTLS.Api.Entities;
using RTLS.Api.Enums;
using RTLS.Api.Helpers;
using RTLS.Api.Models;
using RTLS.Api.Services;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace RTLS.Api.Controllers
{
    /// <summary>
    /// Manages trainings (calibration runs) and their tags and receivers. It also takes the trainer
    /// process's progress, result and log callbacks. Every configuration change is written to the
    /// system log, with Category Configuration and Item Training.
    /// </summary>
    public class TrainController : BaseController
    {
        private readonly ITrainService _trainService;
        private readonly ISystemLogService _systemLogService;

        public TrainController(ITrainService trainService, ISystemLogService systemLogService, IMapper mapper)
            : base(mapper)
        {
            _trainService = trainService;
            _systemLogService = systemLogService;
        }

        /// <summary>
        /// Get all the trains
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<Train>), 200)]
        [Authorize]
        public async Task<IActionResult> GetTrains()
        {
            // Passing false is a flag of the service. Its meaning is defined there, not here.
            var list = await _trainService.GetAllAsync(false);
            return Ok(list);
        }

        /// <summary>
        /// Get a specific train
        /// </summary>
        /// <returns></returns>
        [HttpGet("{id}")]
        [ProducesResponseType(typeof(Train), 200)]
        [Authorize]
        public async Task<IActionResult> GetTrain(long id)
        {
            var item = await _trainService.GetByIdAsync(id);
            return Ok(item);
        }

        /// <summary>
        /// Update the traning
        /// </summary>
        /// <param name="id"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPut("{id}")]
        [ProducesResponseType(typeof(long), 200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PutTrain(long id, TrainModel model)
        {
            // The route id and the body id must match, so a body cannot quietly update a different
            // training.
            if (id != model.Id)
            {
                return BadRequest();
            }

            // Requires the Name claim to be the numeric user id. A non-numeric name throws before
            // any log entry or update.
            var userId = long.Parse((HttpContext.User.Identity as ClaimsIdentity).Name);

            // Returns whatever id the service reports, not necessarily the route id.
            var id_train = await _trainService.UpdateAsync(_mapper.Map<Train>(model));

            // The audit entry is written after the update, so an update that throws logs nothing.
            // The model is serialized twice with System.Text.Json, once into the text and once as
            // NewConfigValue.
            await _systemLogService.AddAsync(new SystemLog()
            {
                Description = "Training " + model.Description + " modified to " + System.Text.Json.JsonSerializer.Serialize(model) + ".",
                SystemLogCategory = SystemLogCategoryEnum.Configuration,
                SystemLogType = SystemLogTypeEnum.Info,
                UserId = userId,
                SystemLogItem = SystemLogItemEnum.Training,
                NewConfigValue = System.Text.Json.JsonSerializer.Serialize(model)
            });

            return Ok(id_train);
        }

        /// <summary>
        /// Add a new training
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [ProducesResponseType(typeof(long), 200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PostTrain(TrainModel model)
        {
            var userId = long.Parse((HttpContext.User.Identity as ClaimsIdentity).Name);

            // The entry is written before AddAsync and is kept even if AddAsync fails.
            await _systemLogService.AddAsync(new SystemLog()
            {
                Description = "Training " + model.Description + " added as " + System.Text.Json.JsonSerializer.Serialize(model) + ".",
                SystemLogCategory = SystemLogCategoryEnum.Configuration,
                SystemLogType = SystemLogTypeEnum.Info,
                UserId = userId,
                SystemLogItem = SystemLogItemEnum.Training,
                NewConfigValue = System.Text.Json.JsonSerializer.Serialize(model)
            });

            var id_train = await _trainService.AddAsync(_mapper.Map<Train>(model));
            return Ok(id_train);
        }

        /// <summary>
        /// Remove training
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpDelete("{id}")]
        [ProducesResponseType(typeof(bool), 200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> DeleteTrain(long id)
        {
            var userId = long.Parse((HttpContext.User.Identity as ClaimsIdentity).Name);

            // MarkAsRemoved suggests a flag rather than a row deletion, so the id can still appear
            // in other queries.
            var result = await _trainService.MarkAsRemoved(id);

            // Logged after the removal, so an unknown id logs nothing.
            await _systemLogService.AddAsync(new SystemLog()
            {
                Description = "Training id " + id + " removed.",
                SystemLogCategory = SystemLogCategoryEnum.Configuration,
                SystemLogType = SystemLogTypeEnum.Info,
                UserId = userId,
                SystemLogItem = SystemLogItemEnum.Training,
                NewConfigValue = id.ToString()
            });

            return Ok(result);
        }

        /// <summary>
        /// Start train
        /// </summary>
        /// <returns></returns>
        [HttpGet("trainstart")]
        [ProducesResponseType(typeof(TrainStartModel), 200)]
        [Authorize(Roles = "admin")]
        public async Task<ActionResult> GetTrainStart(long trainId = 0)
        {
            // The trainId defaults to 0 when the query string omits it. What 0 means is decided by
            // TrainStart.
            try
            {
                var result = await _trainService.TrainStart(trainId);
                return Ok(result);
            }
            catch (AppException ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        /// <summary>
        /// Post train end
        /// </summary>
        /// <param name="jsonData"></param>
        /// <returns></returns>
        [HttpPost("trainend")]
        [ProducesResponseType(typeof(Train), 200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PostTrainEnd([FromForm] string jsonData, IFormFile modelFile=null)
        {
            // The form field holds the result as JSON text, parsed with Newtonsoft.Json, and the
            // optional model file travels as a separate multipart part. A null or invalid jsonData
            // makes model null or throws, and a null model would fail on the next line.
            var model = JsonConvert.DeserializeObject<TrainEndModel>(jsonData);

            // The file is attached after parsing because IFormFile cannot come from the JSON
            // itself.
            model.ModelFile = modelFile;

            var result = await _trainService.TrainEnd(model);
            return Ok(result);
        }

        /// <summary>
        /// Switch current train
        /// </summary>
        /// <returns></returns>
        [HttpPost("currenttrainswitch")]
        [ProducesResponseType(typeof(long), 200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PostCurrentTrainSwitch(long trainId)
        {
            try
            {
                var userId = long.Parse((HttpContext.User.Identity as ClaimsIdentity).Name);

                var result = await _trainService.SwitchCurrentTrain(trainId);

                // The switch is logged after SwitchCurrentTrain runs, so an AppException from the
                // switch returns 400 with no log entry. No NewConfigValue is stored here.
                await _systemLogService.AddAsync(new SystemLog()
                {
                    Description = "Current training in use switched to id " + trainId + ".",
                    SystemLogCategory = SystemLogCategoryEnum.Configuration,
                    SystemLogType = SystemLogTypeEnum.Info,
                    UserId = userId,
                    SystemLogItem = SystemLogItemEnum.Training
                });

                return Ok(result);
            }
            catch (AppException ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        /// <summary>
        /// Get Beacons currently not in training
        /// </summary>
        /// <param name="trainId"></param>
        /// <returns></returns>
        [HttpGet("beaconsnotintrain/{trainId}")]
        [ProducesResponseType(typeof(IEnumerable<Beacon>), 200)]
        [Authorize]
        public async Task<ActionResult> GetBeaconsNotInTrain(long trainId)
        {
            var result = await _trainService.GetBeaconsNotInTrain(trainId);
            return Ok(result);
        }

        /// <summary>
        /// Get Gateways currently not in training
        /// </summary>
        /// <param name="trainId"></param>
        /// <returns></returns>
        [HttpGet("gatewaysnotintrain/{trainId}")]
        [ProducesResponseType(typeof(IEnumerable<Gateway>), 200)]
        [Authorize]
        public async Task<ActionResult> GetGatewaysNotInTrain(long trainId)
        {
            var result = await _trainService.GetGatewaysNotInTrain(trainId);
            return Ok(result);
        }

        // For BeaconLocal
        /// <summary>
        /// Get all beacons local of a training
        /// </summary>
        /// <param name="trainId"></param>
        /// <param name="localId"></param>
        /// <returns></returns>
        [HttpGet("trainbeaconlocal/{trainId}/{localId}")]
        [ProducesResponseType(typeof(IEnumerable<TrainBeaconLocalModel>), 200)]
        [Authorize]
        public async Task<ActionResult> GetTrainBeaconLocal(long trainId, long localId)
        {
            // Both ids are passed through unchecked. Empty results come back as whatever the
            // service returns.
            var list = await _trainService.GetAllTrainBeaconLocalByTrainIdAsync(trainId, localId);
            return Ok(list);
        }

        /// <summary>
        /// Add a new beacon local to tainning
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost("trainbeaconlocal")]
        [ProducesResponseType(typeof(TrainBeaconLocal), 200)]
        [Authorize(Roles = "admin")]
        public async Task<ActionResult> PostTrainBeaconLocal(TrainBeaconLocal model)
        {
            // The entity is bound straight from the body, not through a model, so every field it
            // exposes can be set by the caller.
            var trainBeaconLocal = await _trainService.AddTrainBeaconLocalAsync(model);
            return Ok(trainBeaconLocal);
        }

        /// <summary>
        /// Remove a beacon local from training
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpDelete("trainbeaconlocal/{id}")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<ActionResult> DeleteTrainBeaconLocal(long id)
        {
            await _trainService.RemoveTrainBeaconLocalAsync(id);
            return Ok();
        }

        /// <summary>
        /// Set a beacon in the train list as a test beacon
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost("trainbeaconlocal/setbeacontest/{id}/{isTest}")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<ActionResult> PostSetBeaconTest(long id, bool isTest)
        {
            await _trainService.SetBeaconTest(id, isTest);

            return Ok();
        }

        // For Gateway
        /// <summary>
        /// Get all gateways of a training
        /// </summary>
        /// <param name="trainId"></param>
        /// <param name="localId"></param>
        /// <returns></returns>
        [HttpGet("traingatewaysorted/{trainId}/{localId}")]
        [ProducesResponseType(typeof(IEnumerable<TrainGatewaySorted>), 200)]
        [Authorize]
        public async Task<ActionResult> GetTrainGatewaySorted(long trainId, long localId)
        {
            var list = await _trainService.GetAllTrainGatewaySortedByTrainIdAsync(trainId, localId);
            return Ok(list);
        }

        /// <summary>
        /// Add a new gateway to the train
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost("traingatewaysorted")]
        [ProducesResponseType(typeof(TrainGatewaySorted), 200)]
        [Authorize(Roles = "admin")]
        public async Task<ActionResult> PostTrainGatewaySorted(TrainGatewaySortedModel model)
        {
            // Unlike the beacon variant, this goes through TrainGatewaySortedModel.
            var trainGatewaySorted = await _trainService.AddTrainGatewaySortedAsync(model);
            return Ok(trainGatewaySorted);
        }

        /// <summary>
        /// Remove a gateway from the train
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpDelete("traingatewaysorted/{id}")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<ActionResult> DeleteTrainGatewaySorted(long id)
        {
            await _trainService.RemoveTrainGatewaySortedAsync(id);
            return Ok();
        }

        /// <summary>
        /// Add Log System
        /// </summary>
        /// <param name="systemLog"></param>
        /// <returns></returns>
        [HttpPost("log")]
        [ProducesResponseType(typeof(SystemLog), 200)]
        [Authorize]
        public async Task<ActionResult> PostSystemLog(SystemLogAddModel systemLog)
        {
            try
            {
                // An "Error" log from the trainer also marks its training as failed. The
                // comparison ignores case, as the later enum parse does.
                if (string.Equals(systemLog.Type, "Error", System.StringComparison.OrdinalIgnoreCase))
                {
                    char[] delimiterChars = { '\n', ':' };
                    // The description carries the training id as the second piece after splitting
                    // on newline or colon. For example, "Training:42\ncrash" splits into
                    // ["Training", "42", "crash"], which gives 42. Without such a piece the error
                    // is only logged.
                    string[] words = systemLog.Description.Split(delimiterChars);
                    // The id is parsed as int while the rest of the controller uses long, so ids
                    // above int.MaxValue will not parse.
                    if (words.Length > 1 && int.TryParse(words[1], out int trainId))
                        await _trainService.TrainEndFailed(trainId);
                }



                // The log entry is added after the failure marking. If TrainEndFailed throws,
                // nothing is logged.
                var userId = long.Parse((HttpContext.User.Identity as ClaimsIdentity).Name);
                // Category Trainer and item Training are fixed here. The type name must match
                // SystemLogTypeEnum, ignoring case, or the log is refused with 400.
                var result = await _systemLogService.AddAsync(new SystemLog()
                {
                    Description = systemLog.Description,
                    UserId = userId,
                    SystemLogItem = SystemLogItemEnum.Training,
                    SystemLogCategory = SystemLogCategoryEnum.Trainer,
                    SystemLogType = System.Enum.TryParse(systemLog.Type, true, out SystemLogTypeEnum type) ? type : throw new AppException($"Log type {systemLog.Type} is unknown.")
                });
                return Ok(result);
            }
            catch (AppException ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }


        /// <summary>
        /// Start the training
        /// </summary>
        /// <param name="trainId"></param>
        /// <returns></returns>
        [HttpPost("trainstart/{trainId}")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public ActionResult PostTrainStart(long trainId)
        {
            // The caller's bearer header and the local port are forwarded so the trainer can call
            // back into this API as the same user.
            var token = (string)HttpContext.Request.Headers["Authorization"];

            // The call is not awaited, and the action returns 200 at once without reporting
            // whether the training actually started. Progress and results arrive later through
            // executionprogress, trainend and log.
            _trainService.CallTrainStart(HttpContext.Connection.LocalPort, trainId, token);

            return Ok();
        }

        /// <summary>
        /// train progress
        /// </summary>
        /// <returns></returns>
        [HttpPost("executionprogress")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<ActionResult> PostTrainExecutionProgress(TrainExecutionProgressModel model)
        {
            // Progress reports from the trainer are passed through unchanged. Because of the admin
            // role, the forwarded token must belong to an admin.
            await _trainService.TrainExecutionProgress(model);

            return Ok();
        }
    }
}
