/*
 * EF Core migration that detaches the Cashier table's FileId column from the file schema's Files
 * table and renames it AttachmentId. Up drops the foreign key and its index, then renames the
 * column. Down undoes these steps in reverse order.
 */
using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20250129072205_AddedAttachmentIdColumnInCashierTable")]
    public partial class AddedAttachmentIdColumnInCashierTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_Cashier_Files_FileId",
                schema: "cashiers",
                table: "Cashier");

            migrationBuilder.DropIndex(
                name: "IX_Cashier_FileId",
                schema: "cashiers",
                table: "Cashier");

            // A rename keeps the stored values. Without the constraint, the database no longer
            // checks them against Files.
            migrationBuilder.RenameColumn(
                name: "FileId",
                schema: "cashiers",
                table: "Cashier",
                newName: "AttachmentId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The rename comes first because the index and foreign key recreated below refer to
            // the column as FileId.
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

            // Adding the constraint can fail if any rows hold values with no matching Files.Id.
            migrationBuilder.AddForeignKey(
                name: "FK_Cashier_Files_FileId",
                schema: "cashiers",
                table: "Cashier",
                column: "FileId",
                principalSchema: "file",
                principalTable: "Files",
                principalColumn: "Id");
        }
    }
}
