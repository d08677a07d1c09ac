using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using RTLS.Api.Entities;

namespace RTLS.Api.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20210701120300_InitialCreate")]
    public partial class InitialCreate : Migration
    {
    }
}
