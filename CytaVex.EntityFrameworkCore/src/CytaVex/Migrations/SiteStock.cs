/*
 * Reverses a database migration by dropping the StockArticles and StockMovements tables from the
 * chantier schema when EF Core rolls this migration back.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    public partial class SiteStock : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The schema is named explicitly so that EF Core drops the table from chantier rather
            // than from the default schema.
            migrationBuilder.DropTable(
                name: "StockArticles",
                schema: "chantier");

            migrationBuilder.DropTable(
                name: "StockMovements",
                schema: "chantier");
        }
    }
}
