namespace CytaVex.Ai;

/// <summary>The result of one semantic indexing pass.</summary>
public sealed record SemanticIndexOutcome(int Indexed, int Skipped, int Removed, string? Unavailable = null)
{
    /// <summary>True when the pass completed; false when it could not run.</summary>
    public bool Succeeded => Unavailable == null;
}
