/*
 * Entity Framework Core migration that adds a nullable decimal TotalPaymentAmount column to the
 * Apartments table in the projects schema, and removes it on rollback.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250210225030_otalPaymentAmoun")]
    public partial class otalPaymentAmoun : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing apartment rows need no default value; decimal(18,2) allows up
            // to 16 integer digits and two decimal places.
            migrationBuilder.AddColumn<decimal>(
                name: "TotalPaymentAmount",
                table: "Apartments",
                type: "decimal(18,2)",
                nullable: true,
                schema: "projects");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any amounts stored in it since Up ran.
            migrationBuilder.DropColumn(
                name: "TotalPaymentAmount",
                table: "Apartments",
                schema: "projects");
        }
    }
}
