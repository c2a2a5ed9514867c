/*
 * Loads one apartment with its floor and bloc, type, facade, client, payment schedule with cashier
 * entries, and pictures, then derives its price figures and renders a French fiche from them.
 * OpenAsync builds the document through BuildAsync and passes the result to the output, while
 * BuildAsync can also be called on its own to get the rendered result. Amounts use the current
 * currency format with French culture.
 */
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using CytaVex.Projects;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Apartments;

public class ApartmentFicheDocumentService : AppServiceBase, IApartmentFicheDocumentService
{
    private readonly IRepository<Apartment, Guid> _apartments;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;

    public ApartmentFicheDocumentService(
        IRepository<Apartment, Guid> apartments,
        IDocumentRenderer renderer,
        IDocumentOutput output,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany) : base(currentUser, currentCompany)
    {
        _apartments = apartments;
        _renderer = renderer;
        _output = output;
    }

    public async Task OpenAsync(Guid apartmentId)
    {
        var result = await BuildAsync(apartmentId);
        await _output.OpenAsync(result);
    }

    public async Task<DocumentResult> BuildAsync(Guid apartmentId)
    {
        // The query only reads, so change tracking is skipped. An unknown id throws AppException
        // rather than rendering an empty fiche.
        var apartment = await _apartments.GetAll()
                            .AsNoTracking()
                            .Include(a => a.Floor).ThenInclude(f => f!.Bloc)
                            .Include(a => a.ApartmentType)
                            .Include(a => a.ApartmentFacade)
                            .Include(a => a.Client)
                            .Include(a => a.ScheduleApartment).ThenInclude(s => s.Cashier)
                            .Include(a => a.Pictures)
                            .FirstOrDefaultAsync(a => a.Id == apartmentId)
                        ?? throw new AppException("ApartmentNotFound");

        var price = UnitPricing.Agreed(apartment.Amount, apartment.Size, apartment.Price);
        // A size of zero or less falls back to the stored Price to avoid dividing by zero. For
        // example, an agreed price of 1,500,000 over 120 m² gives 12,500.00.
        var pricePerSqm = apartment.Size > 0 ? Math.Round(price / (decimal)apartment.Size, 2) : apartment.Price;
        // Schedule lines without a cashier entry add nothing, and a null schedule gives zero paid.
        var paid = apartment.ScheduleApartment?.Sum(s => s.Cashier?.Amount ?? 0m) ?? 0m;
        // Sorting by creation time lists the schedule lines in the order they were created.
        var schedule = (apartment.ScheduleApartment ?? new List<ScheduleApartment>())
            .OrderBy(line => line.CreationTime)
            .ToList();

        // Each schedule line is flagged as settled when it has a cashier entry. Remaining is the
        // agreed price minus the amount paid, so it goes negative if more has been paid than the
        // price. Only the first three pictures with non-empty content are embedded, as base64 data
        // URIs.
        var pv = new ApartmentFiche
        {
            Name = apartment.Name,
            IssuedOn = FrenchTypography.LongDate(DateTime.Today),
            Bloc = apartment.Floor?.Bloc?.Name,
            Floor = apartment.Floor?.Name,
            Kind = apartment.ApartmentType?.Name,
            Facade = apartment.ApartmentFacade?.Name,
            Size = apartment.Size.ToString("0.##", FrenchTypography.French) + " m²",
            StatusKey = StatusKey(apartment.Status),
            PricePerSqm = Amount(pricePerSqm),
            TotalPrice = Amount(price),
            BuyerName = apartment.Client is { } client ? $"{client.FirstName} {client.LastName}".Trim() : null,
            BuyerPhone = apartment.Client?.Phone,
            BuyerEmail = apartment.Client?.Email,
            Schedule = schedule.Select(line => new ApartmentScheduleLine(
                line.PaymentType.ToString(),
                FrenchTypography.PercentCompact((decimal)line.Percentage),
                Amount(line.Cashier?.Amount ?? 0m),
                line.Cashier is not null)).ToList(),
            Paid = Amount(paid),
            Remaining = Amount(price - paid),
            Photos = (apartment.Pictures ?? new List<Files.File>())
                .Where(picture => picture.Content is { Length: > 0 })
                .Take(3)
                .Select(picture =>
                    $"data:image/{ImageFormat(picture.ContentType)};base64," +
                    Convert.ToBase64String(picture.Content!))
                .ToList()
        };

        // The template key, the French language and the file name "fiche-lot-" plus the apartment
        // name select and label the output.
        return await _renderer.RenderAsync("apartment-fiche", pv, Language.Fr, $"fiche-lot-{apartment.Name}");
    }

    /// <summary>Maps the project status to the fiche strip's `unit_*` vocabulary.</summary>
    public static string StatusKey(Status status) => status switch
    {
        Status.Booked => "unit_booked",
        Status.Sold => "unit_sold",
        _ => "unit_available"
    };

    /// <summary>
    /// The content type is read as a file extension, with any leading dots trimmed and case
    /// ignored, so ".PNG" becomes "png". Null or any other value is labelled jpeg.
    /// </summary>
    private static string ImageFormat(string? contentType) =>
        (contentType ?? string.Empty).TrimStart('.').ToLowerInvariant() switch
        {
            "png" => "png",
            "gif" => "gif",
            _ => "jpeg"
        };

    private static string Amount(decimal value) =>
        CurrencyFormat.Current.Write(value, FrenchTypography.French);
}
