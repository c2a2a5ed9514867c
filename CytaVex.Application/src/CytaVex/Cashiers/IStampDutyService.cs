namespace CytaVex.Cashiers;

/// <summary>
/// Stamp duty owed on a payment.
/// </summary>
public interface IStampDutyService
{
    /// <summary>Calcule le droit de timbre à partir du montant réglé et du mode de paiement.</summary>
    Task<StampDutyDto> ComputeAsync(decimal amount, CashierType paidBy);
}
