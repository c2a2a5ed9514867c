namespace CytaVex.Domain;

/// <summary>
/// Exception significative du domaine (fonctionnelle).
/// </summary>
public class AppException : Exception
{
    /// <summary>
    /// Every constructor demands a message; there is no default text.
    /// </summary>
    public AppException(string message) : base(message)
    {
    }

    public AppException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
