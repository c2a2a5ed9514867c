/*
 * Builds a printable inventory for one site from the valued stock rows that the stock service
 * returns for the given carrier. Each quantity is written with its unit, and each amount goes
 * through the current currency format, both in French culture. The row values are summed into a
 * total, and the model is rendered through the "site-stock" template. OpenAsync builds the
 * document and passes it to the document output.
 */
using global::CytaVex.Carriers;
using global::CytaVex.Company;
using global::CytaVex.Domain;
using global::CytaVex.Enums;
using global::CytaVex.Formatting;
using global::CytaVex.Print.Documents;

namespace CytaVex.Chantier;

/// <summary>L'inventaire d'un chantier en document imprimé.</summary>
public class SiteStockDocumentService : AppServiceBase, ISiteStockDocumentService
{
    private readonly ISiteStockService _stock;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;

    public SiteStockDocumentService(
        ISiteStockService stock,
        IDocumentRenderer renderer,
        IDocumentOutput output,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _stock = stock;
        _renderer = renderer;
        _output = output;
    }

    public async Task OpenAsync(CarrierRef carrier, string siteName)
    {
        await _output.OpenAsync(await BuildAsync(carrier, siteName));
    }

    public async Task<DocumentResult> BuildAsync(CarrierRef carrier, string siteName)
    {
        var rows = await _stock.GetStockAsync(carrier);

        var model = new SiteStock
        {
            SiteName = siteName,
            AsOf = FrenchTypography.LongDate(DateTime.Today),
            Lines = rows.Select(row => new SiteStockLine(
                    ArticleName: row.ArticleName,
                    Family: row.Family,
                    Quantity: $"{row.Quantity.ToString("0.###", Fr)} {row.Unit}".Trim(),
                    AverageCost: Amount(row.AverageCost),
                    Value: Amount(row.Value)))
                .ToList(),
            Total = Amount(rows.Sum(row => row.Value)),
        };

        // The site name goes into the output name unchanged, after "inventaire-".
        return await _renderer.RenderAsync("site-stock", model, Language.Fr, $"inventaire-{siteName}");
    }

    private static string Amount(decimal value)
    {
        return CurrencyFormat.Current.Write(value, Fr);
    }

    /// <summary>
    /// This static culture is shared by the quantity format and by Amount.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Fr = FrenchTypography.French;
}
