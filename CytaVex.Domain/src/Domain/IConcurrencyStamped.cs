namespace CytaVex.Domain;

/// <summary>
/// A save request that carries the concurrency token of the row it edits.
/// </summary>
public interface IConcurrencyStamped : IHasConcurrencyToken
{
}
