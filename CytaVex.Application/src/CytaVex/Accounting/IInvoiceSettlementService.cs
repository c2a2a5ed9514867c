namespace CytaVex.Accounting;

/// <summary>Solde dû d'une facture.</summary>
public interface IInvoiceSettlementService
{
    /// <summary>Recalcule le solde dû de la facture.</summary>
    Task RefreshAsync(Guid invoiceId);
}
