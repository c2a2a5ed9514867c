/*
 * Builds two outputs from one listing: a printable showcase sheet and a publication bundle made of
 * announcement text and photo files. BuildAsync loads the listing with its pieces and picks photos
 * that have content. The first photo becomes the cover, the rest form the gallery, and detail rows
 * plus a joined facts line go into the template model. OpenAsync renders that sheet, archives its
 * HTML, then hands it to the output port. BuildBundleAsync adds the current company, when there is
 * one, to the text. Static helpers shape facts, composition and price the same way for both
 * outputs.
 */
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Files;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Listings;

public class ListingShowcaseService(
    IRepository<Listing, Guid> listings,
    IRepository<Company.Company, Guid> companies,
    IDocumentRenderer renderer,
    IDocumentOutput output,
    IListingPhotoService photos,
    IFilesService files,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany)
    : AppServiceBase(currentUser, currentCompany), IListingShowcaseService
{
    /// <summary>Au plus six photos par fiche.</summary>
    public const int MaxSheetPhotos = 6;

    /// <summary>
    /// The N format writes the id as 32 hex digits without hyphens, so every archive of one listing
    /// gets the same key.
    /// </summary>
    public static string FileKeyFor(Guid listingId) =>
        $"vitrine-{listingId:N}";

    /// <summary>Compose la fiche vitrine du bien pour l'impression (client).</summary>
    public async Task<DocumentResult> BuildAsync(Guid listingId)
    {
        // Pieces are included because Composition counts them; a missing listing ends the call
        // with the ListingNotFound exception.
        var listing = await listings.GetAll()
                          .AsNoTracking()
                          .Include(l => l.Pieces)
                          .FirstOrDefaultAsync(l => l.Id == listingId)
                      ?? throw new AppException("ListingNotFound");

        // Empty photos are filtered before Take, so they never use up one of the six slots.
        var photoList = (await photos.GetAsync(listingId, true))
                        .Where(photo => (photo.Content is { Length: > 0 })).Take(MaxSheetPhotos).ToList();
        // Null when no photo has content, which leaves CoverDataUri null.
        var cover = photoList.FirstOrDefault();

        var details = new List<ShowcaseFact>();

        // Drops null or blank values, so Details only holds filled-in rows.
        void Add(string key, string? value)
        {
            if (!string.IsNullOrWhiteSpace(value))
                details.Add(new ShowcaseFact(key, value));
        }

        Add("address", listing.Address);
        Add("city", listing.City);
        Add("neighborhood", listing.Neighborhood);
        // Zero or negative areas are skipped. The 0.## format keeps at most two decimals and drops
        // trailing zeros, so 120.00 prints as 120 and 85.50 as 85.5.
        if (listing.Size > 0)
            Add("area", listing.Size.ToString("0.##", FrenchTypography.French) + " m²");
        if (listing.TotalFloors > 0)
            Add("floors", listing.TotalFloors.ToString());
        if (listing.YearBuilt > 0)
            Add("year_built", listing.YearBuilt.ToString());

        // The same facts feed the plain-text announcement. Here they are joined on one line, or
        // set to null when empty so the template can leave the line out.
        var facts = Facts(listing);
        // Price turns an empty price line into null. Photos skips the cover, so the gallery holds
        // at most five images.
        var model = new ListingShowcase
        {
            Name = listing.Name,
            Facts = facts.Count > 0 ? string.Join("  ·  ", facts) : null,
            CoverDataUri = cover?.Content is { Length: > 0 } ? DataUri(cover.ContentType, cover.Content) : null,
            Price = PriceLine(listing) is { Length: > 0 } price ? price : null,
            Description = listing.Description?.Trim(),
            Details = details,
            Photos = photoList.Skip(1).Where(photo => (photo.Content is { Length: > 0 })).Select(photo => DataUri(photo.ContentType, photo.Content!)).ToList(),
        };

        // The sheet is always rendered in French from the listing-showcase template, named after
        // the listing.
        return await renderer.RenderAsync(
            "listing-showcase",
            model,
            Language.French,
            "fiche-vitrine-" + listing.Name);
    }

    /// <summary>Compose la vitrine, l'archive et l'ouvre via le port d'impression.</summary>
    public async Task OpenAsync(Guid listingId)
    {
        // Building first means an unknown listing throws before anything is archived or opened.
        var document = await BuildAsync(listingId);
        // The HTML is stored as UTF-8 without a byte-order mark, labelled with today's date in
        // yyyy-MM-dd form.
        await files.ArchiveGeneratedAsync(
            FileKeyFor(listingId),
            Module.Listing,
            listingId,
            "Showcase",
            $"Fiche vitrine {DateTime.Today:yyyy-MM-dd}",
            new System.Text.UTF8Encoding(false).GetBytes(document.Html),
            ".html");
        await output.OpenAsync(document);
    }

    /// <summary>
    /// The content type is read as a file extension: leading dots are trimmed and case is ignored,
    /// so ".PNG" gives png. Anything else, including null or "jpg", falls back to jpeg.
    /// </summary>
    private static string ImageFormat(string? contentType) =>
        (contentType ?? string.Empty).TrimStart('.').ToLowerInvariant() switch
        {
            "png" => "png",
            "gif" => "gif",
            _ => "jpeg"
        };

    /// <summary>
    /// Embeds the image bytes as base64 so the rendered HTML needs no separate image files.
    /// </summary>
    private static string DataUri(string? contentType, byte[] content) =>
        "data:image/" + ImageFormat(contentType) + ";base64," + Convert.ToBase64String(content);

    /// <summary>Ensemble de publication : annonce texte + jusqu'à <paramref name="maxPhotos"/> photos (liens).</summary>
    public async Task<PublicationBundleDto> BuildBundleAsync(Guid listingId, int maxPhotos = 12)
    {
        var listing = await listings.GetAll().AsNoTracking()
                          .Include(l => l.Pieces)
                          .FirstOrDefaultAsync(l => l.Id == listingId)
                      ?? throw new AppException("ListingNotFound");

        // Stays null when there is no current company id or no matching row, and PublicationText
        // then leaves out the company lines.
        Company.Company? company = null;
        if (CurrentCompany.CompanyId is { } companyId)
            company = await companies.GetAll().AsNoTracking()
                .FirstOrDefaultAsync(c => c.Id == companyId);

        // Math.Max means a maxPhotos of zero or less still allows one photo.
        var photoList = (await photos.GetAsync(listingId, true))
                        .Where(photo => (photo.Content is { Length: > 0 })).Take(Math.Max(1, maxPhotos)).ToList();

        var text = PublicationText(listing, company);
        // The folder name joins the slug and today's date, for example annonce-villa-ete-t3-
        // followed by the date.
        var bundle = new PublicationBundleDto
        {
            FolderName = $"annonce-{Slug(listing.Name)}-{DateTime.Today:yyyy-MM-dd}",
            Text = text
        };
        // The text file is added before the photos, encoded as UTF-8 without a byte-order mark.
        bundle.Files.Add(new PublicationFile("annonce.txt", new System.Text.UTF8Encoding(false).GetBytes(text)));

        // Photo files are numbered from 1 with two digits: 01-photo.jpg, 02-photo.png.
        var index = 1;
        foreach (var photo in photoList)
        {
            // Unlike ImageFormat, any extension is kept as given (lowercased), and only a missing
            // one becomes jpg. Content was checked as non-empty by the filter above.
            var extension = (photo.ContentType ?? string.Empty).TrimStart('.');
            if (extension.Length == 0) extension = "jpg";
            bundle.Files.Add(new PublicationFile($"{index:00}-photo.{extension.ToLowerInvariant()}", photo.Content!));
            index++;
        }

        return bundle;
    }

    /// <summary>
    /// Writes the name, then the facts as dash lines, the description, the price and the company
    /// name and address, with each block followed by a blank line.
    /// </summary>
    private static string PublicationText(Listing listing, Company.Company? company)
    {
        var text = new System.Text.StringBuilder();
        text.AppendLine(listing.Name);
        text.AppendLine();
        var facts = Facts(listing);
        if (facts.Count > 0)
        {
            foreach (var fact in facts)
                text.AppendLine($"- {fact}");
            text.AppendLine();
        }

        if (!string.IsNullOrWhiteSpace(listing.Description))
        {
            text.AppendLine(listing.Description.Trim());
            text.AppendLine();
        }

        if (PriceLine(listing) is { Length: > 0 } price)
        {
            text.AppendLine(price);
            text.AppendLine();
        }

        if (!string.IsNullOrWhiteSpace(company?.Name)) text.AppendLine(company.Name);
        if (!string.IsNullOrWhiteSpace(company?.Address)) text.AppendLine(company.Address);

        // Trailing blank lines are removed so the text ends with exactly one newline.
        return text.ToString().TrimEnd() + Environment.NewLine;
    }

    private static List<string> Facts(Listing listing)
    {
        var facts = new List<string>();
        var composition = Composition(listing);
        if (composition.Length > 0) facts.Add(composition);

        // Distinct compares exactly, so a neighborhood equal to the city is listed once: Centre,
        // null, Centre gives "Centre".
        var location = new[] { listing.Neighborhood, listing.District, listing.City }
            .Where(part => !string.IsNullOrWhiteSpace(part)).Distinct().ToList();
        if (location.Count > 0) facts.Add(string.Join(", ", location));
        if (listing.YearBuilt > 0) facts.Add($"Construit en {listing.YearBuilt}");
        if (listing.IsOffPlan) facts.Add("Vente sur plan");

        return facts;
    }

    /// <summary>« 120 m² · 3 chambres · 2 salons · 2 salles de bain ».</summary>
    private static string Composition(Listing listing)
    {
        // Area uses the same formatting as the sheet's area row.
        var parts = new List<string>();
        if (listing.Size > 0)
            parts.Add(listing.Size.ToString("0.##", FrenchTypography.French) + " m²");

        // A null Pieces collection counts as empty; each type contributes one part with its count.
        foreach (var (type, count) in ListingComposition.Of((listing.Pieces ?? []).Select(piece => piece.Type)))
            parts.Add($"{count} {PieceWord(type, count)}");

        // Returns an empty string when there is no area and no piece, and Facts then skips it.
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// Counts of 0 and 1 take the singular; types not listed fall back to pièce.
    /// </summary>
    private static string PieceWord(ListingPieceType type, int count) => type switch
    {
        ListingPieceType.Bedroom => count > 1 ? "chambres" : "chambre",
        ListingPieceType.LivingRoom => count > 1 ? "salons" : "salon",
        ListingPieceType.Bathroom => count > 1 ? "salles de bain" : "salle de bain",
        ListingPieceType.Kitchen => count > 1 ? "cuisines" : "cuisine",
        ListingPieceType.DiningRoom => count > 1 ? "salles à manger" : "salle à manger",
        ListingPieceType.Office => count > 1 ? "bureaux" : "bureau",
        ListingPieceType.Garage => count > 1 ? "garages" : "garage",
        ListingPieceType.Garden => count > 1 ? "jardins" : "jardin",
        ListingPieceType.Balcony => count > 1 ? "balcons" : "balcon",
        _ => count > 1 ? "pièces" : "pièce",
    };

    private static string PriceLine(Listing listing)
    {
        // For a sale, the actual price is used whenever it is non-null, even when it is zero. In
        // that case no price line is written and the preferred price is not tried.
        string? line = listing.Kind switch
        {
            ListingKindType.Sale when Positive(listing.ActualSellingPrice ?? listing.PreferredSellingPrice) is { } amount
                => "Prix : " + Amount(amount),
            ListingKindType.RentDialy when Positive(listing.RentByDayPrice) is { } amount => "Tarif : " + Amount(amount) + " la nuit",
            ListingKindType.RentMonthly when Positive(listing.RentByMonthPrice) is { } amount => "Loyer : " + Amount(amount) + " par mois",
            _ => null
        };
        // Callers check for a non-empty string, never for null.
        return line ?? string.Empty;
    }

    /// <summary>
    /// Null, zero and negative amounts all become null, so they produce no price.
    /// </summary>
    private static decimal? Positive(decimal? value) => value is > 0 ? value : null;

    private static string Amount(decimal value) => CurrencyFormat.Current.Write(value, FrenchTypography.French);

    /// <summary>Nom de fichier sans accents, invalides ou trop long.</summary>
    private static string Slug(string value)
    {
        // Blank names fall back to bien.
        if (string.IsNullOrWhiteSpace(value)) return "bien";

        var builder = new System.Text.StringBuilder();
        var lowered = value.Trim().ToLowerInvariant();
        foreach (var character in lowered)
        {
            // Only ASCII letters and digits are kept as they are.
            if (char.IsLetterOrDigit(character) && character < 128)
            {
                builder.Append(character);
            }
            else if (char.IsWhiteSpace(character) || character is '-' or '_')
            {
                // Spaces, hyphens and underscores become hyphens; repeated hyphens are collapsed
                // below.
                builder.Append('-');
            }
            else
            {
                // Accented French letters map to their base letter; every other character is
                // dropped. Since the input was lowercased first, É arrives here as é.
                var mapped = character switch
                {
                    'à' or 'â' or 'ä' => 'a',
                    'é' or 'è' or 'ê' or 'ë' => 'e',
                    'î' or 'ï' => 'i',
                    'ô' or 'ö' => 'o',
                    'ù' or 'û' or 'ü' => 'u',
                    'ç' => 'c',
                    _ => '\0'
                };
                if (mapped != '\0') builder.Append(mapped);
            }
        }

        // Example: "Villa Été (T3)" gives villa-ete--t3, which becomes villa-ete-t3 after
        // collapsing.
        var slug = builder.ToString().Trim('-');
        while (slug.Contains("--")) slug = slug.Replace("--", "-");
        // The result is capped at 60 characters; if nothing survived, it falls back to bien.
        return slug.Length == 0 ? "bien" : slug[..Math.Min(60, slug.Length)];
    }
}
