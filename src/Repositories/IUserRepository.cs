/*
 * User persistence contract. AddAsync returns the new user's long id, and GetByUsernameAsync
 * includes removed users unless includeRemoved is false.
 */
using RTLS.Api.Entities;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System;

namespace RTLS.Api.Repositories
{
    public interface IUserRepository
    {
        Task<IEnumerable<User>> GetAllAsync();
        Task<List<User>> GetAllByConditionAsync(Expression<Func<User, bool>> expression);
        Task<long> AddAsync(User entity);
        Task UpdateAsync(User entity);
        Task<User> GetByIdAsync(long id);
        Task<User> GetByUsernameAsync(string username, bool includeRemoved = true);
        Task RemoveAsync(long id);
    }
}
