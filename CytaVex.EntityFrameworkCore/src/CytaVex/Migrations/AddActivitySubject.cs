/*
 * Adds nullable SubjectId and SubjectType columns to crm.PartyInteractions on upgrade and drops
 * both on rollback.
 */
#nullable disable
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations;

/// <inheritdoc />
[DbContext(typeof(PlatformDbContext))]
[Migration("20260812074203_AddActivitySubject")]
public partial class AddActivitySubject : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing rows stay valid and receive NULL rather than needing a default.
        migrationBuilder.AddColumn<Guid>(
            name: "SubjectId",
            schema: "crm",
            table: "PartyInteractions",
            type: "uniqueidentifier",
            nullable: true);

        // A plain int with no constraint, so the database accepts any integer here.
        migrationBuilder.AddColumn<int>(
            name: "SubjectType",
            schema: "crm",
            table: "PartyInteractions",
            type: "int",
            nullable: true);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping discards any values stored since Up ran; reapplying Up restores only empty
        // columns.
        migrationBuilder.DropColumn(
            name: "SubjectId",
            schema: "crm",
            table: "PartyInteractions");

        migrationBuilder.DropColumn(
            name: "SubjectType",
            schema: "crm",
            table: "PartyInteractions");
    }
}
