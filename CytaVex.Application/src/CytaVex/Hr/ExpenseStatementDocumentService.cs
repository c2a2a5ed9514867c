/*
 * Builds and opens one employee's monthly expense statement. BuildAsync loads the employee without
 * change tracking and fetches that month's expenses. It shapes them into an ExpenseStatement with
 * French dates, status keys and amounts, then renders the "expense-statement" template in French.
 * OpenAsync sends the rendered result to the document output.
 */
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Hr;

public class ExpenseStatementDocumentService : AppServiceBase, IExpenseStatementDocumentService
{
    private readonly IExpenseService _expenses;
    private readonly IRepository<Employee, Guid> _employees;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;

    /// <summary>One employee's month of expenses — the reimbursement record.</summary>
    public ExpenseStatementDocumentService(
        IExpenseService expenses,
        IRepository<Employee, Guid> employees,
        IDocumentRenderer renderer,
        IDocumentOutput output,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany) : base(currentUser, currentCompany)
    {
        _expenses = expenses;
        _employees = employees;
        _renderer = renderer;
        _output = output;
    }

    public async Task OpenAsync(Guid employeeId, int year, int month)
        => await _output.OpenAsync(await BuildAsync(employeeId, year, month));

    public async Task<DocumentResult> BuildAsync(Guid employeeId, int year, int month)
    {
        // The employee, with the RIB to reimburse them on.
        var employee = await _employees.GetAll()
            .AsNoTracking()
            .FirstOrDefaultAsync(candidate => candidate.Id == employeeId)
            ?? throw new AppException("EmployeeNotFound");

        // An invalid year or month makes the DateTime constructor throw before any expenses are
        // fetched.
        var monthStart = new DateTime(year, month, 1);
        // Passes the first and last calendar day of the month: adding one month and taking away
        // one day lands on the 28th, 29th, 30th or 31st as the month requires.
        var rows = await _expenses.GetExpensesAsync(employeeId, monthStart, monthStart.AddMonths(1).AddDays(-1));

        var statement = new ExpenseStatement
        {
            EmployeeName = $"{employee.FirstName} {employee.LastName}".Trim(),
            Number = employee.Number,
            MonthName = FrenchTypography.LongMonth(monthStart),
            Rib = employee.Rib,
            Lines = rows.OrderBy(row => row.Date).Select(row => new ExpenseStatementLine(
                FrenchTypography.ShortDate(row.Date),
                row.CategoryName,
                row.Note,
                StatusKey(row.Status),
                Amount(row.Amount))).ToList(),
            // Everything but the rejected expenses — not paid only.
            Total = Amount(rows.Where(row => row.Status != ExpenseStatus.Rejected).Sum(row => row.Amount)),
        };
        // The file name uses the employee number, falling back to the last name when it is null,
        // and pads the month to two digits, so month 3 gives "03".
        return await _renderer.RenderAsync("expense-statement", statement, Language.French, $"frais-{employee.Number ?? employee.LastName}-{year}-{month:D2}");
    }

    /// <summary>
    /// Every status not listed, Reimbursed included, falls to the reimbursed key.
    /// </summary>
    public static string StatusKey(ExpenseStatus status) => status switch
    {
        ExpenseStatus.Submitted => "expense_submitted",
        ExpenseStatus.Approved => "expense_validated",
        ExpenseStatus.Rejected => "expense_rejected",
        _ => "expense_reimbursed",
    };

    private static string Amount(decimal value) => CurrencyFormat.Current.Write(value, FrenchTypography.French);
}
