/*
 * Synchronous licensing operations: activation from company, serial number and key, validation,
 * per-feature checks by long id, and retrieval.
 */
using RTLS.Api.Licensing;
using RTLS.Api.Models;

namespace RTLS.Api.Services
{
    public interface ILicenseService
    {
        bool ActivateLicense(string Company, string SerialNumber, string SoftwareKey);

        bool ValidateLicense();

        bool IsFeatureEnabled(long featureId);

        LicenseInfo GetLicense();
    }
}
