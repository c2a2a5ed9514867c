/*
 * Declares a PlatformDbContext migration with an empty class body, ordered only by its attribute
 * id.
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
    /// This sorts after the MOD_ORG_Al... ids and before MOD_ORG_UpdateNaturePPRTypeEnumCorrection,
    /// since A &lt; P &lt; U.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [MigrationAttribute(@"MOD_ORG_PerformanceFix")]
    public class PerformanceFix : Migration
    {
    }
}
