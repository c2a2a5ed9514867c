using System;
using System.Linq;
using Mapster;
using CytaVex.Domain;
using CytaVex.Lists;

namespace CytaVex.Hr
{
    public sealed class EmployeeDto : IHasConcurrencyToken
    {
        /// <summary>
        /// Passed back unchanged on save so the stored version can be checked; a stale value makes
        /// the update fail.
        /// </summary>
        public byte[]? RowVersion { get; set; }
        public Guid Id { get; set; }
        public string Number { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        /// <summary>First and last name joined.</summary>
        public string FullName => $"{FirstName} {LastName}".Trim();
        public string? Position { get; set; }
        public DateTime HiredAt { get; set; }
        public EmployeeContractKind ContractKind { get; set; }
        public DateTime? ContractEndAt { get; set; }
        public string? Phone { get; set; }
        public string? Email { get; set; }
        public string? Address { get; set; }

        /// <summary>The employee's own RIB.</summary>
        public string? Rib { get; set; }
        public Guid? PhotoFileId { get; set; }
        public long? UserId { get; set; }
        public EmployeeStatus Status { get; set; }
        public DateTime? ExitedAt { get; set; }
        public string? ExitReason { get; set; }

        /// <summary>
        /// Defaults to thirty days when the caller leaves it unset.
        /// </summary>
        public int AnnualLeaveDays { get; set; } = 30;

        /// <summary>The rate table's current row; null when none is set yet.</summary>
        public decimal? MonthlySalary { get; set; }

        /// <summary>
        /// Comes from the same current rate row as MonthlySalary, so the two are either both null
        /// or both set.
        /// </summary>
        public decimal? DailyCost { get; set; }

        /// <summary>True for a contract that ends inside the next thirty days, unless the employee has exited.</summary>
        public bool IsContractEndingSoon
        {
            get
            {
                // A permanent or trial contract with no end date is never flagged.
                if (ContractEndAt is not { } ends) return false;
                if (Status == EmployeeStatus.Exited) return false;
                // Both ends are inclusive and compare against the local date, so a contract ending
                // today or exactly thirty days from today counts as ending soon, and one already
                // past does not.
                return ends >= DateTime.Today && ends <= DateTime.Today.AddDays(30);
            }
        }
    }

    public sealed class SaveEmployeeDto : IHasConcurrencyToken
    {
        /// <summary>
        /// The version they were reading. Null on insert.
        /// </summary>
        public byte[]? RowVersion { get; set; }
        public Guid Id { get; set; }
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string? Position { get; set; }
        /// <summary>
        /// Defaults to the local date at construction; the service drops any time part on save.
        /// </summary>
        public DateTime HiredAt { get; set; } = DateTime.Today;
        public EmployeeContractKind ContractKind { get; set; }
        public DateTime? ContractEndAt { get; set; }
        public string? Phone { get; set; }
        public string? Email { get; set; }
        public string? Address { get; set; }

        /// <summary>Their own RIB.</summary>
        public string? Rib { get; set; }
        public Guid? PhotoFileId { get; set; }
        public long? UserId { get; set; }
        public int AnnualLeaveDays { get; set; } = 30;
    }

    public sealed class PagedEmployeesRequestDto : ISortedRequest
    {
        public int SkipCount { get; set; }
        /// <summary>
        /// Twelve rows per page unless the caller asks for more or fewer.
        /// </summary>
        public int MaxResultCount { get; set; } = 12;
        public string? SortKey { get; set; }
        public bool SortDescending { get; set; }
        public EmployeeStatus? Status { get; set; }
        public string? Search { get; set; }
    }

    /// <summary>
    /// TotalCount and ActiveCount are both taken from the same filtered query, so ActiveCount never
    /// exceeds TotalCount.
    /// </summary>
    public sealed class PagedEmployeesDto : PagedResultDto<EmployeeDto>
    {
        /// <summary>Head count that has not exited, for the page's headline.</summary>
        public int ActiveCount { get; set; }
    }

    /// <summary>
    /// One rate row: the amounts in force from a date on.
    /// </summary>
    public sealed class EmployeeRateDto
    {
        public Guid Id { get; set; }
        public DateTime EffectiveFrom { get; set; }
        public decimal MonthlySalary { get; set; }
        public decimal DailyCost { get; set; }
    }
}
