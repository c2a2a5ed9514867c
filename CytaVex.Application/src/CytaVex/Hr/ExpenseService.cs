using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Lists;
using CytaVex.Validations;

using Microsoft.EntityFrameworkCore;

namespace CytaVex.Hr;

/// <summary>
///     Expense claims: an amount an employee asks back, filed under a category, checked
///     against the justification threshold and the monthly ceiling of the policy, sent for
///     validation, then rejected or reimbursed through the cash-box.
/// </summary>
public class ExpenseService : AppServiceBase, IExpenseService
{
    private static readonly string[] DefaultCategories = new[] { "Carburant", "Mission", "Fournitures", "Autre" };

    /// <summary>
    ///     Guards the lazy seeding of the categories and of the policy, so that two calls
    ///     arriving at the same moment do not both write the same rows.
    /// </summary>
    private static readonly SemaphoreSlim SeedGate = new(1, 1);

    /// <summary>
    ///     The list's order: by date by default, newest first, the id keeping it deterministic;
    ///     the list may also be sorted by date, note, status or amount.
    /// </summary>
    private static readonly SortKeyMap<Expense> Order = SortKeyMap<Expense>
        .KeyedBy("Date", expense => expense.Id)
        .DescendingByDefault()
        .Add("Date", expense => expense.Date)
        .Add("Note", expense => expense.Note)
        .Add("Status", expense => expense.Status)
        .Add("Amount", expense => expense.Amount);

    private readonly IRepository<ExpenseCategory, Guid> _categories;
    private readonly ICashierAppService _cashiers;
    private readonly IRepository<Expense, Guid> _expenses;
    private readonly IRepository<Employee, Guid> _employees;
    private readonly IRepository<ExpensePolicy, Guid> _policies;
    private readonly IValidationService _validations;
    private readonly IUnitOfWork _unitOfWork;

    public ExpenseService(
        IRepository<ExpenseCategory, Guid> categories,
        IRepository<ExpensePolicy, Guid> policies,
        IRepository<Expense, Guid> expenses,
        IRepository<Employee, Guid> employees,
        ICashierAppService cashiers,
        IValidationService validations,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _categories = categories;
        _policies = policies;
        _expenses = expenses;
        _employees = employees;
        _cashiers = cashiers;
        _validations = validations;
        _unitOfWork = unitOfWork;
    }

    public async Task<List<ExpenseCategoryDto>> GetCategoriesAsync(bool includeInactive = false)
    {
        await EnsureCategoriesAsync();

        var categories = await _categories.GetAll()
            .AsNoTracking()
            .Where(category => includeInactive || category.IsActive)
            .OrderBy(category => category.Name)
            .ToListAsync();

        return categories.Select(category => new ExpenseCategoryDto
        {
            Id = category.Id,
            Name = category.Name,
            IsActive = category.IsActive,
        }).ToList();
    }

    public async Task<ExpensePolicyDto> GetPolicyAsync()
    {
        var policy = await EnsurePolicyAsync();
        return new ExpensePolicyDto
        {
            JustificationThreshold = policy.JustificationThreshold,
            MonthlyCeiling = policy.MonthlyCeiling,
        };
    }

    public async Task<ExpensePolicyDto> SavePolicyAsync(decimal justificationThreshold, decimal? monthlyCeiling)
    {
        // A zero threshold is allowed and means any amount above zero needs a file; a null ceiling
        // removes the monthly check.
        if (justificationThreshold < decimal.Zero)
        {
            throw new AppException("ExpensePolicyInvalid");
        }

        var policy = await EnsurePolicyAsync();
        // The policy from EnsurePolicyAsync is read without tracking, so the row is loaded again
        // to let the save write the change.
        var tracked = await _policies.FirstOrDefaultAsync(candidate => candidate.Id == policy.Id);
        tracked.JustificationThreshold = justificationThreshold;
        tracked.MonthlyCeiling = monthlyCeiling;
        await _unitOfWork.SaveChangesAsync();

        return new ExpensePolicyDto
        {
            JustificationThreshold = tracked.JustificationThreshold,
            MonthlyCeiling = tracked.MonthlyCeiling,
        };
    }

    public async Task<List<ExpenseDto>> GetExpensesAsync(Guid? employeeId = null, DateTime? from = null, DateTime? to = null)
    {
        var expenses = await Filtered(employeeId, from, to)
            .OrderByDescending(expense => expense.Date)
            .ToListAsync();

        return await NamedAsync(expenses);
    }

