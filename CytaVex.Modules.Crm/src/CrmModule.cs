/*
 * Plugs the CRM feature into the host by registering a service, menu pages, dashboard widgets,
 * views, AI tools and a POST "leads" endpoint. It also manages two event-bus recorders over the
 * app lifetime. OnAppStartedAsync builds the timeline and deal recorders from the module event bus
 * and starts a delayed background lead-scoring sweep, which is skipped when the saved last-run
 * date is already today. OnAppShutdownAsync disposes the recorders. The Get methods only return
 * descriptor lists for the host to read.
 */
using ActivityContextView = CytaVex.Apps.Module.Crm.Views.PartyActivityView;

using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.Module.Crm.Services;
using CytaVex.Apps.Module.Crm.ViewModels;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Modularity;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;

namespace CytaVex.Apps.Module.Crm;

public class CrmModule : FeatureModuleBase
{
    /// <summary>
    /// Both recorders stay null until OnAppStartedAsync runs, which is why shutdown disposes them
    /// with null-conditional calls.
    /// </summary>
    private TimelineRecorderService? _timelineRecorder;
    private DealRecorderService? _dealRecorder;

    /// <summary>Le pipeline et les affaires.</summary>
    public override AiToolDomain AiDomain => new(
        "affaires", "pipeline commercial, étapes et création d'affaire");

    public override IEnumerable<IAiTool> GetAiTools()
    {
        // This is a factory rather than an instance, so each tool call gets its own per-call
        // service. The same factory feeds both the read tools and the action tools.
        Func<IDealAppService> deals = () => ApplicationServiceProvider.CreatePerCallService<IDealAppService>();
        return CrmAiTools.Build(deals)
            .Concat(CrmAiTools.BuildActions(deals, () => ApplicationServiceProvider.CreatePerCallService<CytaVex.Clients.IClientAppService>()));
    }

    public override Task OnAppStartedAsync(IServiceProvider services)
    {
        // The null-forgiving cast assumes the host registers IModuleEventBus. Both recorders
        // subscribe through this one bus.
        var eventBus = (IModuleEventBus)services.GetService(typeof(IModuleEventBus))!;
        _timelineRecorder = new TimelineRecorderService(eventBus);
        _dealRecorder = new DealRecorderService(eventBus);

        // Scoring quotidien des affaires : passe en tâche de fond après un délai
        // (les services sont déjà construits — pas de ResolveService pendant le
        // démarrage des modules).
        _ = Task.Run(async () =>
        {
            try
            {
                // The task is fire-and-forget: OnAppStartedAsync returns at once, and any
                // exception from the delay, the sweep or the save lands in the catch below.
                await Task.Delay(TimeSpan.FromSeconds(90));
                var settings = AppSettingsManager.Instance;
                // Une passe par jour.
                var lastRun = settings.Settings.AiLeadScoringLastRun?.Date;
                // Only dates are compared. A last run at 23:59 yesterday yields yesterday's date,
                // so the sweep runs; a run earlier today returns here. A missing setting always
                // lets it run.
                if (lastRun is not null && lastRun >= DateTime.Today)
                    return;
                var (scored, skipped) = await ApplicationServiceProvider
                    .CreatePerCallService<ILeadScoringService>().SweepAsync();
                // The timestamp is saved only after SweepAsync completes, so a failed sweep keeps
                // the old date and is retried on the next start.
                settings.Settings.AiLeadScoringLastRun = DateTime.Now;
                settings.SaveSettings();
                AppLog.Information(
                    "Scoring quotidien des affaires : {Scored} scorées, {Skipped} inchangées",
                    scored, skipped);
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so the background task does not end faulted.
                AppLog.Error(ex, "Passe quotidienne de scoring des affaires");
            }
        });
        return Task.CompletedTask;
    }

    public override Task OnAppShutdownAsync()
    {
        _timelineRecorder?.Dispose();
        _dealRecorder?.Dispose();
        return Task.CompletedTask;
    }

    public override void ConfigureServices(Microsoft.Extensions.DependencyInjection.IServiceCollection services, Microsoft.Extensions.Configuration.IConfiguration configuration)
    {
        // The base registrations come first. The party-activity host is then added as a single
        // shared instance for the whole app.
        base.ConfigureServices(services, configuration);
        services.AddSingleton<CytaVex.Crm.IPartyActivityHost, PartyActivityHost>();
    }

