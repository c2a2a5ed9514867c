using CytaVex.Lists;

namespace CytaVex.Hr;

/// <summary>A leave request shaped for the employee's Time Off row — dates, days, status.</summary>
public sealed class LeaveDto
{
    public Guid Id { get; set; }
    public Guid EmployeeId { get; set; }
    public string EmployeeName { get; set; } = string.Empty;
    public Guid TypeId { get; set; }
    public string TypeName { get; set; } = string.Empty;
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public decimal Days { get; set; }
    public string? Note { get; set; }
    public string? DecisionReason { get; set; }
    public LeaveStatus Status { get; set; }

    /// <summary>The request went past the leave type's remaining balance when it was recorded.</summary>
    public bool IsOverBalance { get; set; }

    /// <summary>The justification the employee attached, when there is one.</summary>
    public Guid? JustificationFileId { get; set; }

    /// <summary>Days given back for the leave, when any were.</summary>
    public decimal? RefundedDays { get; set; }
}

public sealed class PagedLeavesRequestDto : ISortedRequest
{
    /// <summary>
    /// Twelve leaves per page unless the caller asks for another size.
    /// </summary>
    public int MaxResultCount { get; set; } = 12;

    public int SkipCount { get; set; }

    /// <summary>
    /// Each filter left null is not applied.
    /// </summary>
    public Guid? EmployeeId { get; set; }

    public DateTime? From { get; set; }

    public DateTime? To { get; set; }

    public LeaveStatus? Status { get; set; }

    /// <summary>
    /// Sort key and direction are read together; direction alone has no field to apply to.
    /// </summary>
    public string? SortKey { get; set; }

    public bool SortDescending { get; set; }
}

/// <summary>A leave balance for one year.</summary>
public sealed class LeaveBalanceDto
{
    public int Year { get; set; }
    public decimal Entitled { get; set; }
    public decimal Taken { get; set; }
    /// <summary>
    /// Computed on read and never stored; it goes negative when more days were taken than entitled,
    /// for example 25 entitled and 27 taken gives -2.
    /// </summary>
    public decimal Remaining => Entitled - Taken;
}
