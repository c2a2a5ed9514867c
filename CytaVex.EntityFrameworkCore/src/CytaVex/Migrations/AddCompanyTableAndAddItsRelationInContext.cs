/*
 * Reverts a schema step through Entity Framework Core migration operations. Down first removes the
 * foreign keys that point at Companies, plus four more that it rebuilds later. It then drops the
 * CompanyUsers and Companies tables, followed by the CompanyId indexes and columns on six tables.
 * Finally it recreates four foreign keys with cascade delete. The order matters: a table can't be
 * dropped while a constraint still references it, and each column is removed only after its index.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddCompanyTableAndAddItsRelationInContext : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Agenda's link to clients is dropped here along with the company keys and recreated
            // under the same name at the end of Down, so that constraint exists again once Down
            // finishes.
            migrationBuilder.DropForeignKey(
                name: "FK_Agenda_Client_ClientId",
                schema: "Agenda",
                table: "agendas");

            migrationBuilder.DropForeignKey(
                name: "FK_Agenda_Companies_CompanyId",
                schema: "Agenda",
                table: "agendas");

            migrationBuilder.DropForeignKey(
                name: "FK_Cashier_Companies_CompanyId",
                schema: "Cashier",
                table: "cashiers");

            migrationBuilder.DropForeignKey(
                name: "FK_Client_Companies_CompanyId",
                schema: "Client",
                table: "clients");

            migrationBuilder.DropForeignKey(
                name: "FK_PrintTemplate_Companies_CompanyId",
                schema: "PrintTemplate",
                table: "print");

            migrationBuilder.DropForeignKey(
                name: "FK_Projects_Companies_CompanyId",
                schema: "Projects",
                table: "projects");

            // These three constraints all target a table called clients, but each lives in its own
            // schema, so the schema argument is what tells them apart. All three are recreated at
            // the end of Down.
            migrationBuilder.DropForeignKey(
                name: "FK_ScheduleApartment_Cashier_CashierId",
                schema: "ScheduleApartment",
                table: "clients");

            migrationBuilder.DropForeignKey(
                name: "FK_ScheduleParking_Cashier_CashierId",
                schema: "ScheduleParking",
                table: "clients");

            migrationBuilder.DropForeignKey(
                name: "FK_SchedulePremise_Cashier_CashierId",
                schema: "SchedulePremise",
                table: "clients");

            migrationBuilder.DropForeignKey(
                name: "FK_Supplier_Companies_CompanyId",
                schema: "Supplier",
                table: "suppliers");

            // The tables are dropped only after every company foreign key above is gone, because a
            // database rejects dropping a table that a constraint still references. CompanyUsers
            // is removed before Companies.
            migrationBuilder.DropTable(
                name: "CompanyUsers");

            migrationBuilder.DropTable(
                name: "Companies");

            // Each CompanyId index is removed before the matching DropColumn call below, because
            // dropping an indexed column first can fail while the index still depends on it.
            migrationBuilder.DropIndex(
                name: "IX_Supplier_CompanyId",
                schema: "Supplier",
                table: "suppliers");

            migrationBuilder.DropIndex(
                name: "IX_Projects_CompanyId",
                schema: "Projects",
                table: "projects");

            migrationBuilder.DropIndex(
                name: "IX_PrintTemplate_CompanyId",
                schema: "PrintTemplate",
                table: "print");

            migrationBuilder.DropIndex(
                name: "IX_Client_CompanyId",
                schema: "Client",
                table: "clients");

            migrationBuilder.DropIndex(
                name: "IX_Cashier_CompanyId",
                schema: "Cashier",
                table: "cashiers");

            migrationBuilder.DropIndex(
                name: "IX_Agenda_CompanyId",
                schema: "Agenda",
                table: "agendas");

            // Dropping these six columns discards any CompanyId values stored in them. Running
            // Down on a populated database therefore loses each row's company link with no way to
            // restore it.
            migrationBuilder.DropColumn(
                name: "CompanyId",
                schema: "Supplier",
                table: "suppliers");

            migrationBuilder.DropColumn(
                name: "CompanyId",
                schema: "Projects",
                table: "projects");

            migrationBuilder.DropColumn(
                name: "CompanyId",
                schema: "PrintTemplate",
                table: "print");

            migrationBuilder.DropColumn(
                name: "CompanyId",
                schema: "Client",
                table: "clients");

            migrationBuilder.DropColumn(
                name: "CompanyId",
                schema: "Cashier",
                table: "cashiers");

            migrationBuilder.DropColumn(
                name: "CompanyId",
                schema: "Agenda",
                table: "agendas");

            // Cascade delete means that removing a row from Client.clients also deletes the
            // agendas rows that point at it through ClientId.
            migrationBuilder.AddForeignKey(
                name: "FK_Agenda_Client_ClientId",
                schema: "Agenda",
                table: "agendas",
                column: "ClientId",
                principalSchema: "Client",
                principalTable: "clients",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // The three schedule keys differ only in schema. Each points CashierId at
            // Cashier.cashiers.Id with cascade, so deleting a cashier removes its matching rows in
            // all three schedule tables.
            migrationBuilder.AddForeignKey(
                name: "FK_ScheduleApartment_Cashier_CashierId",
                schema: "ScheduleApartment",
                table: "clients",
                column: "CashierId",
                principalSchema: "Cashier",
                principalTable: "cashiers",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_ScheduleParking_Cashier_CashierId",
                schema: "ScheduleParking",
                table: "clients",
                column: "CashierId",
                principalSchema: "Cashier",
                principalTable: "cashiers",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_SchedulePremise_Cashier_CashierId",
                schema: "SchedulePremise",
                table: "clients",
                column: "CashierId",
                principalSchema: "Cashier",
                principalTable: "cashiers",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
