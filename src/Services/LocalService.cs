/*
 * Manages locals that form a parent tree and a front chain. LocalPropertiesService is used to
 * reject updates that would create loops, and the beacon-local service to rewrite beacon location
 * entries after a local changes. Names must be unique, ignoring case, among locals that are not
 * soft-removed. MarkAsRemoved unlinks direct children and directly-behind locals before flagging
 * the local itself as removed.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using RTLS.Api.Entities;
using RTLS.Api.Helpers;
using RTLS.Api.Models;
using RTLS.Api.Repositories;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace RTLS.Api.Services;

public class LocalService : ILocalService
{
    private readonly IRepository<Local> _localRepository;
    private readonly IBeaconLocalService _beaconLocalService;
    private readonly ILocalPropertiesService _localPropertiesService;

    public LocalService(IRepository<Local> localRepository, IBeaconLocalService beaconLocalService, ILocalPropertiesService localPropertiesService)
    {
        _localRepository = localRepository;
        _beaconLocalService = beaconLocalService;
        _localPropertiesService = localPropertiesService;
    }

    public async Task<IEnumerable<Local>> GetAllAsync(bool includeRemoved = false)
    {

        return includeRemoved ? await _localRepository.GetAllAsync() : await _localRepository.GetAllByConditionAsync(w => w.Removed == false);

    }

    public async Task<Local> GetByIdAsync(long id)
    {
        return await _localRepository.GetSingleByIdAsync(id);
    }
    public async Task RemoveAsync(long id)
    {
        await _localRepository.RemoveAsync(id);
    }

    public async Task<Local> AddAsync(Local entity)
    {
        Local validate = await _localRepository.GetSingleByConditionAsync(w => ((w.Name.ToUpper() == entity.Name.ToUpper()) && w.Removed == false));

        if (validate == null)
        {
            // The id exists only after the insert, so the self-reference checks run afterwards,
            // and a failing row is deleted through the repository before the exception is thrown.
            Local localBeforeVerification = await _localRepository.AddAsync(entity);
            if (localBeforeVerification.Id == localBeforeVerification.ParentLocalId)
            {
                await _localRepository.RemoveAsync(localBeforeVerification.Id);
                throw new AppException("Local can't be its own parent.");
            }
            if (localBeforeVerification.Id == localBeforeVerification.FrontLocalId)
            {
                await _localRepository.RemoveAsync(localBeforeVerification.Id);
                throw new AppException("Local can't be in front of itself.");
            }


            return localBeforeVerification;
        }
        else
        {
            throw new AppException($"Local with name {entity.Name} already exists.");
        }
    }


    public async Task<Local> UpdateAsync(Local entity)
    {
        // The descendants list includes the local itself, so a parent equal to its own id, or to
        // any descendant reached through map locals, is rejected. The behinds list applies the
        // same rule to FrontLocalId.
        List<long> localDescendants = await _localPropertiesService.GetDescendantsAsync(entity.Id);
        if (entity.ParentLocalId != null)
            if (localDescendants.Contains((long)entity.ParentLocalId))
                throw new AppException("Local cant be it's own descendant.");

        List<long> localBehinds = await _localPropertiesService.GetBehindsAsync(entity.Id);
        if (entity.FrontLocalId != null)
            if (localBehinds.Contains((long)entity.FrontLocalId))
                throw new AppException("Local cant be in front of itself.");


        Local update = await _localRepository.UpdateAsync(entity);

        // After the save, the current location entries for this local are fetched and written
        // again as new entries.
        List<BeaconLocalModel> beaconLocalListEntity = await _beaconLocalService.GetCurrentLocation(entity.Id);
        await _beaconLocalService.AddBeaconLocalListAsync(beaconLocalListEntity);

        return update;
    }

    public async Task<IEnumerable<Local>> GetAllByConditionAsync(string condition, bool includeRemoved = false)
    {
        if (includeRemoved)
        {
            return await _localRepository.GetAllByConditionZAsync(condition).ToListAsync();
        }
        // The string is a predicate over a parameter named w. The parentheses stop an || inside it
        // from escaping the filter, so "w.IsMap || w.Id == 3" becomes "(w.IsMap || w.Id == 3) &&
        // w.Removed == false".
        condition = "(" + condition + ") && w.Removed == false";
        return await _localRepository.GetAllByConditionZAsync(condition).ToListAsync();
    }

    public async Task<bool> MarkAsRemoved(long id)
    {
        List<long> descendents = await _localPropertiesService.GetDescendantsAsync(id);
        List<long> behind = await _localPropertiesService.GetBehindsAsync(id);
        // Only direct children are unlinked, each through UpdateAsync so the loop checks and entry
        // rewrites run. Deeper descendants keep their parent links, and the local itself is in the
        // list but is unlinked only if it is its own parent.
        foreach (long item in descendents)
        {
            Local resultado = await GetByIdAsync(item);
            if (resultado.ParentLocalId == id)
            {
                resultado.ParentLocalId = null;
                await UpdateAsync(resultado);
            }
        }
        foreach (long item in behind)
        {
            Local resultado = await GetByIdAsync(item);
            if (resultado.FrontLocalId == id)
            {
                resultado.FrontLocalId = null;
                await UpdateAsync(resultado);
            }
        }
        // The flag is saved straight through the repository, skipping UpdateAsync's checks, and
        // the row stays stored.
        Local local = await _localRepository.GetSingleByIdAsync(id);
        local.Removed = true;
        await _localRepository.UpdateAsync(local);
        return true;
    }
}
