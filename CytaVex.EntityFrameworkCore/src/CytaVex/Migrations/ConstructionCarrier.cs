/*
 * Adds a generic carrier reference, a nullable CarrierId guid and a nullable CarrierType string of
 * up to 50 characters, to the task, phase and milestone tables of the chantier schema. Up first
 * adds the columns, then fills them from the existing ProjectId, ListingId and SiteId columns,
 * then indexes them behind CompanyId. The backfill can only run once the columns exist. Down
 * undoes this in reverse, dropping the indexes before the columns they cover. Up neither changes
 * nor drops the older typed columns, so they still hold their values after Down.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    using System;
    using CytaVex.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260821081121_ConstructionCarrier")]
    public partial class ConstructionCarrier : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both carrier columns are nullable, so existing rows stay valid until the backfill
            // runs, and rows with none of the three typed ids keep NULL in both.
            migrationBuilder.AddColumn<Guid>(
                name: "CarrierId",
                schema: "chantier",
                table: "ConstructionTasks",
                type: "uniqueidentifier",
                nullable: true);

            // The 50-character limit bounds the type tags; the backfill writes only 'promotion',
            // 'listing' and 'site'.
            migrationBuilder.AddColumn<string>(
                name: "CarrierType",
                schema: "chantier",
                table: "ConstructionTasks",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "CarrierId",
                schema: "chantier",
                table: "ConstructionPhases",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CarrierType",
                schema: "chantier",
                table: "ConstructionPhases",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "CarrierId",
                schema: "chantier",
                table: "ConstructionMilestones",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CarrierType",
                schema: "chantier",
                table: "ConstructionMilestones",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);

            // Backfill CarrierType / CarrierId à partir des anciennes colonnes typées.
            migrationBuilder.Sql(
                "UPDATE [chantier].[ConstructionPhases] SET [CarrierType] = 'promotion', [CarrierId] = [ProjectId] " +
                "WHERE [ProjectId] IS NOT NULL AND [CarrierType] IS NULL;");
            // Each UPDATE skips rows whose CarrierType is already set, so the statement order sets
            // precedence. Project runs first, then Listing, then Site. A phase with both ProjectId
            // and ListingId becomes 'promotion' with CarrierId = ProjectId, and the listing step
            // leaves it alone.
            migrationBuilder.Sql(
                "UPDATE [chantier].[ConstructionPhases] SET [CarrierType] = 'listing', [CarrierId] = [ListingId] " +
                "WHERE [ListingId] IS NOT NULL AND [CarrierType] IS NULL;");
            // Site comes last, so it fills only phases that have neither a ProjectId nor a
            // ListingId.
            migrationBuilder.Sql(
                "UPDATE [chantier].[ConstructionPhases] SET [CarrierType] = 'site', [CarrierId] = [SiteId] " +
                "WHERE [SiteId] IS NOT NULL AND [CarrierType] IS NULL;");

            // Tasks use the same three-step precedence as phases: promotion, then listing, then
            // site, each guarded by CarrierType IS NULL.
            migrationBuilder.Sql(
                "UPDATE [chantier].[ConstructionTasks] SET [CarrierType] = 'promotion', [CarrierId] = [ProjectId] " +
                "WHERE [ProjectId] IS NOT NULL AND [CarrierType] IS NULL;");
            migrationBuilder.Sql(
                "UPDATE [chantier].[ConstructionTasks] SET [CarrierType] = 'listing', [CarrierId] = [ListingId] " +
                "WHERE [ListingId] IS NOT NULL AND [CarrierType] IS NULL;");
            // The CarrierType IS NULL guard also makes a repeated run of these statements leave
            // already-filled rows unchanged.
            migrationBuilder.Sql(
                "UPDATE [chantier].[ConstructionTasks] SET [CarrierType] = 'site', [CarrierId] = [SiteId] " +
                "WHERE [SiteId] IS NOT NULL AND [CarrierType] IS NULL;");

            // Milestones follow the same order, so a row's tag reflects the first non-null typed
            // id among ProjectId, ListingId and SiteId.
            migrationBuilder.Sql(
                "UPDATE [chantier].[ConstructionMilestones] SET [CarrierType] = 'promotion', [CarrierId] = [ProjectId] " +
                "WHERE [ProjectId] IS NOT NULL AND [CarrierType] IS NULL;");
            migrationBuilder.Sql(
                "UPDATE [chantier].[ConstructionMilestones] SET [CarrierType] = 'listing', [CarrierId] = [ListingId] " +
                "WHERE [ListingId] IS NOT NULL AND [CarrierType] IS NULL;");
            migrationBuilder.Sql(
                "UPDATE [chantier].[ConstructionMilestones] SET [CarrierType] = 'site', [CarrierId] = [SiteId] " +
                "WHERE [SiteId] IS NOT NULL AND [CarrierType] IS NULL;");

            // The indexes come after the backfill, so they are built over the filled values.
            // CompanyId leads, which suits lookups that filter by company, then carrier type, then
            // carrier id.
            migrationBuilder.CreateIndex(
                name: "IX_ConstructionTasks_CompanyId_CarrierType_CarrierId",
                schema: "chantier",
                table: "ConstructionTasks",
                columns: new[] { "CompanyId", "CarrierType", "CarrierId" });

            migrationBuilder.CreateIndex(
                name: "IX_ConstructionPhases_CompanyId_CarrierType_CarrierId",
                schema: "chantier",
                table: "ConstructionPhases",
                columns: new[] { "CompanyId", "CarrierType", "CarrierId" });

            // The milestone index adds PlannedDate as a fourth key, so milestones of one carrier
            // are stored in planned-date order within the index.
            migrationBuilder.CreateIndex(
                name: "IX_ConstructionMilestones_CompanyId_CarrierType_CarrierId_PlannedDate",
                schema: "chantier",
                table: "ConstructionMilestones",
                columns: new[] { "CompanyId", "CarrierType", "CarrierId", "PlannedDate" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Indexes are dropped before the columns because SQL Server refuses to drop a column
            // that an index still references.
            migrationBuilder.DropIndex(
                name: "IX_ConstructionTasks_CompanyId_CarrierType_CarrierId",
                schema: "chantier",
                table: "ConstructionTasks");

            migrationBuilder.DropIndex(
                name: "IX_ConstructionPhases_CompanyId_CarrierType_CarrierId",
                schema: "chantier",
                table: "ConstructionPhases");

            migrationBuilder.DropIndex(
                name: "IX_ConstructionMilestones_CompanyId_CarrierType_CarrierId_PlannedDate",
                schema: "chantier",
                table: "ConstructionMilestones");

            // Dropping the carrier columns discards the backfilled values, while ProjectId,
            // ListingId and SiteId keep what they held.
            migrationBuilder.DropColumn(
                name: "CarrierId",
                schema: "chantier",
                table: "ConstructionTasks");

            migrationBuilder.DropColumn(
                name: "CarrierType",
                schema: "chantier",
                table: "ConstructionTasks");

            migrationBuilder.DropColumn(
                name: "CarrierId",
                schema: "chantier",
                table: "ConstructionPhases");

            migrationBuilder.DropColumn(
                name: "CarrierType",
                schema: "chantier",
                table: "ConstructionPhases");

            migrationBuilder.DropColumn(
                name: "CarrierId",
                schema: "chantier",
                table: "ConstructionMilestones");

            // This is the last of the six columns Up added; once it is gone the three tables have
            // the same columns they had before Up.
            migrationBuilder.DropColumn(
                name: "CarrierType",
                schema: "chantier",
                table: "ConstructionMilestones");
        }
    }
}
