/*
 * Walks two relations between locals: the parent tree through ParentLocalId and the front chain
 * through FrontLocalId. Each method puts the starting id first and recurses, loading each visited
 * local with its own repository call.
 */
using RTLS.Api.Entities;
using RTLS.Api.Repositories;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RTLS.Api.Services;

public class LocalPropertiesService : ILocalPropertiesService
{
    private readonly IRepository<Local> _localRepository;

    public LocalPropertiesService(IRepository<Local> localRepository)
    {
        _localRepository = localRepository;
    }

    /// <summary>
    /// Children are followed only from locals marked IsMap, depth first. For example, if map 1
    /// returns children 2 then 3, and map 2 holds 4, the result is [1, 2, 4, 3].
    /// </summary>
    public async Task<List<long>> GetDescendantsAsync(long id)
    {
        List<long> descendentsId = new();
        Local locatorParent = await _localRepository.GetSingleByIdAsync(id);
        descendentsId.Add(id);
        if (locatorParent.IsMap)
        {
            List<Local> locatorChildrens = await _localRepository.GetAllByConditionAsync(w => w.ParentLocalId == id);
            foreach (Local item in locatorChildrens)
            {
                descendentsId.AddRange(await GetDescendantsAsync(item.Id));
            }
        }
        return descendentsId;
    }

    public async Task<List<long>> GetBehindsAsync(long id)
    {
        List<long> behindsId = new();
        Local locatorParent = await _localRepository.GetSingleByIdAsync(id);
        behindsId.Add(id);

        // Every local whose FrontLocalId points here is followed, with no IsMap check.
        List<Local> locatorFronts = await _localRepository.GetAllByConditionAsync(w => w.FrontLocalId == id);
        foreach (Local item in locatorFronts)
        {
            behindsId.AddRange(await GetBehindsAsync(item.Id));
        }
        return behindsId;
    }

    /// <summary>
    /// Walks upward: for local 4 with parent 2, whose parent is 1, the result is [4, 2, 1]. An
    /// unknown id gives an empty list.
    /// </summary>
    public async Task<List<long>> GetAscendantsAsync(long id)
    {
        List<long> ascendentsId = new();
        Local locatorParent = await _localRepository.GetSingleByIdAsync(id);

        if (locatorParent != null)
        {
            ascendentsId.Add(id);
            if (locatorParent.ParentLocalId != null)
            {
                ascendentsId.AddRange(await GetAscendantsAsync((long)locatorParent.ParentLocalId));
            }
        }
        return ascendentsId;
    }

    /// <summary>
    /// Follows FrontLocalId upward in the same way and stops at the first local without a front.
    /// </summary>
    public async Task<List<long>> GetFrontsAsync(long id)
    {
        List<long> frontsId = new();
        Local locatorParent = await _localRepository.GetSingleByIdAsync(id);

        if (locatorParent != null)
        {
            frontsId.Add(id);
            if (locatorParent.FrontLocalId != null)
            {
                frontsId.AddRange(await GetFrontsAsync((long)locatorParent.FrontLocalId));
            }
        }
        return frontsId;
    }
}