    public async Task<PagedExpensesDto> GetPagedAsync(PagedExpensesRequestDto input)
    {
        var query = Filtered(input.EmployeeId, input.From, input.To);
        // Count and sum run on the filtered query before paging, so they describe every match, not
        // just the page.
        var total = await query.CountAsync();

        // The amount asked back comes over the whole of what the filter caught, the page
        // or not. What is written off is not asked back, so it does not count.
        var amount = (await query
            .Where(expense => expense.Status != ExpenseStatus.Rejected)
            .SumAsync(expense => (decimal?)expense.Amount)) ?? decimal.Zero;

        // Skip and Take come after ordering, so paging follows the requested sort or the default
        // newest-first by date.
        var page = await Order.Apply(query, input)
            .Skip(input.SkipCount)
            .Take(input.MaxResultCount)
            .ToListAsync();

        return new PagedExpensesDto
        {
            TotalCount = total,
            Total = amount,
            Items = await NamedAsync(page),
        };
    }

    private IQueryable<Expense> Filtered(Guid? employeeId, DateTime? from, DateTime? to)
    {
        // No tracking: the listings only read, and the entities are mapped straight into DTOs.
        var expenses = _expenses.GetAll().AsNoTracking();

        if (employeeId.HasValue)
        {
            var wanted = employeeId.Value;
            expenses = expenses.Where(expense => expense.EmployeeId == wanted);
        }

        if (from.HasValue)
        {
            var begin = from.Value;
            expenses = expenses.Where(expense => expense.Date >= begin);
        }

        if (to.HasValue)
        {
            var end = to.Value;
            // The upper bound is inclusive; a `to` carrying a time of day still matches that day
            // because stored dates have no time part.
            expenses = expenses.Where(expense => expense.Date <= end);
        }

        return expenses;
    }

    private async Task<List<ExpenseDto>> NamedAsync(List<Expense> expenses)
    {
        // Who and for what, so the page reads as a list and not as two guids.
        var employeeIds = expenses.Select(expense => expense.EmployeeId).Distinct().ToList();
        var categoryIds = expenses.Select(expense => expense.CategoryId).Distinct().ToList();

        var employees = await _employees.GetAll().AsNoTracking()
            .Where(employee => employeeIds.Contains(employee.Id))
            .ToDictionaryAsync(employee => employee.Id, employee => (employee.FirstName + " " + employee.LastName).Trim());

        var categories = await _categories.GetAll().AsNoTracking()
            .Where(category => categoryIds.Contains(category.Id))
            .ToDictionaryAsync(category => category.Id, category => category.Name);

        // An employee or category missing from the lookup maps to an empty name rather than
        // failing the listing.
        return expenses.Select(expense => Map(expense,
            employees.GetValueOrDefault(expense.EmployeeId, string.Empty),
            categories.GetValueOrDefault(expense.CategoryId, string.Empty))).ToList();
    }

    public async Task<ExpenseDto> SubmitAsync(SubmitExpenseDto input)
    {
        // Zero and negative amounts are refused; the ceiling sum assumes positive amounts.
        if (input.Amount <= decimal.Zero)
        {
            throw new AppException("ExpenseNeedsAmount");
        }

        var employee = await _employees.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(candidate => candidate.Id == input.EmployeeId)
            ?? throw new AppException("EmployeeNotFound");

        var category = await _categories.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(candidate => candidate.Id == input.CategoryId)
            ?? throw new AppException("ExpenseCategoryNotFound");

        var policy = await EnsurePolicyAsync();

        // `>` and not `>=`: you justify above the threshold, never at it.
        if (input.Amount > policy.JustificationThreshold && input.JustificationFileId is null)
        {
            throw new AppException("ExpenseNeedsJustification");
        }

        // The month counts what has NOT been written off, the ones still waiting included —
        // otherwise several expenses filed the same day, each a little under the ceiling,
        // would all get through because none of them had been validated yet.
        var over = false;
        if (policy.MonthlyCeiling is { } ceiling)
        {
            // The month runs from the first day to the last day of the month of the submitted
            // date. For a date in February 2024 that is 01/02 to 29/02; the bounds compare against
            // stored dates, which are kept without a time of day.
            var monthStart = new DateTime(input.Date.Year, input.Date.Month, 1);
            var monthEnd = monthStart.AddMonths(1).AddDays(-1);

            // Only this employee's expenses count, and the new one is not in the table yet, so its
            // amount is added by hand below.
            var claimed = await _expenses.GetAll().AsNoTracking()
                .Where(expense => expense.EmployeeId == input.EmployeeId
                    && expense.Date >= monthStart && expense.Date <= monthEnd
                    && expense.Status != ExpenseStatus.Rejected)
                .SumAsync(expense => expense.Amount);

            // Flagging only: an expense over the ceiling is still saved and still sent for
            // validation, with IsOverCeiling set so the approver sees it. With 800 already
            // claimed, a ceiling of 1000 and 250 asked, 1050 > 1000 marks it over; exactly 1000
            // does not.
            over = claimed + input.Amount > ceiling;
        }

        var expense = new Expense
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
            EmployeeId = input.EmployeeId,
            CategoryId = input.CategoryId,
            Date = input.Date.Date,
            Amount = input.Amount,
            Note = string.IsNullOrWhiteSpace(input.Note) ? null : input.Note.Trim(),
            JustificationFileId = input.JustificationFileId,
            IsOverCeiling = over,
        };
        // The carrier goes through the entity's own setter rather than the initialiser.
        expense.SetCarrier(input.Carrier);

