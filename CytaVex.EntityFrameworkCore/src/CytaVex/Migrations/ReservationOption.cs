/*
 * Rolls back the ReservationOption migration on PlatformDbContext by dropping two tables.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace CytaVex.Migrations {
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260908221742_ReservationOption")]
    public partial class ReservationOption : Migration {
        /// <summary>
        /// Runs only when this migration is reverted; DropTable removes each table along with all
        /// its rows.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder) {
            migrationBuilder.DropTable("ReservationOptions");
            migrationBuilder.DropTable("ReservationPolicies");
        }
    }
}
