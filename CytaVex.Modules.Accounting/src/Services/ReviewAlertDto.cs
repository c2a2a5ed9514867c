/*
 * Holds one review alert about an entry as settable properties; its string properties start empty
 * rather than null.
 */
namespace CytaVex.Modules.Accounting.Services;

public sealed class ReviewAlertDto
{
    public Guid EntryId { get; set; }
    /// <summary>
    /// Rule key with its severity, separate from the human-readable message.
    /// </summary>
    public string RuleKey { get; set; } = string.Empty;
    public ReviewSeverity Severity { get; set; }
    public string Message { get; set; } = string.Empty;
    public string EntryCitation { get; set; } = string.Empty;
    public DateTime Date { get; set; }
    public decimal Amount { get; set; }
}
