namespace CytaVex.Lists;

public interface ISortedRequest
{
    /// <summary>
    /// The name of a column, resolved by the repository against its own
    /// allow-list. It is never interpolated into a query.
    /// </summary>
    string SortKey { get; set; }

    /// <summary>
    /// Only considered together with a SortKey the repository accepts.
    /// </summary>
    bool SortDescending { get; set; }
}
