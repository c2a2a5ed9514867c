using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.Data.SqlClient;

#nullable disable

namespace cytaVex.Migrations
{
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20241205061231_AddTagsRelationShipInClientTableUpdate")]
    public partial class AddTagsRelationShipInClientTableUpdate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {   
            // Supprimer les clés étrangères existantes
            migrationBuilder.Sql(
                "IF OBJECT_ID(N'[clients].[FK_ClientTags_Client_ClientId]', N'F') IS NOT NULL " +
                "ALTER TABLE [clients].[ClientTags] DROP CONSTRAINT [FK_ClientTags_Client_ClientId];");

            migrationBuilder.Sql(
                "IF OBJECT_ID(N'[clients].[FK_ClientTags_Tags_TagId]', N'F') IS NOT NULL " +
                "ALTER TABLE [clients].[ClientTags] DROP CONSTRAINT [FK_ClientTags_Tags_TagId];");

            // Ajouter les nouvelles clés étrangères avec ON DELETE CASCADE
            migrationBuilder.AddForeignKey(
                name: "FK_ClientTags_Client_ClientId",
                table: "ClientTags",
                column: "ClientId",
                principalTable: "Client",
                schema: "clients",
                principalSchema: "clients",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade); // On applique ON DELETE CASCADE

            migrationBuilder.AddForeignKey(
                name: "FK_ClientTags_Tags_TagId",
                table: "ClientTags",
                column: "TagId",
                principalTable: "Tags",
                schema: "clients",
                principalSchema: "clients",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade); // On applique ON DELETE CASCADE
                
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Supprimer les clés étrangères existantes dans le bloc `Down`
            migrationBuilder.DropForeignKey(
                name: "FK_ClientTags_Client_ClientId",
                table: "ClientTags",
                schema: "clients");

            migrationBuilder.DropForeignKey(
                name: "FK_ClientTags_Tags_TagId",
                table: "ClientTags",
                schema: "clients");

            // Ajouter les clés étrangères initiales
            migrationBuilder.AddForeignKey(
                name: "FK_ClientTags_Client_ClientId",
                table: "ClientTags",
                column: "ClientId",
                principalTable: "Client",
                schema: "clients",
                principalSchema: "clients",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction); // On applique ON DELETE NO ACTION dans le Down

            migrationBuilder.AddForeignKey(
                name: "FK_ClientTags_Tags_TagId",
                table: "ClientTags",
                column: "TagId",
                principalTable: "Tags",
                schema: "clients",
                principalSchema: "clients",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction); // On applique ON DELETE NO ACTION dans le Down

            
        }
    }
}
