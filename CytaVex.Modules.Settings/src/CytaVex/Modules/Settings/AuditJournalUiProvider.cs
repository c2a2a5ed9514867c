/*
 * Registers the "auditjournal" entity type and opens the journal view in a sliding panel for a
 * given entity. When the caller passes a non-blank entity name as the context, the view is limited
 * to that record's id before it is shown.
 */
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Modularity;
using CytaVex.Modules.Settings.ViewModels.Tabs.LogsViewModels;
using CytaVex.Users;

namespace CytaVex.Modules.Settings
{
    public class AuditJournalUiProvider : IEntityUiProvider
    {
        public const string AuditJournal = "auditjournal";

        private readonly IUserAppService _userAppService;

        public IReadOnlyCollection<string> EntityTypes { get; } = [AuditJournal];

        public AuditJournalUiProvider(IUserAppService userAppService)
        {
            _userAppService = userAppService;
        }

        /// <summary>The journal has no journal of its own.</summary>
        public string JournalEntityNameOf(string entityType) => null;

        public async Task<object> OpenDetailAsync(EntityRef entity, object context = null)
        {
            // The view model is built through the application service provider, with the user
            // service handed over as its constructor argument.
            var vm = (LogsViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(LogsViewModel), [_userAppService]);

            // A context of any other type, null, or a blank string leaves the view unscoped.
            if (context is string entityName && !string.IsNullOrWhiteSpace(entityName))
            {
                // ScopeToRecord takes the id as text, so it is converted here.
                vm.ScopeToRecord(entityName, entity.Id.ToString());
            }

            // The result of the sliding panel is passed back to the caller as is.
            return await SlidingContentService.Instance
                .OpenSlidingContentAsync<LogsViewModel>(vm, false, true, true, true);
        }
    }
}
