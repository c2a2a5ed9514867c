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
            // and re-added under the same name.
            migrationBuilder.DropForeignKey(
                name: "FK_ClientTags_Client_ClientId",
                table: "ClientTags",
                schema: "clients");

            migrationBuilder.DropForeignKey(
                name: "FK_ClientTags_Tags_TagId",
                table: "ClientTags",
                schema: "clients");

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
        /// Restores the previous rule: deleting a Client or Tag keeps its ClientTags rows and
        /// clears the matching ClientId or TagId.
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

            // SetNull only works if ClientId and TagId accept nulls; if either column is
            // non-nullable, deleting the referenced row fails once this rollback is applied.
            migrationBuilder.AddForeignKey(
                name: "FK_ClientTags_Client_ClientId",
                table: "ClientTags",
                column: "ClientId",
                principalTable: "Client",
                principalSchema: "clients",
                schema: "clients",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);

            migrationBuilder.AddForeignKey(
                name: "FK_ClientTags_Tags_TagId",
                table: "ClientTags",
                column: "TagId",
                principalTable: "Tags",
                principalSchema: "clients",
                schema: "clients",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);
        }
    }
}
