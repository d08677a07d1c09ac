/*
 * Exposes user account endpoints: a login that issues a signed JWT, admin-only creation, listing,
 * lookup, role changes and deletion, and self-service edit, delete and dashboard layout storage.
 * Login puts the user id into the token's Name claim, and every action that needs the caller reads
 * it back with long.Parse from HttpContext.User.Identity. Reads and writes go through
 * IUserService. Every change except the dashboard layout is then recorded through
 * ISystemLogService together with the serialized result. Password hash, salt and token are set to
 * null on each User before it is returned.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using RTLS.Api.Entities;
using RTLS.Api.Enums;
using RTLS.Api.Helpers;
using RTLS.Api.Models;
using RTLS.Api.Models.Users;
using RTLS.Api.Services;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace RTLS.Api.Controllers
{
    public class UserController : BaseController
    {
        private readonly IUserService _userService;
        /// <summary>
        /// Options value read once at construction; its Secret supplies the HMAC signing key for
        /// every issued token.
        /// </summary>
        private readonly AppSettings _appSettings;
        private readonly ISystemLogService _logService;

        public UserController(
            IUserService userService, 
            IMapper mapper, 
            ISystemLogService logService, 
            IOptions<AppSettings> appSettings) : base(mapper)
        {
            this._userService = userService;
            this._appSettings = appSettings.Value;
            this._logService = logService;
        }

        [AllowAnonymous]
        [ProducesResponseType(typeof(ReturnModel), StatusCodes.Status200OK)]
        [HttpPost("authenticate")]
        public async Task<IActionResult> AuthenticateAsync([FromBody] AuthenticateModel model)
        {
            // Lower-casing before the lookup makes the username case-insensitive at login, in line
            // with register, update and delete, which lower-case it the same way; the password is
            // passed unchanged.
            model.Username = model.Username.ToLower();
            var user = await this._userService.AuthenticateAsync(model.Username, model.Password);
            // Any null result gets this one message, so the response does not say whether the
            // username or the password was wrong.
            if (user == null)
            {
                return BadRequest(new ErrorResultModel<string>("Username or password is incorrect"));
            }

            var tokenHandler = new JwtSecurityTokenHandler();
            // Encoding.ASCII turns each non-ASCII character of the secret into '?', so the key
            // bytes match the secret only when it is plain ASCII.
            var key = Encoding.ASCII.GetBytes(_appSettings.Secret);
            // The Name claim carries the numeric user id, not the username. Later actions parse it
            // back with long.Parse, so it must stay a plain integer string. The Role claim is what
            // the [Authorize(Roles = ...)] checks compare against. Tokens expire seven days after
            // issue, counted in UTC.
            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new Claim[]
                    {
                        new Claim(ClaimTypes.Name, user.Id.ToString()),
                        new Claim(ClaimTypes.Role, user.Role)
                    }),
                Expires = DateTime.UtcNow.AddDays(7),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256Signature)
            };
            // CreateToken builds the signed token object, and WriteToken serializes it to the
            // compact header.payload.signature string sent to the client.
            var token = tokenHandler.CreateToken(tokenDescriptor);
            var tokenString = tokenHandler.WriteToken(token);
            // The response pairs the token string with profile fields; hash and salt are not
            // copied into it.
            var returnModel = new ReturnModel
            {
                Id = user.Id,
                FirstName = user.FirstName,
                LastName = user.LastName,
                Role = user.Role,
                Token = tokenString,
                Username = user.Username
            };

            return Ok(returnModel);
        }

        [HttpPost("register")]
        [ProducesResponseType(typeof(User), StatusCodes.Status200OK)]
        [Authorize(Roles = RoleType.AdminRoleName)]
        public async Task<IActionResult> RegisterAsync([FromBody] RegisterModel model)
        {
            // Lower-cased before mapping so the stored username matches the lower-cased lookups in
            // login, update and delete.
            model.Username = model.Username.ToLower();
            var user = _mapper.Map<User>(model);
            // The caller's id from the token's Name claim; it is used only as the log entry's
            // UserId.
            long userId = long.Parse((HttpContext.User.Identity as ClaimsIdentity).Name);
            try
            {
                // The user is serialized before the create call, which stores the hash and salt on
                // it, and the entry is written only once the account exists.
                var newConfigValue = JsonSerializer.Serialize(user);
                // CreateAsync returns the stored user. If it throws an AppException, the catch
                // below returns a 400 with that message and no log entry is written.
                var iUser = await _userService.CreateAsync(user, model.Password);
                await _logService.AddAsync(new SystemLog
                {
                    Description = "User " + user.Username + " added as " + newConfigValue + ".",
                    SystemLogCategory = SystemLogCategoryEnum.Configuration,
                    SystemLogType = SystemLogTypeEnum.Info,
                    UserId = userId,
                    SystemLogItem = SystemLogItemEnum.User,
                    NewConfigValue = newConfigValue
                });
                // Cleared on the returned object so the hash, salt and token are not sent to the
                // client.
                iUser.PasswordHash = null;
                iUser.PasswordSalt = null;
                iUser.Token = null;
                return Ok(iUser);
            }
            catch (AppException ex)
            {
                return BadRequest(new ErrorResultModel<string>(ex.Message));
            }
        }

        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<User>), StatusCodes.Status200OK)]
        [Authorize(Roles = RoleType.AdminRoleName)]
        public async Task<IActionResult> GetUsers()
        {
            var users = await this._userService.GetAllAsync();
            // Each user is cleared in place and added to a new list; an empty result yields an
            // empty JSON array.
            var ret = new List<User>();
            
            foreach (User u in users)
            {
                u.PasswordHash = null;
                u.PasswordSalt = null;
                u.Token = null;
                ret.Add(u);
            }
            return Ok(ret);
        }
        
        /// <summary>
        /// Also builds the responses of PutUser, PromoteAdmin and DemoteAdmin. On those paths it is
        /// called directly as a method, so its admin Authorize attribute is not applied there.
        /// </summary>
        [HttpGet("{id}")]
        [ProducesResponseType(typeof(User), StatusCodes.Status200OK)]
        [Authorize(Roles = RoleType.AdminRoleName)]
        public async Task<IActionResult> GetUser(int id)
        {
            var user = await _userService.GetByIdAsync(id);
            if (user == null)
            {
                return BadRequest(new ErrorResultModel<string>("UserId is incorrect"));
            }
            user.PasswordHash = null;
            user.PasswordSalt = null;
            user.Token = null;
            return Ok(user);
        }
        
        [HttpPut("{id}")]
        [ProducesResponseType(typeof(User), StatusCodes.Status200OK)]
        [Authorize]
        public async Task<IActionResult> PutUser(int id, [FromBody]UpdateModel model)
        {
            // Any signed-in user may call this, but the username and current password must
            // authenticate and the matched account must be the one in the route. For example,
            // route id 5 with the credentials of user 7 gets a 400.
            model.Username = model.Username.ToLower();
            User user = await this._userService.AuthenticateAsync(model.Username, model.CurrentPassword);
            if (user == null || user.Id != id)
            {
                return BadRequest(new ErrorResultModel<string>("Username or current password is incorrect"));
            }
            // Only profile fields come from the model. Dashboard layout and role are copied from
            // the stored user, so this call cannot change them.
            var editedUser = _mapper.Map<User>(model);
            editedUser.Id = id;
            editedUser.dashboardWidgetList = user.dashboardWidgetList;
            editedUser.Role = user.Role;
            try
            {
                // model.Password is handed to UpdateAsync as the password argument, while
                // model.CurrentPassword served only for the check above.
                await _userService.UpdateAsync(editedUser, model.Password);
                // Nulled after the update, which has already used it, so the log JSON shows null
                // instead of the layout string.
                editedUser.dashboardWidgetList = null;
                long userId = long.Parse((HttpContext.User.Identity as ClaimsIdentity).Name);
                await _logService.AddAsync(new SystemLog
                {
                    Description = "User " + editedUser.Username + " modified to " + JsonSerializer.Serialize(editedUser) + ".",
                    SystemLogCategory = SystemLogCategoryEnum.Configuration,
                    SystemLogType = SystemLogTypeEnum.Info,
                    UserId = userId,
                    SystemLogItem = SystemLogItemEnum.User,
                    NewConfigValue = JsonSerializer.Serialize(editedUser)
                });
                // The response is the result of GetUser: the User without hash, salt and token.
                return await GetUser(id);
            }
            catch (AppException ex)
            {
                return BadRequest(new ErrorResultModel<string>(ex.Message));
            }
        }

        [HttpPut("promoteAdmin/{id}")]
        [ProducesResponseType(typeof(User), StatusCodes.Status200OK)]
        [Authorize(Roles = RoleType.AdminRoleName)]
        public async Task<IActionResult> PromoteAdmin(int id)
        {
            var currentUser = await this._userService.GetByIdAsync(id);
            if (currentUser == null)
            {
                return BadRequest(new ErrorResultModel<string>("UserId is incorrect"));
            }
            // The new User carries every stored field with only Role replaced, so UpdateAsync
            // receives the existing hash, salt and token along with a null password argument.
            var updatedUser = new User {
                Id = currentUser.Id,
                FirstName = currentUser.FirstName,
                LastName = currentUser.LastName,
                Username = currentUser.Username,
                Email = currentUser.Email,
                Role = "admin",
                Token = currentUser.Token,
                dashboardWidgetList = currentUser.dashboardWidgetList,
                Removed = currentUser.Removed,
                PasswordHash = currentUser.PasswordHash,
                PasswordSalt = currentUser.PasswordSalt
            };
            try
            {
                await _userService.UpdateAsync(updatedUser, null);
                // Clearing comes after UpdateAsync because the same object was passed to it;
                // clearing first would hand the service a null hash, salt and token. The cleared
                // copy is what gets serialized into the log.
                updatedUser.dashboardWidgetList = null;
                updatedUser.PasswordHash = null;
                updatedUser.PasswordSalt = null;
                updatedUser.Token = null;
                long userId = long.Parse((HttpContext.User.Identity as ClaimsIdentity).Name);
                await _logService.AddAsync(new SystemLog()
                {
                    Description = $"User {userId} promoted {updatedUser.Username} to Admin.",
                    SystemLogCategory = SystemLogCategoryEnum.Configuration,
                    SystemLogType = SystemLogTypeEnum.Info,
                    UserId = userId,
                    SystemLogItem = SystemLogItemEnum.User,
                    NewConfigValue = JsonSerializer.Serialize(updatedUser)
                });
                // The response is reloaded through GetUser, so it reflects what the service stored
                // rather than updatedUser.
                return await GetUser(id);
            }
            catch (AppException ex)
            {
                return BadRequest(new ErrorResultModel<string>(ex.Message));
            }
        }

        [HttpPut("demoteAdmin/{id}")]
        [ProducesResponseType(typeof(User), StatusCodes.Status200OK)]
        [Authorize(Roles = RoleType.AdminRoleName)]
        public async Task<IActionResult> DemoteAdmin(int id)
        {
            var currentUser = await this._userService.GetByIdAsync(id);
            if (currentUser == null)
            {
                return BadRequest(new ErrorResultModel<string>("UserId is incorrect"));
            }
            // Same flow as PromoteAdmin, with Role set to "user"; the stored secrets again travel
            // with the update and are cleared only afterwards for the log.
            var updatedUser = new User
            {
                Id = currentUser.Id,
                FirstName = currentUser.FirstName,
                LastName = currentUser.LastName,
                Username = currentUser.Username,
                Email = currentUser.Email,
                Role = "user",
                Token = currentUser.Token,
                dashboardWidgetList = currentUser.dashboardWidgetList,
                Removed = currentUser.Removed,
                PasswordHash = currentUser.PasswordHash,
                PasswordSalt = currentUser.PasswordSalt
            };
            try
            {
                await _userService.UpdateAsync(updatedUser, null);
                updatedUser.dashboardWidgetList = null;
                updatedUser.PasswordHash = null;
                updatedUser.PasswordSalt = null;
                updatedUser.Token = null;
                long userId = long.Parse((HttpContext.User.Identity as ClaimsIdentity).Name);
                await _logService.AddAsync(new SystemLog()
                {
                    Description = $"User {userId} demoted {updatedUser.Username} to User.",
                    SystemLogCategory = SystemLogCategoryEnum.Configuration,
                    SystemLogType = SystemLogTypeEnum.Info,
                    UserId = userId,
                    SystemLogItem = SystemLogItemEnum.User,
                    NewConfigValue = JsonSerializer.Serialize(updatedUser)
                });
                return await GetUser(id);
            }
            catch (AppException ex)
            {
                return BadRequest(new ErrorResultModel<string>(ex.Message));
            }
        }

        [HttpDelete]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [Authorize]
        public async Task<IActionResult> Delete([FromBody]UpdateModel model)
        {
            model.Username = model.Username.ToLower();
            // The account removed is the one the username and current password authenticate; the
            // token's id is used only as the log entry's UserId.
            var _currentUser = await _userService.AuthenticateAsync(model.Username, model.CurrentPassword);
            if (_currentUser == null)
            {
                return BadRequest(new ErrorResultModel<string>("Username or CurrentPassword is incorrect"));
            }
            // DeleteAsync is awaited first, so an exception from it propagates before any log
            // entry is written.
            await _userService.DeleteAsync(_currentUser.Id);
            long userId = long.Parse((HttpContext.User.Identity as ClaimsIdentity).Name);
            await _logService.AddAsync(new SystemLog
            {
                Description = "User " + _currentUser.Username + " removed.",
                SystemLogCategory = SystemLogCategoryEnum.Configuration,
                SystemLogType = SystemLogTypeEnum.Info,
                UserId = userId,
                SystemLogItem = SystemLogItemEnum.User,
                NewConfigValue = _currentUser.Id.ToString()
            });
            return Ok();
        }

        [HttpDelete("{id}")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [Authorize(Roles = RoleType.AdminRoleName)]
        public async Task<IActionResult> DeleteById(long id)
        {
            // The route id goes straight to DeleteAsync and into the log as text, e.g. 42 becomes
            // "42".
            await _userService.DeleteAsync(id);
            long userId = long.Parse((HttpContext.User.Identity as ClaimsIdentity).Name);
            await _logService.AddAsync(new SystemLog
            {
                Description = $"User id {id} removed.",
                SystemLogCategory = SystemLogCategoryEnum.Configuration,
                SystemLogType = SystemLogTypeEnum.Info,
                UserId = userId,
                SystemLogItem = SystemLogItemEnum.User,
                NewConfigValue = id.ToString()
            });
            return Ok();
        }

        [HttpGet("dashboardWidgetList")]
        [ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
        [Authorize]
        public async Task<IActionResult> GetDashboardWidgetList()
        {
            // Looks up the caller's own user by the id in the token and returns the layout exactly
            // as stored, as a string.
            long userId = long.Parse((HttpContext.User.Identity as ClaimsIdentity).Name);
            var user = await _userService.GetByIdAsync(userId);
            return Ok(user.dashboardWidgetList);
        }

        [HttpPut("dashboardWidgetList")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [Authorize]
        public async Task<IActionResult> PutDashboardWidgetList([FromBody]string dashboardWidgetList)
        {
            long userId = long.Parse((HttpContext.User.Identity as ClaimsIdentity).Name);
            var user = await _userService.GetByIdAsync(userId);
            // The body binds to a string, so it must arrive as a JSON string literal; it is stored
            // as given, and this action writes no log entry.
            user.dashboardWidgetList = dashboardWidgetList;
            try
            {
                // A null password argument is passed, as in the role changes; the user came
                // straight from the service, so only the layout differs from what is stored.
                await _userService.UpdateAsync(user, null);

                return Ok();
            }
            catch (AppException ex)
            {
                return BadRequest(new ErrorResultModel<string>(ex.Message));
            }
        }
    }
}
