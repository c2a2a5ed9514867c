using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20241205061231_AddTagsRelationShipInClientTableUpdate")]
    public partial class AddTagsRelationShipInClientTableUpdate : Migration
    {
        /// <summary>
        /// Replaces both ClientTags foreign keys so deleting a Client or a Tag row also deletes its
        /// ClientTags rows, instead of leaving them behind.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQL Server cannot alter a constraint's delete rule in place, so each key is dropped
            // and re-added under the same name. AddTagsRelationShipInClientTable created the table
            // without them, so each is dropped only where it exists.
            migrationBuilder.Sql(
                "IF OBJECT_ID(N'[clients].[FK_ClientTags_Client_ClientId]', N'F') IS NOT NULL " +
                "ALTER TABLE [clients].[ClientTags] DROP CONSTRAINT [FK_ClientTags_Client_ClientId];");

            migrationBuilder.Sql(
                "IF OBJECT_ID(N'[clients].[FK_ClientTags_Tags_TagId]', N'F') IS NOT NULL " +
                "ALTER TABLE [clients].[ClientTags] DROP CONSTRAINT [FK_ClientTags_Tags_TagId];");

            migrationBuilder.AddForeignKey(
                name: "FK_ClientTags_Client_ClientId",
                table: "ClientTags",
                column: "ClientId",
                principalTable: "Client",
                principalSchema: "clients",
                schema: "clients",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_ClientTags_Tags_TagId",
                table: "ClientTags",
                column: "TagId",
                principalTable: "Tags",
                principalSchema: "clients",
                schema: "clients",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <summary>
        /// Replaces the cascade with no action: deleting a Client or Tag that still has ClientTags
        /// rows is refused.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_ClientTags_Client_ClientId",
                table: "ClientTags",
                schema: "clients");

            migrationBuilder.DropForeignKey(
                name: "FK_ClientTags_Tags_TagId",
                table: "ClientTags",
                schema: "clients");

            // ClientId and TagId are not nullable, so the keys come back with no action: SQL Server
            // refuses a SetNull rule on them.
            migrationBuilder.AddForeignKey(
                name: "FK_ClientTags_Client_ClientId",
                table: "ClientTags",
                column: "ClientId",
                principalTable: "Client",
                principalSchema: "clients",
                schema: "clients",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            migrationBuilder.AddForeignKey(
                name: "FK_ClientTags_Tags_TagId",
                table: "ClientTags",
                column: "TagId",
                principalTable: "Tags",
                principalSchema: "clients",
                schema: "clients",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }
    }
}
