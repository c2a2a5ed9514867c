/*
 * Holds depreciation figures as plain settable property bags with no logic or validation: a
 * disposal outcome, one schedule year with its posting state, and the counters and total dotation
 * of a run.
 */
namespace CytaVex.Accounting;

public sealed class DisposalResultDto
{
    public decimal FinalDotation { get; set; }
    public decimal Cumulated { get; set; }
    public decimal NetBookValue { get; set; }
    public decimal Result { get; set; }
}

public sealed class AssetScheduleRowDto
{
    public int Year { get; set; }
    public decimal Dotation { get; set; }
    public decimal CumulativeEnd { get; set; }
    public decimal NetBookValue { get; set; }
    /// <summary>
    /// IsPosted and PostedAmount are set independently, and nothing here keeps the two consistent.
    /// </summary>
    public bool IsPosted { get; set; }
    public decimal PostedAmount { get; set; }
}

public class DepreciationRunDto
{
    public int Posted { get; set; }
    public int AlreadyDone { get; set; }
    public int NothingToPost { get; set; }
    public decimal TotalDotation { get; set; }
}
