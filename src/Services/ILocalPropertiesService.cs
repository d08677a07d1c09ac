/*
 * Each method takes a long id and asynchronously returns a list of long ids: descendants,
 * ascendants, behinds or fronts.
 */
using RTLS.Api.Entities;
using RTLS.Api.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RTLS.Api.Services
{
    public interface ILocalPropertiesService
    {
        Task<List<long>> GetDescendantsAsync(long id);

        Task<List<long>> GetAscendantsAsync(long id);

        Task<List<long>> GetBehindsAsync(long id);

        Task<List<long>> GetFrontsAsync(long id);
    }
}
