/*
 * Generic async data-access contract addressed by long ids. It covers single and bulk add, update
 * and add-or-update, lookup by id or LINQ expression, and removal. One query takes a string
 * condition.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace RTLS.Api.Repositories
{
    public interface IRepository<T>
    {
        Task<T> AddAsync(T entity);
        Task<List<T>> GetAllAsync();
        Task<List<T>> GetAllByConditionAsync(Expression<System.Func<T, bool>> expression);
        Task<T> GetSingleByIdAsync(long id);
        Task<T> GetSingleByConditionAsync(Expression<System.Func<T, bool>> expression);
        Task RemoveAsync(long id);
        Task<T> UpdateAsync(T entity);
        Task<IEnumerable<T>> UpdateRangeAsync(IEnumerable<T> entities);
        Task<T> AddOrUpdateAsync(T entity);
        Task<IEnumerable<T>> AddOrUpdateRangeAsync(IEnumerable<T> entities);
        Task<List<T>> AddRangeAsync(List<T> list);
        /// <summary>
        /// Takes the condition as a string and returns an IQueryable directly rather than a task,
        /// despite its suffix.
        /// </summary>
        IQueryable<T> GetAllByConditionZAsync(string expression);
    }
}
