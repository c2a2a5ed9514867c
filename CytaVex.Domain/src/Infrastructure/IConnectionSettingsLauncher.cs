using System.Threading.Tasks;

namespace CytaVex.Infrastructure
{
    /// <summary>
    /// Dialogue de paramétrage de connexion à la base de données, distinct du
    /// service de données lui-même.
    /// </summary>
    public interface IConnectionSettingsLauncher
    {
        /// <summary>
        /// Ouvre le dialogue, l'utilisateur prend le contrôle. Retourne
        /// <see langword="true"/> si une nouvelle chaîne de connexion a été
        /// sauvegardée — l'appelant doit alors proposer un redémarrage.
        /// </summary>
        Task<bool> OpenAsync();
    }
}
