/*
 * Plain data carriers for CRM work: an incoming lead, the result of capturing it, an overdue
 * instalment row and reminder-run counts. Lead capture reads the first and returns the second.
 */
using CytaVex.Clients;

namespace CytaVex.Crm;

public class IncomingLeadDto
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
    /// <summary>
    /// Required for capture, which matches existing clients on its last nine digits only, ignoring
    /// formatting and country code.
    /// </summary>
    public string Phone { get; set; }
    public string Email { get; set; }
    public string Message { get; set; }
    public decimal? BudgetMax { get; set; }
    public string Reference { get; set; }
    public ClientSource Source { get; set; } = ClientSource.Website;
}

public class LeadIntakeResultDto
{
    public Guid ClientId { get; set; }
    /// <summary>
    /// False when the phone matched an existing client.
    /// </summary>
    public bool CreatedNewClient { get; set; }
    public string FullName { get; set; }
}

public class OverdueInstalmentDto
{
    public Guid ClientId { get; set; }
    public DateTime DueDate { get; set; }
    public decimal Amount { get; set; }
    public int DaysLate { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public string PropertyKind { get; set; } = string.Empty;
    public string PropertyName { get; set; } = string.Empty;
}

public class ReminderRunDto
{
    public int ClientsOverdue { get; set; }
    public int Created { get; set; }
    public int AlreadyOpen { get; set; }
}
