using System.Threading.Tasks;

namespace CytaVex.Rentals;

/// <summary>
/// Monthly batch of rent receipts.
/// </summary>
public interface IMonthReceiptBatchService
{
    /// <summary>
    /// Génère les reçus de paiement de toutes les quittances soldées du mois, et les envoie par courriel
    /// quand <paramref name="sendEmails"/> est vrai.
    /// </summary>
    Task<ReceiptBatchResultDto> GenerateAsync(int year, int month, bool sendEmails);
}
