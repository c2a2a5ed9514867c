/*
 * View models for four stock-movement panels (entry, exit, adjustment and transfer) that share a
 * base holding the chosen site, the article list, the typed quantity, the date and a status
 * message. Each panel starts loading active catalogue articles from its constructor without
 * waiting for them. SaveCommand runs the panel's own SaveAsync, which checks its inputs in a fixed
 * order and shows the first failure as a localized message. Only when every check passes does it
 * call the stock service and close its sliding panel, so a failed save keeps what the user typed.
 * The exit panel also reloads construction phases whenever the site changes, and the transfer
 * panel keeps its destination list free of the origin site.
 */
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Formatting;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>
/// Base commune des panneaux de mouvement de stock. Les articles se
/// choisissent dans le catalogue.
/// </summary>
public abstract class StockPanelBase : ViewModelBase
{
    protected ISiteStockService Stock { get; }
    /// <summary>Contexte hérité du panneau Stocks : chantier et liste des sites.</summary>
    protected StockPanelContext Context { get; }

    protected StockPanelBase(ISiteStockService stock, StockPanelContext context)
    {
        Stock = stock;
        Context = context;
        // The panel starts on the site already chosen in the Stocks panel. That site may be null,
        // in which case NeedsSite blocks every save until a site is picked.
        SelectedSite = context.Site;
        // The command is bound to the abstract SaveAsync, so each derived panel supplies the
        // actual save while sharing one command.
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
    }

    /// <summary>Sites du panneau, partagés avec le panneau Stocks.</summary>
    public List<SiteOption> Sites => Context.Sites;

    [Reactive] public SiteOption? SelectedSite { get; set; }

    /// <summary>
    /// Empty when no site is selected.
    /// </summary>
    public string SiteName => SelectedSite?.Name ?? string.Empty;

    /// <summary>Référence du chantier sélectionné.</summary>
    protected CarrierRef? Carrier => SelectedSite?.Carrier;

    /// <summary>
    /// Replaced as a whole list by LoadArticlesAsync, and stays empty until the first load returns.
    /// </summary>
    [Reactive]
    public List<StockArticleDto> Articles { get; set; } = new();

    [Reactive]
    public StockArticleDto? SelectedArticle { get; set; }

    /// <summary>Saisie libre de la quantité (virgule ou point, zéro toléré à l'ajustement).</summary>
    [Reactive]
    public string QuantityText { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to today, and every save also falls back to today if the user clears it.
    /// </summary>
    [Reactive]
    public DateTime? Date { get; set; } = DateTime.Today;

    [Reactive]
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Computed rather than reactive, so Report raises its change notification by hand.
    /// </summary>
    public bool HasMessage => !string.IsNullOrEmpty(Message);

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }

    /// <summary>Enregistre le mouvement propre à chaque panneau concret.</summary>
    protected abstract Task SaveAsync();

    /// <summary>
    /// Assigning the whole list goes through the reactive setter, which notifies the view. Derived
    /// constructors call this without awaiting it.
    /// </summary>
    protected async Task LoadArticlesAsync()
        => Articles = await Stock.GetArticlesAsync(includeInactive: false);

    /// <summary>
    /// Removes spaces, turns commas into dots, then parses with the invariant culture. For example,
    /// "1 250,5" becomes "1250.5", which gives 1250.5, while "1.250,5" becomes "1.250.5" and fails.
    /// Zero, negative or unparsable text returns null.
    /// </summary>
    protected decimal? Quantity()
    {
        return decimal.TryParse(QuantityText.Replace(" ", string.Empty).Replace(",", "."),
                NumberStyles.Number, CultureInfo.InvariantCulture, out var value) && value > 0m
            ? value
            : null;
    }

    /// <summary>
    /// Returns true when the caller must stop because no site is chosen, and reports the message as
    /// a side effect.
    /// </summary>
    protected bool NeedsSite()
    {
        if (Carrier != null) return false;
        Report("StockNeedsSite");
        return true;
    }

    /// <summary>
    /// The key goes through the localizer. Callers also pass exception messages here, which are
    /// looked up the same way.
    /// </summary>
    protected void Report(string key)
    {
        Message = LanguageLocalizer.Instance[key];
        this.RaisePropertyChanged(nameof(HasMessage));
    }
}

/// <summary>Panneau "Entrées" : livraison sur le chantier.</summary>
public class StockEntryViewModel : StockPanelBase
{
    public StockEntryViewModel(ISiteStockService stock, StockPanelContext context) : base(stock, context)
    {
        CloseCommand = ReactiveCommand.Create(
            () => SlidingContentService.Instance.CloseSlidingContent<StockEntryViewModel>(null));
        // Started without awaiting, so the article picker fills in whenever the service answers.
        _ = LoadArticlesAsync();
    }

    /// <summary>Création d'article au catalogue, à la volée depuis la livraison.</summary>
    [Reactive]
    public bool IsNewArticle { get; set; }

