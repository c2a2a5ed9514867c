/*
 * Registers the clients feature with the host: an AI domain description, AI tools and quick
 * actions built over service factories, a menu entry, a page alias and an API route.
 * OnAppStartedAsync is the only place that needs the host's service provider at start-up, where it
 * builds the statistics refresher.
 */
using CytaVex.Apps.Module.Clients.Services;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Clients;
using CytaVex.Modularity;

namespace CytaVex.Apps.Module.Clients
{
    public class ClientsModule : FeatureModuleBase
    {
        /// <summary>
        /// Null until OnAppStartedAsync runs; the field keeps the refresher referenced for as long
        /// as the module lives.
        /// </summary>
        private ClientStatisticsRefresher? _statisticsRefresher;

        // Fiches contacts (affaires, soldes, création) : chat spécialiste.
        public override AiToolDomain AiDomain => new(
            Name: "clients",
            Purpose: "fiches contacts, soldes et création de fiche",
            Screens: new[] { ClientUiProvider.Client },
            Questions: new[]
            {
                "Quel est le solde de ce contact ?",
                "Quelles affaires sont en cours pour lui ?",
                "A-t-il des loyers impayés ?"
            });

        /// <summary>
        /// Factories are passed rather than service instances, so every call of a lambda asks
        /// CreatePerCallService again.
        /// </summary>
        public override IEnumerable<IAiTool> GetAiTools() =>
            ClientsAiTools.Build(
                () => ApplicationServiceProvider.CreatePerCallService<IClientAppService>(),
                () => ApplicationServiceProvider.CreatePerCallService<IClientStatementService>());

        /// <summary>
        /// The client quick actions come first, followed by the dunning actions, in that order.
        /// </summary>
        public override IEnumerable<IAiQuickAction> GetAiQuickActions() =>
            ClientsAiActions.Build(
                    () => ApplicationServiceProvider.CreatePerCallService<IClientAppService>(),
                    () => ApplicationServiceProvider.CreatePerCallService<IClientStatementService>())
                .Concat(ClientsDunningActions.Build(
                    () => ApplicationServiceProvider.CreatePerCallService<IClientStatementService>()));

        public override Task OnAppStartedAsync(IServiceProvider services)
        {
            // The event bus is looked up by type and cast, so the code assumes it is registered in
            // the provider.
            _statisticsRefresher = new ClientStatisticsRefresher(
                (IModuleEventBus)services.GetService(typeof(IModuleEventBus))!);
            return Task.CompletedTask;
        }

        public override IEnumerable<MenuContribution> GetMenuContributions()
        {
            // A single entry opening the client list, gated by the same View permission string
            // that DunningSmsAction requires.
            yield return new MenuContribution
            {
                PageViewModelType = typeof(ClientListViewModel),
                Text = "Clients",
                IconResourceKey = "UserGroupFillIcon",
                RequiredPermission = "Permissions.Clients.Clients.View",
                Order = 40,
                Category = "CRM"
            };
        }

        public override IEnumerable<PageAlias> GetPageAliases()
        {
            // Maps the overview page to the list page, the type the menu contribution registers.
            yield return new PageAlias(typeof(ClientOverviewViewModel), typeof(ClientListViewModel));
        }

        public override IEnumerable<ApiContribution> GetApiContributions()
        {
            yield return new ApiContribution
            {
                Route = "clients",
                Description = "Clients of the active company (id, name, phone)",
                Handler = async (services, _) =>
                {
                    // The service is resolved from the provider handed to the handler, not from
                    // the module.
                    var clients = await ((IClientAppService)services.GetService(typeof(IClientAppService))!)
                        .GetAllClientsWithNoIncludeAsync();
                    // Each client becomes an anonymous object with lowercase keys, and FullName is
                    // exposed as name.
                    return clients.Select(d => new { id = d.Id, name = d.FullName, phone = d.Phone });
                }
            };
        }
    }
}
