/*
 * Declares an EF Core migration tied to PlatformDbContext, whose Migration attribute id sets its
 * order among that context's migrations.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260902205853_CommissionSellerOptional")]
    public partial class CommissionSellerOptional : Migration
    {
        /// <summary>
        /// EF Core creates migration classes through this parameterless constructor.
        /// </summary>
        public CommissionSellerOptional()
        {
        }
    }
}
