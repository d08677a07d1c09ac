/*
 * Supplies the configuration that an external location program starts with, and starts, stops and
 * checks that program by executable path and process name. All settings live in one row with Id 1.
 * The setters add that row when it is missing, and the getters read it. GetServiceStartParameters
 * merges the row with the beacons, locals and gateways fetched through their services. saveFile
 * writes an uploaded file to a given path and overwrites any file already there.
 */
using Microsoft.AspNetCore.Http;
using RTLS.Api.Entities;
using RTLS.Api.Models;
using RTLS.Api.Repositories;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace RTLS.Api.Services
{
    public class RtlsService : IRtlsService
    {
        private readonly IGatewayService _gatewayService;
        private readonly IBeaconService _beaconService;
        private readonly ILocalService _localService;
        private readonly IRepository<Settings> _settingsRepository;
        public RtlsService(IGatewayService gatewayService, IBeaconService beaconService, ILocalService localService, IRepository<Settings> settingsRepository)
        {
            _gatewayService = gatewayService;
            _beaconService = beaconService;
            _localService = localService;
            _settingsRepository = settingsRepository;
        }

        public async Task<ServiceStartParametersModel> GetServiceStartParameters()
        {
            // Unlike the setters below, this does not create the settings row when it is missing.
            var parameter = await _settingsRepository.GetSingleByIdAsync(1);
            var beacons = await _beaconService.GetAllAsync(false, false);

            var locals = await _localService.GetAllAsync(false);

            var gateways = await _gatewayService.GetAllAsync(false);

            var parametersModel = new ServiceStartParametersModel()
            {
                GatewayTime = parameter.GatewayTime,
                PredictTime = parameter.PredictTime,
                FilterWidth = parameter.FilterWidth,
                ModelFileId = parameter.ModelFileId,
                Beacons = beacons,
                Locals = locals,
                Gateways = gateways,
                ZAccelerometerThreshold = parameter.ZAccelerometerThreshold,
                Manual = parameter.Manual,
                BrokerHost = parameter.BrokerHost,
                BrokerPort = parameter.BrokerPort,
                BrokerSSL = parameter.BrokerSSL
            };

            return parametersModel;
        }

        public async Task<List<string>> GetTrackedBeaconsMacs()
        {
            // Uses the same beacon query as GetServiceStartParameters and keeps each Mac in the
            // order returned.
            var trackedBeacons = await _beaconService.GetAllAsync(false, false);

            var trackedBeaconsMacs = new List<string>();
            foreach (var trackedBeacon in trackedBeacons)
            {
                trackedBeaconsMacs.Add(trackedBeacon.Mac);
            }
            return trackedBeaconsMacs;
        }

        public async Task<string> StartAsync(string path, int localPort, string auth)
        {
            string result = "Service not started";
            bool start = false;

            try
            {
                // Not disposed here: disposing the Process would close the pipes that the started
                // program, which keeps running, writes its output to.
                var process = new Process();
                {
                    // ArgumentList passes each value as one argument with no manual quoting, and a
                    // null auth becomes an empty second argument.
                    process.StartInfo = new ProcessStartInfo
                    {
                        FileName = path,
                        CreateNoWindow = false,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        ArgumentList = { localPort.ToString(), auth ?? string.Empty }
                    };
                    // Redirected output must be read, or the program can stall once a pipe buffer
                    // fills. These empty handlers, together with BeginOutputReadLine and
                    // BeginErrorReadLine, drain both streams and discard them.
                    process.OutputDataReceived += (sender, data) => { };
                    process.ErrorDataReceived += (sender, data) => { };

                    start = process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    // Blocks for up to three seconds and returns early if the program exits. The
                    // result depends only on whether Start succeeded, not on whether the program
                    // is still running.
                    process.WaitForExit(3000);
                    if (start)
                    {
                        result = "Service started";
                    }
                }
            }
            catch (ApplicationException ex)
            {
                // Only ApplicationException is rewrapped, keeping just its message. Other
                // exceptions, such as the one thrown when the executable is missing, propagate
                // unchanged.
                throw new ApplicationException(ex.Message);
            }

            return await Task.FromResult(result);
        }

        public async Task<string> StopAsync(string processName)
        {
            string result = "Service not stoped";
            bool isRunning;

            try
            {
                // The process list is read here and again below, so a process that ends in between
                // is simply not found.
                isRunning = await IsRunningAsync(processName).ConfigureAwait(false);

                if (isRunning)
                {
                    var processes = Process.GetProcessesByName(processName);
                    foreach (var process in processes)
                    {
                        // Kill(true) ends the whole process tree, children included. Each process
                        // then gets up to three seconds to exit before its handle is released.
                        process.Kill(true);
                        process.WaitForExit(3000);
                        process.Dispose();
                    }
                    // Reported as stopped once the loop ends, even if a process did not exit
                    // within its wait.
                    result = "Service stopped";
                }

            }
            catch (ApplicationException ex)
            {
                throw new ApplicationException(ex.Message);
            }

            return await Task.FromResult(result);
        }
        public async Task<bool> IsRunningAsync(string processName)
        {
            // Any running process with this name counts, not only one started by StartAsync.
            return await Task.FromResult(Process.GetProcessesByName(processName).Length > 0);
        }

        public async Task<decimal> setZAxisThresholdAsync(decimal zAxisThreshold)
        {
            var parameter = await _settingsRepository.GetSingleByIdAsync(1);
            if (parameter == null)
            {
                // When no row exists, a default Settings row is added and then updated with the
                // value.
                parameter = await _settingsRepository.AddAsync(new Settings());
            }
            parameter.ZAccelerometerThreshold = zAxisThreshold;
            await _settingsRepository.UpdateAsync(parameter);

            return parameter.ZAccelerometerThreshold;
        }

        public async Task<decimal> getZAxisThresholdAsync()
        {
            var parameter = await _settingsRepository.GetSingleByIdAsync(1);
            if (parameter == null)
            {
                // Missing settings read as a threshold of 0.
                return 0;
            }
            return parameter.ZAccelerometerThreshold;
        }
        public async Task saveFile(string path, IFormFile file)
        {
            // FileMode.Create truncates an existing file, and the using block closes the stream
            // after the copy.
            using (Stream fileStream = new FileStream(path, FileMode.Create))
            {
                await file.CopyToAsync(fileStream);
            }
        }

        public async Task setBrokerConfigs(BrokerConfigs brokerConfigs)
        {
            var parameters = await _settingsRepository.GetSingleByIdAsync(1);
            if (parameters == null)
            {
                parameters = await _settingsRepository.AddAsync(new Settings());
            }
            // Uses the same create-if-missing step as setZAxisThresholdAsync, and all three broker
            // fields are replaced together.
            parameters.BrokerHost = brokerConfigs.BrokerHost;
            parameters.BrokerPort = brokerConfigs.BrokerPort;
            parameters.BrokerSSL = brokerConfigs.BrokerSSL;
            await _settingsRepository.UpdateAsync(parameters);
        }
    }
}
