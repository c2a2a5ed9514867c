using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddBirthDateAndPlaceToClientTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing client rows need no value when the column is added; a non-null
            // column would require a default for them. The "date" type stores no time part,
            // matching DateOnly.
            migrationBuilder.AddColumn<DateOnly>(
                name: "BirthDate",
                table: "Client",
                type: "date",
                nullable: true,
                schema: "clients");

            // Unbounded text, so no length limit is enforced at the database level for birth
            // places.
            migrationBuilder.AddColumn<string>(
                name: "BirthPlace",
                table: "Client",
                type: "nvarchar(max)",
                nullable: true,
                schema: "clients");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any stored birth dates and places; rolling back and
            // reapplying does not restore them.
            migrationBuilder.DropColumn(
                name: "BirthDate",
                table: "Client",
                schema: "clients");

            migrationBuilder.DropColumn(
                name: "BirthPlace",
                table: "Client",
                schema: "clients");
        }
    }
}
