/*
 * Serves HTTP endpoints for beacon groups, for the links that place beacons in groups, and for the
 * access levels that tie groups to locals. Every action hands its work to IBeaconGroupService.
 * Reads need any signed-in user, while creates, updates and deletes need the admin role. Request
 * models are mapped to entities through the inherited _mapper before the service sees them. Group
 * and beacon-link changes also write a Configuration/Info entry through ISystemLogService, stamped
 * with the acting user id read from the identity name. Access-level changes write no log entry.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RTLS.Api.Entities;
using RTLS.Api.Enums;
using RTLS.Api.Models;
using RTLS.Api.Services;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace RTLS.Api.Controllers
{
    [ProducesResponseType(typeof(BeaconGroupModel), 200)]
    public class BeaconGroupController : BaseController
    {
        private readonly IBeaconGroupService _beaconGroupService;
        private readonly ISystemLogService _logService;

        /// <summary>
        /// The mapper is handed to BaseController, which exposes it to these actions as _mapper.
        /// </summary>
        public BeaconGroupController(IBeaconGroupService beaconGroupService, ISystemLogService logService, AutoMapper.IMapper mapper) : base(mapper)
        {
            _beaconGroupService = beaconGroupService;
            _logService = logService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<BeaconGroup>), 200)]
        [Authorize]
        public async Task<IActionResult> GetBeaconGroups()
        {
            var beaconGroups = await _beaconGroupService.GetAllAsync();
            return Ok(beaconGroups);
        }

        [HttpGet("{id}")]
        [ProducesResponseType(typeof(BeaconGroup), 200)]
        [Authorize]
        public async Task<IActionResult> GetBeaconGroup(long id)
        {
            // The service result is returned as is. With ASP.NET Core's default output formatters,
            // a null value goes out as 204 No Content rather than 200.
            var beaconGroup = await _beaconGroupService.GetByIdAsync(id);
            return Ok(beaconGroup);
        }

        [HttpPut("{id}")]
        [ProducesResponseType(typeof(BeaconGroup), 200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PutBeaconGroup(long id, BeaconGroupModel model)
        {
            // The route id must equal the body's Id. A request to /5 carrying Id 6 gets a bare
            // 400, and nothing is updated or logged.
            if (id != model.Id)
            {
                return BadRequest();
            }

            // The log below is built from the group that UpdateAsync returns, not from the request
            // model, so its Name and JSON are what the service hands back.
            var beaconGroup = await _beaconGroupService.UpdateAsync(_mapper.Map<BeaconGroup>(model));
            

            // The identity's Name is read as the numeric user id. long.Parse throws
            // FormatException on a non-numeric name, and by this point UpdateAsync has already
            // been awaited.
            long userId = long.Parse((HttpContext.User.Identity as System.Security.Claims.ClaimsIdentity).Name);
            // The same JSON snapshot is stored twice: once inside the readable Description and
            // once on its own in NewConfigValue.
            await _logService.AddAsync(new SystemLog()
            {
                Description = $"BeaconGroup {beaconGroup.Name} modified to {JsonSerializer.Serialize(beaconGroup)}.",
                SystemLogCategory = SystemLogCategoryEnum.Configuration,
                SystemLogType = SystemLogTypeEnum.Info,
                UserId = userId,
                SystemLogItem = SystemLogItemEnum.BeaconGroup,
                NewConfigValue = JsonSerializer.Serialize(beaconGroup),
            });

            return Ok(beaconGroup);
        }

        [HttpPost]
        [ProducesResponseType(typeof(BeaconGroup), 200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PostBeaconGroup(BeaconGroupModel model)
        {
            // The group is added first so that the log entry can record it as AddAsync returns it,
            // not as it arrived in the request.
            var beaconGroup = await _beaconGroupService.AddAsync(_mapper.Map<BeaconGroup>(model));


            long userId = long.Parse((HttpContext.User.Identity as System.Security.Claims.ClaimsIdentity).Name);
            await _logService.AddAsync(new SystemLog()
            {
                Description = $"BeaconGroup {beaconGroup.Name} added as {JsonSerializer.Serialize(beaconGroup)}.",
                SystemLogCategory = SystemLogCategoryEnum.Configuration,
                SystemLogType = SystemLogTypeEnum.Info,
                UserId = userId,
                SystemLogItem = SystemLogItemEnum.BeaconGroup,
                NewConfigValue = JsonSerializer.Serialize(beaconGroup),
            });

            return Ok(beaconGroup);
        }

        [HttpDelete("{id}")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> DeleteBeaconGroup(long id)
        {
            // Only the id is known at this point, so both Description and NewConfigValue carry
            // just the id. The entry is added before RemoveAsync is awaited.
            long userId = long.Parse((HttpContext.User.Identity as System.Security.Claims.ClaimsIdentity).Name);
            await _logService.AddAsync(new SystemLog()
            {
                Description = $"BeaconGroup id {id} removed.",
                SystemLogCategory = SystemLogCategoryEnum.Configuration,
                SystemLogType = SystemLogTypeEnum.Info,
                UserId = userId,
                SystemLogItem = SystemLogItemEnum.BeaconGroup,
                NewConfigValue = id.ToString()
            });

            await _beaconGroupService.RemoveAsync(id);
            return Ok();
        }

        [HttpGet("beaconbeacongroup")]
        [ProducesResponseType(typeof(IEnumerable<BeaconBeaconGroup>), 200)]
        [Authorize]
        public async Task<IActionResult> GetAllBeaconBeaconGroup()
        {
            var beaconbeacongroup = await _beaconGroupService.GetAllBeaconBeaconGroupAsync();
            return Ok(beaconbeacongroup);
        }

        [HttpGet("beaconbeacongroup/beacon/{id}")]
        [ProducesResponseType(typeof(IEnumerable<BeaconBeaconGroup>), 200)]
        [Authorize]
        public async Task<IActionResult> GetBeaconBeaconGroupByBeacon(long id)
        {
            // Here id is a beacon id, and the result is that beacon's group links.
            var beaconbeacongroup = await _beaconGroupService.GetBeaconBeaconGroupByBeaconAsync(id);
            return Ok(beaconbeacongroup);
        }
        
        [HttpGet("beacongroupnotwithbeacon/{id}")]
        [ProducesResponseType(typeof(IEnumerable<BeaconGroup>), 200)]
        [Authorize]
        public async Task<IActionResult> GetBeaconGroupByNotBeacon(long id)
        {
            var beaconGroups = await _beaconGroupService.GetBeaconGroupByNotBeaconAsync(id);
            return Ok(beaconGroups);
        }

        [HttpGet("beaconbeacongroup/beacongroup/{beaconGroupId}")]
        [ProducesResponseType(typeof(IEnumerable<BeaconBeaconGroup>), 200)]
        [Authorize]
        public async Task<ActionResult> GetBeaconBeaconGroupById(long beaconGroupId)
        {
            // This takes a group id and lists its links. GetBeaconBeaconGroupByIdAsync, used by
            // DeleteBeaconBeaconGroup, instead loads one link by its own id.
            var beaconbeacongroup = await _beaconGroupService.GetAllBeaconBeaconGroupsByIdAsync(beaconGroupId);

            return Ok(beaconbeacongroup);
        }
        
        [HttpGet("beaconnotinbeacongroup/{beaconGroupId}")]
        [ProducesResponseType(typeof(IEnumerable<Beacon>), 200)]
        [Authorize]
        public async Task<ActionResult> GetBeaconBeaconGroupByNotId(long beaconGroupId)
        {
            var beacons = await _beaconGroupService.GetBeaconByNotBeaconGroupAsync(beaconGroupId);
            return Ok(beacons);
        }

        [HttpPost("beaconbeacongroup")]
        [ProducesResponseType(typeof(BeaconBeaconGroup), 200)]
        [Authorize(Roles = "admin")]
        public async Task<ActionResult> PostBeaconBeaconGroup(BeaconBeaconGroupModel model)
        {
            var entity = await _beaconGroupService.AddBeaconBeaconGroupAsync(_mapper.Map<BeaconBeaconGroup>(model));
            // A null result from the service is reported as a duplicate. For example, BeaconId 3
            // and BeaconGroupId 7 give the 400 text "Beacon 3 already in Group 7."
            if(entity == null)
            {
                return BadRequest($"Beacon {model.BeaconId} already in Group {model.BeaconGroupId}.");
            }

            // The log message below reads Beacon.Name and BeaconGroup.Name, so both navigation
            // values must be present. Each missing one gets its own 400 naming the id from the
            // request.
            if (entity.Beacon == null)
            {
                return BadRequest($"Beacon {model.BeaconId} does not exists.");
            }
            if (entity.BeaconGroup == null)
            {
                return BadRequest($"BeaconGroup {model.BeaconGroupId} does not exists.");
            }


            long userId = long.Parse((HttpContext.User.Identity as System.Security.Claims.ClaimsIdentity).Name);
            // Description names the beacon, the group and the link's own Id, while NewConfigValue
            // holds the whole returned link serialized to JSON.
            await _logService.AddAsync(new SystemLog()
            {
                Description = $"Beacon {entity.Beacon.Name} added to BeaconGroup {entity.BeaconGroup.Name} (id {entity.Id}).",
                SystemLogCategory = SystemLogCategoryEnum.Configuration,
                SystemLogType = SystemLogTypeEnum.Info,
                UserId = userId,
                SystemLogItem = SystemLogItemEnum.BeaconGroup,
                NewConfigValue = JsonSerializer.Serialize(entity)
            });

            return Ok(entity);
        }

        [HttpDelete("beaconbeacongroup/{id}")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<ActionResult> DeleteBeaconBeaconGroup(long id)
        {
            // The link is loaded before removal because the log needs the beacon and group names.
            // An unknown id yields 400 rather than 404, and nothing is logged or removed.
            var bbg = await _beaconGroupService.GetBeaconBeaconGroupByIdAsync(id);
            if (bbg == null)
            {
                return BadRequest($"BeaconBeaconGroup {id} does not exists.");
            }
            long userId = long.Parse((HttpContext.User.Identity as System.Security.Claims.ClaimsIdentity).Name);
            // Here NewConfigValue is only the link id as text, not a JSON snapshot.
            await _logService.AddAsync(new SystemLog()
            {
                Description = $"Beacon {bbg.Beacon.Name} removed from BeaconGroup {bbg.BeaconGroup.Name}.",
                SystemLogCategory = SystemLogCategoryEnum.Configuration,
                SystemLogType = SystemLogTypeEnum.Info,
                UserId = userId,
                SystemLogItem = SystemLogItemEnum.BeaconGroup,
                NewConfigValue = bbg.Id.ToString()
            });

            await _beaconGroupService.RemoveBeaconBeaconGroupAsync(id);

            return Ok();
        }

        #region BeaconGroupLocalAccessLevel

        [HttpGet("beacongrouplocalaccesslevel")]
        [ProducesResponseType(typeof(BeaconGroupLocalAccessLevel), 200)]
        [Authorize]
        public async Task<IActionResult> GetBeaconGroupLocalAccessLevels()
        {
            var beacongrouplocalaccesslevels = await _beaconGroupService.GetAllBeaconGroupLocalAccessLevelAsync();
            return Ok(beacongrouplocalaccesslevels);
        }

        [HttpGet("beacongrouplocalaccesslevel/beacongroup/{id}")]
        [ProducesResponseType(typeof(BeaconGroupLocalAccessLevel), 200)]
        [Authorize]
        public async Task<IActionResult> GetBeaconGroupLocalAccessLevelsByGroup(long id)
        {
            var beacongrouplocalaccesslevels = await _beaconGroupService.GetBeaconGroupLocalAccessLevelByGroupAsync(id);
            return Ok(beacongrouplocalaccesslevels);
        }

        [HttpGet("beacongrouplocalaccesslevel/local/{id}")]
        [ProducesResponseType(typeof(IEnumerable<BeaconGroupLocalAccessLevel>), 200)]
        [Authorize]
        public async Task<IActionResult> GetBeaconGroupLocalAccessLevelsByLocal(long id)
        {
            var beacongrouplocalaccesslevels = await _beaconGroupService.GetBeaconGroupLocalAccessLevelByLocalAsync(id);
            return Ok(beacongrouplocalaccesslevels);
        }

        [HttpPost("beacongrouplocalaccesslevel")]
        [ProducesResponseType(typeof(BeaconGroupLocalAccessLevel), 200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PostBeaconGroupLocalAccessLevel(BeaconGroupLocalAccessLevelModel model)
        {
            // Unlike the group and link actions above, the access-level actions write no system
            // log entry and return the service result without checks.
            var beacongrouplocalaccesslevel = await _beaconGroupService.AddBeaconGroupLocalAccessLevelAsync(_mapper.Map<BeaconGroupLocalAccessLevel>(model));
            return Ok(beacongrouplocalaccesslevel);
        }

        [HttpPut("beacongrouplocalaccesslevel/{id}")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PutBeaconGroupLocalAccessLevel(long id, BeaconGroupLocalAccessLevelModel model)
        {
            // The route id and body Id must match, or the caller gets a bare 400. A successful
            // update returns an empty 200 rather than the updated entity.
            if (id != model.Id)
            {
                return BadRequest();
            }

            await _beaconGroupService.UpdateBeaconGroupLocalAccessLevelAsync(_mapper.Map<BeaconGroupLocalAccessLevel>(model));
            return Ok();
        }

        [HttpDelete("beacongrouplocalaccesslevel/{id}")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        [ProducesResponseType(typeof(BeaconBeaconGroupModel), 200)]
        public async Task<ActionResult> DeleteBeaconGroupLocalAccessLevelGroup(long id)
        {
            // The id goes to the service with no existence check, so the response is 200 whenever
            // RemoveBeaconGroupLocalAccessLevelAsync completes without throwing.
            await _beaconGroupService.RemoveBeaconGroupLocalAccessLevelAsync(id);
            return Ok();
        }
        #endregion
    }
}
