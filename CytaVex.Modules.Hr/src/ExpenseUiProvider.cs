using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Hr;
using CytaVex.Modularity;


namespace CytaVex.Modules.Hr;

// Ein Beleg (`expense`) ist personenscopt und hat keine eigene Detailsicht.
// Ein Verweis auf einen Beleg oeffnet daher das Formular des zugehoerigen
// Mitarbeiters. Im Journal wird der Beleg als "Expense" benannt.
public class ExpenseUiProvider : IEntityUiProvider
{
    public const string Expense = "expense";

    private readonly IExpenseService _expenses;

    public ExpenseUiProvider(IExpenseService expenses)
    {
        _expenses = expenses;
    }

    public IReadOnlyCollection<string> EntityTypes { get; } = [Expense];

    /// <summary>
    /// The journal name is "Expense" whatever type is passed in.
    /// </summary>
    public string? JournalEntityNameOf(string entityType) => "Expense";

    /// <summary>
    /// Resolves a receipt reference to its employee's detail form, since receipts have no detail
    /// view of their own; returns null when no receipt matches the id, so a deleted or unknown
    /// receipt opens nothing.
    /// </summary>
    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        // Loads every receipt and searches in memory, so each open costs a full fetch.
        var belege = await _expenses.GetExpensesAsync();
        var beleg = belege.FirstOrDefault(e => e.Id == entity.Id);
        if (beleg is null) return null;

        // Beleg ist personenscopt: das Formular des zugehoerigen Mitarbeiters
        // oeffnen.
        return await ApplicationServiceProvider.ResolveService<IEntityUi>()
            .OpenDetailAsync(new EntityRef("employee", beleg.EmployeeId));
    }
}
