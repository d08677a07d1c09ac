/*
 * Exposes license checks over HTTP by passing each request straight to the injected license
 * service and wrapping its answer in a 200 response. No action here checks input or alters the
 * result, so validation, activation, license details and per-feature checks are all decided by the
 * service.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using RTLS.Api.Entities;
using RTLS.Api.Services;
using RTLS.Api.Models;

namespace RTLS.Api.Controllers
{
    public class LicenseController : BaseController
    {
        private readonly ILicenseService _licenseService;

        public LicenseController(ILicenseService licenseService, IMapper mapper) : base(mapper)
        {
            _licenseService = licenseService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(bool), 200)]
        public IActionResult GetLicense()
        {
            return Ok(_licenseService.ValidateLicense());
        }
        
        [HttpPost("activate")]
        [ProducesResponseType(typeof(bool), 200)]
        public IActionResult activateLicense(string company, string serialNumber, string softwareKey)
        {
            return Ok(_licenseService.ActivateLicense(company, serialNumber, softwareKey));
        }
        
        [HttpGet("info")]
        [ProducesResponseType(typeof(LicenseInfo), 200)]
        public IActionResult getLicenseInfo()
        {
            return Ok(_licenseService.GetLicense());
        }
        
        [HttpGet("isFeatureEnabled/{featureId}")]
        [ProducesResponseType(typeof(bool), 200)]
        public IActionResult IsFeatureEnabled(long featureId)
        {
            return Ok(_licenseService.IsFeatureEnabled(featureId));
        }
    }
}
