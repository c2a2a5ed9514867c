namespace CytaVex.Accounting;

/// <summary>Rapproche les lignes d'un relevé bancaire des écritures comptables du compte bancaire choisi.</summary>
public interface IBankReconciliationAppService
{
    /// <summary>
    /// Matches statement lines against the book lines supplied for the chosen bank account and
    /// returns the persisted proposal.
    /// </summary>
    Task<PersistedReconciliationDto> MatchAsync(Guid bankAccountId, List<BankStatementLine> statement, List<BankBookLine> books);

    /// <summary>
    /// Confirms the given matches for the account and returns an int count.
    /// </summary>
    Task<int> ConfirmAsync(Guid bankAccountId, IEnumerable<ReconciliationMatch> matches);

    Task UnmatchAsync(Guid bookLineId);

    /// <summary>
    /// A null account id means the history is not filtered by account.
    /// </summary>
    Task<List<ReconciledMatchDto>> GetHistoryAsync(Guid? bankAccountId = null);
}
