/*
 * Resolves a "loan" entity reference by loading the loan and handing it to LoanOpen. An unknown id
 * returns null without opening anything.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Modularity;
using CytaVex.Treasury;

namespace CytaVex.Modules.Accounting;

/// <summary>Ouverture d'un prêt depuis son entrée du journal.</summary>
public class LoanUiProvider : IEntityUiProvider
{
    public const string Loan = "loan";

    private readonly ILoanService _loans;

    public IReadOnlyCollection<string> EntityTypes { get; } = [Loan];

    public LoanUiProvider(ILoanService loans) => _loans = loans;

    /// <summary>
    /// Returns "Loan" for any entity type passed in.
    /// </summary>
    public string JournalEntityNameOf(string entityType) => "Loan";

    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        var loan = await _loans.GetAsync(entity.Id);
        // The null check here means LoanOpen never receives a null loan from this path.
        return loan is null ? null : await LoanOpen.OpenAsync(loan);
    }
}
