/*
 * An Entity Framework Core migration for PlatformDbContext: applying it adds a nullable bigint
 * AgendaAppointmentId column to ClientInteractions, and reverting it drops that column.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260807183211_AddInteractionAgendaLink")]
    public partial class AddInteractionAgendaLink : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get NULL and no default value is needed.
            migrationBuilder.AddColumn<long>(
                name: "AgendaAppointmentId",
                table: "ClientInteractions",
                type: "bigint",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverting discards any values stored in this column.
            migrationBuilder.DropColumn(
                name: "AgendaAppointmentId",
                table: "ClientInteractions");
        }
    }
}
