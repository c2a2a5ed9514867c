namespace CytaVex.Cashiers;

/// <summary>Un bordereau de remise en banque — état <c>en portefeuille</c> →
/// <c>crédité</c> dès que la banque a confirmé l'inscription.</summary>
public sealed class ChequeDepositDto
{
    public Guid Id { get; set; }
    public string Number { get; set; } = string.Empty;
    public DateTime Date { get; set; }
    public Guid? BankAccountId { get; set; }

    /// <summary>Date à laquelle la banque a confirmé l'inscription — <c>null</c> tant que le
    /// bordereau est resté en portefeuille.</summary>
    public DateTime? CreditedAt { get; set; }

    public decimal Total { get; set; }
    public int ChequeCount { get; set; }

    /// <summary>Intitulés des banques des chèques du bordereau.</summary>
    public string BankName { get; set; } = string.Empty;

    /// <summary>
    /// A slip is pending exactly as long as CreditedAt is null; there is no separate status field.
    /// </summary>
    public bool IsPending => CreditedAt is null;

    /// <summary>Jours écoulés depuis la remise en banque.</summary>
    public int WaitingDays { get; set; }
}
