/*
 * Input for adding a system log entry; Description and Type are both required strings.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.ComponentModel.DataAnnotations;

namespace RTLS.Api.Models
{
    public class SystemLogAddModel
    {
        [Required]
        public string Description { get; set; }
        [Required]
        public string Type { get; set; }
    }
}
