using System;
using System.Threading.Tasks;
using CytaVex.Print.Documents;

namespace CytaVex.Hr;

/// <summary>
/// An employee's expense claims for a month as a printable document.
/// </summary>
public interface IExpenseStatementDocumentService
{
    /// <summary>Renders the statement and opens the print preview.</summary>
    Task OpenAsync(Guid employeeId, int year, int month);

    /// <summary>
    /// The rendered document itself, so the same statement can be reused elsewhere without a
    /// second copy of the layout.
    /// </summary>
    Task<DocumentResult> BuildAsync(Guid employeeId, int year, int month);
}
