using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// Its own id, after MOD_LEGAL of the previous step; EF Core orders steps by this id.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [MigrationAttribute(@"MOD_LEGAL_AlterBranchAndNotaryFromLegacyModuleForLegalEntityFk")]
    public class AlterBranchAndNotaryFromLegacyModuleForLegalEntityFk : Migration
    {
    }
}
