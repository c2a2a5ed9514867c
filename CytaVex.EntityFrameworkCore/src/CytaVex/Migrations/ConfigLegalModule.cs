/*
 * Declares the PlatformDbContext migration with the bare id MOD_LEGAL and an empty body.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// This comes before MOD_LEGAL_AlterBranchAndNotary..., which extends it, and between the
    /// MOD_FINANCEMENT and MOD_ORG ids, since F &lt; L &lt; O.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [MigrationAttribute(@"MOD_LEGAL")]
    public class ConfigLegalModule : Migration
    {
    }
}
