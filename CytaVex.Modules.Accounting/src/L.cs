namespace CytaVex.Modules.Accounting;

/// <summary>
/// The language keys the module names through <c>nameof(L.Key)</c>: each member stands for the key
/// of the same name in the language tables.
/// </summary>
internal static class L
{
    public const string Accounting = nameof(Accounting);
    public const string CashFlowForecast = nameof(CashFlowForecast);
    public const string ChartOfAccounts = nameof(ChartOfAccounts);
    public const string FinancialStatements = nameof(FinancialStatements);
    public const string FiscalYearClose = nameof(FiscalYearClose);
    public const string FixedAssets = nameof(FixedAssets);
    public const string Invoices = nameof(Invoices);
    public const string Journal = nameof(Journal);
    public const string Ledger = nameof(Ledger);
    public const string LedgerReview = nameof(LedgerReview);
    public const string Loans = nameof(Loans);
    public const string Treasury = nameof(Treasury);
    public const string TreasuryPosition = nameof(TreasuryPosition);
    public const string VatDeclaration = nameof(VatDeclaration);
    public const string View = nameof(View);
}
