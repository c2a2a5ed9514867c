namespace CytaVex.Cashiers;

/// <summary>Remise de chèques : création, chèques à remettre, crédit bancaire et bordereau PDF.</summary>
public interface IChequeDepositService
{
    /// <summary>
    /// Creates a cheque deposit from the input.
    /// </summary>
    Task<ChequeDepositDto> CreateAsync(CreateChequeDepositDto input);

    /// <summary>
    /// Cheques that can still be deposited.
    /// </summary>
    Task<List<DepositableChequeDto>> GetDepositableAsync();

    /// <summary>Chèques remis en banque mais pas encore crédités.
    /// <paramref name="today"/> : date de référence — <c>null</c> → aujourd'hui.</summary>
    Task<List<DepositableChequeDto>> GetToPresentAsync(DateTime? today = null);

    /// <summary>Remises de chèques.
    /// <paramref name="today"/> : date de référence — <c>null</c> → aujourd'hui.</summary>
    Task<List<ChequeDepositDto>> GetDepositsAsync(DateTime? today = null);

    /// <summary>Enregistre la date de crédit d'une remise.</summary>
    Task RegisterCreditAsync(Guid depositId, DateTime creditedAt);

    /// <summary>
    /// Builds and opens the deposit slip.
    /// </summary>
    Task OpenSlipAsync(Guid depositId);

    Task<Print.Documents.DocumentResult> BuildSlipAsync(Guid depositId);
}
