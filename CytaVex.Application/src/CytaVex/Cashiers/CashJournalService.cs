/*
 * Builds a day or date-range cash journal from cashier records and renders it as a French
 * document. BuildRangeAsync takes the cash position of the day before the range as the opening
 * balance. It loads the non-removed, non-rejected movements in booking order, classifies each as
 * cash in or out, and keeps a running balance. BuildDocumentAsync formats that journal with French
 * number and date formats and passes it to the renderer, and OpenRangeAsync sends the rendered
 * result to the output.
 */
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Domain;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Cashiers;

public class CashJournalService : AppServiceBase, ICashJournalService
{
    private readonly IRepository<Cashier, System.Guid> _cashiers;
    private readonly ICashPositionService _position;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;

    public CashJournalService(IRepository<Cashier, System.Guid> cashiers, ICashPositionService position, IDocumentRenderer renderer, IDocumentOutput output, ICurrentUser currentUser, ICurrentCompany currentCompany) : base(currentUser, currentCompany)
    {
        _cashiers = cashiers;
        _position = position;
        _renderer = renderer;
        _output = output;
    }

    /// <summary>
    /// The cash/bank movements of a single day, shown in the order they were booked:
    /// the opening balance, the cash that came in (collections, bank withdrawals), the cash
    /// that went out (expenditure, bank deposits) and the closing balance.
    /// </summary>
    public Task<CashJournalDto> BuildAsync(System.DateTime day) => BuildRangeAsync(day, day);

    /// <summary>
    /// The cash/bank movements between two dates (inclusive, in either order). The opening
    /// balance is the cash position of the day before the range begins; each movement extends
    /// the running balance.
    /// </summary>
    public async Task<CashJournalDto> BuildRangeAsync(System.DateTime from, System.DateTime to)
    {
        // Only the date part is kept and swapped arguments are reordered, so from 5 March to 2
        // March gives start 2 March and end 5 March.
        var start = from.Date <= to.Date ? from.Date : to.Date;
        var end = from.Date <= to.Date ? to.Date : from.Date;

        var journal = new CashJournalDto
        {
            Date = start,
            EndDate = end,
        };

        // The opening comes from the position as of the day before start, and the loop below then
        // adds each movement from start onward.
        var position = await _position.GetPositionAsync(start.AddDays(-1));
        journal.Opening = position.Cash;

        // The upper bound is midnight after end, exclusive, so records at any time on the last day
        // are included. Records with no cheque status pass, and only rejected cheques are
        // excluded. Ordering by date, then creation time, fixes the sequence the running balance
        // follows.
        var movements = await _cashiers.GetAll()
            .AsNoTracking()
            .Include(c => c.CashierName)
            .Where(c => !c.IsRemoved && c.Date >= start && c.Date < end.AddDays(1)
                && (c.ChequeStatus == null || c.ChequeStatus != ChequeStatus.Rejected))
            .OrderBy(c => c.Date)
            .ThenBy(c => c.CreationTime)
            .ToListAsync();

        var balance = journal.Opening;

        foreach (var receipt in movements)
        {
            // A missing amount becomes zero, and zero or negative amounts are skipped, so they add
            // no line and leave the balance unchanged.
            var amount = receipt.Amount ?? decimal.Zero;
            if (amount <= 0) continue;

            // Deposits and withdrawals count whatever the CashierType. Collection, expenditure and
            // opening count only when CashierType is 0. Every other combination yields (0, 0) and
            // is dropped by the next check.
            var (inFlow, outFlow) = receipt.TransactionType switch
            {
                TransactionType.Deposit => (decimal.Zero, amount),          // versement : sort de caisse
                TransactionType.Withdraw => (amount, decimal.Zero),         // retrait : entre en caisse
                TransactionType.Collection when receipt.CashierType == 0 => (amount, decimal.Zero),
                TransactionType.Expenditure when receipt.CashierType == 0 => (decimal.Zero, amount),
                TransactionType.Opening when receipt.CashierType == 0 => (amount, decimal.Zero),
                _ => (decimal.Zero, decimal.Zero),
            };

            if (inFlow == decimal.Zero && outFlow == decimal.Zero) continue;

            // Example: an opening of 1,000, then a withdrawal of 300 and a deposit of 500, gives
            // line balances of 1,300 and 800.
            balance += inFlow - outFlow;
            journal.Lines.Add(new CashJournalLineDto
            {
                Date = receipt.Date.Date,
                Reference = receipt.Reference ?? string.Empty,
                Label = Label(receipt),
                In = inFlow,
                Out = outFlow,
                Balance = balance,
            });
        }

        // Totals are summed from the kept lines only, so skipped records never affect them.
        journal.TotalIn = journal.Lines.Sum(l => l.In);
        journal.TotalOut = journal.Lines.Sum(l => l.Out);

        return journal;
    }

    /// <summary>
    /// The name is tried first, then the comment, then a French default for the transaction type;
    /// null or whitespace-only values fall through to the next choice.
    /// </summary>
    private static string Label(Cashier receipt)
    {
        if (!string.IsNullOrWhiteSpace(receipt.CashierName?.Name)) return receipt.CashierName.Name!;
        if (!string.IsNullOrWhiteSpace(receipt.Comment)) return receipt.Comment!;
        return receipt.TransactionType switch
        {
            TransactionType.Deposit => "Versement en banque",
            TransactionType.Withdraw => "Retrait de banque",
            TransactionType.Opening => "Solde initial",
            TransactionType.Expenditure => "Dépense",
            _ => "Encaissement",
        };
    }

    private static readonly CultureInfo Money = FrenchTypography.French;

    public async Task OpenRangeAsync(System.DateTime from, System.DateTime to)
        => await _output.OpenAsync(await BuildDocumentAsync(from, to));

    public async Task<DocumentResult> BuildDocumentAsync(System.DateTime from, System.DateTime to)
    {
        var journal = await BuildRangeAsync(from, to);

        // The title, empty-state and totals keys switch between day and range variants according
        // to the journal's IsSingleDay.
        var document = new CytaVex.Print.Documents.CashJournal
        {
            TitleKey = journal.IsSingleDay ? "cash_journal_day" : "cash_journal_range",
            From = FrenchTypography.ShortDate(journal.Date),
            To = FrenchTypography.ShortDate(journal.EndDate),
            IssuedOn = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm", Money),
            Opening = N(journal.Opening),
            Lines = journal.Lines.Select(line => new CytaVex.Print.Documents.CashJournalLine(
                line.Date.ToString("dd/MM", Money), line.Reference, line.Label,
                line.In > decimal.Zero ? N(line.In) : string.Empty,
                line.Out > decimal.Zero ? N(line.Out) : string.Empty,
                N(line.Balance))).ToList(),
            EmptyKey = journal.IsSingleDay ? "cash_journal_empty_day" : "cash_journal_empty_range",
            TotalsKey = journal.IsSingleDay ? "cash_journal_totals_day" : "cash_journal_totals_range",
            TotalIn = N(journal.TotalIn),
            TotalOut = N(journal.TotalOut),
            Closing = N(journal.Closing),
        };

        // The file name carries one date for a single day and both dates for a range.
        return await _renderer.RenderAsync("cash-journal", document, Enums.Language.Fr,
            journal.IsSingleDay
                ? $"brouillard-{journal.Date:yyyy-MM-dd}"
                : $"brouillard-{journal.Date:yyyy-MM-dd}-{journal.EndDate:yyyy-MM-dd}");
    }

    /// <summary>
    /// N2 gives two decimals and the French culture's group and decimal separators.
    /// </summary>
    private static string N(decimal value) => value.ToString("N2", Money);
}
