namespace CytaVex.Files;

/// <summary>
/// Ce que la boîte à documents renvoie d'un document, avec <see cref="State"/> qui dit pourquoi il n'y a pas d'octets.
/// </summary>
/// <remarks>
/// <paramref name="Content"/> et <paramref name="State"/> se déconstruisent dans l'ordre du constructeur primaire :
/// <code>
/// var (octets, état) = stored;
/// </code>
/// </remarks>
public sealed record StoredBytes(byte[]? Content, StoredBytesState State)
{
    /// <summary>
    /// Le fichier est dans la boîte, son contenu peut servir.
    /// </summary>
    /// <remarks>
    /// On demande aussi <c>Length &gt; 0</c> : un tableau vide ne compte pas comme un contenu disponible.
    /// </remarks>
    public bool IsAvailable => State == StoredBytesState.Available && Content is { Length: > 0 };

    /// <summary>
    /// L'absence est passagère : l'appelant peut redemander sans rien demander à l'utilisateur.
    /// </summary>
    public bool IsTransient => State == StoredBytesState.Unreachable;

    /// <summary>
    /// Le fichier est dans la boîte.
    /// </summary>
    public static StoredBytes Available(byte[] content) => new(content, StoredBytesState.Available);

    /// <summary>
    /// Pas d'octets, avec la raison.
    /// </summary>
    public static StoredBytes Missing(StoredBytesState state) => new(null, state);

    /// <summary>
    /// Phrase destinée à l'utilisateur, à joindre au message qu'il voit, ou <c>null</c> s'il n'y a rien à ajouter.
    /// </summary>
    public string? Explanation => State switch
    {
        StoredBytesState.Unreachable => "contenu sur le dossier partagé, momentanément injoignable",
        StoredBytesState.Stranded => "contenu absent du serveur : le fichier n'est que sur le poste qui l'a déposé",
        StoredBytesState.Lost => "document déclaré perdu",
        _ => null
    };
}
