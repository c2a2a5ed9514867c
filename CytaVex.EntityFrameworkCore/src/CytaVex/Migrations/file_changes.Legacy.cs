/*
 * Extends the ItemDocuments table in the ralrerexApp_cytaVex schema with 21 nullable columns and
 * removes them again when the migration is reverted. Entity Framework Core runs Up when this
 * migration is applied and Down when the database is migrated back past it. Up adds sixteen
 * columns of store type bit, mapped to bool, followed by five of store type int. Down drops the
 * same 21 columns, in the same order, by exact name. No step in either method reads or writes row
 * data, so no existing values are backfilled or copied elsewhere.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    public partial class file_changes : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The first of sixteen bool columns. Each is nullable, so rows already in
            // ItemDocuments get NULL and no default value is needed. The name, schema and table
            // given here must match the DropColumn call in Down exactly, or reverting fails or
            // leaves a stray column.
            migrationBuilder.AddColumn<bool>(
                name: "CachedIsAboAdministratorFilter",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "bit",
                nullable: true);

            // Same shape as the column above: nullable bit on ItemDocuments. Existing rows hold
            // NULL until application code writes a value.
            migrationBuilder.AddColumn<bool>(
                name: "CachedIsAboDisponierenFilter",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "bit",
                nullable: true);

            // Another nullable bit column. A NULL here is a third state, separate from true and
            // false.
            migrationBuilder.AddColumn<bool>(
                name: "CachedIsAboStandardFilter",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "bit",
                nullable: true);

            // Added independently of its neighbours. No index, key or constraint ties these
            // columns together, so the order of these calls does not matter.
            migrationBuilder.AddColumn<bool>(
                name: "CachedIsAboUnRestrictedFilter",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "bit",
                nullable: true);

            // Nullable bit, added like the others. Its name is spelled with "App" where the four
            // columns above use "Abo".
            migrationBuilder.AddColumn<bool>(
                name: "CachedIsAppInsiderFilter",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "bit",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "CachedIsAppPlusFilter",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "bit",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "CachedIsAppStandardFilter",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "bit",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "CachedIsAppUnRestrictedFilter",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "bit",
                nullable: true);

            // The last column in this run whose name starts with "Cached". Like the rest, it is
            // only created here and never filled.
            migrationBuilder.AddColumn<bool>(
                name: "CachedIsWebUserFilter",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "bit",
                nullable: true);

            // The columns from here to IsMinForWebserviceUndB2bUndHttp are also nullable bit, so
            // the bool group has 16 columns in all.
            migrationBuilder.AddColumn<bool>(
                name: "IsInsider",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "bit",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "IsInternal",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "bit",
                nullable: true);

            // The first of five bool columns whose names start with "IsMinFor". Because they are
            // nullable, any reader must handle NULL as well as true and false.
            migrationBuilder.AddColumn<bool>(
                name: "IsMinForPersoenlich",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "bit",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "IsMinForPublic",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "bit",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "IsMinForWeb",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "bit",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "IsMinForWebserviceUndB2b",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "bit",
                nullable: true);

            // The last bool column in Up. Its int counterpart, MinIsForWebserviceUndB2bUndHttp, is
            // added at the end of this method as a separate column.
            migrationBuilder.AddColumn<bool>(
                name: "IsMinForWebserviceUndB2bUndHttp",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "bit",
                nullable: true);

            // The column type switches here from bit to int. These five integer columns are also
            // nullable, so existing rows get NULL rather than 0.
            migrationBuilder.AddColumn<int>(
                name: "MinIsAppInsider",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "int",
                nullable: true);

            // Nullable int. Nothing in this migration limits its range beyond that of the int
            // type.
            migrationBuilder.AddColumn<int>(
                name: "MinIsAppPlus",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MinIsAppStandard",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "int",
                nullable: true);

            // Nullable int. The name is spelled with "Unrestricted", unlike the "UnRestricted"
            // used in the Cached bool columns.
            migrationBuilder.AddColumn<int>(
                name: "MinIsAppUnrestricted",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "int",
                nullable: true);

            // The last AddColumn call. Once it runs, ItemDocuments has 21 more columns: 16 bit
            // plus 5 int.
            migrationBuilder.AddColumn<int>(
                name: "MinIsForWebserviceUndB2bUndHttp",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments",
                type: "int",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverses Up one column at a time. Each drop removes that column's stored values for
            // good, and applying Up again brings the column back only as NULL.
            migrationBuilder.DropColumn(
                name: "CachedIsAboAdministratorFilter",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            migrationBuilder.DropColumn(
                name: "CachedIsAboDisponierenFilter",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            migrationBuilder.DropColumn(
                name: "CachedIsAboStandardFilter",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            migrationBuilder.DropColumn(
                name: "CachedIsAboUnRestrictedFilter",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            migrationBuilder.DropColumn(
                name: "CachedIsAppInsiderFilter",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            migrationBuilder.DropColumn(
                name: "CachedIsAppPlusFilter",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            migrationBuilder.DropColumn(
                name: "CachedIsAppStandardFilter",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            migrationBuilder.DropColumn(
                name: "CachedIsAppUnRestrictedFilter",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            // Drops the last of the "Cached" bool columns. Its name must stay in step with the
            // matching AddColumn call in Up.
            migrationBuilder.DropColumn(
                name: "CachedIsWebUserFilter",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            // From here on, Down removes the plain bool columns that Up added after the "Cached"
            // group.
            migrationBuilder.DropColumn(
                name: "IsInsider",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            migrationBuilder.DropColumn(
                name: "IsInternal",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            migrationBuilder.DropColumn(
                name: "IsMinForPersoenlich",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            migrationBuilder.DropColumn(
                name: "IsMinForPublic",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            migrationBuilder.DropColumn(
                name: "IsMinForWeb",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            migrationBuilder.DropColumn(
                name: "IsMinForWebserviceUndB2b",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            migrationBuilder.DropColumn(
                name: "IsMinForWebserviceUndB2bUndHttp",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            // The five int columns are dropped last, mirroring the order in which Up added them.
            migrationBuilder.DropColumn(
                name: "MinIsAppInsider",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            migrationBuilder.DropColumn(
                name: "MinIsAppPlus",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            migrationBuilder.DropColumn(
                name: "MinIsAppStandard",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            migrationBuilder.DropColumn(
                name: "MinIsAppUnrestricted",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");

            // The final drop. After it, ItemDocuments is back to the columns it had before Up ran,
            // as long as Up completed in full.
            migrationBuilder.DropColumn(
                name: "MinIsForWebserviceUndB2bUndHttp",
                schema: "ralrerexApp_cytaVex",
                table: "ItemDocuments");
        }
    }
}
