/*
 * Plugs the agenda feature into the modular application: it supplies the AI tool domain and its
 * tools, one "CRM" menu entry, and a reminder service started once the application is up. The
 * agenda application service is passed as a factory everywhere, so each use resolves its own
 * per-call instance.
 */
using CytaVex.Agendas;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Modularity;
using CytaVex.Modules.Agenda.Services;
using CytaVex.Modules.Agenda.ViewModels;

namespace CytaVex.Modules.Agenda;

public class AgendaModule : FeatureModuleBase
{
    /// <summary>
    /// Remains null until OnAppStartedAsync runs.
    /// </summary>
    AgendaReminderService? _reminders;
    public override AiToolDomain AiDomain => new("agenda", "rendez-vous du jour et prise de rendez-vous");
    /// <summary>
    /// The lambda defers service creation until a tool actually executes.
    /// </summary>
    public override IEnumerable<IAiTool> GetAiTools() =>
        AgendaAiTools.Build(() => ApplicationServiceProvider.CreatePerCallService<IAgendaAppService>());

    public override IEnumerable<MenuContribution> GetMenuContributions() => new[]
    {
        new MenuContribution
        {
            PageViewModelType = typeof(AgendasListViewModel),
            Text = "Agenda",
            IconResourceKey = "CalenderIcon",
            RequiredPermission = "Permissions.Agendas.Agendas.View",
            Order = 70,
            Category = "CRM"
        }
    };

    public override Task OnAppStartedAsync(IServiceProvider services)
    {
        // Le service applicatif se résout par appel.
        _reminders = new AgendaReminderService(() => ApplicationServiceProvider.CreatePerCallService<IAgendaAppService>());
        // The service is kept in a field so it stays referenced for the module's lifetime.
        _reminders.Start();
        return Task.CompletedTask;
    }
}
