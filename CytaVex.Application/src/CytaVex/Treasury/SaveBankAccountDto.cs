using CytaVex.Domain;


namespace CytaVex.Treasury;


public sealed class SaveBankAccountDto : IHasConcurrencyToken
{
    /// <summary>
    /// Starts null despite its non-nullable type, so callers must set it to the account's current
    /// token for conflicting edits to be detected.
    /// </summary>
    public byte[] RowVersion { get; set; } = default!;
    public Guid Id { get; set; }
    public string Label { get; set; } = string.Empty;
    public string? BankName { get; set; }
    public string? Agency { get; set; }
    public string? Rib { get; set; }
    public decimal? LowBalanceThreshold { get; set; }
    public bool IsDefaultForCheques { get; set; }
    public bool IsDefaultForTransfers { get; set; }

    /// <summary>Solde initial saisi pour le compte (facultatif).</summary>
    public decimal? InitialBalance { get; set; }

    /// <summary>Date de valeur associée au solde initial (si renseigné).</summary>
    public DateTime? InitialBalanceDate { get; set; }
}
