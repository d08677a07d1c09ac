/*
 * Serves notifications over HTTP, mostly scoped to the calling user. The list, unread, set, read
 * and unread marks and last-seen actions all pass the user id parsed from the identity name to the
 * notification service. Single reads by id are not filtered by user here, and creating, updating
 * and deleting require the admin role. Each action forwards to the service and wraps its result,
 * or nothing, in a 200 response.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;
using System.Threading.Tasks;
using RTLS.Api.Entities;
using RTLS.Api.Services;

namespace RTLS.Api.Controllers
{
    public class NotificationController : BaseController
    {
        private readonly INotificationService _NotificationService;

        public NotificationController(INotificationService NotificationService, IMapper mapper): base(mapper)
        {
            _NotificationService = NotificationService;
        }
        
        [HttpGet]
        [ProducesResponseType(typeof(System.Collections.Generic.IEnumerable<Notification>), 200)]
        [Authorize]
        public async Task<IActionResult> GetNotifications(bool includeRemoved=false)
        {
            // The caller's identity name must parse as a long, and that number is the user id
            // passed on here and by every other per-user action below.
            var identity = HttpContext.User.Identity as ClaimsIdentity;

            // includeRemoved is false unless the request sets it, and it travels to the service
            // alongside the user id.
            var Notifications = await _NotificationService.GetAllAsync(includeRemoved, long.Parse(identity.Name));
            return Ok(Notifications);
        }
        
        [HttpGet("unread")]
        [ProducesResponseType(typeof(System.Collections.Generic.IEnumerable<Notification>), 200)]
        [Authorize]
        public async Task<IActionResult> GetUnreadNotifications()
        {
            var identity = HttpContext.User.Identity as ClaimsIdentity;

            var Notifications = await _NotificationService.GetAllUnreadAsync(long.Parse(identity.Name));
            return Ok(Notifications);
        }

        [HttpGet("{id}")]
        [ProducesResponseType(typeof(Notification), 200)]
        [Authorize]
        public async Task<IActionResult> GetNotification(long id)
        {
            // Looks up by id alone, without passing the caller's user id.
            var Notification = await _NotificationService.GetByIdAsync(id);
            return Ok(Notification);
        }
        
        
        [HttpGet("setOfNotifications")]
        [ProducesResponseType(typeof(Notification), 200)]
        [Authorize]
        public async Task<IActionResult> GetSetOfNotification(int N, long id=0, bool includeRemoved=false)
        {
            var identity = HttpContext.User.Identity as ClaimsIdentity;

            // N and id come from the query, with a missing N binding as 0 and id defaulting to 0.
            // Both go to the service with the user id and includeRemoved, which pick the set
            // there.
            var Notifications = await _NotificationService.GetSetByIdAsync(N, id, long.Parse(identity.Name), includeRemoved);
            return Ok(Notifications);
        }

        [HttpPut("{id}")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PutNotification(long id, Notification model)
        {
            // Route and body ids must match, otherwise the action returns 400 and makes no update.
            if (id != model.Id)
            {
                return BadRequest();
            }
            // The body is passed through the mapper to a Notification before UpdateAsync, and the
            // response has no body.
            await _NotificationService.UpdateAsync(_mapper.Map<Notification>(model));
            return Ok();
        }

        [HttpPost]
        [ProducesResponseType(typeof(Notification), 200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> PostNotification(Notification model)
        {
            // The body reaches AddAsync unmapped, and the service's result is returned.
            var Notification = await _NotificationService.AddAsync(model);
            return Ok(Notification);
        }

        [HttpDelete("{id}")]
        [ProducesResponseType(200)]
        [Authorize(Roles = "admin")]
        public async Task<IActionResult> DeleteNotification(long id)
        {
            // The removal is awaited and a plain 200 follows, with no log entry written.
            await _NotificationService.RemoveAsync(id);

            return Ok();
        }
        
        [HttpPost("markasread/{notificationId}")]
        [ProducesResponseType(200)]
        [Authorize]
        public async Task<IActionResult> MarkAsRead(long notificationId, bool delete=false)
        {
            var identity = HttpContext.User.Identity as ClaimsIdentity;

            // The delete flag, false unless the query sets it, is passed with the read mark for
            // the caller only.
            await _NotificationService.MarkAsReadAsync(notificationId, long.Parse(identity.Name), delete);
            return Ok();
        }
        [HttpPost("markasunread/{notificationId}")]
        [ProducesResponseType(200)]
        [Authorize]
        public async Task<IActionResult> MarkAsUnread(long notificationId)
        {
            var identity = HttpContext.User.Identity as ClaimsIdentity;

            await _NotificationService.MarkAsUnReadAsync(notificationId, long.Parse(identity.Name));
            return Ok();
        }
        
        [HttpGet("lastSeen")]
        [ProducesResponseType(typeof(long), 200)]
        [Authorize]
        public async Task<IActionResult> GetLastSeen()
        {
            var identity = HttpContext.User.Identity as ClaimsIdentity;

            // Returns the service's last-seen value for the caller, declared as a long.
            var Notification = await _NotificationService.GetLastSeen(long.Parse(identity.Name));
            return Ok(Notification);
        }
    }
}
