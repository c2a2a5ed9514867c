/*
 * Reverts the supplier schema changes in EF Core's Down step. On suppliers.Supplier it drops two
 * foreign keys, two indexes and the added columns, and it removes the Categories, SupplierContacts
 * and Tags tables. It then drops Sex from clients.Client, renames Website back to TypeOfWork, and
 * re-adds FirstName, LastName and Payment. Finally it makes the Projects coordinate columns NOT
 * NULL. The steps run in a fixed order, so each constraint is removed before the table, index or
 * column it depends on.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    public partial class SupplierChanges : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Foreign keys are dropped first. Neither Categories nor the CategoryId1 and CountryId
            // columns can be dropped while a constraint still references or uses them. The Country
            // table that the second key points at is left in place.
            migrationBuilder.DropForeignKey(
                name: "FK_Supplier_Categories_CategoryId1",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropForeignKey(
                name: "FK_Supplier_Country_CountryId",
                table: "Supplier",
                schema: "suppliers");

            // This drop works only because FK_Supplier_Categories_CategoryId1 was removed above.
            // Moving it ahead of that step would make the database reject it.
            migrationBuilder.DropTable(
                name: "Categories",
                schema: "suppliers");

            migrationBuilder.DropTable(
                name: "SupplierContacts",
                schema: "suppliers");

            migrationBuilder.DropTable(
                name: "Tags",
                schema: "suppliers");

            // Both indexes must be dropped before the CategoryId1 and CountryId columns further
            // down, because SQL Server will not drop a column that an index still covers.
            migrationBuilder.DropIndex(
                name: "IX_Supplier_CategoryId1",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropIndex(
                name: "IX_Supplier_CountryId",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "CategoryId",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "CategoryId1",
                table: "Supplier",
                schema: "suppliers");

            // The name is spelled exactly as the live column, CompantRegistrationNumber. If the
            // spelling is changed here, the drop will target a column that does not exist.
            migrationBuilder.DropColumn(
                name: "CompantRegistrationNumber",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "CompanyCity",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "CountryId",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "Facebook",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "Fax",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "Instagram",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "IsTvaApplicable",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "Nis",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "ProfilePictureId",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "TagIds",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "Tva",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "Twitter",
                table: "Supplier",
                schema: "suppliers");

            // Unlike the other steps, this one works on the clients schema and the Client table.
            migrationBuilder.DropColumn(
                name: "Sex",
                table: "Client",
                schema: "clients");

            // A rename keeps the existing values, so data held in Website ends up under
            // TypeOfWork.
            migrationBuilder.RenameColumn(
                name: "Website",
                table: "Supplier",
                schema: "suppliers",
                newName: "TypeOfWork");

            // The column is non-nullable, so defaultValue "" gives every existing Supplier row an
            // empty string and the NOT NULL column can be added. LastName follows the same rule,
            // and Payment gets 0.0.
            migrationBuilder.AddColumn<string>(
                name: "FirstName",
                table: "Supplier",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "",
                schema: "suppliers");

            migrationBuilder.AddColumn<string>(
                name: "LastName",
                table: "Supplier",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "",
                schema: "suppliers");

            migrationBuilder.AddColumn<double>(
                name: "Payment",
                table: "Supplier",
                type: "float",
                nullable: false,
                defaultValue: 0.0,
                schema: "suppliers");

            // Tightens Longitute from nullable to NOT NULL with an empty-string default. The old*
            // arguments describe the column as it currently is, which is what the alteration
            // starts from.
            migrationBuilder.AlterColumn<string>(
                name: "Longitute",
                table: "Projects",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "",
                schema: "projects",
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);

            // Latitude receives the same nullable-to-NOT NULL change, so both coordinates end up
            // required strings.
            migrationBuilder.AlterColumn<string>(
                name: "Latitude",
                table: "Projects",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "",
                schema: "projects",
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);
        }
    }
}
