namespace CytaVex.Domain;

/// <summary>
/// An entity handed to the client carries its concurrency token along.
/// </summary>
public interface IHasConcurrencyToken
{
    /// <summary>
    /// Send back the value the client received, so a stale edit can be detected.
    /// </summary>
    byte[] RowVersion { get; set; }
}
