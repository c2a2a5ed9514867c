/*
 * Rolls the migration back by dropping the ChargeSettlements and RentalCharges tables from the
 * rentals schema, in that order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class RentalChargesAndSettlements : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each drop names the rentals schema, so a same-named table in another schema is left
            // untouched.
            migrationBuilder.DropTable(name: "ChargeSettlements", schema: "rentals");
            migrationBuilder.DropTable(name: "RentalCharges", schema: "rentals");
        }
    }
}
