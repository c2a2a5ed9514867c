/*
 * Compares a table that a migration creates with an EF entity type: every column in the
 * CreateTableOperation must be the column of a model property, with the same nullability. The
 * first test uses the live context's model. The second test uses another migration's TargetModel,
 * which is the earlier schema that a rollback of the country change restores.
 */
using CytaVex.Cashiers;
using CytaVex.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.EntityFrameworkCore.Tests;

/// <summary>
/// A table that a migration creates, read from the migration's own operations, against the model
/// that reads the table once the migration has run.
/// </summary>
public sealed class MigrationColumnsTests : IClassFixture<TestDatabase>
{
    private readonly TestDatabase _db;

    public MigrationColumnsTests(TestDatabase db) => _db = db;

    [Fact]
    public void CashierUpdates_creates_the_cash_desk_table_with_the_columns_the_model_reads()
    {
        using var scope = _db.Services.CreateScope();
        var model = scope.ServiceProvider.GetRequiredService<PlatformDbContext>().Model.FindEntityType(typeof(CashierName));
        // Single throws if the Up operations create no table, or more than one table, named
        // CashierName.
        var table = new CashierUpdates().UpOperations.OfType<CreateTableOperation>().Single(t => t.Name == "CashierName");

        AssertColumnsMapped(table, model);
    }

    [Fact]
    public void CountryAndCityAsText_rolled_back_recreates_the_country_table_with_the_columns_the_earlier_model_reads()
    {
        // A migration's TargetModel has no CLR types behind it, so the entity is found by its full
        // name.
        var model = new AddPurchaseInvoices().TargetModel.FindEntityType("CytaVex.Clients.Country");
        var table = new CountryAndCityAsText().DownOperations.OfType<CreateTableOperation>().Single(t => t.Name == "Country");

        AssertColumnsMapped(table, model);
    }

    private static void AssertColumnsMapped(CreateTableOperation table, IReadOnlyEntityType entity)
    {
        // Keys are column names and values are nullability; ToDictionary throws if two properties
        // map to one column. Model properties with no matching table column are not checked.
        var columns = entity.GetProperties().ToDictionary(p => p.GetColumnName(), p => p.IsNullable);
        Assert.All(table.Columns, column =>
        {
            Assert.True(columns.TryGetValue(column.Name, out var nullable), $"{table.Name}.{column.Name} is no column of the model");
            Assert.Equal(nullable, column.IsNullable);
        });
    }
}
