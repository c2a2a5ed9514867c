/*
 * Adds a nullable integer Score column to crm.Deals and fills it from crm.LeadScores by matching
 * DealId to the deal's Id; Down drops the column again.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(global::CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20260922094531_DealScoreDenormalised")]
    public partial class DealScoreDenormalised : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows are valid before the backfill, and deals with no
            // LeadScores row keep null.
            migrationBuilder.AddColumn<int>(
                name: "Score",
                schema: "crm",
                table: "Deals",
                type: "int",
                nullable: true);

            // Must run after AddColumn so the column exists.
            migrationBuilder.Sql("UPDATE d\n   SET d.Score = s.Score\n  FROM crm.Deals AS d\n  JOIN crm.LeadScores AS s ON s.DealId = d.Id;");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards the copied scores and leaves crm.LeadScores unchanged.
            migrationBuilder.DropColumn(
                name: "Score",
                schema: "crm",
                table: "Deals");
        }
    }
}
