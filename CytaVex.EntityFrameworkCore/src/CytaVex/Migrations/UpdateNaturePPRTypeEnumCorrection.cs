using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// Recorded under MOD_ORG like the step it follows; ordering uses that id only.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [MigrationAttribute(@"MOD_ORG")]
    public class UpdateNaturePPRTypeEnumCorrection : Migration
    {
    }
}
