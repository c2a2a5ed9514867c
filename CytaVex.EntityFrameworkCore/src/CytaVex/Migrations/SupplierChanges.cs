/*
 * Rolls back the supplier schema changes when Entity Framework reverts this migration on SQL
 * Server. The order matters: foreign keys go first, then the tables they pointed at, then the
 * indexes, and only then the Supplier columns those indexes covered. After that, the rollback
 * removes Client.Sex and turns Website back into TypeOfWork. It then restores the FirstName,
 * LastName and Payment columns and makes the project coordinates required again.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class SupplierChanges : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Both constraints must go first, because SQL Server will not drop a referenced table,
            // an index a constraint relies on, or a column a constraint still uses.
            migrationBuilder.DropForeignKey(
                name: "FK_Supplier_Categories_CategoryId1",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropForeignKey(
                name: "FK_Supplier_Country_CountryId",
                table: "Supplier",
                schema: "suppliers");

            // Categories can only be dropped now that FK_Supplier_Categories_CategoryId1 no longer
            // references it.
            migrationBuilder.DropTable(
                name: "Categories",
                schema: "suppliers");

            migrationBuilder.DropTable(
                name: "SupplierContacts",
                schema: "suppliers");

            migrationBuilder.DropTable(
                name: "Tags",
                schema: "suppliers");

            // The indexes are removed before CategoryId1 and CountryId, because SQL Server refuses
            // to drop a column that an index still covers.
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

            // This is the only step that reaches outside the suppliers schema. Any data in
            // Client.Sex is lost on rollback.
            migrationBuilder.DropColumn(
                name: "Sex",
                table: "Client",
                schema: "clients");

            // A rename keeps every stored value, so existing Website text becomes the TypeOfWork
            // value rather than being discarded.
            migrationBuilder.RenameColumn(
                name: "Website",
                table: "Supplier",
                newName: "TypeOfWork",
                schema: "suppliers");

            // A non-nullable column added to a table that already has rows needs a default. Each
            // existing supplier gets an empty FirstName here, and the same applies to LastName
            // below.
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

            // Existing suppliers receive a Payment of 0.0 because the column is non-nullable.
            migrationBuilder.AddColumn<double>(
                name: "Payment",
                table: "Supplier",
                type: "float",
                nullable: false,
                defaultValue: 0.0,
                schema: "suppliers");

            // Going from nullable to non-nullable with a default makes the SQL Server provider
            // first set the NULL values to the empty string, so the alteration does not fail on
            // projects with no coordinates.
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

            // Latitude follows the same rule as Longitute, so a project with neither value ends up
            // with empty strings in both columns.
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
