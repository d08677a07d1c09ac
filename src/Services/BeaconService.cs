/*
 * Manages beacon records through a repository and stores MAC addresses in one normalized form:
 * uppercase letters and digits only. Removal, untracking and name changes also write
 * beacon-location entries through the beacon-local service. Removals broadcast a "BeaconRemoved"
 * message with the beacon id to every SignalR client on "OnMessage". RemoveAsync deletes through
 * the repository, while MarkAsRemoved and UpdateAsync only set the Removed and Tracked flags.
 * AddAsync revives a soft-removed beacon that has the same MAC by reusing its id.
 */
using Microsoft.AspNetCore.SignalR;
using RTLS.Api.Entities;
using RTLS.Api.Helpers;
using RTLS.Api.Hubs;
using RTLS.Api.Models;
using RTLS.Api.Repositories;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace RTLS.Api.Services;

public class BeaconService : IBeaconService
{
    private readonly IRepository<Beacon> _beaconRepository;
    private readonly IBeaconLocalService _beaconLocalService;
    private readonly IHubContext<NotificationHub> _notificationHub;


    public BeaconService(IRepository<Beacon> beaconRepository, IBeaconLocalService beaconLocalService, IHubContext<NotificationHub> notificationHub)
    {
        _beaconRepository = beaconRepository;
        _beaconLocalService = beaconLocalService;
        _notificationHub = notificationHub;
    }

    /// <summary>
    /// The two flags choose one of four filters. With neither set, the result is beacons that are
    /// not removed and are tracked. With only includeNotTracked set, it is every beacon that is not
    /// removed. With only includeRemoved set, it is every tracked beacon, removed or not. With both
    /// set, it is every beacon.
    /// </summary>
    public async Task<IEnumerable<Beacon>> GetAllAsync(bool includeRemoved = false, bool includeNotTracked = false)
    {
        if (includeRemoved)
        {
            if (includeNotTracked)
            {
                return await _beaconRepository.GetAllAsync();
            }
            return await _beaconRepository.GetAllByConditionAsync(w => w.Tracked == true); //todos que devo ser trackados independente de remocao
        }
        if (includeNotTracked)
        {
            return await _beaconRepository.GetAllByConditionAsync(w => w.Removed == false); //ignora os removidos total (mas mostra os q nao tem que ser trackados, pq to falando q quero os n removidos)
        }
        return await _beaconRepository.GetAllByConditionAsync(w => w.Removed == false && w.Tracked == true);
    }

    public async Task<Beacon> GetByIdAsync(long id)
    {
        return await _beaconRepository.GetSingleByIdAsync(id);
    }

    public async Task<Beacon> GetByMacAsync(string mac)
    {
        // The pattern matches any single character outside A–Z and 0–9, so after ToUpper an input
        // such as "aa:bb-01" becomes "AABB01" before it is compared with stored MACs. A null mac
        // throws at ToUpper.
        return await _beaconRepository.GetSingleByConditionAsync(w => w.Mac == Regex.Replace(mac.ToUpper(), $"(?![A-Z]|[0-9]).", string.Empty));
    }

    public async Task RemoveAsync(long id)
    {
        // An offline entry with local id 1 is written before the repository delete, and clients
        // are notified only after the delete completes.
        List<BeaconLocalModel> beaconLocalListEntity = new()
        {
            new BeaconLocalModel
            {
                BeaconId = id,
                LocalId = 1,
                Online = false
            }
        };
        await _beaconLocalService.AddBeaconLocalListAsync(beaconLocalListEntity);
        await _beaconRepository.RemoveAsync(id);

        NotificationHubMessageModel messageObject = new()
        {
            Subject = "BeaconRemoved",
            Content = id
        };
        await _notificationHub.Clients.All.SendAsync("OnMessage", messageObject);
    }

