/*
 * EF Core access to the User table through DatabaseContext, where deletion is soft: RemoveAsync
 * sets Removed and saves through UpdateAsync. Username lookup can include or exclude removed
 * users, and each write saves immediately.
 */
using Microsoft.EntityFrameworkCore;
using RTLS.Api.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RTLS.Api.Repositories
{
    public class UserRepository : IUserRepository
    {
        private readonly DatabaseContext _context;

        public UserRepository(DatabaseContext context)
        {
            _context = context;
        }

        public async Task<IEnumerable<User>> GetAllAsync()
        {
            var r = await _context.User.ToListAsync();
            return r;
        }

        public async Task<List<User>> GetAllByConditionAsync(System.Linq.Expressions.Expression<System.Func<User, bool>> expression)
        {
            var r = await _context.User.Where(expression).ToListAsync();
            return r;
    }

        public async Task<User> GetByIdAsync(long id)
        {
            var u = await _context.User.FindAsync(id);
            return u;
        }

        /// <summary>
        /// With includeRemoved true, the default, removed users match too; passing false limits the
        /// match to users whose Removed is false.
        /// </summary>
        public async Task<User> GetByUsernameAsync(string username, bool includeRemoved = true)
        {
            var r = await _context.User.Where(w=>w.Username==username && (includeRemoved || w.Removed==false))
                .FirstOrDefaultAsync();
            return r;
        }

        /// <summary>
        /// An unknown id is ignored without error.
        /// </summary>
        public async Task RemoveAsync(long id)
        {
            var u = await _context.User.FindAsync(id);            
            if (u == null)
                return;
            
            u.Removed = true;

            await UpdateAsync(u);
        }

        public async Task<long> AddAsync(User entity)
        {
            _context.User.Add(entity);
            await _context.SaveChangesAsync();

            return entity.Id;
        }

        public async Task UpdateAsync(User entity)
        {
            // Marking the entity Modified makes the save write all its columns, whether or not
            // they changed.
            _context.Entry(entity).State = EntityState.Modified;
            await _context.SaveChangesAsync();
        }

    }
}
