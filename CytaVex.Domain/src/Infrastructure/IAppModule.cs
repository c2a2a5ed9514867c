using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Infrastructure
{
    /// <summary>
    /// Point d'entrée d'assembly plugin, dont <c>ConfigureServices</c> enregistre
    /// les services du plugin.
    /// </summary>
    public interface IAppModule
    {
        /// <summary>
        /// Called once per plugin assembly while services are being registered.
        /// </summary>
        void ConfigureServices(
            IServiceCollection services,
            IConfiguration configuration);
    }
}
