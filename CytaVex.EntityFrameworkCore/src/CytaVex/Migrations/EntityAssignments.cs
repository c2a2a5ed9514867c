/*
 * Reverts a SQL Server schema change spanning the clients, suppliers and collab schemas, with only
 * the Down step here; its order matters, since the columns must exist before the raw SQL fills
 * them and the source table must outlive both updates.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations;

public partial class EntityAssignments : Microsoft.EntityFrameworkCore.Migrations.Migration
{
    /// <inheritdoc />
    protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
    {
        // NOTE : le `Down` restaure l'état pré-migration -- rétablit `AssignedToUserId`
        // sur Client/Supplier, le réalimente depuis EntityAssignments (rôle Owner),
        // puis supprime la table EntityAssignments.
        migrationBuilder.AddColumn<long>(
            name: "AssignedToUserId",
            schema: "suppliers",
            table: "Supplier",
            type: "bigint",
            nullable: true);

        // Nullable because rows without a matching assignment are skipped by the inner join and
        // stay null.
        migrationBuilder.AddColumn<long>(
            name: "AssignedToUserId",
            schema: "clients",
            table: "Client",
            type: "bigint",
            nullable: true);

        // Data-migration : alimentation AssignedToUserId depuis collab.EntityAssignments.
        migrationBuilder.Sql(@"
UPDATE c SET c.[AssignedToUserId] = a.[UserId]
FROM [clients].[Client] c
INNER JOIN [collab].[EntityAssignments] a
    ON a.[SubjectId] = c.[Id] AND a.[SubjectType] = N'client'
   AND a.[Role] = 0 AND a.[IsDeleted] = 0;");

        // Same join as for clients, keyed on subject type supplier; the IsDeleted filter skips
        // soft-deleted assignments.
        migrationBuilder.Sql(@"
UPDATE s SET s.[AssignedToUserId] = a.[UserId]
FROM [suppliers].[Supplier] s
INNER JOIN [collab].[EntityAssignments] a
    ON a.[SubjectId] = s.[Id] AND a.[SubjectType] = N'supplier'
   AND a.[Role] = 0 AND a.[IsDeleted] = 0;");

        // Must stay last: dropping earlier makes both UPDATE statements fail on a missing table.
        migrationBuilder.DropTable(
            name: "EntityAssignments",
            schema: "collab");
    }
}
