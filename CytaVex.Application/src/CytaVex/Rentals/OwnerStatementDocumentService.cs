/*
 * Builds the French owner statement document for one owner over a date range. The account service
 * supplies every figure, and the client record is used only when the statement has no owner name.
 * Each date and amount is turned into display text before the model goes to the renderer.
 * BuildAsync returns the rendered result, and OpenAsync builds the same result and passes it to
 * the document output.
 */
using CytaVex.Clients;
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Rentals;

/// <summary>
/// Relevé de gérance : l’état des comptes d’un bailleur sur une période,
/// composé avec les frais qui en sont la charge.
/// </summary>
public class OwnerStatementDocumentService : AppServiceBase, IOwnerStatementDocumentService
{
    private readonly IOwnerAccountService _accounts;
    private readonly IRepository<Client, Guid> _clients;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;

    public OwnerStatementDocumentService(IOwnerAccountService accounts,
        IRepository<Client, Guid> clients,
        IDocumentRenderer renderer,
        IDocumentOutput output,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _accounts = accounts;
        _clients = clients;
        _renderer = renderer;
        _output = output;
    }

    /// <inheritdoc />
    public async Task OpenAsync(Guid ownerId, DateTime from, DateTime to)
    {
        var result = await BuildAsync(ownerId, from, to);
        await _output.OpenAsync(result);
    }

    /// <inheritdoc />
    public async Task<DocumentResult> BuildAsync(Guid ownerId, DateTime from, DateTime to)
    {
        var statement = await _accounts.GetStatementAsync(ownerId, from, to);

        var owner = await _clients.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(client => client.Id == ownerId);
        // The statement's own name wins. When it is blank, the name falls back to first and last
        // name. If no client is found, the null parts join into a single space, which Trim turns
        // into an empty name.
        var name = string.IsNullOrWhiteSpace(statement.OwnerName)
            ? (owner?.FirstName + " " + owner?.LastName).Trim()
            : statement.OwnerName!;

        var model = new OwnerStatement
        {
            OwnerName = name,
            From = FrenchTypography.LongDate(statement.From),
            To = FrenchTypography.LongDate(statement.To),
            OpeningBalance = Money(statement.OpeningBalance),
            Lines = statement.Lines.Select(Line).ToList(),
            Collected = Money(statement.Collected),
            Fees = Money(statement.Fees),
            PaidOut = Money(statement.PaidOut),
            ClosingBalance = Money(statement.ClosingBalance),
        };

        // The file name is keyed on the month of the period end, so two statements ending in the
        // same month get the same name.
        return await _renderer.RenderAsync("owner-statement", model, Language.French,
            $"gerance-{statement.To:yyyy-MM}");
    }

    /// <summary>
    /// A missing period gives null. Fee lines carry their percentage as the nature argument,
    /// written with at most two decimals and no trailing zeros (8.50 gives 8.5, 10 gives 10), using
    /// the current culture's separator. Other kinds pass null.
    /// </summary>
    private static OwnerStatementLine Line(OwnerLedgerLineDto line) => new(
        Date: FrenchTypography.ShortDate(line.Date),
        Period: line.Period?.ToString("MM/yyyy"),
        Property: line.ListingName,
        NatureKey: NatureKey(line.Kind),
        NatureArgument: line.Kind == OwnerLedgerKind.Fee ? line.FeePercent.ToString("0.##") : null,
        Collected: Cell(line, OwnerLedgerKind.Collected),
        Fees: Cell(line, OwnerLedgerKind.Fee),
        Payout: Cell(line, OwnerLedgerKind.Payout)
    );

    // Chaque opération n’alimente qu’une de ses trois colonnes ; les deux
    // autres restent vides.
    private static string Cell(OwnerLedgerLineDto line, OwnerLedgerKind kind)
        => line.Kind == kind ? Money(line.Amount) : string.Empty;

    /// <summary>Clé de nature de l’opération, résolue côté moteur.</summary>
    public static string NatureKey(OwnerLedgerKind kind) => kind switch
    {
        OwnerLedgerKind.Collected => "owner_rent_collected",
        OwnerLedgerKind.Fee => "owner_fee_retained",
        _ => "owner_payout",
    };

    private static string Money(decimal amount)
        => CurrencyFormat.Current.Write(amount, FrenchTypography.French);
}
