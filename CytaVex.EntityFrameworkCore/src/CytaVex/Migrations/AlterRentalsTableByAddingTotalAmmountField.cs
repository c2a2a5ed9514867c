/*
 * Declares a PlatformDbContext migration whose class body is empty, so its id alone decides its
 * position.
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
    /// This sorts after MOD_ORG_AlterPayg... and before MOD_ORG_PerformanceFix, because the letter
    /// after MOD_ORG_ is A, not P.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [MigrationAttribute(@"MOD_ORG_AlterRentalsTableByAddingTotalAmmountField")]
    public class AlterRentalsTableByAddingTotalAmmountField : Migration
    {
    }
}
