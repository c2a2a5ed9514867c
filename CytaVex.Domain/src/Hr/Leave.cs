using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Hr;

/// <summary>
/// Leave request holding a name snapshot so it can be read without loading the employee.
/// </summary>
[Table("Leaves", Schema = "hr")]
public class Leave : CompanyEntityBase<Guid>
{
    public Guid EmployeeId { get; set; }
    /// <summary>
    /// Private setter: only StampEmployeeName writes this, keeping the blank-to-null rule in one
    /// place.
    /// </summary>
    [MaxLength(200)] public string? EmployeeName { get; private set; }

    /// <summary>
    /// Stamps the denormalised employee name, falling back to null when the
    /// name is blank.
    /// </summary>
    public void StampEmployeeName(string firstName, string lastName)
    {
        // "Ana" and "" give "Ana"; two blanks give "" and then null, so no whitespace-only name is
        // stored.
        var full = $"{firstName} {lastName}".Trim();
        EmployeeName = string.IsNullOrWhiteSpace(full) ? null : full;
    }
    public Guid TypeId { get; set; }
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    /// <summary>
    /// Decimal, so half days such as 0.5 can be recorded.
    /// </summary>
    public decimal Days { get; set; }
    [MaxLength(300)] public string? Note { get; set; }
    public LeaveStatus Status { get; set; }
    /// <summary>
    /// Stored flag, not recomputed here from the balance.
    /// </summary>
    public bool IsOverBalance { get; set; }
    public Guid? JustificationFileId { get; set; }
    [MaxLength(100)] public string? DecidedBy { get; set; }
    public DateTime? DecidedAt { get; set; }
    [MaxLength(500)] public string? DecisionReason { get; set; }

    /// <summary>
    /// Link to the agenda event of this leave — a plain <c>Guid</c> rather
    /// than a navigation.
    /// </summary>
    public Guid? AgendaId { get; set; }
    /// <summary>The portion of <see cref="Days"/> handed back on this leave;
    /// null when none was.</summary>
    public decimal? RefundedDays { get; set; }
}
