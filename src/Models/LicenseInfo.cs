/*
 * License details with a validity flag, company, serial and key strings, and an ExpirationDate
 * that may be null.
 */
using System;

namespace RTLS.Api.Models
{
    public class LicenseInfo
    {
        public bool isValid { get; set; }
        public string CompanyName { get; set; }
        public string SerialNumber { get; set; }
        public string SoftwareKey { get; set; }
        public DateTime? ExpirationDate { get; set; }
    }
}
