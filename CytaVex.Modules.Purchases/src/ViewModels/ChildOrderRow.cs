using CytaVex.Purchases;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>Ligne de bon de commande fille au sein du détail d'un contrat
/// cadre.</summary>
public sealed class ChildOrderRow
{
    private PurchaseOrderDto dto;

    public ChildOrderRow(PurchaseOrderDto dto) => this.dto = dto;

    public string Number => dto.Number ?? "—";
    public string Subject => dto.Subject;
    /// <summary>
    /// Shows the sent date, or the creation date if the order was never sent. The day/month/year
    /// pattern is fixed.
    /// </summary>
    public string DateText => (dto.SentAt ?? dto.CreationTime).ToString("dd/MM/yyyy");
    public string TotalText => Apps.MVVM.Services.Data.Money.Format(dto.TotalInclTax);
    /// <summary>
    /// The localization key is built from the status name.
    /// </summary>
    public string StatusText => Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[
        $"PoStatus_{dto.Status}"];
}
