using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Cashiers.Dtos;

namespace CytaVex.Modules.Accounting.ViewModels;

/*
 * MODULE ACCOUNTING — INVOICE SETTLEMENT ROW
 * ==========================================
 * Résumé : ligne du tableau des encaissements imputés d'une facture client
 *          affichée (sheet sur IInvoiceApi).
 *
 * # DÉVELOPPEURS
 *   Les montants passent par notre format HTG (Money.Exact), jamais le défaut
 *   .NET.
 */
public sealed class InvoiceSettlementRow
{

    /// <summary>
    /// Dto stays public so the view can reach the raw settlement, whose Id opens the payment.
    /// </summary>
    public InvoiceSettlementRow(InvoiceSettlementDto dto) => Dto = dto;

    /* Source : la ligne d'encaissement brute (Id = le règlement à ouvrir). */
    public InvoiceSettlementDto Dto { get; }

    /* Date d'encaissement (format local, culture de l'app). */
    public string DateText => Dto.Date.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);

    /* Moyen d'encaissement (libellé localisé à partir du nom du moyen). */
    public string MeansLabel => LanguageLocalizer.Instance[Dto.Means.ToString()];

    /* N° de pièce (— quand le moyen n'en porte pas). */
    public string PieceNumber => string.IsNullOrWhiteSpace(Dto.PieceNumber) ? "—" : Dto.PieceNumber;

    /* Montant encaissé en HTG exact. */
    public string ReceivedText => Money.Exact(Dto.Received);

    /* Droit de timbre de l'encaissement : visible seulement quand il y en a un. */
    public bool HasStampDuty => Dto.StampDuty != 0;

    /// <summary>
    /// The format resource must hold a {0} placeholder for the formatted stamp duty; bind it only
    /// where HasStampDuty is true.
    /// </summary>
    public string StampDutyText => string.Format(LanguageLocalizer.Instance["InvoiceStampDutyFormat"], Money.Exact(Dto.StampDuty));

    /* Montant imputé à la facture, en HTG exact. */
    public string AmountText => Money.Exact(Dto.Amount);
}
