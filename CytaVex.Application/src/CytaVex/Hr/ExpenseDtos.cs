using System;
using Mapster;
using CytaVex.Carriers;
using CytaVex.Domain;
using CytaVex.Lists;

namespace CytaVex.Hr
{
    /// <summary>
    /// JustificationThreshold and MonthlyCeiling are the policy limits a claim is checked against;
    /// a null MonthlyCeiling sets no monthly limit.
    /// </summary>
    public sealed class ExpensePolicyDto
    {
        public decimal JustificationThreshold { get; set; }
        public decimal? MonthlyCeiling { get; set; }
    }

    public sealed class ExpenseDto
    {
        public Guid Id { get; set; }
        public Guid EmployeeId { get; set; }
        public string EmployeeName { get; set; } = string.Empty;
        public Guid CategoryId { get; set; }
        public string CategoryName { get; set; } = string.Empty;
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public string? Note { get; set; }

        /// <summary>
        /// The evidence carrier.
        /// </summary>
        public CarrierRef? Carrier { get; set; }

        /// <summary>
        /// The project this expense accrues against, null for general overhead.
        /// </summary>
        public Guid? ProjectId { get; set; }
        public Guid? JustificationFileId { get; set; }
        public ExpenseStatus Status { get; set; }

        /// <summary>Submitted over the policy's ceiling; flagged for attention before deciding.</summary>
        public bool IsOverCeiling { get; set; }

        /// <summary>The cashier; null until approved.</summary>
        public Guid? CashierId { get; set; }

        /// <summary>The decider's name.</summary>
        public string? DecidedBy { get; set; }
        /// <summary>
        /// Stays null while the claim is undecided.
        /// </summary>
        public DateTime? DecidedAt { get; set; }
        public string? DecisionNote { get; set; }
    }

    public sealed class SubmitExpenseDto
    {
        public Guid EmployeeId { get; set; }
        public Guid CategoryId { get; set; }
        public DateTime Date { get; set; } = DateTime.Today;
        public decimal Amount { get; set; }
        public string? Note { get; set; }
        public CarrierRef? Carrier { get; set; }

        /// <summary>
        /// The uploaded evidence file.
        /// </summary>
        public Guid? JustificationFileId { get; set; }
    }

    public sealed class PagedExpensesRequestDto : ISortedRequest
    {
        public int SkipCount { get; set; }
        public int MaxResultCount { get; set; } = 12;
        public string? SortKey { get; set; }
        public bool SortDescending { get; set; }
        public Guid? EmployeeId { get; set; }
        /// <summary>
        /// From and To are optional date bounds; either may be left null.
        /// </summary>
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
    }

    public sealed class PagedExpensesDto : PagedResultDto<ExpenseDto>
    {
        /// <summary>Total of the filtered rows, for the header's at-a-glance sum.</summary>
        public decimal Total { get; set; }
    }
}
