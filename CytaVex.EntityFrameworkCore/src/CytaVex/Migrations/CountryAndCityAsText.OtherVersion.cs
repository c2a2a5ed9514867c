/*
 * Converts location data on four tables from foreign-key ids to plain text columns in three
 * passes, each working over the LegacyTables list. The first pass adds the text columns and copies
 * lookup names into them while the id columns and their constraints still exist. The second pass
 * removes the constraints, indexes and id columns. The third drops the lookup tables. Every raw
 * SQL step checks the system catalog first, so a step whose object is already gone is skipped.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using CytaVex.EntityFrameworkCore;
#nullable disable
namespace CytaVex.Migrations
{
    /// <summary>
    /// Moves the location model from Country / City foreign keys to free-text
    /// columns:
    ///
    ///   1. ADD <c>Country</c> + <c>City</c> nvarchar(200) NULL columns on
    ///      Purchases, Listings, Projets and Clients.
    ///
    ///   2. DROP the FK constraints, the indexes and the legacy Country/City
    ///      id columns on those tables.
    ///
    ///   3. DROP the legacy Country & City tables.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260920143422_CountryAndCityAsText")]
    public partial class CountryAndCityAsText : Migration
    {
        /// <summary>
        /// Both loops in Up visit these tables in this order. Each name is placed as-is inside
        /// brackets and quoted literals in the generated SQL.
        /// </summary>
        private static readonly string[] LegacyTables =
        {
            "Purchases", "Listings", "Projets", "Clients"
        };

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // 1. ADD the new free-text columns (nullable) and fill them from the lookups.
            foreach (var table in LegacyTables)
            {
                // The new columns are nullable because rows without a linked lookup get no value.
                // The old lookup names are copied into them below, before any id column is dropped.
                migrationBuilder.AddColumn<string>(
                    name: "Country",
                    table: table,
                    type: "nvarchar(200)",
                    maxLength: 200,
                    nullable: true);

                // City is added in the same way as Country so that the copy loop below has both
                // targets on every table.
                migrationBuilder.AddColumn<string>(
                    name: "City",
                    table: table,
                    type: "nvarchar(200)",
                    maxLength: 200,
                    nullable: true);

                // Both id columns of a kind feed the same text column. Because the UPDATE only
                // fills NULLs, the first pair to match wins. For example, a row with CountryId and
                // ClientCountryId both linked keeps the name reached through CountryId.
                foreach (var (idColumn, textColumn) in new[] { ("CountryId", "Country"), ("ClientCountryId", "Country"), ("CityId", "City"), ("ClientCityId", "City") })
                {
                    // The referenced table and key are read from the foreign key on idColumn, so
                    // the lookup table's name never has to be known. If that column has no foreign
                    // key, or the target has no Name column, nothing is updated. Names are cut to
                    // 200 characters to fit the new column.
                    migrationBuilder.Sql(
                        $@"DECLARE @refId int, @key nvarchar(128), @sql nvarchar(max);
SELECT TOP 1 @refId = fkc.referenced_object_id, @key = COL_NAME(fkc.referenced_object_id, fkc.referenced_column_id)
FROM sys.foreign_key_columns fkc
WHERE fkc.parent_object_id = OBJECT_ID('{table}') AND COL_NAME(fkc.parent_object_id, fkc.parent_column_id) = '{idColumn}';
IF @refId IS NOT NULL AND EXISTS (SELECT 1 FROM sys.columns WHERE object_id = @refId AND name = 'Name')
BEGIN
    SET @sql = N'UPDATE t SET t.[{textColumn}] = LEFT(r.[Name], 200) FROM [{table}] t JOIN '
        + QUOTENAME(OBJECT_SCHEMA_NAME(@refId)) + N'.' + QUOTENAME(OBJECT_NAME(@refId))
        + N' r ON r.' + QUOTENAME(@key) + N' = t.[{idColumn}] WHERE t.[{textColumn}] IS NULL;';
    EXEC sp_executesql @sql;
END;");
                }
            }

            // 2. DROP FK constraints, indexes, and the legacy ID columns.
            foreach (var table in LegacyTables)
            {
                // Constraints are removed before the indexes and columns, because SQL Server will
                // not drop a column that a constraint still depends on.
                migrationBuilder.Sql(
                    $@"IF EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = 'FK_{table}_MyCountries_CountryId')
    ALTER TABLE [{table}] DROP CONSTRAINT [FK_{table}_MyCountries_CountryId];");
                migrationBuilder.Sql(
                    $@"IF EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = 'FK_{table}_MyCities_CityId')
    ALTER TABLE [{table}] DROP CONSTRAINT [FK_{table}_MyCities_CityId];");
                migrationBuilder.Sql(
                    $@"IF EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = 'FK_{table}_ClientCountries_CountryId')
    ALTER TABLE [{table}] DROP CONSTRAINT [FK_{table}_ClientCountries_CountryId];");
                migrationBuilder.Sql(
                    $@"IF EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = 'FK_{table}_ClientCities_CityId')
    ALTER TABLE [{table}] DROP CONSTRAINT [FK_{table}_ClientCities_CityId];");

                // Indexes on the id columns must go before the columns, because SQL Server refuses
                // DROP COLUMN while an index uses the column. The object_id filter limits the
                // match to an index on this table.
                migrationBuilder.Sql(
                    $@"IF EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_{table}_CountryId' AND object_id = OBJECT_ID('{table}'))
    DROP INDEX [IX_{table}_CountryId] ON [{table}];");
                migrationBuilder.Sql(
                    $@"IF EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_{table}_CityId' AND object_id = OBJECT_ID('{table}'))
    DROP INDEX [IX_{table}_CityId] ON [{table}];");
                migrationBuilder.Sql(
                    $@"IF EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_{table}_ClientCountryId' AND object_id = OBJECT_ID('{table}'))
    DROP INDEX [IX_{table}_ClientCountryId] ON [{table}];");
                migrationBuilder.Sql(
                    $@"IF EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_{table}_ClientCityId' AND object_id = OBJECT_ID('{table}'))
    DROP INDEX [IX_{table}_ClientCityId] ON [{table}];");

                // Each column is checked on its own, so a table that has only one of the pair
                // drops just that one.
                migrationBuilder.Sql(
                    $@"IF EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('{table}') AND name IN ('CountryId', 'CityId'))
BEGIN
    IF EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('{table}') AND name = 'CountryId')
        ALTER TABLE [{table}] DROP COLUMN [CountryId];
    IF EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('{table}') AND name = 'CityId')
        ALTER TABLE [{table}] DROP COLUMN [CityId];
END;");
                // The client-prefixed pair is handled like the plain pair above. A table that has
                // neither column is left unchanged.
                migrationBuilder.Sql(
                    $@"IF EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('{table}') AND name IN ('ClientCountryId', 'ClientCityId'))
BEGIN
    IF EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('{table}') AND name = 'ClientCountryId')
        ALTER TABLE [{table}] DROP COLUMN [ClientCountryId];
    IF EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('{table}') AND name = 'ClientCityId')
        ALTER TABLE [{table}] DROP COLUMN [ClientCityId];
END;");
            }

            // 3. DROP the legacy Country & City tables.
            migrationBuilder.Sql(
                @"IF OBJECT_ID('City', 'U') IS NOT NULL DROP TABLE [City];");
            // The 'U' argument restricts the lookup to user tables, so a view or other object of
            // that name is ignored. Both drops come after all the named constraints are removed.
            migrationBuilder.Sql(
                @"IF OBJECT_ID('Country', 'U') IS NOT NULL DROP TABLE [Country];");
        }

        /// <summary>
        /// Reverting past this migration changes nothing in the database. The text columns stay,
        /// and the id columns and lookup tables are not recreated.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // No-op: this migration is destructive and cannot be reversed.
        }
    }
}
