/*
 * Reshapes the cashiers.Cashier table so that, instead of pointing at apartments, clients,
 * parkings, premises and suppliers, it holds a generic property and entity reference plus a link
 * to a new CashierName table, and Down reverses that shape. Up drops the old foreign keys, their
 * indexes and six columns, renames three Guid columns so their stored values stay in place, adds
 * four int columns, then creates CashierName and links it. Down runs the same steps in reverse
 * order and reconnects the restored columns to tables in the projects, clients and suppliers
 * schemas. EF Core picks this class by its Migration id and binds it to PlatformDbContext.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20241218105344_CashierUpdates")]
    public partial class CashierUpdates : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Foreign keys go first because SQL Server refuses to drop or change a column while a
            // constraint still references it. All five old links are removed, including those on
            // columns that are only renamed below.
            migrationBuilder.DropForeignKey(
                name: "FK_Cashier_Apartments_AppartmentId",
                schema: "cashiers",
                table: "Cashier");

            migrationBuilder.DropForeignKey(
                name: "FK_Cashier_Client_ClientId",
                schema: "cashiers",
                table: "Cashier");

            migrationBuilder.DropForeignKey(
                name: "FK_Cashier_Parkings_ParkingId",
                schema: "cashiers",
                table: "Cashier");

            migrationBuilder.DropForeignKey(
                name: "FK_Cashier_Premises_PremiseId",
                schema: "cashiers",
                table: "Cashier");

            migrationBuilder.DropForeignKey(
                name: "FK_Cashier_Supplier_SupplierId",
                schema: "cashiers",
                table: "Cashier");

            // Indexes are dropped before their columns because SQL Server will not drop a column
            // that an index depends on. IX_Cashier_ParkingId is left out on purpose, since it is
            // renamed further down and kept.
            migrationBuilder.DropIndex(
                name: "IX_Cashier_AppartmentId",
                schema: "cashiers",
                table: "Cashier");

            migrationBuilder.DropIndex(
                name: "IX_Cashier_ClientId",
                schema: "cashiers",
                table: "Cashier");

            migrationBuilder.DropIndex(
                name: "IX_Cashier_PremiseId",
                schema: "cashiers",
                table: "Cashier");

            migrationBuilder.DropIndex(
                name: "IX_Cashier_SupplierId",
                schema: "cashiers",
                table: "Cashier");

            // Dropping these six columns discards their data. Down re-adds them empty, so a round
            // trip through Up and Down does not bring the old values back.
            migrationBuilder.DropColumn(
                name: "AppartmentId",
                schema: "cashiers",
                table: "Cashier");

            migrationBuilder.DropColumn(
                name: "Caisse",
                schema: "cashiers",
                table: "Cashier");

            migrationBuilder.DropColumn(
                name: "ClientId",
                schema: "cashiers",
                table: "Cashier");

            migrationBuilder.DropColumn(
                name: "FormName",
                schema: "cashiers",
                table: "Cashier");

            migrationBuilder.DropColumn(
                name: "Type",
                schema: "cashiers",
                table: "Cashier");

            migrationBuilder.DropColumn(
                name: "User",
                schema: "cashiers",
                table: "Cashier");

            // Renaming instead of dropping keeps each row's Guid, so an existing SupplierId value
            // becomes a PropertyId value and a PremiseId value becomes an EntityId value. Neither
            // renamed column gets a foreign key here.
            migrationBuilder.RenameColumn(
                name: "SupplierId",
                schema: "cashiers",
                table: "Cashier",
                newName: "PropertyId");

            migrationBuilder.RenameColumn(
                name: "PremiseId",
                schema: "cashiers",
                table: "Cashier",
                newName: "EntityId");

            // The column is renamed, not recreated, so its existing values carry over as
            // CashierNameId. The foreign key added at the end checks those values against
            // CashierName, which is created empty just above. So the column is cleared in every
            // row before this runs.
            migrationBuilder.Sql("UPDATE [cashiers].[Cashier] SET [ParkingId] = NULL");

            // Because the column is cleared just before, every row reaches this rename with a NULL
            // CashierNameId.
            migrationBuilder.RenameColumn(
                name: "ParkingId",
                schema: "cashiers",
                table: "Cashier",
                newName: "CashierNameId");

            // The index on this column is kept and only renamed to match the new column name, so
            // it is not rebuilt.
            migrationBuilder.RenameIndex(
                name: "IX_Cashier_ParkingId",
                schema: "cashiers",
                table: "Cashier",
                newName: "IX_Cashier_CashierNameId");

            // Non-nullable with default 0, so every existing row gets 0 for CashierType, and
            // TransactionType below gets the same treatment.
            migrationBuilder.AddColumn<int>(
                name: "CashierType",
                schema: "cashiers",
                table: "Cashier",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // EntityType and PropertyType are nullable with no default, so existing rows hold NULL
            // in both.
            migrationBuilder.AddColumn<int>(
                name: "EntityType",
                schema: "cashiers",
                table: "Cashier",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "PropertyType",
                schema: "cashiers",
                table: "Cashier",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "TransactionType",
                schema: "cashiers",
                table: "Cashier",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Up creates the principal table here, before the foreign key that references it. No
            // column has a default value, so inserts must supply Id, IsDeleted, CreationTime and
            // IsDefault.
            migrationBuilder.CreateTable(
                name: "CashierName",
                schema: "cashiers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                    CreationTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatorUserId = table.Column<long>(type: "bigint", nullable: true),
                    LastModificationTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastModifierUserId = table.Column<long>(type: "bigint", nullable: true),
                    IsDefault = table.Column<bool>(type: "bit", nullable: false),
                    DeleterUserId = table.Column<long>(type: "bigint", nullable: true),
                    DeletionTime = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    // Id is the key that the CashierNameId foreign key below points to.
                    table.PrimaryKey("PK_CashierName", x => x.Id);
                });

            // Added last, after the referenced table exists and after every CashierNameId has been
            // set to NULL, so the constraint check finds no values to reject.
            migrationBuilder.AddForeignKey(
                name: "FK_Cashier_CashierName_CashierNameId",
                schema: "cashiers",
                table: "Cashier",
                column: "CashierNameId",
                principalSchema: "cashiers",
                principalTable: "CashierName",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key has to go before the table, since SQL Server will not drop a table
            // that a constraint still references.
            migrationBuilder.DropForeignKey(
                name: "FK_Cashier_CashierName_CashierNameId",
                schema: "cashiers",
                table: "Cashier");

            // Dropping CashierName deletes all its rows, and Up does not copy them anywhere.
            migrationBuilder.DropTable(
                name: "CashierName",
                schema: "cashiers");

            // These four columns are removed with their values, as are the CashierType and
            // TransactionType defaults.
            migrationBuilder.DropColumn(
                name: "CashierType",
                schema: "cashiers",
                table: "Cashier");

            migrationBuilder.DropColumn(
                name: "EntityType",
                schema: "cashiers",
                table: "Cashier");

            migrationBuilder.DropColumn(
                name: "PropertyType",
                schema: "cashiers",
                table: "Cashier");

            migrationBuilder.DropColumn(
                name: "TransactionType",
                schema: "cashiers",
                table: "Cashier");

            // Renaming back keeps the values, so each PropertyId value returns as a SupplierId
            // value and each EntityId value returns as a PremiseId value.
            migrationBuilder.RenameColumn(
                name: "PropertyId",
                schema: "cashiers",
                table: "Cashier",
                newName: "SupplierId");

            migrationBuilder.RenameColumn(
                name: "EntityId",
                schema: "cashiers",
                table: "Cashier",
                newName: "PremiseId");

            // Values held as CashierNameId come back unchanged as ParkingId. The Parkings foreign
            // key added at the end then checks them against projects.Parkings, so every non-NULL
            // value must match a parking Id for that step to succeed.
            migrationBuilder.RenameColumn(
                name: "CashierNameId",
                schema: "cashiers",
                table: "Cashier",
                newName: "ParkingId");

            // Renaming only adjusts the name, so the index built on this column in Up stays the
            // same index here.
            migrationBuilder.RenameIndex(
                name: "IX_Cashier_CashierNameId",
                schema: "cashiers",
                table: "Cashier",
                newName: "IX_Cashier_ParkingId");

            // Restored columns start empty: the nullable ones hold NULL in existing rows.
            migrationBuilder.AddColumn<Guid>(
                name: "AppartmentId",
                schema: "cashiers",
                table: "Cashier",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Caisse",
                schema: "cashiers",
                table: "Cashier",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "ClientId",
                schema: "cashiers",
                table: "Cashier",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "FormName",
                schema: "cashiers",
                table: "Cashier",
                type: "nvarchar(max)",
                nullable: true);

            // Type and User are non-nullable, so existing rows get an empty string through the
            // default.
            migrationBuilder.AddColumn<string>(
                name: "Type",
                schema: "cashiers",
                table: "Cashier",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<string>(
                name: "User",
                schema: "cashiers",
                table: "Cashier",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "");

            // Indexes are created after the renames and re-added columns, because PremiseId and
            // SupplierId must already exist under those names.
            migrationBuilder.CreateIndex(
                name: "IX_Cashier_AppartmentId",
                schema: "cashiers",
                table: "Cashier",
                column: "AppartmentId");

            migrationBuilder.CreateIndex(
                name: "IX_Cashier_ClientId",
                schema: "cashiers",
                table: "Cashier",
                column: "ClientId");

            migrationBuilder.CreateIndex(
                name: "IX_Cashier_PremiseId",
                schema: "cashiers",
                table: "Cashier",
                column: "PremiseId");

            migrationBuilder.CreateIndex(
                name: "IX_Cashier_SupplierId",
                schema: "cashiers",
                table: "Cashier",
                column: "SupplierId");

            // Foreign keys come last, after their columns and indexes exist. They reach tables in
            // other schemas, so projects.Apartments, clients.Client, projects.Parkings,
            // projects.Premises and suppliers.Supplier must exist when Down runs.
            migrationBuilder.AddForeignKey(
                name: "FK_Cashier_Apartments_AppartmentId",
                schema: "cashiers",
                table: "Cashier",
                column: "AppartmentId",
                principalSchema: "projects",
                principalTable: "Apartments",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Cashier_Client_ClientId",
                schema: "cashiers",
                table: "Cashier",
                column: "ClientId",
                principalSchema: "clients",
                principalTable: "Client",
                principalColumn: "Id");

            // Unlike the other restored links, this one checks values that were already present,
            // carried through the CashierNameId rename.
            migrationBuilder.AddForeignKey(
                name: "FK_Cashier_Parkings_ParkingId",
                schema: "cashiers",
                table: "Cashier",
                column: "ParkingId",
                principalSchema: "projects",
                principalTable: "Parkings",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Cashier_Premises_PremiseId",
                schema: "cashiers",
                table: "Cashier",
                column: "PremiseId",
                principalSchema: "projects",
                principalTable: "Premises",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Cashier_Supplier_SupplierId",
                schema: "cashiers",
                table: "Cashier",
                column: "SupplierId",
                principalSchema: "suppliers",
                principalTable: "Supplier",
                principalColumn: "Id");
        }
    }
}
