/*
 * Registers an Entity Framework Core migration for PlatformDbContext whose Up and Down bodies are
 * empty, so applying or reverting it changes no schema.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260818075422_SupplierProjectCarrier")]
    public partial class SupplierProjectCarrier : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }

        /// <summary>
        /// Rollback adds no operations, matching Up, which adds none to undo.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
