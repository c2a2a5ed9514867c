using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Modules.Accounting.ViewModels;

/*
 * MODULE ACCOUNTING — INVOICE SHEET LINE ROW
 * ==========================================
 * Résumé : ligne du tableau de lignes de la facture (désignation, quantité, PU,
 *          TVA, montant HT, total TTC).
 *
 * # DÉVELOPPEURS
 *   Le montant HT n'est pas recalculé ici : la ligne arrive déjà calculée
 *   (AmountExclTax) via le DTO InvoiceLineDto.
 *   Montants, pourcentage TVA et quantité passent par les helpers Money et
 *   Percent et la culture de LanguageLocalizer.
 */
public sealed class InvoiceSheetLineRow
{
    /// <summary>
    /// Only the DTO is kept; every text property formats on read, so a change of app culture shows
    /// on the next binding refresh.
    /// </summary>
    CytaVex.Accounting.InvoiceLineDto line;

    public InvoiceSheetLineRow(CytaVex.Accounting.InvoiceLineDto dto)
        => line = dto;

    /* Désignation (vide quand la ligne n'en porte pas). */
    public string Designation => line.Description ?? string.Empty;

    /* Quantité (culture de l'app) et prix unitaire. */
    public string QuantityText => line.Quantity.ToString("N2", LanguageLocalizer.Instance.Culture);

    /// <summary>
    /// Unit price and both amounts use the app's exact money format, not the .NET default, and are
    /// never recomputed from quantity times price.
    /// </summary>
    public string UnitPriceText => Money.Exact(line.UnitPrice);

    /* Taux de TVA formaté en pourcentage. */
    public string VatText => Percent.Format(line.VatRate, 0);

    /* Montant HT et total TTC de la ligne. */
    public string AmountExclTaxText => Money.Exact(line.AmountExclTax);

    /// <summary>
    /// The line total is taken from AmountInclTax as sent, so rounding matches the stored invoice.
    /// </summary>
    public string TotalText => Money.Exact(line.AmountInclTax);
}
