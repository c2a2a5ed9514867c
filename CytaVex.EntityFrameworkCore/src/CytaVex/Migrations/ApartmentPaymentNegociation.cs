/*
 * Adds three nullable pricing columns to the Apartments table in the projects schema, and removes
 * them again on rollback. EF Core runs Up when this migration is applied and Down when the
 * database is reverted past it. The attributes tie it to PlatformDbContext's migration history
 * through its timestamped id.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250210185656_ApartmentPaymentNegociation")]
    public partial class ApartmentPaymentNegociation : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <summary>
        /// The columns are nullable, so existing apartment rows keep working without any default
        /// value.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The SQL type "float" holds a double-precision value, which matches the double
            // property type.
            migrationBuilder.AddColumn<double>(
                name: "NegociationPercentage",
                schema: "projects",
                table: "Apartments",
                type: "float",
                nullable: true);

            // decimal(18,2) keeps exactly two fractional digits, so 1234.567 is stored as 1234.57.
            migrationBuilder.AddColumn<decimal>(
                name: "ReferencePrice",
                schema: "projects",
                table: "Apartments",
                type: "decimal(18,2)",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "RestOfPayments",
                schema: "projects",
                table: "Apartments",
                type: "decimal(18,2)",
                nullable: true);
        }

        /// <summary>
        /// Dropping the columns discards any values stored in them, so a rollback cannot be undone
        /// without data loss.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "NegociationPercentage",
                schema: "projects",
                table: "Apartments");

            migrationBuilder.DropColumn(
                name: "ReferencePrice",
                schema: "projects",
                table: "Apartments");

            migrationBuilder.DropColumn(
                name: "RestOfPayments",
                schema: "projects",
                table: "Apartments");
        }
    }
}
