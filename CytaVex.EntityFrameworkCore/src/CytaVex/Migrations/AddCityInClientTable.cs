/*
 * Adds a nullable City text column to the clients.Client table when the migration is applied, and
 * removes it on rollback, so Up and Down must name the same schema, table and column.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations;

/// <inheritdoc />
[DbContext(typeof(PlatformDbContext))]
[Migration("20241127072832_AddCityInClientTable")]
public partial class AddCityInClientTable : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The column is nullable with no default, so existing rows simply get null.
        migrationBuilder.AddColumn<string>(
            name: "City",
            schema: "clients",
            table: "Client",
            type: "nvarchar(max)",
            nullable: true,
            defaultValueSql: null,
            comment: null,
            collation: null,
            defaultValue: null,
            fixedLength: null,
            maxLength: null,
            unicode: null);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Rolling back discards any City values stored since Up ran.
        migrationBuilder.DropColumn(
            name: "City",
            schema: "clients",
            table: "Client");
    }
}
