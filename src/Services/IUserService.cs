/*
 * Declares the async contract for User accounts: sign-in by username and password, listing, lookup
 * by id, create, update and delete.
 */
using RTLS.Api.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RTLS.Api.Services
{
    public interface IUserService
    {
        Task<User> AuthenticateAsync(string username, string password);
        Task<IEnumerable<User>> GetAllAsync();
        Task<User> GetByIdAsync(long id);
        Task<User> CreateAsync(User user, string password);
        /// <summary>
        /// password defaults to null, so an update can be called without one.
        /// </summary>
        Task UpdateAsync(User user, string password = null);
        Task DeleteAsync(long id);
    }
}
