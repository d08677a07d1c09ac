/*
 * Records and queries beacon location readings through IBeaconLocalService. An admin-posted
 * reading is wrapped in a one-item list and stamped with the server's local time. The read
 * endpoints pass their query or route filters to the service unchanged and return its result with
 * 200.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RTLS.Api.Entities;
using RTLS.Api.Helpers;
using RTLS.Api.Models;
using RTLS.Api.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RTLS.Api.Controllers
{
    public class BeaconLocalController : BaseController
    {
        private readonly IBeaconLocalService _beaconLocalService;

        public BeaconLocalController(IBeaconLocalService beaconLocalService, AutoMapper.IMapper mapper) : base(mapper)
        {
            _beaconLocalService = beaconLocalService;
        }

        [HttpPost]
        [ProducesResponseType(typeof(bool), 200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PostLocation(long beaconId, long localId)
        {
            // Only AppException becomes a 400 with a { message } body. Any other exception is left
            // unhandled by this action.
            try
            {
                // The service takes a list, so the single reading is wrapped in a list of one.
                // beaconId and localId are simple parameters bound from the query string, not from
                // a body.
                var result = await _beaconLocalService.AddBeaconLocalListAsync(new List<BeaconLocalModel>()
                {
                    new BeaconLocalModel()
                    {
                        // A localId of 0 marks the reading as offline: localId=0 gives Online
                        // false, and localId=12 gives Online true.
                        BeaconId = beaconId,
                        LocalId = localId,
						Time = DateTime.Now,
						Online = (localId != 0)
                    }
                });
                return Ok(result);
            }
            catch (AppException ex)
            {
                // return error message if there was an exception
                return BadRequest(new { message = ex.Message });
            }
        }

        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<BeaconLocal>), 200)]
        [Authorize]
        public async Task<IActionResult> GetLocations()
        {
            var locations = await _beaconLocalService.GetAllAsync();
            return Ok(locations);
        }

        [HttpGet("byPeriod")]
        [ProducesResponseType(typeof(IEnumerable<BeaconLocalModel>), 200)]
        [Authorize]
        public async Task<IActionResult> GetLocationsByPeriod(DateTime? startPeriod, DateTime? endPeriod, long? beaconId, long? localId, string beaconName = "")
        {
            // Every filter is optional. Null values and an empty beaconName are passed through,
            // and GetByPeriodAsync decides how each one narrows the result.
            var listBeaconLocal = await _beaconLocalService.GetByPeriodAsync(startPeriod, endPeriod, beaconId, localId, beaconName);
            return Ok(listBeaconLocal);
        }

        [HttpDelete("{id}")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> RemoveLocation(long id)
        {
            await _beaconLocalService.RemoveAsync(id);
            return Ok();
        }

        [HttpGet("currentbeaconslocation/{localId?}")]
        [ProducesResponseType(typeof(IEnumerable<BeaconLocalModel>), 200)]
        [Authorize]
        public async Task<ActionResult> GetCurrentLocation(long? localId = 0)
        {
            // localId is an optional route segment. When it is omitted, the parameter default of 0
            // is what reaches GetCurrentLocation.
            var listBeaconLocal = await _beaconLocalService.GetCurrentLocation(localId);
            return Ok(listBeaconLocal);
        }

        [HttpGet("beaconhistory/{beaconId}/{page}/{rowsPerPage}/{environmentFilter}/{intStatusFilter}/{startPeriod}/{endPeriod}")]
        [ProducesResponseType(typeof(PaginatedListModel), 200)]
        [Authorize]
        public async Task<ActionResult> GetBeaconLocalHistory(long beaconId, int page, int rowsPerPage, int environmentFilter, int intStatusFilter, DateTime startPeriod, DateTime endPeriod)
        {
            // All seven values are required route segments in this fixed order, including both
            // dates. The service result is returned as it comes back.
            var listBeaconLocal = await _beaconLocalService.GetFilteredPaginatedListBeaconLocalHistory(beaconId, page, rowsPerPage, environmentFilter, intStatusFilter, startPeriod, endPeriod);
            return Ok(listBeaconLocal);
        }
    }
}
