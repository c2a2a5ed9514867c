/*
 * An Entity Framework Core migration that reshapes the cashiers.Cashier table and adds a
 * cashiers.CashierName lookup table. Up first drops five foreign keys to apartments, clients,
 * parkings, premises and suppliers, then the indexes and columns they used. It then repoints three
 * existing Guid columns by renaming them, adds four int columns, creates CashierName and links
 * Cashier to it. Down runs the same schema steps in reverse order. Columns dropped by Up come back
 * empty, so their data is not restored.
 */
using System;
using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20241218105344_CashierUpdates")]
    public partial class CashierUpdates : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every foreign key is dropped before the index and column drops below, because SQL
            // Server refuses to drop a column that a constraint or index still references.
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

            // IX_Cashier_ParkingId is not dropped with the others; it follows its column and is
            // renamed further down.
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

            // Dropping these six columns discards their values. Down adds the columns back but
            // cannot bring those values back.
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

            // RenameColumn keeps the column's type and data, so existing supplier ids are read as
            // PropertyId values from now on. IX_Cashier_SupplierId was dropped above, so
            // PropertyId has no index after Up.
            migrationBuilder.RenameColumn(
                name: "SupplierId",
                schema: "cashiers",
                table: "Cashier",
                newName: "PropertyId");

            // Premise ids are kept as EntityId values. The column's index was dropped above, so
            // EntityId is also left without one.
            migrationBuilder.RenameColumn(
                name: "PremiseId",
                schema: "cashiers",
                table: "Cashier",
                newName: "EntityId");

            // ParkingId becomes CashierNameId and keeps its index. Its old foreign key to
            // projects.Parkings was dropped above, and the carried-over values are cleared before
            // the new key is added.
            migrationBuilder.RenameColumn(
                name: "ParkingId",
                schema: "cashiers",
                table: "Cashier",
                newName: "CashierNameId");

            // Renaming changes only the index name, so it matches the IX_{table}_{column} pattern
            // for CashierNameId; the indexed column stays the same.
            migrationBuilder.RenameIndex(
                name: "IX_Cashier_ParkingId",
                schema: "cashiers",
                table: "Cashier",
                newName: "IX_Cashier_CashierNameId");

            // A NOT NULL column can only be added to a table with rows if it has a default, so
            // every existing cashier gets CashierType 0.
            migrationBuilder.AddColumn<int>(
                name: "CashierType",
                schema: "cashiers",
                table: "Cashier",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // This column is nullable and has no default, so existing rows get NULL. The same
            // applies to PropertyType below.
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

            // As with CashierType, existing rows get TransactionType 0.
            migrationBuilder.AddColumn<int>(
                name: "TransactionType",
                schema: "cashiers",
                table: "Cashier",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // The table must exist before the foreign key at the end of Up can point to it.
            // Besides Id, only IsModel, CreationTime and IsDeleted are NOT NULL. Name and the
            // modifier and deleter user ids and times can be null.
            migrationBuilder.CreateTable(
                name: "CashierName",
                schema: "cashiers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsModel = table.Column<bool>(type: "bit", nullable: false),
                    CreationTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatorUserId = table.Column<long>(type: "bigint", nullable: true),
                    LastModificationTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastModifierUserId = table.Column<long>(type: "bigint", nullable: true),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                    DeleterUserId = table.Column<long>(type: "bigint", nullable: true),
                    DeletionTime = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    // Id is the principal column that Cashier.CashierNameId references.
                    table.PrimaryKey("PK_CashierName", x => x.Id);
                });

            // Existing rows are checked when this constraint is added. CashierName is created
            // empty just above, so the values carried over from ParkingId are cleared first.
            // NoAction means a CashierName row that a cashier still references cannot be deleted.
            migrationBuilder.Sql("UPDATE [cashiers].[Cashier] SET [CashierNameId] = NULL");

            // The UPDATE above sets CashierNameId to NULL, so the column accepts NULL, and a
            // cashier can exist without a linked CashierName row.
            migrationBuilder.AddForeignKey(
                name: "FK_Cashier_CashierName_CashierNameId",
                schema: "cashiers",
                table: "Cashier",
                column: "CashierNameId",
                principalSchema: "cashiers",
                principalTable: "CashierName",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This foreign key goes first because SQL Server will not drop a table that a foreign
            // key still references.
            migrationBuilder.DropForeignKey(
                name: "FK_Cashier_CashierName_CashierNameId",
                schema: "cashiers",
                table: "Cashier");

            // Dropping the table deletes every CashierName row.
            migrationBuilder.DropTable(
                name: "CashierName",
                schema: "cashiers");

            // Dropping these four int columns discards the type values stored since Up ran.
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

            // Renaming keeps the data, so any ids written to PropertyId after Up end up in
            // SupplierId.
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

            // CashierNameId values carry over into ParkingId. The index is renamed back in the
            // next step.
            migrationBuilder.RenameColumn(
                name: "CashierNameId",
                schema: "cashiers",
                table: "Cashier",
                newName: "ParkingId");

            migrationBuilder.RenameIndex(
                name: "IX_Cashier_CashierNameId",
                schema: "cashiers",
                table: "Cashier",
                newName: "IX_Cashier_ParkingId");

            // Re-added nullable with no default, so every existing row gets NULL here, and the
            // same holds for Caisse, ClientId and FormName.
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

            // Type and User are NOT NULL, so each needs a default to be added to a table that has
            // rows. Every existing row receives that default and not its value from before Up.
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

            // Indexes are recreated before the foreign keys, matching the order Up used to remove
            // them.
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

            // PremiseId already exists again through the rename above, so its index can be rebuilt
            // here.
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

            // The foreign keys come last, once every column they use exists. With NoAction, a
            // principal row in projects, clients or suppliers cannot be deleted while a cashier
            // still points to it.
            migrationBuilder.AddForeignKey(
                name: "FK_Cashier_Apartments_AppartmentId",
                schema: "cashiers",
                table: "Cashier",
                column: "AppartmentId",
                principalSchema: "projects",
                principalTable: "Apartments",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            migrationBuilder.AddForeignKey(
                name: "FK_Cashier_Client_ClientId",
                schema: "cashiers",
                table: "Cashier",
                column: "ClientId",
                principalSchema: "clients",
                principalTable: "Client",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            migrationBuilder.AddForeignKey(
                name: "FK_Cashier_Parkings_ParkingId",
                schema: "cashiers",
                table: "Cashier",
                column: "ParkingId",
                principalSchema: "projects",
                principalTable: "Parkings",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            migrationBuilder.AddForeignKey(
                name: "FK_Cashier_Premises_PremiseId",
                schema: "cashiers",
                table: "Cashier",
                column: "PremiseId",
                principalSchema: "projects",
                principalTable: "Premises",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            // When the constraint is added, SQL Server checks existing rows, so every non-null
            // SupplierId carried back from PropertyId must match an Id in suppliers.Supplier.
            migrationBuilder.AddForeignKey(
                name: "FK_Cashier_Supplier_SupplierId",
                schema: "cashiers",
                table: "Cashier",
                column: "SupplierId",
                principalSchema: "suppliers",
                principalTable: "Supplier",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }
    }
}
