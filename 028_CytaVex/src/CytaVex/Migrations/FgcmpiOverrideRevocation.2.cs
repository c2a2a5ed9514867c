using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.SqlServer.Migrations.Internal;
using CytaVex.EntityFrameworkCore;
#nullable disable
namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260904080038_FgcmpiOverrideRevocation")]
    public partial class FgcmpiOverrideRevocation : Migration
    {
    }
}
