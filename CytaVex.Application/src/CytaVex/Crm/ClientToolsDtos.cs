/*
 * Data shapes for client housekeeping tools and CRM reports. Duplicate groups list candidate
 * clients along with the number of deals, quotes, invoices, interactions and properties linked to
 * each. Import rows carry what was read from each file line and its check outcome, grouped in a
 * preview and summed up in a result. The remaining types are report rows: performance by source,
 * stage conversion, agent activity, first-response time, loss reasons and viewing feedback.
 */
using CytaVex.Clients;

namespace CytaVex.Crm;

/// <summary>Clients that look like the same person, and the value they share.</summary>
public class DuplicateGroupDto
{
    /// <summary>
    /// MatchedOn names the criterion, and MatchedValue holds the value all candidates share under
    /// it.
    /// </summary>
    public string MatchedOn { get; set; } = string.Empty;
    public string MatchedValue { get; set; } = string.Empty;
    public List<DuplicateCandidateDto> Candidates { get; set; } = new();
}

/// <summary>One client of a duplicate group, with what hangs on it.</summary>
public class DuplicateCandidateDto
{
    public Guid ClientId { get; set; }
    public string FullName { get; set; } = string.Empty;
    public string Phone { get; set; }
    public string Email { get; set; }
    public DateTime CreationTime { get; set; }
    /// <summary>
    /// These counts show how much data hangs on each candidate.
    /// </summary>
    public int Deals { get; set; }
    public int Quotes { get; set; }
    public int Invoices { get; set; }
    public int Interactions { get; set; }
    public int Properties { get; set; }
}

/// <summary>One line of an imported client file, as read and checked.</summary>
public class ImportRowDto
{
    /// <summary>
    /// The line of the source file, used to point at the row when reporting its status or problem.
    /// </summary>
    public int LineNumber { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string FullName { get; set; }
    public string Phone { get; set; }
    public string Email { get; set; }
    public string City { get; set; }
    public decimal? BudgetMax { get; set; }
    public ClientSource Source { get; set; }
    public string Notes { get; set; }
    /// <summary>
    /// Status, Problem and ExistingClientId together say how the row was judged; ExistingClientId
    /// stays null when no existing client is linked.
    /// </summary>
    public ImportRowStatus Status { get; set; }
    public string Problem { get; set; }
    public Guid? ExistingClientId { get; set; }
}

public class ImportPreviewDto
{
    /// <summary>
    /// A problem with the whole file, separate from the per-row Problem values.
    /// </summary>
    public string Problem { get; set; }
    /// <summary>
    /// Lists which column headers were mapped to fields and which were left out.
    /// </summary>
    public List<string> RecognisedColumns { get; set; } = new();
    public List<string> IgnoredColumns { get; set; } = new();
    public List<ImportRowDto> Rows { get; set; } = new();
}

public class ImportResultDto
{
    public int Created { get; set; }
    public int Skipped { get; set; }
    /// <summary>
    /// Failures are kept as messages, while created and skipped rows are only counted.
    /// </summary>
    public List<string> Failures { get; set; } = new();
}

public class SourcePerformanceDto
{
    public ClientSource Source { get; set; }
    public int Total { get; set; }
    public int Won { get; set; }
    public int Lost { get; set; }
    public int Open { get; set; }
    public double ConversionRate { get; set; }
}

public class StageConversionDto
{
    public ClientStatus Status { get; set; }
    public int AtStage { get; set; }
    public int ReachedOrPassed { get; set; }
    /// <summary>
    /// Nullable, so a stage can be reported without a rate.
    /// </summary>
    public double? PassRate { get; set; }
}

public class AgentActivityDto
{
    public long UserId { get; set; }
    public string UserName { get; set; } = string.Empty;
    public int OwnedClients { get; set; }
    public int Interactions { get; set; }
    public int Calls { get; set; }
    public int Meetings { get; set; }
    public int FollowUpsCompleted { get; set; }
}

public class FirstResponseDto
{
    public int Answered { get; set; }
    public int NeverAnswered { get; set; }
    public double MedianHours { get; set; }
    /// <summary>
    /// Stored as a double alongside the median time in hours.
    /// </summary>
    public double WithinOneDayRate { get; set; }
}

public class LossReasonDto
{
    public LossReason Reason { get; set; }
    public int Count { get; set; }
    /// <summary>
    /// Each reason's count is given together with its share of the total.
    /// </summary>
    public double Share { get; set; }
}

public class ViewingReportDto
{
    public int TotalViewings { get; set; }
    public int WithoutFeedback { get; set; }
    public List<ViewingFeedbackCountDto> Feedback { get; set; } = new();
    /// <summary>
    /// A ratio, so it can be fractional.
    /// </summary>
    public double ViewingsPerWonClient { get; set; }
}

/// <summary>Viewings that got one kind of feedback, and their share of all viewings.</summary>
public class ViewingFeedbackCountDto
{
    public ViewingFeedback Feedback { get; set; }
    public int Count { get; set; }
    public double Share { get; set; }
}
