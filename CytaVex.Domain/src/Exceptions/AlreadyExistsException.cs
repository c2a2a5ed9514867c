namespace CytaVex.Exceptions;

/// <summary>
/// Levée quand une ressource à créer existe déjà.
/// </summary>
public class AlreadyExistsException : Exception
{
    /// <summary>
    /// Parameterless form supplies a generic message so callers can throw without context.
    /// </summary>
    public AlreadyExistsException() : base("The item already exists.")
    {
    }

    public AlreadyExistsException(string message) : base(message)
    {
    }

    public AlreadyExistsException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
