/*
 * Declares the PlatformDbContext migration with id MOD_FINANCEMENT and an empty class body.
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
    /// MOD_FINANCEMENT is a prefix of the later funding step's id, so it sorts first; it also sorts
    /// after MOD_AI because F follows A.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [MigrationAttribute(@"MOD_FINANCEMENT")]
    public class AlterFinancingModuleByAddingSirenSiretSirtFieldsToTypeOfFundingTable : Migration
    {
    }
}
