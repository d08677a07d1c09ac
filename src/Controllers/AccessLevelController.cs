/*
 * Exposes create, read, update and delete endpoints for access levels, each handing off to
 * IAccessLevelService. Reads need any authenticated user, while writes need the admin role.
 * Incoming AccessLevelModel objects are turned into AccessLevel entities with the mapper held by
 * BaseController before they reach the service.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RTLS.Api.Entities;
using RTLS.Api.Models;
using RTLS.Api.Services;
using System.Threading.Tasks;

namespace RTLS.Api.Controllers
{
    public class AccessLevelController : BaseController
    {
        private readonly IAccessLevelService _accessLevelService;

        public AccessLevelController(IAccessLevelService accessLevelService, IMapper mapper) : base(mapper)
        {
            _accessLevelService = accessLevelService;
        }
        [HttpGet()]
        [ProducesResponseType(typeof(System.Collections.Generic.IEnumerable<AccessLevel>), 200)]
        [Authorize]
        public async Task<IActionResult> GetAccessLevels()
        {
            var result = await _accessLevelService.GetAllAsync();
            return Ok(result);
        }
        [HttpGet("{id}")]
        [ProducesResponseType(typeof(AccessLevel), 200)]
        [Authorize]
        public async Task<IActionResult> GetAccessLevel(long id)
        {
            var result = await _accessLevelService.GetByIdAsync(id);
            return Ok(result);
        }

        [HttpPut("{id}")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PutAccessLevel(long id, AccessLevelModel model)
        {
            // The route id must match the body's Id; a mismatch returns 400 and the service is
            // never called.
            if (id != model.Id)
            {
                return BadRequest();
            }
            await _accessLevelService.UpdateAsync(_mapper.Map<AccessLevel>(model));
            return Ok();
        }

        [HttpPost]
        [ProducesResponseType(typeof(AccessLevel), 200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PostAccessLevel(AccessLevelModel model)
        {
            // DatabaseContext marks AccessLevel.Id as never generated, so the posted model must
            // carry its own Id value.
            var result = await _accessLevelService.AddAsync(_mapper.Map<AccessLevel>(model));
            return Ok(result);
        }

        [HttpDelete("{id}")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> DeleteAccessLevel(long id)
        {
            // Removal goes straight to the service with only the id, and the response carries no
            // body.
            await _accessLevelService.RemoveAsync(id);
            return Ok();
        }
    }
}
