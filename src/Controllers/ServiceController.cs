/*
 * Exposes HTTP endpoints for the RTLS backend: system settings, start parameters, tracked beacon
 * MACs, beacon location lists, system logs, starting, stopping and checking the rtls and trainer
 * processes, the z-axis threshold, MQTT certificate uploads, broker settings and beacon battery
 * levels. Each action hands its work to one injected service or the settings repository and wraps
 * the result in Ok. Some actions turn an AppException into a 400 carrying a message body. Every
 * GET needs only an authenticated caller, while every POST and PUT needs the admin role. Log
 * entries are stamped with a user id parsed from the caller's claims identity Name.
 */
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using RTLS.Api.Entities;
using RTLS.Api.Enums;
using RTLS.Api.Helpers;
using RTLS.Api.Models;
using RTLS.Api.Repositories;
using RTLS.Api.Services;

namespace RTLS.Api.Controllers
{
    public class ServiceController : BaseController
    {
        /// <summary>
        /// All five dependencies come from the constructor and are only read afterwards, so the
        /// controller keeps no per-request state of its own.
        /// </summary>
        private readonly IRepository<Settings> _settingsRepository;
        private readonly IBeaconLocalService _beaconLocalService;
        private readonly IBeaconService _beaconService;
        private readonly ISystemLogService _systemLogService;
        private readonly IRtlsService _rtlsService;

        public ServiceController(IBeaconLocalService beaconLocalService, IBeaconService beaconService, IRepository<Settings> settingsRepository, ISystemLogService systemLogService, IRtlsService rtlsService, IMapper mapper)
            : base(mapper)
        {
            _settingsRepository = settingsRepository;
            _beaconLocalService = beaconLocalService;
            _beaconService = beaconService;
            _systemLogService = systemLogService;
            _rtlsService = rtlsService;
        }

        /// <summary>
        /// Get the system settings
        /// </summary>
        /// <returns></returns>
        [HttpGet("settings")]
        [ProducesResponseType(typeof(Settings), 200)]
        [Authorize]
        public async Task<ActionResult> GetSettings()
        {
            // Settings are stored as a single row, and the row with id 1 is the only one read
            // here.
            var settings = await _settingsRepository.GetSingleByIdAsync(1);
            return Ok(settings);
        }

        /// <summary>
        /// Get the serve start parameters
        /// </summary>
        /// <returns></returns>
        [HttpGet("startparameters")]
        [ProducesResponseType(typeof(ServiceStartParametersModel), 200)]
        [Authorize]
        public async Task<ActionResult> GetServiceStartParameters()
        {
            var serverStartParameters = await _rtlsService.GetServiceStartParameters();
            return Ok(serverStartParameters);
        }

        /// <summary>
        /// Get the tracked beacons mac of rtls
        /// </summary>
        /// <returns></returns>
        [HttpGet("trackedbeaconsmacs")]
        [ProducesResponseType(typeof(IEnumerable<string>), 200)]
        [Authorize]
        public async Task<ActionResult> GetTrackedBeaconsMacs()
        {
            var trackedBeaconsMacs = await _rtlsService.GetTrackedBeaconsMacs();
            return Ok(trackedBeaconsMacs);
        }

