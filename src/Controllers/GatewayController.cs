/*
 * Manages gateways through IGatewayService. Signed-in users can list or fetch gateways, and admins
 * can create, update, delete and change a gateway's online flag. Create and update map the request
 * model to a Gateway entity through the inherited mapper. The online endpoint instead passes the
 * MAC and the flag taken from the route.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RTLS.Api.Models;
using RTLS.Api.Services;
using System.Collections.Generic;
using System.Threading.Tasks;
using RTLS.Api.Entities;

namespace RTLS.Api.Controllers
{
    public class GatewayController : BaseController
    {
        private readonly IGatewayService _gatewayService;

        public GatewayController(IGatewayService gatewayService, AutoMapper.IMapper mapper) : base(mapper)
        {
            _gatewayService = gatewayService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<Gateway>), 200)]
        [Authorize]
        public async Task<IActionResult> GetGateways(bool getRemoved = false)
        {
            // getRemoved comes from the query string and defaults to false. For example,
            // ?getRemoved=true passes true to GetAllAsync.
            var gateways = await _gatewayService.GetAllAsync(getRemoved);
            return Ok(gateways);
        }

        [HttpGet("{id}")]
        [ProducesResponseType(typeof(Gateway), 200)]
        [Authorize]
        public async Task<IActionResult> GetGateway(long id)
        {
            var gateway = await _gatewayService.GetByIdAsync(id);
            return Ok(gateway);
        }

        [HttpPut("{id}")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PutGateway(long id, GatewayModel model)
        {
            // The route id and body Id must match, or the caller gets a bare 400. A successful
            // update returns 200 with no body, while PostGateway returns the stored gateway.
            if (id != model.Id)
            {
                return BadRequest();
            }

            var gateway = _mapper.Map<Gateway>(model);

            await _gatewayService.UpdateAsync(gateway);
            return Ok();
        }

        [HttpPost]
        [ProducesResponseType(typeof(Gateway), 200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PostGateway(GatewayModel model)
        {
            var gateway = _mapper.Map<Gateway>(model);

            var gatewayResult = await _gatewayService.AddAsync(gateway);

            return Ok(gatewayResult);
        }

        [HttpDelete("{id}")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> DeleteGateway(long id)
        {
            await _gatewayService.RemoveAsync(id);
            return Ok();
        }

        [HttpPost("online/{mac}/{online}")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> UpdateOnlineGateway(string mac, bool online)
        {
            // Both values come from the route, as in POST online/{mac}/true. The gateway is
            // addressed by its MAC text rather than by id.
            await _gatewayService.UpdateOnlineAsync(mac, online);
            return Ok();
        }
    }
}