    [Reactive]
    public string NewName { get; set; } = string.Empty;

    [Reactive]
    public string NewUnit { get; set; } = string.Empty;

    [Reactive]
    public string NewFamily { get; set; } = string.Empty;

    /// <summary>Prix d'achat unitaire saisi directement sur la ligne de livraison.</summary>
    [Reactive]
    public string UnitCostText { get; set; } = string.Empty;

    [Reactive]
    public string Note { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    protected override async Task SaveAsync()
    {
        if (NeedsSite())
            return;
        try
        {
            // Captured before any article is created. In new-article mode it is replaced by the
            // created id, so the picker's selection is then ignored.
            var articleId = SelectedArticle?.Id;
            if (Quantity() is not { } quantity)
            {
                Report("StockNeedsPositiveQuantity");
                return;
            }

            // Uses the same normalisation as Quantity, but accepts zero. Empty text fails to parse
            // and reports StockNeedsCost.
            if (!decimal.TryParse(UnitCostText.Replace(" ", string.Empty).Replace(",", "."),
                    NumberStyles.Number, CultureInfo.InvariantCulture, out var unitCost) || unitCost < 0m)
            {
                Report("StockNeedsCost");
                return;
            }

            // The new article is created in the catalogue only once the quantity and cost are
            // valid, so a refused delivery leaves no article behind.
            if (IsNewArticle)
            {
                // Name, unit and family are sent as typed with no check here. A service failure
                // lands in the catch below.
                var created = await Stock.SaveArticleAsync(new SaveStockArticleDto
                {
                    Name = NewName,
                    Unit = NewUnit,
                    Family = NewFamily,
                });
                articleId = created.Id;
            }

            // Reached when there is neither a selected article nor a newly created one.
            if (articleId is not { } id)
            {
                Report("StockNeedsArticle");
                return;
            }

            // NeedsSite returned false at the start of the save, so Carrier had a value then.
            await Stock.EnterAsync(Carrier!.Value, id, quantity, unitCost,
                Date ?? DateTime.Today, Note);
            SlidingContentService.Instance.CloseSlidingContent<StockEntryViewModel>(null);
        }
        catch (Exception ex)
        {
            // Any service failure, including a failed article creation, is shown through its
            // message used as a localization key.
            Report(ex.Message);
        }
    }
}

/// <summary>
/// Panneau "Sorties" : consommation par une phase du chantier.
/// </summary>
public class StockExitViewModel : StockPanelBase
{
    private readonly IConstructionAppService _construction;

    public StockExitViewModel(ISiteStockService stock, IConstructionAppService construction,
        StockPanelContext context) : base(stock, context)
    {
        _construction = construction;
        CloseCommand = ReactiveCommand.Create(
            () => SlidingContentService.Instance.CloseSlidingContent<StockExitViewModel>(null));
        // Skip(1) drops the value emitted when the subscription starts, because InitializeAsync
        // already loads phases for the starting site. Only later site changes trigger a reload.
        this.WhenAnyValue(x => x.SelectedSite)
            .Skip(1)
            .Subscribe(site => _ = ReloadPhasesAsync());
        // Loads articles first, then phases, one after the other.
        _ = InitializeAsync();
    }

    [Reactive]
    public List<ConstructionPhaseDto> Phases { get; set; } = new();

    [Reactive]
    public ConstructionPhaseDto? SelectedPhase { get; set; }

    [Reactive]
    public string Note { get; set; } = string.Empty;

    [Reactive]
    public bool IsOverrideAsked { get; set; }

