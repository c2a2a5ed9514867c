using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// Recorded under its own id, after MOD_ORG of the step it follows; ordering uses that id only.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [MigrationAttribute(@"MOD_ORG_UpdateNaturePPRTypeEnumCorrection")]
    public class UpdateNaturePPRTypeEnumCorrection : Migration
    {
    }
}
