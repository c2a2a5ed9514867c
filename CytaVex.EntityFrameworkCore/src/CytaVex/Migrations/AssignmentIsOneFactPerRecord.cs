/*
 * Moves the assignee of deals and of follow-up interactions out of their own columns into
 * collab.EntityAssignments, as one row per subject with SubjectType 'deal' or 'followup' and Role
 * 0, and then drops those columns. Up works in a fixed order: copy the rows, check the counts for
 * each table, then drop. A count mismatch raises error 51284 and stops Up before either column is
 * dropped. Down re-adds the columns as nullable bigint, fills them back from the active role-0
 * assignments, and then deletes those assignment rows. The copies and the checks only look at rows
 * whose IsDeleted is 0.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations;

/// <summary>
/// Reprend, chez le Deal et la relance, la colonne locale « qui s'en charge »
/// dans collab.EntityAssignments, puis supprime ces colonnes.
/// </summary>
[DbContext(typeof(EntityFrameworkCore.PlatformDbContext))]
[Migration("20260922203205_AssignmentIsOneFactPerRecord")]
public class AssignmentIsOneFactPerRecord : Migration
{
    /// <summary>
    /// Each insert has a NOT EXISTS guard that skips subjects already holding an active role-0 row
    /// of the same SubjectType, so running it again after a failed check adds no duplicates. A row
    /// that already exists keeps its own UserId, even when that differs from the column value. Each
    /// copied row gets a NULL AssignedByUserId and the current UTC time.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Reprise : une affectation par affaire assignée, sauf si elle existe déjà.
        // SYSUTCDATETIME : l'heure enregistrée est en UTC.
        migrationBuilder.Sql("""
            INSERT INTO [collab].[EntityAssignments]
                ([Id], [CompanyId], [SubjectType], [SubjectId], [UserId], [Role],
                 [AssignedByUserId], [AssignedAt], [CreationTime], [IsDeleted])
            SELECT NEWID(), d.[CompanyId], N'deal', d.[Id], d.[AssignedToUserId], 0,
                   NULL, SYSUTCDATETIME(), SYSUTCDATETIME(), 0
            FROM [crm].[Deals] d
            WHERE d.[AssignedToUserId] IS NOT NULL
              AND d.[IsDeleted] = 0
              AND NOT EXISTS (
                    SELECT 1 FROM [collab].[EntityAssignments] a
                    WHERE a.[SubjectType] = N'deal' AND a.[SubjectId] = d.[Id]
                      AND a.[Role] = 0 AND a.[IsDeleted] = 0);
            """);

        // Une ligne par relance assignée, sauf si elle existe déjà.
        migrationBuilder.Sql("""
            INSERT INTO [collab].[EntityAssignments]
                ([Id], [CompanyId], [SubjectType], [SubjectId], [UserId], [Role],
                 [AssignedByUserId], [AssignedAt], [CreationTime], [IsDeleted])
            SELECT NEWID(), i.[CompanyId], N'followup', i.[Id], i.[FollowUpAssignedToUserId], 0,
                   NULL, SYSUTCDATETIME(), SYSUTCDATETIME(), 0
            FROM [crm].[PartyInteractions] i
            WHERE i.[FollowUpAssignedToUserId] IS NOT NULL
              AND i.[IsDeleted] = 0
              AND NOT EXISTS (
                    SELECT 1 FROM [collab].[EntityAssignments] a
                    WHERE a.[SubjectType] = N'followup' AND a.[SubjectId] = i.[Id]
                      AND a.[Role] = 0 AND a.[IsDeleted] = 0);
            """);

        // Les deux comptes doivent être égaux avant qu'on supprime : la migration
        // serait sinon définitive sans avoir jamais déplacé ce qui devait l'être.
        migrationBuilder.Sql("""
            DECLARE @owed int, @answered int, @message nvarchar(2048);

            SELECT @owed = COUNT(*)
            FROM [crm].[Deals] d
            WHERE d.[AssignedToUserId] IS NOT NULL AND d.[IsDeleted] = 0;

            SELECT @answered = COUNT(*)
            FROM [crm].[Deals] d
            WHERE d.[AssignedToUserId] IS NOT NULL AND d.[IsDeleted] = 0
              AND EXISTS (
                    SELECT 1 FROM [collab].[EntityAssignments] a
                    WHERE a.[SubjectType] = N'deal' AND a.[SubjectId] = d.[Id]
                      AND a.[Role] = 0 AND a.[IsDeleted] = 0);

            IF @owed <> @answered
            BEGIN
                SET @message = N'AB#1284 : ' + CAST(@owed AS nvarchar(20))
                    + N' affaire(s) portaient un responsable, '
                    + CAST(@answered AS nvarchar(20))
                    + N' en portent un dans collab.EntityAssignments. '
                    + N'La colonne n''est pas supprimée : rien n''est perdu.';
                THROW 51284, @message, 1;
            END;
            """);

        // This check for follow-ups works like the one for deals. For example, 40 active
        // interactions with FollowUpAssignedToUserId set, of which 39 are matched by an active
        // 'followup' role-0 row, give @owed 40 and @answered 39, so THROW fires with both numbers
        // in the message. The check only tests that such a row exists, not that its UserId equals
        // the column value.
        migrationBuilder.Sql("""
            DECLARE @owed int, @answered int, @message nvarchar(2048);

            SELECT @owed = COUNT(*)
            FROM [crm].[PartyInteractions] i
            WHERE i.[FollowUpAssignedToUserId] IS NOT NULL AND i.[IsDeleted] = 0;

            SELECT @answered = COUNT(*)
            FROM [crm].[PartyInteractions] i
            WHERE i.[FollowUpAssignedToUserId] IS NOT NULL AND i.[IsDeleted] = 0
              AND EXISTS (
                    SELECT 1 FROM [collab].[EntityAssignments] a
                    WHERE a.[SubjectType] = N'followup' AND a.[SubjectId] = i.[Id]
                      AND a.[Role] = 0 AND a.[IsDeleted] = 0);

            IF @owed <> @answered
            BEGIN
                SET @message = N'AB#1284 : ' + CAST(@owed AS nvarchar(20))
                    + N' relance(s) portaient un responsable, '
                    + CAST(@answered AS nvarchar(20))
                    + N' en portent un dans collab.EntityAssignments. '
                    + N'La colonne n''est pas supprimée : rien n''est perdu.';
                THROW 51284, @message, 1;
            END;
            """);

        // This line is reached only when both checks have passed. Soft-deleted deals and
        // interactions were neither copied nor counted, so their column values are removed here
        // without a copy.
        migrationBuilder.DropColumn(name: "FollowUpAssignedToUserId", schema: "crm", table: "PartyInteractions");

        // Both drops come after both checks, so a mismatch in either table leaves both columns in
        // place.
        migrationBuilder.DropColumn(name: "AssignedToUserId", schema: "crm", table: "Deals");
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The column is re-added as nullable because any record without a matching active role-0
        // assignment is left NULL by the updates below.
        migrationBuilder.AddColumn<long>(name: "FollowUpAssignedToUserId", schema: "crm", table: "PartyInteractions", type: "bigint", nullable: true);

        migrationBuilder.AddColumn<long>(name: "AssignedToUserId", schema: "crm", table: "Deals", type: "bigint", nullable: true);

        // Remet dans chaque colonne l'affectation active du dossier.
        migrationBuilder.Sql("""
            UPDATE d SET d.[AssignedToUserId] = a.[UserId]
            FROM [crm].[Deals] d
            INNER JOIN [collab].[EntityAssignments] a
                ON a.[SubjectId] = d.[Id] AND a.[SubjectType] = N'deal'
               AND a.[Role] = 0 AND a.[IsDeleted] = 0;
            """);

        // This update must run after the columns exist and before the delete below, because that
        // delete removes the rows it reads from.
        migrationBuilder.Sql("""
            UPDATE i SET i.[FollowUpAssignedToUserId] = a.[UserId]
            FROM [crm].[PartyInteractions] i
            INNER JOIN [collab].[EntityAssignments] a
                ON a.[SubjectId] = i.[Id] AND a.[SubjectType] = N'followup'
               AND a.[Role] = 0 AND a.[IsDeleted] = 0;
            """);

        // This deletes every role-0 'deal' and 'followup' row, soft-deleted ones included and
        // whether or not Up created them. It must therefore come after both updates have copied
        // the user back into the columns.
        migrationBuilder.Sql("""
            DELETE FROM [collab].[EntityAssignments]
            WHERE [SubjectType] IN (N'deal', N'followup') AND [Role] = 0;
            """);
    }
}
