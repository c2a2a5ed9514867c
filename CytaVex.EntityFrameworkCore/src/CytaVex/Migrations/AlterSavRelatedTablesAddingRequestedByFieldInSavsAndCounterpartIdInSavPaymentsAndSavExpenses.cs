/*
 * Declares the PlatformDbContext migration with the bare module id MOD_SAV and an empty body.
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
    /// MOD_SAV is a prefix of MOD_SAV_AddLegalEntityId..., so it comes before the bank-table step;
    /// its S also puts it after every MOD_ORG id.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [MigrationAttribute(@"MOD_SAV")]
    public class AlterSavRelatedTablesAddingRequestedByFieldInSavsAndCounterpartIdInSavPaymentsAndSavExpenses : Migration
    {
    }
}
