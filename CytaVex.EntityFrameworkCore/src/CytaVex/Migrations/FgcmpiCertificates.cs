/*
 * Reverses this EF Core migration for PlatformDbContext by dropping two tables from the "legal"
 * schema.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260826151009_FgcmpiCertificates")]
    public partial class FgcmpiCertificates : Migration
    {
        /// <summary>
        /// EF Core calls Down when the database is rolled back to a migration earlier than this
        /// one.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "FgcmpiCertificates",
                schema: "legal");

            // The schema is named on each drop, because without it the table would be looked up in
            // the default schema.
            migrationBuilder.DropTable(
                name: "FgcmpiOverrides",
                schema: "legal");
        }
    }
}
