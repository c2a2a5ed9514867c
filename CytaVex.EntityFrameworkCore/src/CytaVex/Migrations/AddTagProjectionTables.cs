/*
 * Creates two tables in the crm schema, ClientTags and SupplierTags, each pairing an owner id with
 * a tag id, and indexes them by TagId. It then fills them from the JSON arrays held in the TagIds
 * column of client and supplier rows. Up leaves those TagIds columns unchanged, and Down simply
 * drops both tables.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20260807193028_AddTagProjectionTables")]
    public partial class AddTagProjectionTables : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The constraints block is empty, so the table gets no primary key or foreign keys,
            // and duplicate pairs are kept out only by the GROUP BY in the backfill below.
            migrationBuilder.CreateTable(
                name: "ClientTags",
                schema: "crm",
                columns: table => new
                {
                    ClientId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    TagId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                });

            migrationBuilder.CreateTable(
                name: "SupplierTags",
                schema: "crm",
                columns: table => new
                {
                    SupplierId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    TagId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                });

            // The TagId index serves queries that find every client carrying a given tag.
            migrationBuilder.CreateIndex(
                name: "IX_ClientTags_TagId",
                schema: "crm",
                table: "ClientTags",
                column: "TagId");

            migrationBuilder.CreateIndex(
                name: "IX_SupplierTags_TagId",
                schema: "crm",
                table: "SupplierTags",
                column: "TagId");

            // Rows whose TagIds is not valid JSON are skipped, and OPENJSON turns each array
            // element into a row. TRY_CAST yields NULL for elements that are not GUIDs, so they
            // are filtered out. GROUP BY merges repeats, so an array holding one GUID twice plus
            // "x" inserts one row.
            migrationBuilder.Sql(
                """
                INSERT INTO [crm].[ClientTags] ([ClientId], [TagId])
                SELECT c.[Id], TRY_CAST(j.[value] AS uniqueidentifier)
                FROM [clients].[Client] c
                CROSS APPLY OPENJSON(c.[TagIds]) j
                WHERE ISJSON(c.[TagIds]) = 1
                  AND TRY_CAST(j.[value] AS uniqueidentifier) IS NOT NULL
                GROUP BY c.[Id], TRY_CAST(j.[value] AS uniqueidentifier);
                """);

            // Suppliers are copied by the same rules as clients above.
            migrationBuilder.Sql(
                """
                INSERT INTO [crm].[SupplierTags] ([SupplierId], [TagId])
                SELECT s.[Id], TRY_CAST(j.[value] AS uniqueidentifier)
                FROM [suppliers].[Supplier] s
                CROSS APPLY OPENJSON(s.[TagIds]) j
                WHERE ISJSON(s.[TagIds]) = 1
                  AND TRY_CAST(j.[value] AS uniqueidentifier) IS NOT NULL
                GROUP BY s.[Id], TRY_CAST(j.[value] AS uniqueidentifier);
                """);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the tables loses the copied pairs, but the TagIds source columns still hold
            // the data.
            migrationBuilder.DropTable(
                name: "ClientTags",
                schema: "crm");

            migrationBuilder.DropTable(
                name: "SupplierTags",
                schema: "crm");
        }
    }
}
