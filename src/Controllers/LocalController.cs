/*
 * Serves locations over HTTP. It handles reads of all, map-only, non-map and single locations,
 * admin-only create, update and removal, and lookups of related location ids. Each write also adds
 * a configuration entry to the system log, stamped with the caller's user id parsed from the
 * identity name. The hierarchy and position queries (descendants, ascendants, behind, in front)
 * are handed to the local-properties service, and all other location work goes to the local
 * service.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using RTLS.Api.Entities;
using RTLS.Api.Enums;
using RTLS.Api.Models;
using RTLS.Api.Services;

namespace RTLS.Api.Controllers
{
    public class LocalController : BaseController
    {
        private readonly ILocalService _localService;
        private readonly IAccessLevelService _accessLevelService;
        private readonly ILocalPropertiesService _localPropertiesService;
        private readonly ISystemLogService _logService;
        public LocalController(ILocalService localService, IAccessLevelService accessLevelService, ILocalPropertiesService localPropertiesService, ISystemLogService logService, IMapper mapper) : base(mapper)
        {
            _localService = localService;
            _accessLevelService = accessLevelService;
            _localPropertiesService = localPropertiesService;
            _logService = logService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(System.Collections.Generic.IEnumerable<Local>), 200)]
        [Authorize]
        public async Task<IActionResult> GetLocals()
        {
            var locals = await _localService.GetAllAsync(false);
            return Ok(locals);
        }
        
        [HttpGet("maps")]
        [ProducesResponseType(typeof(System.Collections.Generic.IEnumerable<Local>), 200)]
        [Authorize]
        public async Task<IActionResult> GetMaps()
        {
            // The filter is a text condition over a row named w, handed to the service as is,
            // asking only for rows whose isMap is true.
            var locals = await _localService.GetAllByConditionAsync("w.isMap == true", false);
            return Ok(locals);
        }
        [HttpGet("nonmaps/{parentId?}")]
        [ProducesResponseType(typeof(System.Collections.Generic.IEnumerable<Local>), 200)]
        [Authorize]
        public async Task<IActionResult> GetNonMaps(long? parentId = 0)
        {
            // Starts with the non-map condition and narrows it to one parent only when a positive
            // parent id is given. For example, parentId 5 gives "w.isMap == false &&
            // w.ParentLocalId==5", while a missing id, 0 or a negative id keeps all non-map
            // locations.
            string condition = "w.isMap == false";
            if ((parentId ?? 0) > 0)
            {
                condition += $" && w.ParentLocalId=={parentId}";
            }

            var locals = await _localService.GetAllByConditionAsync(condition, false);
            return Ok(locals);
        }
        [HttpGet("{id}")]
        [ProducesResponseType(typeof(Local), 200)]
        [Authorize]
        public async Task<IActionResult> GetLocal(long id)
        {
            // The service result goes to Ok as is, with no separate not-found branch.
            var Local = await _localService.GetByIdAsync(id);
            return Ok(Local);
        }

        [HttpPut("{id}")]
        [ProducesResponseType(typeof(Local), 200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PutLocal(long id, LocalModel model)
        {
            // The route id must equal the body id; a mismatch returns 400 before anything is
            // updated or logged.
            if (id != model.Id)
            {
                return BadRequest();
            }
            // The model is mapped to an entity for the update, and the entity the service returns
            // is mapped back, so the log records the values as returned rather than as sent.
            var Local = await _localService.UpdateAsync(_mapper.Map<Local>(model));
            var modelResponse = _mapper.Map<LocalModel>(Local);
            // The identity name must hold a numeric user id, otherwise long.Parse throws, and by
            // then the update has already run.
            var userId = long.Parse(((ClaimsIdentity)HttpContext.User.Identity).Name);
            // The description and NewConfigValue carry the same serialized model, and this entry
            // is filed under the Local item whatever the model's IsMap is.
            await _logService.AddAsync(new SystemLog()
            { Description = "Local " + model.Name + " modified to "+JsonSerializer.Serialize(modelResponse), SystemLogCategory = SystemLogCategoryEnum.Configuration, SystemLogType = SystemLogTypeEnum.Info, UserId = userId, SystemLogItem = SystemLogItemEnum.Local, NewConfigValue= JsonSerializer.Serialize(modelResponse) });

            // The entity, not the mapped model, goes back to the caller.
            return Ok(Local);
        }

        [HttpPost]
        [ProducesResponseType(typeof(Local), 200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PostLocal(LocalModel model)
        {
            var Local = await _localService.AddAsync(_mapper.Map<Local>(model));
            var modelResponse = _mapper.Map<LocalModel>(Local);
            // Only the logged copy has its image text replaced by the word image, so the log does
            // not hold the image data; the returned entity keeps the original.
            if (modelResponse.MapImageBase64 != null)
                modelResponse.MapImageBase64 = "image";
            var userId = long.Parse(((ClaimsIdentity)HttpContext.User.Identity).Name);
            // The item kind is chosen from the incoming model's IsMap, so maps and ordinary
            // locations are logged apart.
            await _logService.AddAsync(new SystemLog()
            { Description = "Local " + model.Name + " added as "+JsonSerializer.Serialize(modelResponse), SystemLogCategory = SystemLogCategoryEnum.Configuration, SystemLogType = SystemLogTypeEnum.Info, UserId = userId, SystemLogItem = model.IsMap ? SystemLogItemEnum.Map : SystemLogItemEnum.Local, NewConfigValue= JsonSerializer.Serialize(modelResponse) });
            return Ok(Local);
        }

        [HttpDelete("{id}")]
        [ProducesResponseType(typeof(bool), 200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> DeleteLocal(long id)
        {
            var userId = long.Parse(((ClaimsIdentity)HttpContext.User.Identity).Name);
            // The log entry, with the id as its new value, is written before the removal, so it
            // exists whatever MarkAsRemoved returns or if it throws.
            await _logService.AddAsync(new SystemLog()
            { Description = $"Local id {id} removed.", SystemLogCategory = SystemLogCategoryEnum.Configuration, SystemLogType = SystemLogTypeEnum.Info, UserId = userId, SystemLogItem = SystemLogItemEnum.Local, NewConfigValue = id.ToString() });

            var removed = await _localService.MarkAsRemoved(id);

            // The response is the bool that MarkAsRemoved returns.
            return Ok(removed);
        }

        [HttpGet("accesslevels")]
        [ProducesResponseType(typeof(AccessLevel), 200)]
        [Authorize]
        public async Task<IActionResult> GetAccessLevels()
        {
            // All access levels from the access level service, unfiltered here.
            var results = await _accessLevelService.GetAllAsync();
            return Ok(results);
        }

        /// <summary>
        /// Returns a list of descendants of the given ID
        /// <param name="id">local id to start from</param>
        /// </summary>
        [HttpGet("descendants/{id}")]
        [ProducesResponseType(typeof(System.Collections.Generic.IEnumerable<long>), 200)]
        [Authorize]
        public async Task<IActionResult> GetDescendants(long id)
        {
            var results = await _localPropertiesService.GetDescendantsAsync(id);
            return Ok(results);
        }

        /// <summary>
        /// Returns a list of ascendants of the given ID
        /// <param name="id">local id to start from</param>
        /// </summary>
        [HttpGet("ascendants/{id}")]
        [ProducesResponseType(typeof(System.Collections.Generic.IEnumerable<long>), 200)]
        [Authorize]
        public async Task<IActionResult> GetAscendants(long id)
        {
            var results = await _localPropertiesService.GetAscendantsAsync(id);
            return Ok(results);
        }

        [HttpGet("behind/{id}")]
        [ProducesResponseType(typeof(System.Collections.Generic.IEnumerable<long>), 200)]
        [Authorize]
        public async Task<IActionResult> Behind(long id)
        {
            // Ids that the local-properties service reports as behind the given location; the
            // controller adds nothing to the lookup.
            var results = await _localPropertiesService.GetBehindsAsync(id);
            return Ok(results);
        }
        [HttpGet("inFront/{id}")]
        [ProducesResponseType(typeof(System.Collections.Generic.IEnumerable<long>), 200)]
        [Authorize]
        public async Task<IActionResult> inFront(long id)
        {
            // Works like Behind, but for locations in front of the given one.
            var results = await _localPropertiesService.GetFrontsAsync(id);
            return Ok(results);
        }
    }
}
