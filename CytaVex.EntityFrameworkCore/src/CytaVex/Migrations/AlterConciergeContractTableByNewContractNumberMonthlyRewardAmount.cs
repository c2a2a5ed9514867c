/*
 * Declares a PlatformDbContext migration with an empty body, identified only by the id in its
 * attribute.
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
    /// In id order this comes after MOD_ORG_AlignCRECip... (t after i) and before
    /// MOD_ORG_AlterPayg... (C before P).
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [MigrationAttribute(@"MOD_ORG_AlterConciergeContractTableByNewContractNumberMonthlyRewardAmount")]
    public class AlterConciergeContractTableByNewContractNumberMonthlyRewardAmount : Migration
    {
    }
}
