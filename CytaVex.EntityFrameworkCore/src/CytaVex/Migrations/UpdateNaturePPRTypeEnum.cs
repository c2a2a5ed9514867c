/*
 * Declares the PlatformDbContext migration with the bare id MOD_ORG and an empty body.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// MOD_ORG is a prefix of every MOD_ORG_ id, so it sorts ahead of all of them.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [MigrationAttribute(@"MOD_ORG")]
    public class UpdateNaturePPRTypeEnum : Migration
    {
    }
}
