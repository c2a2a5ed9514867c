/*
 * Registers an EF Core schema migration bound to PlatformDbContext through its DbContext and
 * Migration attributes, which EF Core reads to discover the migration and order it by its id.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250220163147_DateInProjectMadeNullable")]
    public partial class DateInProjectMadeNullable : Migration
    {
        /// <summary>
        /// Parameterless constructor that does no setup of its own.
        /// </summary>
        public DateInProjectMadeNullable()
        {
        }
    }
}
