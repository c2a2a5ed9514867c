/*
 * Stores an employee's identity, contract, contact and leave allowance. It adds a computed full
 * name and a mobile alias, plus three unstored fields.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Hr;

[Table("Employees", Schema = "hr")]
public class Employee : CompanyEntityBase<Guid>
{
    [Required] [MaxLength(20)] public string Number { get; set; } = string.Empty;
    [Required] [MaxLength(80)] public string FirstName { get; set; } = string.Empty;
    [Required] [MaxLength(80)] public string LastName { get; set; } = string.Empty;
    [MaxLength(120)] public string? Position { get; set; }
    public DateTime HiredAt { get; set; }
    public EmployeeContractKind ContractKind { get; set; }
    public DateTime? ContractEndAt { get; set; }
    [MaxLength(40)] public string? Phone { get; set; }
    [MaxLength(150)] public string? Email { get; set; }
    [MaxLength(250)] public string? Address { get; set; }
    [MaxLength(50)] public string? Rib { get; set; }
    public Guid? PhotoFileId { get; set; }
    public long? UserId { get; set; }
    /// <summary>
    /// New employees get 30 days unless set.
    /// </summary>
    public int AnnualLeaveDays { get; set; } = 30;
    public EmployeeStatus Status { get; set; }
    public DateTime? ExitedAt { get; set; }
    [MaxLength(300)] public string? ExitReason { get; set; }

    /// <summary>
    /// Trimmed, so a blank LastName leaves no trailing space. For example, "Ana" and "" give "Ana",
    /// and two empty names give "".
    /// </summary>
    public string FullName => $"{FirstName} {LastName}".Trim();

    // Read by the semantic cards (SemanticCardsService).
    public string? Mobile => Phone;
    /// <summary>
    /// The three NotMapped fields are not persisted and read back at their defaults after a load,
    /// so Salary is 0.
    /// </summary>
    [NotMapped] public CytaVex.Enums.Sex? Gender { get; set; }
    [NotMapped] public string? NationalId { get; set; }
    [NotMapped] public decimal Salary { get; set; }
}
