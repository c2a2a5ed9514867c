using Microsoft.EntityFrameworkCore;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Formatting;
using CytaVex.Print.Documents;

namespace CytaVex.Hr;

/// <summary>
/// The employer's work certificate. The person is re-read on each build so the service length is current.
/// </summary>
public class WorkCertificateDocumentService : AppServiceBase, IWorkCertificateDocumentService
{
    private readonly IRepository<Employee, Guid> _employees;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;

    public WorkCertificateDocumentService(
        IRepository<Employee, Guid> employees,
        IDocumentRenderer renderer,
        IDocumentOutput output,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _employees = employees;
        _renderer = renderer;
        _output = output;
    }

    public async Task OpenAsync(Guid employeeId)
    {
        await _output.OpenAsync(await BuildAsync(employeeId));
    }

    /// <summary>
    /// The work certificate, named after the person's number or name. Service length runs up to the
    /// exit date when the person has left, otherwise up to today.
    /// </summary>
    public async Task<DocumentResult> BuildAsync(Guid employeeId)
    {
        var employee = await _employees.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(candidate => candidate.Id == employeeId)
            ?? throw new AppException("EmployeeNotFound");

        var today = DateTime.Today;
        // A person who has left is counted up to the exit date, so the certificate does not keep
        // growing after departure.
        var until = employee.ExitedAt?.Date ?? today;
        var (years, months) = ServiceLength(employee.HiredAt, until);

        var model = new WorkCertificate
        {
            EmployeeName = employee.FullName,
            Number = employee.Number,
            Position = employee.Position,
            HiredOn = FrenchTypography.LongDate(employee.HiredAt),
            ContractKindKey = ContractKindKey(employee.ContractKind),
            SeniorityKey = SeniorityKey(employee.HiredAt, until),
            SeniorityYears = years,
            SeniorityMonths = months,
            ExitedOn = employee.ExitedAt is { } exitedAt ? FrenchTypography.LongDate(exitedAt) : null,
            IssuedOn = FrenchTypography.LongDate(today),
        };

        // The file name falls back to the full name when the person has no number.
        return await _renderer.RenderAsync("work-certificate", model, Language.French,
            $"attestation-travail-{employee.Number ?? employee.FullName}");
    }

    /// <summary>The template's wording for each contract's nature.</summary>
    public static string ContractKindKey(EmployeeContractKind kind) => kind switch
    {
        EmployeeContractKind.FixedTerm => "contract_fixed_term",
        EmployeeContractKind.Trial => "contract_trial",
        _ => "contract_permanent",
    };

    /// <summary>
    /// Whole years and months between the two dates.
    /// </summary>
    public static (int Years, int Months) ServiceLength(DateTime hiredAt, DateTime until)
    {
        // An exit or until date before hiring yields no service rather than a negative length.
        if (until.Date < hiredAt.Date)
        {
            return (0, 0);
        }

        // Calendar months between the dates, one less when the day of month has not yet been
        // reached: hired 15 March 2020, until 14 June 2023 gives 39 - 1 = 38 months, so 3 years 2
        // months.
        var months = (until.Year - hiredAt.Year) * 12 + until.Month - hiredAt.Month;
        if (until.Day < hiredAt.Day)
        {
            months--;
        }

        // Keeps same-month cases non-negative, such as hired on the 20th and until the 10th of
        // that month.
        months = Math.Max(0, months);
        return (months / 12, months % 12);
    }

    /// <summary>The template's wording for the seniority of the person.</summary>
    public static string SeniorityKey(DateTime hiredAt, DateTime until)
    {
        var (years, months) = ServiceLength(hiredAt, until);
        // Order matters: the specific singular cases for 0 and 1 must precede the wildcard arms or
        // they would never match.
        return (years, months) switch
        {
            (0, 0) => "seniority_less_than_month",
            (0, 1) => "seniority_one_month",
            (0, _) => "seniority_months",
            (1, 0) => "seniority_one_year",
            (1, 1) => "seniority_one_year_one_month",
            (1, _) => "seniority_one_year_months",
            (_, 0) => "seniority_years",
            (_, 1) => "seniority_years_one_month",
            _ => "seniority_years_months",
        };
    }
}
