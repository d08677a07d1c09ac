/*
 * Declares the async contract for an external RTLS process: start parameters, tracked beacon MACs,
 * start, stop and running checks, a Z-axis threshold, broker settings and saving uploaded files.
 */
using RTLS.Api.Entities;
using RTLS.Api.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RTLS.Api.Services
{
    public interface IRtlsService
    {
        Task<ServiceStartParametersModel> GetServiceStartParameters();
        Task<List<string>> GetTrackedBeaconsMacs();
        Task<bool> IsRunningAsync(string processName);
        Task<string> StartAsync(string path, int localPort, string auth);
        Task<string> StopAsync(string processName);
        Task<decimal> setZAxisThresholdAsync(decimal zAxisThreshold);
        Task<decimal> getZAxisThresholdAsync();
        Task saveFile(string path, Microsoft.AspNetCore.Http.IFormFile file);
        Task setBrokerConfigs(BrokerConfigs brokerConfigs);
    }
}
