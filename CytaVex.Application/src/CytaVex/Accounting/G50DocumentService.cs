/*
 * Builds and opens the printable monthly G50 VAT declaration. OpenAsync fetches the month's
 * figures from the VAT service, BuildAsync turns them into a model of preformatted French strings,
 * and the renderer produces the document that the output opens.
 */
using global::CytaVex.Company;
using global::CytaVex.Enums;
using global::CytaVex.Formatting;
using global::CytaVex.Print.Documents;

namespace CytaVex.Accounting;

/// <summary>Renders the G50 declaration of a month from the VAT figures of the journal.</summary>
public class G50DocumentService : AppServiceBase, IG50DocumentService
{
    private static readonly System.Globalization.CultureInfo Fr = FrenchTypography.French;

    private readonly IVatAppService _vat;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;

    public G50DocumentService(
        IVatAppService vat,
        IDocumentRenderer renderer,
        IDocumentOutput output,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _vat = vat;
        _renderer = renderer;
        _output = output;
    }

    public async Task OpenAsync(int year, int month) =>
        await _output.OpenAsync(await BuildAsync(await _vat.GetG50Async(year, month)));

    public async Task<DocumentResult> BuildAsync(G50DeclarationDto g50)
    {
        // Every amount is formatted as text with the current currency format in French culture.
        // Rates are shown as percentages with no decimals. Payable is written as an absolute
        // value, and IsCredit tells whether it is a credit or an amount due.
        var model = new G50Declaration
        {
            Period = g50.Period,
            CompanyName = g50.CompanyName,
            Nif = g50.Nif,
            Nis = g50.Nis,
            ArticleImposition = g50.ArticleImposition,
            RegistreCommerce = g50.RegistreCommerce,
            Address = g50.Address,
            Lines = g50.Collected.Select(line => new G50Row(
                    FrenchTypography.Percent(line.Rate, Fr, 0), Amount(line.TurnoverExclTax), Amount(line.Tax)))
                .ToList(),
            TotalCollected = Amount(g50.TotalCollected),
            Deductible = Amount(g50.Deductible),
            PreviousCredit = Amount(g50.PreviousCredit),
            Payable = Amount(Math.Abs(g50.Payable)),
            IsCredit = g50.IsCredit,
        };
        // The month is padded to two digits, so month 3 gives "03" in the file name.
        return await _renderer.RenderAsync(DocumentKeys.G50, model, Language.Fr, $"g50-{g50.Year}-{g50.Month:D2}");
    }

    private static string Amount(decimal value) => CurrencyFormat.Current.Write(value, Fr);
}
