using CytaVex.Cashiers;
using CytaVex.Chantier;
using CytaVex.Clients;
using CytaVex.Hr;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CytaVex.Hr;

/// <summary>
/// Staff expenses: categories, the policy governing them, and the record of what was claimed.
/// </summary>
public interface IExpenseService
{
    /// <summary>The expense categories.</summary>
    Task<List<ExpenseCategoryDto>> GetCategoriesAsync(bool includeInactive = false);

    /// <summary>
    /// The expense policy as it stands.
    /// </summary>
    Task<ExpensePolicyDto> GetPolicyAsync();

    /// <summary>
    /// Replaces the whole policy.
    /// </summary>
    Task<ExpensePolicyDto> SavePolicyAsync(decimal justificationThreshold, decimal? monthlyCeiling);

    /// <summary>What was claimed — all staff when the employee is not named.</summary>
    Task<List<ExpenseDto>> GetExpensesAsync(Guid? employeeId = null, DateTime? from = null, DateTime? to = null);

    /// <summary>One page of expenses, queried server-side.</summary>
    Task<PagedExpensesDto> GetPagedAsync(PagedExpensesRequestDto input);

    /// <summary>
    /// Submits a claim.
    /// </summary>
    Task<ExpenseDto> SubmitAsync(SubmitExpenseDto input);

    /// <summary>
    /// Approves or refuses a claim that was left for a decision.
    /// </summary>
    Task ApplyDecisionAsync(Guid expenseId, bool approved);

    /// <summary>
    /// A rejection carries a reason, unlike the bare yes or no of ApplyDecisionAsync.
    /// </summary>
    Task<ExpenseDto> RejectAsync(Guid expenseId, string reason);

    /// <summary>
    /// Pays an approved claim back by the given method.
    /// </summary>
    Task<ExpenseDto> ReimburseAsync(Guid expenseId, CashierType method);
}
