/*
 * Adds a nullable GUID column, AgendaId, to the crm.PartyInteractions table and removes it again
 * on rollback; EF Core runs Up when applying the migration and Down when reverting it.
 */
using System;

using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations;

[Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
[Microsoft.EntityFrameworkCore.Migrations.Migration("20260807183211_AddInteractionAgendaLink")]
public partial class AddInteractionAgendaLink : Microsoft.EntityFrameworkCore.Migrations.Migration {
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder) {
        // Nullable, so existing rows simply hold null and no default value is needed; no index or
        // foreign key is added here.
        migrationBuilder.AddColumn<Guid>(
            name: "AgendaId",
            schema: "crm",
            table: "PartyInteractions",
            type: "uniqueidentifier",
            nullable: true);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder) {
        // Dropping the column discards any AgendaId values already stored.
        migrationBuilder.DropColumn(
            name: "AgendaId",
            schema: "crm",
            table: "PartyInteractions");
    }
}
