/*
 * EF Core migration that stops Cashier.FileId in the cashiers schema from referencing file.Files
 * and renames it AttachmentId, keeping the stored values. Down undoes each step in reverse order.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250129072205_AddedAttachmentIdColumnInCashierTable")]
    public partial class AddedAttachmentIdColumnInCashierTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The foreign key is removed before its index, the reverse of Down, which builds the
            // index before adding the key.
            migrationBuilder.DropForeignKey(
                name: "FK_Cashier_Files_FileId",
                table: "Cashier",
                schema: "cashiers");
            migrationBuilder.DropIndex(
                name: "IX_Cashier_FileId",
                table: "Cashier",
                schema: "cashiers");
            // After the rename, AttachmentId has no index or foreign key, so the database no
            // longer checks its values against file.Files.
            migrationBuilder.RenameColumn(
                name: "FileId",
                table: "Cashier",
                newName: "AttachmentId",
                schema: "cashiers");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column gets its old name back first, because the index and key below both name
            // FileId.
            migrationBuilder.RenameColumn(
                name: "AttachmentId",
                schema: "cashiers",
                table: "Cashier",
                newName: "FileId");
            migrationBuilder.CreateIndex(
                name: "IX_Cashier_FileId",
                schema: "cashiers",
                table: "Cashier",
                column: "FileId");
            // With NoAction, the database refuses to delete a Files row while any Cashier row
            // still points at it.
            migrationBuilder.AddForeignKey(
                name: "FK_Cashier_Files_FileId",
                schema: "cashiers",
                table: "Cashier",
                column: "FileId",
                principalSchema: "file",
                principalTable: "Files",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }
    }
}
