/*
 * Moves the country of each Client and Supplier row from a Guid reference into the
 * countries.Country table to a free-text Country column that holds the referenced country's name.
 * Up runs in a fixed order: it adds the text columns, copies the names across through a join, and
 * rewrites a few spelling variants. It then removes the Supplier foreign key and index, both
 * CountryId columns and finally the Country table. Down rebuilds the table and the CountryId
 * columns and drops the text columns, but copies no data back, so the recreated table is empty and
 * every CountryId is NULL.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// Remplace l'entité Country (référence seulement – plate liste de pays) par un simple champ texte
    /// « Country » dans Client et Supplier.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260920143422_CountryAndCityAsText")]
    public partial class CountryAndCityAsText : Migration
    {
        /// <summary>
        /// The text columns are added as nullable so existing rows need no value. The copy below
        /// must run while CountryId and the Country table still exist.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // 1) Ajouter les deux colonnes texte (nullable)
            migrationBuilder.AddColumn<string>(
                name: "Country",
                schema: "clients",
                table: "Client",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Country",
                schema: "suppliers",
                table: "Supplier",
                type: "nvarchar(max)",
                nullable: true);

            // 2) Remplir avec le Name du pays référencé
            migrationBuilder.Sql(@"
                UPDATE c SET c.[Country] = p.[Name]
                FROM [clients].[Client] c
                INNER JOIN [countries].[Country] p ON p.[Id] = c.[CountryId];");

            // Because of the inner join, Country stays NULL for any row whose CountryId is NULL or
            // points to no Country row.
            migrationBuilder.Sql(@"
                UPDATE s SET s.[Country] = p.[Name]
                FROM [suppliers].[Supplier] s
                INNER JOIN [countries].[Country] p ON p.[Id] = s.[CountryId];");

            // 3) Normaliser les variantes d'orthographe des noms de pays.
            //    Les autres valeurs restent telles quelles.
            foreach (var table in new[] { ("clients", "Client"), ("suppliers", "Supplier") })
            {
                // Schema and table names come only from the fixed array above, so they are placed
                // directly into the SQL text rather than passed as parameters.
                var (schema, entity) = table;
                // Each UPDATE matches the whole stored name. For example, a Supplier row holding
                // Egypte becomes Égypte and a row holding République Tchèque becomes Tchéquie. The
                // N prefix keeps the accented literals as Unicode for the nvarchar column.
                migrationBuilder.Sql($@"
                    UPDATE [{schema}].[{entity}] SET [Country] = N'Libye'      WHERE [Country] = N'Lybie';
                    UPDATE [{schema}].[{entity}] SET [Country] = N'Mauritanie' WHERE [Country] = N'Mourtanie';
                    UPDATE [{schema}].[{entity}] SET [Country] = N'Égypte'     WHERE [Country] = N'Egypte';
                    UPDATE [{schema}].[{entity}] SET [Country] = N'Tchéquie'   WHERE [Country] = N'République Tchèque';");
            }

            // 4) Retirer les FK Country puis la colonne CountryId
            migrationBuilder.DropForeignKey(
                name: "FK_Supplier_Country_CountryId",
                schema: "suppliers",
                table: "Supplier");

            // SQL Server refuses to drop a column that an index or foreign key still uses, so the
            // foreign key and the index are removed before CountryId.
            migrationBuilder.DropIndex(
                name: "IX_Supplier_CountryId",
                schema: "suppliers",
                table: "Supplier");

            migrationBuilder.DropColumn(
                name: "CountryId",
                schema: "suppliers",
                table: "Supplier");

            // This column is dropped only after step 2 has read it.
            migrationBuilder.DropColumn(
                name: "CountryId",
                schema: "clients",
                table: "Client");

            // 5) Supprimer la table Country
            migrationBuilder.DropTable(
                name: "Country",
                schema: "countries");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Makes sure the countries schema exists before the table is created in it.
            migrationBuilder.EnsureSchema(
                name: "countries");

            // The table gets its earlier columns back, including the audit and soft-delete fields.
            // SQL Server fills RowVersion on each write.
            migrationBuilder.CreateTable(
                name: "Country",
                schema: "countries",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreationTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatorUserId = table.Column<long>(type: "bigint", nullable: true),
                    LastModifierUserId = table.Column<long>(type: "bigint", nullable: true),
                    LastModificationTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                    DeletionTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DeleterUserId = table.Column<long>(type: "bigint", nullable: true),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Country", x => x.Id);
                });

            // Added as nullable because the recreated table has no rows for it to point to.
            migrationBuilder.AddColumn<Guid>(
                name: "CountryId",
                schema: "suppliers",
                table: "Supplier",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "CountryId",
                schema: "clients",
                table: "Client",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Supplier_CountryId",
                schema: "suppliers",
                table: "Supplier",
                column: "CountryId");

            // NoAction makes SQL Server reject the deletion of a Country row that a Supplier row
            // still references.
            migrationBuilder.AddForeignKey(
                name: "FK_Supplier_Country_CountryId",
                schema: "suppliers",
                table: "Supplier",
                column: "CountryId",
                principalSchema: "countries",
                principalTable: "Country",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            migrationBuilder.DropColumn(
                name: "Country",
                schema: "suppliers",
                table: "Supplier");

            // The text columns are dropped last, and their values are not turned back into
            // CountryId references.
            migrationBuilder.DropColumn(
                name: "Country",
                schema: "clients",
                table: "Client");
        }
    }
}
