using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    /// <summary>
    /// Périodicité des baux et terme courant du loyer (module Locations).
    /// - <c>rentals.Leases.Periodicity</c> : période courante signée sur le bail (int en base).
    /// - <c>rentals.LeaseRents.MonthsCovered</c> : nombre de mois couverts par le loyer appelé.
    ///   Défaut 1, backfillé à 1 sur les lignes existantes.
    /// Les colonnes sont primitives non nullables : on les ajoute avec leur défaut.
    /// </summary>
    [DbContext(typeof(EntityFrameworkCore.PlatformDbContext))]
    [Migration("20260912172818_LeasePeriodicityAndRentTerm")]
    public partial class LeasePeriodicityAndRentTerm : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A non-nullable column needs a value for existing rows, so every existing lease gets
            // Periodicity 0 until it is set.
            migrationBuilder.AddColumn<int>(
                name: "Periodicity",
                schema: "rentals",
                table: "Leases",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Existing rent rows get the default of 1, so the later UPDATE only changes rows whose
            // value is already below 1. It must run after this column exists.
            migrationBuilder.AddColumn<int>(
                name: "MonthsCovered",
                schema: "rentals",
                table: "LeaseRents",
                type: "int",
                nullable: false,
                defaultValue: 1);

            // Backfill explicite des loyers existants (défaut 1 = échéance mensuelle).
            migrationBuilder.Sql(
                "UPDATE [rentals].[LeaseRents] SET [MonthsCovered] = 1 WHERE [MonthsCovered] < 1;");
        }

        /// <summary>
        /// Dropping the columns discards their stored values. Applying Up again sets every row back
        /// to 0 and 1.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "Periodicity",
                schema: "rentals",
                table: "Leases");

            migrationBuilder.DropColumn(
                name: "MonthsCovered",
                schema: "rentals",
                table: "LeaseRents");
        }
    }
}
