/*
 * Offers a single export dataset: one loan's amortization schedule, with fixed columns and a
 * required loan record argument. BuildAsync checks the requested key and reads the loan id. It
 * then pulls the schedule rows from the loan service and writes each one as an array in column
 * order. Only posted instalments carry an entry reference.
 */
using CytaVex.Exports;
using CytaVex.Execution;

namespace CytaVex.Treasury;

/// <summary>
/// Re-exports a loan's amortization schedule (one loan per file, by the nature of an
/// amortization schedule). Rows come from the loan service.
/// </summary>
public sealed class LoanExportProvider(ILoanService loans) : IExportProvider
{
    public const string ScheduleKey = "treasury.loan-schedule";
    public const string LoanArgument = "loan";

    /// <summary>
    /// The column order here must match the order of the values in each row array that BuildAsync
    /// builds.
    /// </summary>
    private static readonly ExportDataset Schedule = new(
        ScheduleKey, "treasury", "LoanSchedule", "Permissions.Accounting.Loans.View",
        [
            new ExportColumn("number", "Number"),
            new ExportColumn("date", "Date"),
            new ExportColumn("opening_balance", "LoanOpening"),
            new ExportColumn("interest", "LoanInterest"),
            new ExportColumn("principal", "LoanPrincipalPart"),
            new ExportColumn("total", "LoanTotal"),
            new ExportColumn("closing_balance", "LoanClosing"),
            new ExportColumn("entry_reference", "Reference")
        ],
        [ExecutionArgument.Record(LoanArgument, LoanEntityType, "Loan", required: true)]);

    public IReadOnlyList<ExportDataset> Datasets { get; } = [Schedule];

    /// <summary>
    /// Because this is a const, the static Schedule initializer above can use it even though it is
    /// declared later.
    /// </summary>
    private const string LoanEntityType = "loan";

    public async Task<ExportTable> BuildAsync(string key, ExecutionArguments arguments)
    {
        // Keys are compared case-insensitively; any key other than ScheduleKey throws.
        if (!string.Equals(key, ScheduleKey, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Aucun jeu de données ne s'appelle « " + key + " ».");

        // A missing loan argument throws rather than producing an empty export.
        var loanId = arguments.Record(LoanArgument) ?? throw new InvalidOperationException($"Le jeu « {key} » demande : {LoanArgument}.");
        var rows = new List<IReadOnlyList<object?>>();
        foreach (var row in await loans.GetScheduleAsync(loanId))
            rows.Add([
                row.Number, row.Date, row.OpeningBalance, row.Interest,
                row.Principal, row.Total, row.ClosingBalance,
                row.IsPosted ? LoanService.InstalmentReference(loanId, row.Number) : null
            ]);
        return new ExportTable(Schedule, rows);
    }
}
