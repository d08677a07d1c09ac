/*
 * Thin repository wrapper for gateways, with a filter that hides soft-removed rows on listing and
 * a MAC-based toggle of the online flag.
 */
using RTLS.Api.Entities;
using RTLS.Api.Helpers;
using RTLS.Api.Repositories;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RTLS.Api.Services;

public class GatewayService : IGatewayService
{
    private readonly IRepository<Gateway> _gatewayRepository;

    public GatewayService(IRepository<Gateway> gatewayRepository)
    {
        _gatewayRepository = gatewayRepository;
    }

    public async Task<IEnumerable<Gateway>> GetAllAsync(bool includeRemoved = false)
    {
        return includeRemoved ? await _gatewayRepository.GetAllAsync() : await _gatewayRepository.GetAllByConditionAsync(w => w.Removed == false);
    }

    public async Task<Gateway> GetByIdAsync(long id)
    {
        return await _gatewayRepository.GetSingleByIdAsync(id);
    }

    public async Task<Gateway> GetByMacAsync(string mac)
    {
        // The MAC is compared exactly as given, with no case or separator normalization, so
        // callers must pass the stored form.
        return await _gatewayRepository.GetSingleByConditionAsync(w => w.Mac == mac);
    }

    public async Task RemoveAsync(long id)
    {
        await _gatewayRepository.RemoveAsync(id);
    }

    public async Task<Gateway> AddAsync(Gateway entity)
    {
        return await _gatewayRepository.AddAsync(entity);
    }

    public async Task<Gateway> UpdateAsync(Gateway entity)
    {
        return await _gatewayRepository.UpdateAsync(entity);
    }

    public async Task<Gateway> UpdateOnlineAsync(string mac, bool online)
    {
        // An unknown MAC throws AppException. Otherwise only OnLine changes, and the whole entity
        // is saved through UpdateAsync.
        Gateway gatewayEntity = await GetByMacAsync(mac) ?? throw new AppException($"Gateway with MAC {mac} does not exists.");
        gatewayEntity.OnLine = online;
        Gateway gateway = await UpdateAsync(gatewayEntity);
        return gateway;
    }
}
