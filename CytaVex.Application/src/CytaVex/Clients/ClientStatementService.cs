/*
 * Builds a client's payment statement and renders it as a French document. BuildAsync loads the
 * client, then the latest apartment, premise and parking schedules with their cashier receipts,
 * and passes each kind to AddProperties with lambdas that read names, prices and schedule fields.
 * Units the client co-owns come from the buyer service and are appended as single summary lines.
 * BuildDocumentAsync turns that DTO into a string-only print model, mapping French kind and line
 * labels back to template keys through KindKey and LabelKey. OpenAsync renders the document and
 * hands it to the output.
 */
using System.Globalization;
using CytaVex.Crm;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;
using CytaVex.Enums;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using CytaVex.Projects;

namespace CytaVex.Clients;

/// <summary>Lists every unit a client buys and sorts out what he still owes - each tranche a date, an amount, and the cashier receipts struck against it.</summary>
public class ClientStatementService(
    IRepository<Client, Guid> clients,
    IRepository<ScheduleApartment, Guid> apartmentSchedules,
    IRepository<SchedulePremise, Guid> premiseSchedules,
    IRepository<ScheduleParking, Guid> parkingSchedules,
    IUnitBuyerService buyers,
    IDocumentRenderer renderer,
    IDocumentOutput output,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany)
    : AppServiceBase(currentUser, currentCompany), IClientStatementService
{
    /// <summary>
    /// Culture used by N, so every amount on the printed statement follows French number
    /// formatting.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Money = CytaVex.Formatting.FrenchTypography.French;

    public async Task<ClientStatementDto> BuildAsync(Guid clientId)
    {
        // Read-only lookup; an unknown id stops the whole statement with an AppException.
        var client = await clients.GetAll().AsNoTracking().FirstOrDefaultAsync(c => c.Id == clientId) ?? throw new AppException("Client not found.");
        var statement = new ClientStatementDto { ClientName = client.FullName, Phone = client.Phone ?? string.Empty };

        // Only the latest version of each schedule row is used. Apartment and Cashier are loaded
        // here because the lambdas below read them.
        var apartmentSchedulesOfClient = await apartmentSchedules.GetAll()
            .AsNoTracking()
            .Include(s => s.Apartment)
            .Include(s => s.Cashier)
            .Where(s => s.ClientId == clientId && s.IsLatestSchedule)
            .ToListAsync();
        // Rows whose apartment did not load are dropped, and the rest are grouped so each
        // apartment becomes one property. Its agreed price comes from UnitPricing.Agreed, using
        // the first row's apartment amount, size and price.
        AddProperties(statement, "Appartement",
            apartmentSchedulesOfClient.Where(s => s.Apartment != null).GroupBy(s => s.ApartmentId),
            group => group.First().Apartment!.Name,
            group => UnitPricing.Agreed(group.First().Apartment!.Amount, group.First().Apartment!.Size, group.First().Apartment!.Price),
            s => (s.PaymentStatus, s.PendingPaymentDate, s.PendingAmount, s.Percentage,
                  s.Cashier?.Date, s.Cashier?.Amount, s.Cashier?.Reference));

        var premiseSchedulesOfClient = await premiseSchedules.GetAll()
            .AsNoTracking()
            .Include(s => s.Premise)
            .Include(s => s.Cashier)
            .Where(s => s.ClientId == clientId && s.IsLatestSchedule)
            .ToListAsync();
        // A premise with no TotalPrice is priced at 0, so its unpaid lines fall back to 0 unless a
        // PendingAmount is set.
        AddProperties(statement, "Local",
            premiseSchedulesOfClient.Where(s => s.Premise != null).GroupBy(s => s.PremiseId),
            group => group.First().Premise!.Name,
            group => group.First().Premise!.TotalPrice ?? 0,
            s => (s.PaymentStatus, s.PendingPaymentDate, s.PendingAmount, s.Percentage,
                  s.Cashier?.Date, s.Cashier?.Amount, s.Cashier?.Reference));

        var parkingSchedulesOfClient = await parkingSchedules.GetAll()
            .AsNoTracking()
            .Include(s => s.Parking)
            .Include(s => s.Cashier)
            .Where(s => s.ClientId == clientId && s.IsLatestSchedule)
            .ToListAsync();
        AddProperties(statement, "Parking",
            parkingSchedulesOfClient.Where(s => s.Parking != null).GroupBy(s => s.ParkingId),
            group => group.First().Parking!.Name,
            group => group.First().Parking!.TotalPrice ?? 0,
            s => (s.PaymentStatus, s.PendingPaymentDate, s.PendingAmount, s.Percentage,
                  s.Cashier?.Date, s.Cashier?.Amount, s.Cashier?.Reference));

        // Co-owned units carry no schedule lines. Each becomes one property priced at the client's
        // share, with a single "Versements" line only when something has been paid. Any kind other
        // than premise or parking is labelled as an apartment.
        foreach (var share in await buyers.GetForClientAsync(clientId))
        {
            var kind = share.Kind switch
            {
                PropertyKind.Premise => "Local",
                PropertyKind.Parking => "Parking",
                _ => "Appartement",
            };
            statement.Properties.Add(new StatementPropertyDto
            {
                Kind = kind,
                Name = $"{share.UnitName} (quote-part {FrenchTypography.PercentCompact(share.SharePercent)})",
                TotalPrice = share.ShareAmount,
                Lines = share.Paid > 0 ? new List<StatementLineDto> { new() { Label = "Versements", Paid = share.Paid } } : []
            });
        }

        return statement;
    }

    private static void AddProperties<TSchedule, TKey>(
        ClientStatementDto statement, string kind,
        IEnumerable<IGrouping<TKey, TSchedule>> groups,
        Func<IGrouping<TKey, TSchedule>, string> name,
        Func<IGrouping<TKey, TSchedule>, decimal> totalPrice,
        Func<TSchedule, (PaymentStatus Status, DateTime? PendingPaymentDate, decimal? PendingAmount, double Percentage, DateTime? ReceiptDate, decimal? ReceiptAmount, string? Reference)> read)
    {
        // Captured once, so every line in the statement is judged overdue against the same date.
        var today = DateTime.Today;
        foreach (var group in groups)
        {
            var propertyDto = new StatementPropertyDto { Kind = kind, Name = name(group), TotalPrice = totalPrice(group) };
            foreach (var schedule in group)
            {
                var r = read(schedule);
                // A paid schedule becomes a payment line: it is dated by the receipt, or by the
                // due date when there is none, and it has no amount due. An unpaid one becomes an
                // instalment. Its due amount is PendingAmount, or else the percentage of the unit
                // price, e.g. 10 % of 250000 gives 25000.00. It is overdue only if its date is
                // before today.
                var paid = r.Status == PaymentStatus.Paid;
                propertyDto.Lines.Add(new StatementLineDto
                {
                    Date = paid ? r.ReceiptDate ?? r.PendingPaymentDate : r.PendingPaymentDate,
                    Label = paid ? "Versement" : "Échéance",
                    Reference = paid ? r.Reference ?? string.Empty : string.Empty,
                    Due = paid
                        ? 0
                        : r.PendingAmount ?? Math.Round(propertyDto.TotalPrice * (decimal)r.Percentage / 100m, 2),
                    Paid = paid ? r.ReceiptAmount ?? 0 : 0,
                    IsOverdue = !paid && r.PendingPaymentDate is { } due && due.Date < today
                });
            }
            // Lines are sorted by date, with undated lines placed last through MaxValue. Because
            // OrderBy is stable, lines on the same date keep their schedule order.
            propertyDto.Lines = propertyDto.Lines.OrderBy(l => l.Date ?? DateTime.MaxValue).ToList();
            statement.Properties.Add(propertyDto);
        }
    }

    public async Task OpenAsync(Guid clientId)
        => await output.OpenAsync(await BuildDocumentAsync(clientId));

    /// <summary>
    /// The printed model holds only strings. A missing line date shows "—" and zero amounts print
    /// as blanks. Property and statement totals come from the DTO's own Paid, Outstanding and
    /// TotalPrice.
    /// </summary>
    public async Task<DocumentResult> BuildDocumentAsync(Guid clientId)
    {
        var data = await BuildAsync(clientId);
        var model = new ClientStatement
        {
            ClientName = data.ClientName,
            Phone = data.Phone,
            IssuedOn = FrenchTypography.ShortDate(DateTime.Now),
            Properties = data.Properties.Select(property => new ClientStatementProperty(
                    KindKey(property.Kind),
                    property.Name,
                    N(property.TotalPrice),
                    N(property.Paid),
                    N(property.Outstanding),
                    property.Lines.Select(line => new ClientStatementLine(
                        line.Date is { } d ? FrenchTypography.ShortDate(d) : "—",
                        LabelKey(line.Label),
                        line.Reference,
                        line.Due > 0 ? N(line.Due) : string.Empty,
                        line.Paid > 0 ? N(line.Paid) : string.Empty,
                        line.IsOverdue)).ToList()))
                .ToList(),
            TotalPrice = N(data.TotalPrice),
            TotalPaid = N(data.TotalPaid),
            Outstanding = N(data.Outstanding)
        };
        // Renders the "client-statement" template in French, with a file name built from the
        // client's name.
        return await renderer.RenderAsync(
            "client-statement", model, Language.French, $"releve-{data.ClientName}");
    }

    /// <summary>
    /// These kind strings must match the ones BuildAsync writes; any unknown kind falls back to the
    /// apartment key.
    /// </summary>
    private static string KindKey(string kind) => kind switch
    {
        "Local" => "kind_premise",
        "Parking" => "kind_parking",
        _ => "kind_apartment",
    };

    /// <summary>
    /// "Versement" from AddProperties falls to the default key, while "Versements" from co-owned
    /// units gets its own key.
    /// </summary>
    private static string LabelKey(string label) => label switch
    {
        "Échéance" => "statement_instalment",
        "Versements" => "statement_payments",
        _ => "statement_payment",
    };

    /// <summary>
    /// Formats with two decimals in the French culture from Money.
    /// </summary>
    private static string N(decimal value) => value.ToString("N2", Money);
}
