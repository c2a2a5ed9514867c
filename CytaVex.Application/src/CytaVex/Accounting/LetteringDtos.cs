/*
 * Carries lettering data to the screen: a third-party account line with its entry details and
 * letter state, and an account to choose for lettering.
 */
namespace CytaVex.Accounting;

public sealed class LetterableLineDto
{
    public Guid LineId { get; set; }
    public Guid EntryId { get; set; }
    public DateTime Date { get; set; }
    public string Reference { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public decimal Debit { get; set; }
    public decimal Credit { get; set; }
    public string? LetterCode { get; set; }
    public DateTime? LetteredAt { get; set; }

    /// <summary>
    /// A line counts as lettered exactly when a letter code is set; LetteredAt is not checked.
    /// </summary>
    public bool IsLettered => LetterCode != null;
}

public sealed class ThirdPartyAccountDto
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Trim drops the space when Name is empty, so the label is just the code.
    /// </summary>
    public string Label => (Code + " " + Name).Trim();
}
