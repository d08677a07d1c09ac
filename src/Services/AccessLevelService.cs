/*
 * Passes each access level operation straight to the generic IRepository<AccessLevel>, with no
 * checks of its own. Ids, duplicates and missing rows are therefore handled exactly as the
 * repository handles them; LocalTests shows that a caller-supplied id is stored as given.
 */
using RTLS.Api.Entities;
using RTLS.Api.Repositories;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RTLS.Api.Services;

public class AccessLevelService : IAccessLevelService
{
    private readonly IRepository<AccessLevel> _accessLevelRepository;

    public AccessLevelService(IRepository<AccessLevel> accessLevelRepository)
    {
        _accessLevelRepository = accessLevelRepository;
    }

    public async Task<IEnumerable<AccessLevel>> GetAllAsync()
    {
        return await _accessLevelRepository.GetAllAsync();
    }

    public async Task<AccessLevel> GetByIdAsync(long id)
    {
        // An unknown id yields whatever GetSingleByIdAsync returns for it; nothing is checked
        // here.
        return await _accessLevelRepository.GetSingleByIdAsync(id);
    }

    public async Task RemoveAsync(long id)
    {
        await _accessLevelRepository.RemoveAsync(id);
    }

    public async Task<AccessLevel> AddAsync(AccessLevel entity)
    {
        return await _accessLevelRepository.AddAsync(entity);
    }

    public async Task<AccessLevel> UpdateAsync(AccessLevel entity)
    {
        return await _accessLevelRepository.UpdateAsync(entity);
    }
}
