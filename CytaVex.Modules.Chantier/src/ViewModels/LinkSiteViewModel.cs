using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Carriers;
using CytaVex.Chantier;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>Contexte d'ouverture du panneau « Relier un site » : site à rattacher.</summary>
public sealed record LinkSiteContext(Guid SiteId, string SiteName);

/// <summary>Choisit la cible et y rattache le site.</summary>
public class LinkSiteViewModel : LazyLoadedViewModelBase
{
    private readonly IConstructionAppService _construction;
    private readonly LinkSiteContext _context;

    public LinkSiteViewModel(IConstructionAppService construction, LinkSiteContext context)
    {
        _construction = construction;
        _context = context;

        Title = string.Format(LanguageLocalizer.Instance["LinkSiteTitleFormat"], context.SiteName);

        ConfirmCommand = ReactiveCommand.CreateFromTask(ConfirmAsync);
        CloseCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<LinkSiteViewModel>(null));

        // Everything comes from the context, so the panel is marked loaded right away.
        Loaded();
    }

    /// <inheritdoc />
    // Le panneau a tout reçu dans son contexte — rien de plus à charger.
    protected override Task OnLoadAsync() => Task.CompletedTask;

    /// <summary>Titre du panneau.</summary>
    public string Title { get; }

    /// <summary>La cible retenue.</summary>
    [Reactive] public CarrierRef? Target { get; set; }

    /// <summary>Message d'état à l'écran.</summary>
    [Reactive] public string Message { get; set; } = string.Empty;

    /// <summary>Le message est-il à afficher ?</summary>
    public bool HasMessage => !string.IsNullOrEmpty(Message);

    /// <summary>Confirme le rattachement et ferme le panneau.</summary>
    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }

    /// <summary>Ferme sans rien faire.</summary>
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    private async Task ConfirmAsync()
    {
        // Without a target, the panel shows the prompt and stays open, and the service is never
        // called.
        if (Target is not { } target)
        {
            Report("LinkSiteNeedsTarget");
            return;
        }

        try
        {
            await _construction.LinkSiteAsync(_context.SiteId, target);
            // The panel closes only after the link has succeeded, passing this view model, whereas
            // CloseCommand passes null.
            SlidingContentService.Instance.CloseSlidingContent<LinkSiteViewModel>(this);
        }
        catch (Exception exception)
        {
            Report(exception.Message);
        }
    }

    private void Report(string key)
    {
        Message = LanguageLocalizer.Instance[key];
        // HasMessage is computed from Message and raises no change of its own, so it has to be
        // raised here by hand.
        this.RaisePropertyChanged(nameof(HasMessage));
    }
}