    /// <summary>
    /// The Order values run 42 to 47 and differ from the list order: Deals 42, ClientSegments 43,
    /// FollowUpsDue 44, CrmReports 45, Duplicates 46, Campaigns 47.
    /// </summary>
    public override IEnumerable<MenuContribution> GetMenuContributions() => new List<MenuContribution>
    {
        new()
        {
            PageViewModelType = typeof(DealsViewModel),
            Text = "Deals",
            IconResourceKey = "DealsIcon",
            RequiredPermission = "Permissions.Crm.Deals.View",
            Order = 42,
            Category = "CRM"
        },
        new()
        {
            PageViewModelType = typeof(CrmReportsViewModel),
            Text = "CrmReports",
            IconResourceKey = "BarChartIcon",
            RequiredPermission = "Permissions.Crm.CrmReports.View",
            Order = 45,
            Category = "CRM"
        },
        new()
        {
            PageViewModelType = typeof(FollowUpTasksViewModel),
            Text = "FollowUpsDue",
            IconResourceKey = "ClockIcon",
            RequiredPermission = "Permissions.Crm.FollowUpsDue.View",
            Order = 44,
            Category = "CRM"
        },
        new()
        {
            PageViewModelType = typeof(ClientSegmentsViewModel),
            Text = "ClientSegments",
            IconResourceKey = "FilterIcon",
            RequiredPermission = "Permissions.Crm.ClientSegments.View",
            Order = 43,
            Category = "CRM"
        },
        new()
        {
            PageViewModelType = typeof(CampaignsViewModel),
            Text = "Campaigns",
            IconResourceKey = "EmailIcon",
            RequiredPermission = "Permissions.Crm.Campaigns.View",
            Order = 47,
            Category = "CRM"
        },
        new()
        {
            PageViewModelType = typeof(ClientDuplicatesViewModel),
            Text = "Duplicates",
            IconResourceKey = "MergeIcon",
            RequiredPermission = "Permissions.Crm.Duplicates.View",
            Order = 46,
            Category = "CRM"
        }
    };

    public override IEnumerable<ApiContribution> GetApiContributions() =>
    [
        new ApiContribution
        {
            // Every failure path returns an object with one error property instead of throwing.
            // Only a successful capture returns the client fields.
            Route = "leads",
            Method = "POST",
            Description = "Capture an incoming enquiry as a client and a follow-up",
            BodyHandler = async (services, body) =>
            {
                if (string.IsNullOrWhiteSpace(body))
                {
                    return new { error = "Empty request body." };
                }

                IncomingLeadDto? dto;
                try
                {
                    // Property names match case-insensitively, so "fullname" and "FullName" bind
                    // the same member. A new options object is built on each request.
                    dto = JsonSerializer.Deserialize<IncomingLeadDto>(body, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                }
                catch (JsonException ex)
                {
                    return new { error = "Invalid JSON: " + ex.Message };
                }

                // Deserialize returns null for the JSON literal null, which parses without an
                // exception, so only this check catches it.
                if (dto is null)
                {
                    return new { error = "Invalid JSON." };
                }

                // The service is resolved from the provider passed to the handler, and the cast
                // assumes it is registered there.
                var intake = (ILeadIntakeAppService)services.GetService(typeof(ILeadIntakeAppService))!;
                var result = await intake.CaptureAsync(dto);
                // The result fields ClientId, FullName and CreatedNewClient are renamed to
                // clientId, name and createdNewClient in the response.
                return new { clientId = result.ClientId, name = result.FullName, createdNewClient = result.CreatedNewClient };
            }
        }
    ];

    public override IEnumerable<DashboardContribution> GetDashboardContributions() => new List<DashboardContribution>
    {
        new()
        {
            // Both widgets require the clients-view permission rather than a CRM one, and they
            // share a 340 minimum height. Orders 10 and 11 place follow-ups just ahead of the
            // pipeline.
            WidgetViewModelType = typeof(FollowUpsWidgetViewModel),
            // Relances — second plan du Dashboard.
            RequiredPermission = "Permissions.Clients.Clients.View",
            Order = 10,
            MinHeight = 340
        },
        new()
        {
            WidgetViewModelType = typeof(PipelineWidgetViewModel),
            // Pipeline des affaires — second plan du Dashboard.
            RequiredPermission = "Permissions.Clients.Clients.View",
            Order = 11,
            MinHeight = 340
        }
    };

    /// <summary>
    /// Each registration pairs a view model with its view. PartyActivityViewModel uses the
    /// ActivityContextView alias from the top of the file, which names PartyActivityView.
    /// </summary>
    public override IEnumerable<ViewRegistration> GetViewRegistrations() => new List<ViewRegistration>
    {
        ViewRegistration.Create<PartyActivityViewModel, ActivityContextView>(),
        ViewRegistration.Create<ClientMatchingViewModel, Views.ClientMatchingView>(),
        ViewRegistration.Create<ClientDealsViewModel, Views.ClientDealsView>(),
        ViewRegistration.Create<PropertyLeadsViewModel, Views.PropertyLeadsView>()
    };
}
