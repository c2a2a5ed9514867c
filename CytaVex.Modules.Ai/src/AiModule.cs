using CytaVex.Ai;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Modularity;
using CytaVex.Modules.Ai.ViewModels;

namespace CytaVex.Modules.Ai;

/// <summary>
/// Module Assistant IA — la page de conversation (menu et Ctrl+J), la recherche par le sens et la
/// lecture de fond des pièces jointes. Its services are registered by the module conventions.
/// </summary>
public class AiModule : FeatureModuleBase
{
    /// <summary>How many waiting attachments one background pass reads.</summary>
    private const int ReadingBudget = 20;

    /// <summary>
    /// Held in a field so the background pass outlives OnAppStartedAsync.
    /// </summary>
    private Timer? _background;

    /// <inheritdoc />
    public override IEnumerable<MenuContribution> GetMenuContributions()
    {
        // The shell finds the assistant page by this key (sidebar icon and Ctrl+J).
        yield return new MenuContribution
        {
            PageViewModelType = typeof(AiChatPageViewModel),
            Text = "AiAssistantTitle",
            IconResourceKey = "MessageIcon",
            Order = 5,
            Category = "Pages"
        };
    }

    /// <inheritdoc />
    public override IEnumerable<DashboardContribution> GetDashboardContributions()
    {
        // The compact chat; the dashboard leaves it out while the assistant is unavailable.
        yield return new DashboardContribution
        {
            WidgetViewModelType = typeof(AiChatWidgetViewModel),
            Order = 10,
            MinHeight = 420
        };
    }

    /// <summary>
    /// Every ten minutes, reads the waiting attachments, then indexes what changed since the last
    /// pass for the search by meaning. Each pass resolves its services in a scope of its own.
    /// </summary>
    public override Task OnAppStartedAsync(IServiceProvider services)
    {
        DateTime? since = null;
        var running = 0;
        _background = new Timer(async _ =>
        {
            if (Interlocked.Exchange(ref running, 1) == 1) return;
            try
            {
                var started = DateTime.Now;
                await ApplicationServiceProvider.CreatePerCallService<IDocumentReadingPass>().RunAsync(ReadingBudget);
                await ApplicationServiceProvider.CreatePerCallService<ISemanticIndexer>().RunAsync(since);
                since = started;
            }
            catch (Exception e)
            {
                AppLog.Error(e, "AI background pass failed");
            }
            finally
            {
                Interlocked.Exchange(ref running, 0);
            }
        }, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(10));
        return Task.CompletedTask;
    }
}
