/*
 * Configures a static licensing library at construction and then answers activation and validity
 * questions from it. The constructor fills shared static state: the company name from the first
 * line of a local text file, the product list and the allowed key versions. Each new instance
 * therefore rewrites that state with the same values. The other methods clear the cached license
 * on SoftwareInformation.Instance before reading it.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using RTLS.Api.Licensing;
using RTLS.Api.Models;
using System;
using System.Diagnostics;
using System.IO;

namespace RTLS.Api.Services;

public class LicenseService : ILicenseService
{
    public LicenseService()
    {
        // Splitting on CRLF keeps only the first line. A file with no CRLF contributes its whole
        // text, and a missing file makes the constructor throw.
        SoftwareInformation.CompanyName = File.ReadAllText("companyName.txt").Split("\r\n")[0];
        SoftwareInformation.ProductName = "BLE RTLS ASSET MONITORING SUITE";

        ProductInformation product = new("6028-750.0", "BLE RTLS ASSET MONITORING SUITE", "Full");
        ProductInformation DEFAULT_PRODUCT = new("0", "BLE RTLS ASSET MONITORING SUITE", "None");

        LicenseKey.SetDefaultProduct(DEFAULT_PRODUCT);
        ProductInformation.Produtos = new ProductInformation[] { DEFAULT_PRODUCT, product };
        string[] version = {
            "1.00.000.0"
        };
        SoftwareVersion.SetKeysVersionsAllowed(version); // versao do software
    }

    public bool ActivateLicense(string Company, string SerialNumber, string SoftwareKey)
    {
        LicenseKey licenseKey;
        bool isValid = false;
        try
        {
            // The LicenseKey constructor throws for a key it rejects. Any exception returns false
            // before anything is saved.
            licenseKey = new(Company, SerialNumber, SoftwareKey);
        }
        catch
        {
            return isValid;
        }

        isValid = true;
        licenseKey.SaveToRegistry();
        SoftwareInformation.Instance.License = null; //Resetar o software antes para pega os novos valores de licença 
        Microsoft.Web.Administration.ServerManager serverManager = new();
        Microsoft.Web.Administration.ApplicationPoolCollection applicationPoolCollection = serverManager.ApplicationPools;

        // After the key is saved, an IIS application pool chosen by the configured company name is
        // recycled, which restarts the worker processes serving that pool.
        if (SoftwareInformation.CompanyName == "Melralia System Ltda.")
        {
            applicationPoolCollection["smartTracerAPIPool"].Recycle();
        }
        else
        {
            applicationPoolCollection["veltebexTracerAPIPool"].Recycle();
        }

        return isValid;
    }

    public LicenseInfo GetLicense()
    {
        SoftwareInformation.Instance.License = null; //Resetar o software antes para pega os novos valores de licença 
        LicenseKey license = SoftwareInformation.Instance.License;
        LicenseInfo licenseInfo = new();
        if (license.SoftwareKey != null)
        {
            licenseInfo = new LicenseInfo()
            {
                isValid = license.IsValid,
                CompanyName = license.Company,
                SerialNumber = license.SerialNumber,
                SoftwareKey = license.SoftwareKey.Substring(0, 4) + ("************") + license.SoftwareKey.Substring(16, 4),
                ExpirationDate = license.ExpirationDate
            };
        }
        return licenseInfo;
    }

    public bool ValidateLicense()
    {
        SoftwareInformation.Instance.License = null; //Resetar o software antes para pega os novos valores de licença 
        return SoftwareInformation.Instance.License.IsValid;
    }


    /// <summary>
    /// Every feature id gets the same answer: whether the license as a whole is valid.
    /// </summary>
    public bool IsFeatureEnabled(long featureId)
    {
        return ValidateLicense();
    }

    [Conditional("DEBUG")]
    private static void ShutdownOnDebugActivation()
    {
        Environment.Exit(0);
    }

}