    public async Task<Beacon> AddAsync(Beacon entity)
    {
        // The same normalization runs inside GetByMacAsync, where it leaves an already normalized
        // value unchanged.
        entity.Mac = Regex.Replace(entity.Mac.ToUpper(), $"(?![A-Z]|[0-9]).", string.Empty);
        Beacon response;

        Beacon validate = await GetByMacAsync(entity.Mac);

        // With no match, a new row is inserted. A soft-removed match is overwritten in place by
        // giving the entity the old id, so the MAC stays unique. An active match is rejected.
        if (validate == null)
        {
            response = await _beaconRepository.AddAsync(entity);
        }
        else if (validate.Removed == true)
        {
            entity.Id = validate.Id;
            response = await _beaconRepository.UpdateAsync(entity);
        }
        else
        {
            throw new AppException($"Beacon with MAC {entity.Mac} already exists.");
        }

        return response;
    }

    public async Task<Beacon> UpdateAsync(Beacon entity)
    {
        entity.Mac = Regex.Replace(entity.Mac.ToUpper(), $"(?![A-Z]|[0-9]).", string.Empty);
        Beacon response;

        // A beacon being removed or untracked gets an offline entry at local id 1 and a removal
        // broadcast before its row is saved.
        if (entity.Removed || !entity.Tracked)
        {
            List<BeaconLocalModel> beaconLocalListEntity = new()
            {
                new BeaconLocalModel
                {
                    BeaconId = entity.Id,
                    LocalId = 1,
                    Online = false
                }
            };
            await _beaconLocalService.AddBeaconLocalListAsync(beaconLocalListEntity);

            NotificationHubMessageModel messageObject = new()
            {
                Subject = "BeaconRemoved",
                Content = entity.Id
            };
            await _notificationHub.Clients.All.SendAsync("OnMessage", messageObject);

            response = await _beaconRepository.UpdateAsync(entity);

        }
        else
        {

            // The current location entry supplies the local and online state that are carried into
            // the entry written after the save.
            BeaconLocal currentBeaconLocal = await _beaconLocalService.GetCurrentBeaconLocal(entity.Id);

            List<BeaconLocalModel> locationNewName = new()
            {
                new BeaconLocalModel
                {
                    BeaconId = entity.Id,
                    LocalId = currentBeaconLocal.LocalId,
                    Online = currentBeaconLocal.Online
                }
            };

            // On a name change, an offline entry at the same local is written first. Then the
            // beacon is saved, and then the entry with the original online state is written, so
            // the sequence is offline, save, restored.
            if (entity.Name != currentBeaconLocal.BeaconName)
            {
                List<BeaconLocalModel> beaconLocalListEntity = new()
                {
                    new BeaconLocalModel
                    {
                        BeaconId = entity.Id,
                        LocalId = currentBeaconLocal.LocalId,
                        Online = false
                    }
                };
                await _beaconLocalService.AddBeaconLocalListAsync(beaconLocalListEntity);
            }

            response = await _beaconRepository.UpdateAsync(entity);
            await _beaconLocalService.AddBeaconLocalListAsync(locationNewName);
        }


        return response;
    }

    /// <summary>
    /// The row is kept, with Removed set and Tracked cleared so the default listing hides it. The
    /// method returns true once every step has finished.
    /// </summary>
    public async Task<bool> MarkAsRemoved(long beaconId)
    {
        List<BeaconLocalModel> beaconLocalListEntity = new()
        {
            new BeaconLocalModel
            {
                BeaconId = beaconId,
                LocalId = 1,
                Online = false
            }
        };
        await _beaconLocalService.AddBeaconLocalListAsync(beaconLocalListEntity);

        Beacon beacon = await _beaconRepository.GetSingleByIdAsync(beaconId);
        beacon.Removed = true;
        beacon.Tracked = false;

        NotificationHubMessageModel messageObject = new()
        {
            Subject = "BeaconRemoved",
            Content = beaconId
        };
        await _notificationHub.Clients.All.SendAsync("OnMessage", messageObject);

        // The MAC is normalized again before saving, so the row keeps the form that lookups
        // compare against.
        beacon.Mac = Regex.Replace(beacon.Mac.ToUpper(), $"(?![A-Z]|[0-9]).", string.Empty);
        await _beaconRepository.UpdateAsync(beacon);
        return true;
    }

    public async Task setBattery(string mac, int battery)
    {
        // The lookup uses the same normalization, and an unknown MAC raises AppException.
        Beacon beacon = await GetByMacAsync(mac) ?? throw new AppException($"Beacon with MAC {mac} does not exists.");
        beacon.Battery = battery;
        await _beaconRepository.UpdateAsync(beacon);
    }

}
