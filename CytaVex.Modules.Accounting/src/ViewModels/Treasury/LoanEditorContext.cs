/*
 * Holds the loan to edit; Edit defaults to null.
 */
using CytaVex.Treasury;

namespace CytaVex.Modules.Accounting.ViewModels.Treasury;

public sealed record LoanEditorContext(LoanDto? Edit = null);
