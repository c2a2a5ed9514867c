namespace CytaVex.Caching;

/// <summary>
/// Un cache en mémoire, sans dépendance : les données de référence changent rarement et relire
/// la base à chaque requête serait du gaspillage. Propre au processus : une invalidation faite
/// ailleurs attendra l'expiration de l'entrée.
/// </summary>
public interface IReferenceCache
{
    /// <summary>
    /// La valeur en cache si elle existe et n'est pas trop ancienne, sinon le résultat du
    /// générateur - mis en cache pour les appels suivants s'il n'est pas nul. En rafale, le
    /// générateur peut être exécuté plusieurs fois avant que le premier résultat soit enregistré.
    /// </summary>
    Task<T?> GetOrLoadAsync<T>(string key, Func<Task<T?>> load) where T : class;

    /// <summary>
    /// Drops the key in this process only. The next read calls the loader again.
    /// </summary>
    void Invalidate(string key);

    /// <summary>
    /// Empties the cache of this process. Other processes keep their entries until they expire.
    /// </summary>
    void Clear();
}
