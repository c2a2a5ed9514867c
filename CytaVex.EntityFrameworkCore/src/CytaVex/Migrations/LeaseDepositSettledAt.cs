using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// Ajoute la colonne DepositSettledAt sur la
    /// table Leases (module rentals, schéma rentals). Colonne nullable
    /// DateTime ; aucune donnée existante n'est touchée.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260903164816_LeaseDepositSettledAt")]
    public partial class LeaseDepositSettledAt : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing leases get NULL without a default value; no rows are rewritten.
            // datetime2 keeps no time zone offset.
            migrationBuilder.AddColumn<DateTime>(
                name: "DepositSettledAt",
                schema: "rentals",
                table: "Leases",
                type: "datetime2",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every settlement date recorded since Up ran; applying
            // Up again brings the column back empty.
            migrationBuilder.DropColumn(
                name: "DepositSettledAt",
                schema: "rentals",
                table: "Leases");
        }
    }
}