    [Reactive]
    public string OverrideReason { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    private async Task InitializeAsync()
    {
        await LoadArticlesAsync();
        await ReloadPhasesAsync();
    }

    private async Task ReloadPhasesAsync()
    {
        // The site is captured before the await, so the result can be checked against the current
        // site once the load returns.
        var site = Carrier;
        try
        {
            // With no site there are no phases, and a failed load also leaves an empty list so the
            // picker is never stale. A site left while its phases load drops them.
            var list = site is { } carrier
                ? await _construction.GetPhasesAsync(carrier)
                : new List<ConstructionPhaseDto>();
            // If the site changed during the load, this result belongs to the old site and is
            // dropped. For example, if site A is chosen and then B while A's phases load, A's list
            // is discarded and B's own reload sets Phases.
            if (site != Carrier) return;
            Phases = list;
        }
        catch (Exception)
        {
            // A failed load empties the picker.
            Phases = new List<ConstructionPhaseDto>();
        }

        // Keeps the selected phase if a phase with the same Id exists in the new list, and clears
        // it otherwise.
        SelectedPhase = Phases.FirstOrDefault(phase => phase.Id == SelectedPhase?.Id);
    }

    protected override async Task SaveAsync()
    {
        if (NeedsSite())
            return;
        // Checks run in this order: site, article, quantity.
        if (SelectedArticle is not { } article)
        {
            Report("StockNeedsArticle");
            return;
        }

        if (Quantity() is not { } quantity)
        {
            Report("StockNeedsPositiveQuantity");
            return;
        }

        try
        {
            // The override reason is sent only after the insufficient-stock prompt has been raised
            // and a non-blank reason has been typed. Otherwise the service receives null.
            await Stock.ConsumeAsync(Carrier!.Value, article.Id, quantity,
                Date ?? DateTime.Today, SelectedPhase?.Id, Note,
                IsOverrideAsked && !string.IsNullOrWhiteSpace(OverrideReason) ? OverrideReason : null);
            SlidingContentService.Instance.CloseSlidingContent<StockExitViewModel>(null);
        }
        catch (Exception ex) when (ex.Message == "StockInsufficient")
        {
            // Stock insuffisant : on propose de passer outre avec un motif.
            IsOverrideAsked = true;
            // Once IsOverrideAsked is set, the next save sends OverrideReason if the user fills it
            // in.
            Report("StockInsufficientAskOverride");
        }
        catch (Exception ex)
        {
            // Every other failure is shown through its message used as a localization key.
            Report(ex.Message);
        }
    }
}

/// <summary>Panneau "Ajustement" : inventaire, quantité absolue jusqu'à zéro, avec motif.</summary>
public class StockAdjustViewModel : StockPanelBase
{
    public StockAdjustViewModel(ISiteStockService stock, StockPanelContext context)
        : base(stock, context)
    {
        CloseCommand = ReactiveCommand.Create(
            () => SlidingContentService.Instance.CloseSlidingContent<StockAdjustViewModel>(null));
        _ = LoadArticlesAsync();
    }

    [Reactive]
    public string Reason { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    protected override async Task SaveAsync()
    {
        if (NeedsSite())
            return;
        if (SelectedArticle is not { } article)
        {
            Report("StockNeedsArticle");
            return;
        }

        // Parsed here instead of through Quantity because the adjustment is the absolute quantity
        // after inventory, so zero is valid. For example, "0" is accepted, while "-2" reports the
        // same key as the other panels.
        if (!decimal.TryParse(QuantityText.Replace(" ", string.Empty).Replace(",", "."),
                NumberStyles.Number, CultureInfo.InvariantCulture, out var quantityAfter) || quantityAfter < 0m)
        {
            Report("StockNeedsPositiveQuantity");
            return;
        }

        try
        {
            // Reason is passed as typed, even when it is empty.
            await Stock.AdjustAsync(Carrier!.Value, article.Id, quantityAfter, Reason,
                Date ?? DateTime.Today);
            SlidingContentService.Instance.CloseSlidingContent<StockAdjustViewModel>(null);
        }
        catch (Exception ex)
        {
            Report(ex.Message);
        }
    }
}

/// <summary>Panneau "Transfert" : sortie d'un chantier, entrée dans un autre.</summary>
public class StockTransferViewModel : StockPanelBase
{
    public StockTransferViewModel(ISiteStockService stock, StockPanelContext context)
        : base(stock, context)
    {
        CloseCommand = ReactiveCommand.Create(
            () => SlidingContentService.Instance.CloseSlidingContent<StockTransferViewModel>(null));
        // Skip(1) ignores the initial value. When the origin changes, the destination is cleared
        // if it now matches the origin.
        this.WhenAnyValue(x => x.SelectedSite)
            .Skip(1)
            .Subscribe(site =>
            {
                // Jamais vers soi-même : on désélectionne la cible si elle devient l'origine.
                if (SelectedDestination?.Carrier == Carrier)
                    SelectedDestination = null;
                // Destinations is computed from Carrier and gets no automatic notification, so it
                // is raised here.
                this.RaisePropertyChanged(nameof(Destinations));
            });
        _ = LoadArticlesAsync();
    }

    /// <summary>Chantiers possibles (ceux de la liste, sauf celui d'origine).</summary>
    public List<SiteOption> Destinations
        => Sites.Where(option => option.Carrier != Carrier).ToList();

    [Reactive]
    public SiteOption? SelectedDestination { get; set; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    protected override async Task SaveAsync()
    {
        if (NeedsSite())
            return;
        if (SelectedArticle is not { } article)
        {
            Report("StockNeedsArticle");
            return;
        }

        if (Quantity() is not { } quantity)
        {
            Report("StockNeedsPositiveQuantity");
            return;
        }

        // The destination is checked last, after the article and the quantity.
        if (SelectedDestination is not { } destination)
        {
            Report("StockNeedsDestination");
            return;
        }

        try
        {
            // Moves the stock from the current site to the chosen destination in a single service
            // call.
            await Stock.TransferAsync(Carrier!.Value, destination.Carrier, article.Id,
                quantity, Date ?? DateTime.Today);
            SlidingContentService.Instance.CloseSlidingContent<StockTransferViewModel>(null);
        }
        catch (Exception ex)
        {
            Report(ex.Message);
        }
    }
}
