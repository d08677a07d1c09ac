/*
 * Generic EF Core data access for any BaseEntity type, each method working on the DatabaseContext
 * set for T. Reads return lists, single entities or a deferred query. Every write method stages
 * its changes and then calls SaveChangesAsync once before returning, so each call is its own save.
 * Updates find the tracked row by Id and copy the incoming values onto it instead of attaching the
 * passed object.
 */
using Microsoft.EntityFrameworkCore;
using RTLS.Api.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace RTLS.Api.Repositories
{
    public class Repository<T> : IRepository<T> where T : BaseEntity
    {
        private readonly DatabaseContext _databaseContext;

        public Repository(DatabaseContext databaseContext)
        {
            _databaseContext = databaseContext;
        }

        public async Task<List<T>> GetAllAsync()
        {
            return await _databaseContext.Set<T>().ToListAsync();
        }

        /// <summary>
        /// FindAsync looks in entities the context already tracks before querying, and yields null
        /// when no row has this key.
        /// </summary>
        public async Task<T> GetSingleByIdAsync(long id)
        {
            return await _databaseContext.Set<T>().FindAsync(id);
        }

        /// <summary>
        /// Returns null when nothing matches; with several matches it takes whichever the database
        /// returns first, as no ordering is applied.
        /// </summary>
        public async Task<T> GetSingleByConditionAsync(Expression<Func<T,bool>> expression)
        {
            return await _databaseContext
                .Set<T>()
                .Where(expression)
                .FirstOrDefaultAsync();
        }

        public async Task<List<T>> GetAllByConditionAsync(Expression<Func<T, bool>> expression)
        {
            return await _databaseContext
                .Set<T>()
                .Where(expression)
                .ToListAsync();
        }

        /// <summary>
        /// Nothing runs here: the query executes only when the caller enumerates it, which has to
        /// happen while this context is still alive.
        /// </summary>
        public IQueryable<T> GetAllByConditionZAsync(string expression)
        {

            return _databaseContext
                .Set<T>()
                .WhereDynamic(w => expression)
                .AsQueryable();
        }

        /// <summary>
        /// After the save, any key the database generates is set on the returned entity.
        /// </summary>
        public async Task<T> AddAsync(T entity)
        {
            _databaseContext.Set<T>().Add(entity);
            await _databaseContext.SaveChangesAsync();

            return entity;
        }

        public async Task<List<T>> AddRangeAsync(List<T> list)
        {
            _databaseContext.Set<T>().AddRange(list);
            await _databaseContext.SaveChangesAsync();

            return list;
        }

        public async Task<T> UpdateAsync(T entity)
        {
            // First throws InvalidOperationException when no row has entity.Id, so an update never
            // inserts.
            var originalEntity = _databaseContext.Set<T>().First(e => e.Id == entity.Id);

            // Values are copied onto the tracked instance; the method returns the caller's object,
            // not that tracked one.
            _databaseContext.Entry(originalEntity).CurrentValues.SetValues(entity);
            await _databaseContext.SaveChangesAsync();

            return entity;
        }

        public async Task<IEnumerable<T>> UpdateRangeAsync(IEnumerable<T> entities)
        {
            // One lookup query runs per entity; a missing Id throws before SaveChangesAsync, so
            // none of the batch is saved.
            foreach (T entity in entities)
            {
                var originalEntity = _databaseContext.Set<T>().First(e => e.Id == entity.Id);

                _databaseContext.Entry(originalEntity).CurrentValues.SetValues(entity);
            }  

            await _databaseContext.SaveChangesAsync();

            return entities;
        }


        public async Task<T> AddOrUpdateAsync(T entity)
        {
            // If no row has this Id, the entity is inserted; otherwise its values are copied onto
            // the existing row as in UpdateAsync.
            var originalEntity = _databaseContext.Set<T>().FirstOrDefault(e => e.Id == entity.Id);

            if(originalEntity == null)
            {
                _databaseContext.Set<T>().Add(entity);
            }
            else
            {
                _databaseContext.Entry(originalEntity).CurrentValues.SetValues(entity);
            }

            await _databaseContext.SaveChangesAsync();

            return entity;
        }

        public async Task<IEnumerable<T>> AddOrUpdateRangeAsync(IEnumerable<T> entities)
        {
            // Applies the same insert-or-copy rule as AddOrUpdateAsync to each entity, with one
            // save for the whole batch.
            foreach (T entity in entities)
            {
                var originalEntity = _databaseContext.Set<T>().FirstOrDefault(e => e.Id == entity.Id);
            
                if (originalEntity == null)
                {
                    _databaseContext.Set<T>().Add(entity);
                }
                else
                {
                    _databaseContext.Entry(originalEntity).CurrentValues.SetValues(entity);
                }
            }      

            await _databaseContext.SaveChangesAsync();

            return entities;
        }

        /// <summary>
        /// A missing id is ignored; an existing row is deleted outright, not flagged.
        /// </summary>
        public async Task RemoveAsync(long id)
        {
            var entity = await GetSingleByIdAsync(id);
            if (entity == null)
                return;

            _databaseContext.Set<T>().Remove(entity);
            await _databaseContext.SaveChangesAsync();
        }
    }
}
