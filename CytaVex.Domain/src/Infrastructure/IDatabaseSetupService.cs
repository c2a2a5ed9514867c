using System.Threading.Tasks;

namespace CytaVex.Infrastructure
{
    /// <summary>
    /// Parse, classifie et reconstruit la chaîne de connexion Entity Framework.
    /// </summary>
    public interface IDatabaseSetupService
    {
        /// <summary>
        /// Build should rebuild an equivalent string from what Parse returns.
        /// </summary>
        DatabaseConnectionInfo Parse(string connectionString);

        /// <summary>
        /// Reads only the host name, independent of any saved setting.
        /// </summary>
        DatabaseTargetKind ClassifyTarget(string host);

        string Build(DatabaseConnectionInfo info);

        /// <summary>
        /// Tests a string without saving it.
        /// </summary>
        Task<DatabaseTestResult> TestAsync(string connectionString);

        /// <summary>
        /// Écrit la chaîne de connexion dans une source de surcharge dédiée,
        /// prioritaire sur les autres fournisseurs de configuration.
        /// </summary>
        void SaveUserOverride(string connectionString);

        /// <summary>
        /// Chemin du fichier de surcharge utilisateur pour diagnostic, attend
        /// une première écriture pour exister physiquement.
        /// </summary>
        string UserOverridePath { get; }
    }
}