        /// <summary>
        /// Update a local list
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        [HttpPost("locationlist")]
        [ProducesResponseType(typeof(bool), 200)]
        [Authorize(Roles = "admin")]
        public async Task<ActionResult> PostBeaconLocalList(List<BeaconLocalModel> list)
        {
            try
            {
                // Only AppException becomes a 400 with a message body; any other exception from
                // the service is not caught here.
                var result = await _beaconLocalService.AddBeaconLocalListAsync(list);
                return Ok(result);
            }
            catch (AppException ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        /// <summary>
        /// Add Log System
        /// </summary>
        /// <param name="systemLog"></param>
        /// <returns></returns>
        [HttpPost("log")]
        [ProducesResponseType(typeof(SystemLog), 200)]
        [Authorize(Roles = "admin")]
        public async Task<ActionResult> PostSystemLog(SystemLogAddModel systemLog)
        {
            try
            {
                // The identity Name must be a numeric user id. A non-numeric Name throws
                // FormatException, which the AppException handler below does not catch.
                var userId = long.Parse((HttpContext.User.Identity as ClaimsIdentity).Name);
                // Category RTLS and item Beacon are fixed here. The type name is parsed ignoring
                // case, so "info" maps to Info. An unknown name throws AppException inside the
                // initializer before AddAsync runs, so nothing is stored and the caller gets 400.
                var result = await _systemLogService.AddAsync(new SystemLog()
                {
                    Description = systemLog.Description,
                    SystemLogItem = SystemLogItemEnum.Beacon,
                    UserId = userId,
                    SystemLogCategory = SystemLogCategoryEnum.RTLS,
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
        /// Start the server
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        [HttpPost("startservice/{path}")]
        [ProducesResponseType(typeof(string), 200)]
        [Authorize(Roles = "admin")]
        public async Task<ActionResult> PostServiceStart(string path)
        {
            // The raw Authorization header value is forwarded, scheme included, and the port this
            // request arrived on goes with it to StartAsync.
            var token = (string)HttpContext.Request.Headers["Authorization"];
            // Only these two exact, case-sensitive file names pass. "RTLS.exe" or any other path
            // returns 400 with no body.
            if (path == "rtls.exe" || path == "trainer.exe")
            {
                string result = await _rtlsService.StartAsync(path, HttpContext.Connection.LocalPort, token);
                return Ok(result);
            }
            else
            {
                // Unlike the AppException handlers in this controller, the rejection carries no
                // message.
                return BadRequest();
            }
        }

        /// <summary>
        /// Get system logs
        /// </summary>
        /// <param name="page"></param>
        /// <param name="rowsPerPage"></param>
        /// <param name="systemLogCategory"></param>
        /// <param name="systemLogType"></param>
        /// <returns></returns>
        [HttpGet("loghistory/{page}/{rowsPerPage}")]
        [ProducesResponseType(typeof(PaginatedListModel), 200)]
        [Authorize]
        public async Task<ActionResult> GetLogHistory(int page, int rowsPerPage, string systemLogCategory = "", string systemLogType = "")
        {
            // Empty strings for category and type are the defaults when the query omits them. The
            // fifth and sixth arguments are always "" and 0 from this endpoint.
            var list = await _systemLogService.GetPaginatedListSystemLogHistory(page, rowsPerPage, systemLogCategory, systemLogType, "", 0);
            // The cast requires Result to hold SystemLog items. Each entry must have its User
            // loaded, because the loop dereferences it without a check.
            foreach (SystemLog systemLog in (IEnumerable<SystemLog>)list.Result)
            {
                // The email and credential fields are blanked on every returned user before
                // serialization, so the page shows who logged each entry without exposing those
                // fields.
                systemLog.User.Email = null;
                systemLog.User.PasswordHash = null;
                systemLog.User.PasswordSalt = null;
                systemLog.User.Token = null;
            }
            return Ok(list);
        }

        /// <summary>
        /// Stop the server
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        [HttpPost("stopservice/{processName}")]
        [ProducesResponseType(typeof(string), 200)]
        [Authorize(Roles = "admin")]
        public async Task<ActionResult> PostServiceStop(string processName)
        {
            // Stop takes the bare process name without ".exe", unlike start. Matching is exact and
            // case-sensitive.
            if (processName == "rtls" || processName == "trainer")
            {
                string result = await _rtlsService.StopAsync(processName);
                return Ok(result);
            }
            else
            {
                return BadRequest();
            }
        }

        /// <summary>
        /// Check if the processs is running
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        [HttpGet("isrunning/{processName}")]
        [ProducesResponseType(typeof(bool), 200)]
        [Authorize]
        public async Task<ActionResult> GetIsRunning(string processName)
        {
            // Same two names as the stop action, and also case-sensitive; anything else is
            // answered with 400 before the service is called.
            if (processName.Equals("rtls") || processName.Equals("trainer"))
            {
                var result = await _rtlsService.IsRunningAsync(processName);
                return Ok(result);
            }
            else
            {
                return BadRequest();
            }
        }

        /// <summary>
        /// Set zAxisThresholda
        /// </summary>
        /// <param name="zAxisThreshold"></param>
        /// <returns></returns>
        [HttpPut("zAxisThreshold/{zAxisThreshold}")]
        [ProducesResponseType(typeof(decimal), 200)]
        [Authorize(Roles = "admin")]
        public async Task<ActionResult> setZAxisThreshold(decimal zAxisThreshold)
        {
            // Any decimal from the route is passed through unchanged; no range is enforced here.
            var result = await _rtlsService.setZAxisThresholdAsync(zAxisThreshold);
            return Ok(result);
        }

        /// <summary>
        /// Get zAxisThresholda
        /// </summary>
        /// <returns></returns>
        [HttpGet("zAxisThreshold")]
        [ProducesResponseType(typeof(decimal), 200)]
        [Authorize]
        public async Task<ActionResult> getZAxisThreshold()
        {
            // Readable by any authenticated user, while setting the value requires admin.
            var result = await _rtlsService.getZAxisThresholdAsync();
            return Ok(result);
        }

        /// <summary>
        /// Upload cacrt file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpPost("uploadCacrt")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> UploadCacrt(IFormFile file = null)
        {
            // The relative path resolves against the process working directory. A request without
            // a file still calls saveFile, with a null file.
            await _rtlsService.saveFile("./mqttcerts/ca.crt", file);
            return Ok();
        }

        /// <summary>
        /// Upload crt file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpPost("uploadCertFile")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> UploadCertFile(IFormFile file = null)
        {
            // Same handling as the CA upload, with the client certificate path as the target.
            await _rtlsService.saveFile("./mqttcerts/client.crt", file);
            return Ok();
        }

        /// <summary>
        /// Upload key file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpPost("uploadKeyFile")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> UploadKeyFile(IFormFile file = null)
        {
            // Same handling as the CA upload, with the client key path as the target.
            await _rtlsService.saveFile("./mqttcerts/client.key", file);
            return Ok();
        }

        /// <summary>
        /// Set the broker configs
        /// </summary>
        /// <param name="brokerConfigs"></param>
        /// <returns></returns>
        [HttpPut("brokerConfigs")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<ActionResult> SetBrokerConfigs( BrokerConfigs brokerConfigs)
        {
            // The body is bound to BrokerConfigs and passed on as-is; only Ok is returned.
            await _rtlsService.setBrokerConfigs(brokerConfigs);
            return Ok();
        }

        /// <summary>
        /// Set beacon battery
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="battery"></param>
        /// <returns></returns>
        [HttpPost("setBattery/{mac}/{battery}")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> SetBattery(string mac, int battery)
        {
            // The MAC and battery come from the route. A battery segment that is not an integer
            // fails binding before this line.
            await _beaconService.setBattery(mac, battery);

            return Ok();
        }
    }
}
