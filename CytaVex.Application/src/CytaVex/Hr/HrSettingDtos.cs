/*
 * Data shapes for HR reference lists (leave types, expense categories and public holidays), each
 * with an id, a name and its own flags.
 */
namespace CytaVex.Hr;

public class LeaveTypeDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Marks leave types that draw on an employee's balance.
    /// </summary>
    public bool CountsAgainstBalance { get; set; }
    public bool IsActive { get; set; }
}

public class ExpenseCategoryDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool IsActive { get; set; }
}

public class PublicHolidayDto
{
    public Guid Id { get; set; }
    public DateTime Date { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool IsMovable { get; set; }
}