        // The expense is saved first, so the validation can refer to its id.
        await _expenses.InsertAsync(expense);
        await _unitOfWork.SaveChangesAsync();

        // Either the act goes through the validation flow and the expense stays Submitted until
        // ApplyDecisionAsync is called, or it is executed at once through ValidateInternalAsync;
        // both end in the same status change.
        await _validations.SubmitOrExecuteAsync(
            ValidationActType.ExpenseValidation,
            expense.Amount,
            $"{employee.Number} — {employee.FirstName} {employee.LastName} — {category.Name} — {expense.Date:dd/MM/yyyy}",
            expense.Id,
            () => ValidateInternalAsync(expense.Id));

        // Read back after validation because an immediate execution may already have moved the
        // expense to Validated, which the in-memory instance does not reflect.
        var saved = await _expenses.GetAll().AsNoTracking()
            .FirstAsync(candidate => candidate.Id == expense.Id);

        return Map(saved, (employee.FirstName + " " + employee.LastName).Trim(), category.Name);
    }

    public async Task ApplyDecisionAsync(Guid expenseId, bool approved)
    {
        var expense = await _expenses.FirstOrDefaultAsync(candidate => candidate.Id == expenseId);
        // A decision for an unknown expense, or one already decided, is ignored rather than
        // thrown, so a repeated or late callback from the validation flow changes nothing.
        if (expense is null || expense.Status != ExpenseStatus.Submitted)
        {
            return;
        }

        if (approved)
        {
            await ValidateInternalAsync(expenseId);
            return;
        }

        // Refused: the expense is written off.
        expense.Status = ExpenseStatus.Rejected;
        expense.DecidedBy = AuthorName();
        expense.DecidedAt = DateTime.Now;
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task<ExpenseDto> RejectAsync(Guid expenseId, string reason)
    {
        if (string.IsNullOrWhiteSpace(reason))
        {
            throw new AppException("ExpenseRejectNeedsReason");
        }

        var expense = await _expenses.FirstOrDefaultAsync(candidate => candidate.Id == expenseId)
            ?? throw new AppException("ExpenseNotFound");

        // Only a submitted expense can be rejected by hand; a validated or reimbursed one keeps
        // its state.
        if (expense.Status != ExpenseStatus.Submitted)
        {
            throw new AppException("ExpenseAlreadyDecided");
        }

        expense.Status = ExpenseStatus.Rejected;
        expense.DecidedBy = AuthorName();
        expense.DecidedAt = DateTime.Now;
        expense.DecisionNote = reason.Trim();
        await _unitOfWork.SaveChangesAsync();

        var employee = await _employees.GetAll().AsNoTracking()
            .FirstAsync(candidate => candidate.Id == expense.EmployeeId);
        var category = await _categories.GetAll().AsNoTracking()
            .FirstAsync(candidate => candidate.Id == expense.CategoryId);

        return Map(expense, (employee.FirstName + " " + employee.LastName).Trim(), category.Name);
    }

    public async Task<ExpenseDto> ReimburseAsync(Guid expenseId, CashierType method)
    {
        var expense = await _expenses.FirstOrDefaultAsync(candidate => candidate.Id == expenseId)
            ?? throw new AppException("ExpenseNotFound");

        // Reimbursement only follows validation, and the status moves to Reimbursed afterwards, so
        // the same expense cannot be paid out twice through this method.
        if (expense.Status != ExpenseStatus.Validated)
        {
            throw new AppException("ExpenseNotValidated");
        }

        var employee = await _employees.GetAll().AsNoTracking()
            .FirstAsync(candidate => candidate.Id == expense.EmployeeId);
        var category = await _categories.GetAll().AsNoTracking()
            .FirstAsync(candidate => candidate.Id == expense.CategoryId);

        // A transfer needs the employee's bank details; other methods carry no reference.
        if (method == CashierType.BankTransfer && string.IsNullOrWhiteSpace(employee.Rib))
        {
            throw new AppException("EmployeeHasNoRib");
        }

        // The cash-book entry is an output dated today, not on the expense date, and points to the
        // employee as the entity paid.
        var cashier = await _cashiers.CreateAsync(new CreateCashierDto
        {
            Amount = expense.Amount,
            CashierType = method,
            TransactionType = TransactionType.Output,
            Date = DateTime.Now.Date,
            EntityType = CashierEntityType.Expense,
            EntityId = expense.EmployeeId,
            Reference = method == CashierType.BankTransfer ? employee.Rib : null,
            Comment = $"Note de frais {category.Name} — {employee.FirstName} {employee.LastName}",
        });

        // The cash-book entry is created before the expense is saved; the link and the new status
        // are written in the following save.
        expense.CashierId = cashier.Id;
        expense.Status = ExpenseStatus.Reimbursed;
        await _unitOfWork.SaveChangesAsync();

        return Map(expense, (employee.FirstName + " " + employee.LastName).Trim(), category.Name);
    }

    /// <summary>
    ///     The same validation, whether it is given at once or later through the validation flow.
    /// </summary>
    private async Task ValidateInternalAsync(Guid expenseId)
    {
        var expense = await _expenses.FirstOrDefaultAsync(candidate => candidate.Id == expenseId)
            ?? throw new AppException("ExpenseNotFound");

        // Returns silently when the expense has left Submitted, so a validation executed twice
        // leaves the first decision in place.
        if (expense.Status != ExpenseStatus.Submitted)
        {
            return;
        }

        expense.Status = ExpenseStatus.Validated;
        expense.DecidedBy = AuthorName();
        expense.DecidedAt = DateTime.Now;
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    ///     Lazy bootstrap of the default categories on first use.
    /// </summary>
    private async Task EnsureCategoriesAsync()
    {
        // The check outside the gate keeps the common case, categories already present, from
        // waiting on the semaphore.
        if (await _categories.GetAll().AsNoTracking().AnyAsync())
        {
            return;
        }

        // Several calls may arrive at the same moment and all see the table empty: the
        // second of them must find the categories already written rather than write them again.
        await SeedGate.WaitAsync();
        try
        {
            // Checked again inside the gate: a caller that waited while another seeded must see
            // the rows and stop.
            if (await _categories.GetAll().AsNoTracking().AnyAsync())
            {
                return;
            }

            foreach (var name in DefaultCategories)
            {
                await _categories.InsertAsync(new ExpenseCategory
                {
                    Id = Guid.NewGuid(),
                    CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
                    Name = name,
                });
            }

            await _unitOfWork.SaveChangesAsync();
        }
        finally
        {
            // Released in finally so a failed insert or save does not leave the gate closed for
            // every later call.
            SeedGate.Release();
        }
    }

    private async Task<ExpensePolicy> EnsurePolicyAsync()
    {
        // The first policy row found is the one used; a single row is expected.
        var policy = await _policies.GetAll().AsNoTracking().FirstOrDefaultAsync();
        if (policy is not null)
        {
            return policy;
        }

        // Behind the same gate as the categories: the second caller here must not write
        // the single policy row a second time.
        await SeedGate.WaitAsync();
        try
        {
            policy = await _policies.GetAll().AsNoTracking().FirstOrDefaultAsync();
            if (policy is not null)
            {
                return policy;
            }

            // A new policy keeps the entity's default threshold and ceiling; no values are set
            // here.
            var fresh = new ExpensePolicy
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
            };

            await _policies.InsertAsync(fresh);
            // Saved at once so the returned policy has a row that SavePolicyAsync can then load as
            // tracked.
            await _unitOfWork.SaveChangesAsync();

            return fresh;
        }
        finally
        {
            SeedGate.Release();
        }
    }

    /// <summary>
    ///     Decided-by, kept as text: the current user's name, or the user id when there is
    ///     no name, or "?" when there is neither.
    /// </summary>
    private string AuthorName()
    {
        // A name made only of spaces counts as no name and falls back to the user id.
        return !string.IsNullOrWhiteSpace(CurrentUser.UserName)
            ? CurrentUser.UserName
            : CurrentUser.UserId?.ToString() ?? "?";
    }

    private static ExpenseDto Map(Expense expense, string employeeName, string categoryName)
    {
        return new ExpenseDto
        {
            Id = expense.Id,
            EmployeeId = expense.EmployeeId,
            EmployeeName = employeeName,
            CategoryId = expense.CategoryId,
            CategoryName = categoryName,
            Date = expense.Date,
            Amount = expense.Amount,
            Note = expense.Note,
            Carrier = expense.Carrier,
            ProjectId = expense.ProjectId,
            JustificationFileId = expense.JustificationFileId,
            Status = expense.Status,
            IsOverCeiling = expense.IsOverCeiling,
            CashierId = expense.CashierId,
            DecidedBy = expense.DecidedBy,
            DecidedAt = expense.DecidedAt,
            DecisionNote = expense.DecisionNote,
        };
    }
}
