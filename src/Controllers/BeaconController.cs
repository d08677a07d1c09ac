/*
 * Serves beacon endpoints that read through IBeaconService and, on every change, also write an
 * audit entry through ISystemLogService. Each write action reads the caller's identity name,
 * parses it as a numeric user id and stores it with a log record of category Configuration, type
 * Info and item Beacon. Updates and additions log the beacon as serialized JSON in both the
 * description and NewConfigValue, while deletion logs only the id. Reads need any authenticated
 * user and writes need the admin role.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RTLS.Api.Entities;
using RTLS.Api.Enums;
using RTLS.Api.Models;
using RTLS.Api.Services;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using System.Text.Json;
using System.Security.Claims;

namespace RTLS.Api.Controllers
{
    [ProducesResponseType(typeof(BeaconModel), 200)]
    public class BeaconController : BaseController
    {
        private readonly IBeaconService _beaconService;
        private readonly ISystemLogService _logService;
        public BeaconController(IBeaconService beaconService, ISystemLogService logService, IMapper mapper) : base(mapper)
        {
            _beaconService = beaconService;
            _logService = logService;
        }
        [HttpGet]
        [ProducesResponseType(typeof(System.Collections.Generic.IEnumerable<Beacon>), 200)]
        [Authorize]
        public async Task<IActionResult> GetBeacons()
        {
            var result = await _beaconService.GetAllAsync(true, true);
            return Ok(result);
        }

        [HttpGet("{id}")]
        [ProducesResponseType(typeof(Beacon), 200)]
        [Authorize]
        public async Task<IActionResult> GetBeacon(long id)
        {
            var result = await _beaconService.GetByIdAsync(id);
            return Ok(result);
        }
        [HttpGet("getbymac/{mac}")]
        [ProducesResponseType(typeof(Beacon), 200)]
        [Authorize]
        public async Task<IActionResult> GetBeaconByMac(string mac)
        {
            // The MAC arrives as a route segment and is passed to the service unchanged.
            var result = await _beaconService.GetByMacAsync(mac);
            return Ok(result);
        }


        [HttpPut("{id}")]
        [ProducesResponseType(typeof(Beacon), 200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PutBeacon(long id, BeaconModel model)
        {
            // A route id that differs from the body's Id returns 400 before the update or any log
            // entry.
            if (id != model.Id)
                return BadRequest();

            var result = await _beaconService.UpdateAsync(_mapper.Map<Beacon>(model));

            // The identity name must be a numeric user id, because long.Parse throws
            // FormatException otherwise, and by then the update has already run.
            var user = ((ClaimsIdentity)HttpContext.User.Identity).Name;
            // The entity returned by UpdateAsync is serialized, not the submitted model, so the
            // log shows what the service returned.
            await _logService.AddAsync(new SystemLog() { Description = $"Beacon {result.Mac} modified to " + JsonSerializer.Serialize(result) + ".", SystemLogCategory = SystemLogCategoryEnum.Configuration, SystemLogType = SystemLogTypeEnum.Info, UserId = long.Parse(user), SystemLogItem = SystemLogItemEnum.Beacon, NewConfigValue = JsonSerializer.Serialize(result) });


            return Ok(result);
        }

        [HttpPost]
        [ProducesResponseType(typeof(BeaconModel), 200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PostBeacon(BeaconModel model)
        {
            var beacon = await _beaconService.AddAsync(_mapper.Map<Beacon>(model));
            var user = ((ClaimsIdentity)HttpContext.User.Identity).Name;
            await _logService.AddAsync(new SystemLog() { Description = $"Beacon {beacon.Mac} added as " + JsonSerializer.Serialize(beacon) + ".", SystemLogCategory = SystemLogCategoryEnum.Configuration, SystemLogType = SystemLogTypeEnum.Info, UserId = long.Parse(user), SystemLogItem = SystemLogItemEnum.Beacon, NewConfigValue = JsonSerializer.Serialize(beacon) });

            return Ok(model);
        }

        [HttpDelete("{id}")]
        [ProducesResponseType(typeof(bool), 200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> DeleteBeacon(long id)
        {
            var user = ((ClaimsIdentity)HttpContext.User.Identity).Name;
            // The log entry is written before MarkAsRemoved runs and holds only the id as
            // NewConfigValue.
            await _logService.AddAsync(new SystemLog() { Description = $"Beacon id {id} removed.", SystemLogCategory = SystemLogCategoryEnum.Configuration, SystemLogType = SystemLogTypeEnum.Info, UserId = long.Parse(user), SystemLogItem = SystemLogItemEnum.Beacon, NewConfigValue = id.ToString() });

            // The beacon is flagged through MarkAsRemoved rather than RemoveAsync, and that call's
            // result becomes the response body.
            var result = await _beaconService.MarkAsRemoved(id);
            return Ok(result);
        }

    }
}
