/*
 * Declares a PlatformDbContext migration with an empty body, placed in sequence only by its
 * attribute id.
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
    /// In sorted id order this sits between MOD_ORG_AlterConcierge... (C before P) and
    /// MOD_ORG_AlterRentals... (P before R).
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [MigrationAttribute(@"MOD_ORG_AlterPaygForAddingIsLinkedMethod")]
    public class AlterPaygForAddingIsLinkedMethod : Migration
    {
    }
}
