using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Chantier;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>Contexte d'ouverture du panneau « Échéances du jalon ».</summary>
public sealed record MilestoneInstalmentsContext(Guid ProjectId, Guid MilestoneId, string MilestoneName);

/// <summary>Une échéance dans la liste du panneau — une case à cocher et le délai de paiement.</summary>
public sealed class MilestoneInstalmentRow : ReactiveObject
{
    public MilestoneInstalmentRow(MilestoneInstalmentDto dto)
    {
        Dto = dto;
        // The checkbox starts from the loaded state, but CanPrint keeps reading Dto.IsLinked, so
        // ticking a row does not enable printing until the panel is reloaded.
        IsLinked = dto.IsLinked;
        PaymentTermDays = dto.PaymentTermDays;
    }

    /// <summary>L'échéance à l'identique.</summary>
    public MilestoneInstalmentDto Dto { get; }

    public Guid Id => Dto.Id;

    /// <inheritdoc cref="MilestoneInstalmentDto.ApartmentLabel" />
    public string ApartmentLabel => Dto.ApartmentLabel;

    /// <inheritdoc cref="MilestoneInstalmentDto.ClientName" />
    public string ClientName => Dto.ClientName;

    /// <summary>Le pourcentage, mis en forme.</summary>
    public string PercentText => Percent.Format((decimal)Dto.Percentage, 0);

    /// <summary>Le montant, vide s'il n'est pas connu.</summary>
    public string AmountText => Dto.Amount is { } amount ? Money.Exact(amount) : string.Empty;

    /// <summary>Coché : l'échéance est rattachée au jalon.</summary>
    [Reactive]
    public bool IsLinked { get; set; }

    /// <summary>Le bouton d'impression est-il actif ? Seulement pour une échéance rattachée et non en attente.</summary>
    public bool CanPrint => Dto is { IsLinked: true, IsAwaiting: false };

    /// <summary>Délai de paiement, en jours.</summary>
    [Reactive]
    public decimal PaymentTermDays { get; set; }
}

/// <summary>Une commande d'un fournisseur du projet, avec le rattachement.</summary>
public sealed class MilestoneOrderRow : ReactiveObject
{
    public MilestoneOrderRow(MilestoneOrderDto dto)
    {
        Dto = dto;
        IsLinked = dto.IsLinked;
    }

    public MilestoneOrderDto Dto { get; }

    public Guid Id => Dto.Id;

    /// <inheritdoc cref="MilestoneOrderDto.Number" />
    public string Number => Dto.Number;

    /// <inheritdoc cref="MilestoneOrderDto.SupplierName" />
    public string SupplierName => Dto.SupplierName;

    /// <inheritdoc cref="MilestoneOrderDto.Subject" />
    public string Subject => Dto.Subject;

    /// <summary>Le montant TTC de la commande.</summary>
    public string TotalText => Money.Exact(Dto.TotalInclTax);

    /// <summary>Coché : la commande est rattachée au jalon.</summary>
    [Reactive]
    public bool IsLinked { get; set; }
}

/// <summary>
/// Rattache à un jalon les échéances et les commandes du projet, ouvre les lettres d'appel de fonds
/// puis enregistre le choix.
/// </summary>
public class MilestoneInstalmentsViewModel : LazyLoadedViewModelBase
{
    private readonly IConstructionAppService _construction;
    private readonly MilestoneInstalmentsContext _context;

    public MilestoneInstalmentsViewModel(IConstructionAppService construction, MilestoneInstalmentsContext context)
    {
        _construction = construction;
        _context = context;

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        PrintCommand = ReactiveCommand.CreateFromTask<MilestoneInstalmentRow>(PrintAsync);
        CloseCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<MilestoneInstalmentsViewModel>(null));

        BeginLoading();
    }

    /// <summary>Le nom du jalon — le titre du panneau.</summary>
    public string MilestoneName => _context.MilestoneName;

    /// <summary>Les échéances du projet, rattachées ou non.</summary>
    [Reactive]
    public List<MilestoneInstalmentRow> Rows { get; set; } = [];

    /// <summary>Les commandes du projet, rattachées ou non.</summary>
    [Reactive]
    public List<MilestoneOrderRow> Orders { get; set; } = [];

    /// <summary>Le projet a-t-il des commandes ?</summary>
    public bool HasOrders => Orders.Count > 0;

    /// <summary>Message d'état à l'écran.</summary>
    [Reactive]
    public string Message { get; set; } = string.Empty;

    /// <summary>Le message signale-t-il un problème ?</summary>
    [Reactive]
    public bool IsMessageAnError { get; set; }

    /// <summary>Le message est-il à afficher ?</summary>
    public bool HasMessage => !string.IsNullOrEmpty(Message);

    /// <summary>Jeton de couleur du message — rouge en cas de problème, vert sinon.</summary>
    public string MessageBrushKey => IsMessageAnError ? "RedBrush" : "GreenBrush";

    /// <summary>Les échéances sont-elles renseignées ?</summary>
    public bool HasRows => Rows.Count > 0;

    /// <summary>Le total des échéances cochées.</summary>
    public string LinkedTotalText => Money.Exact(Rows.Where(r => r.IsLinked).Sum(r => r.Dto.Amount ?? 0m));

    /// <summary>Ouvre la lettre d'appel de fonds de l'échéance.</summary>
    public ReactiveCommand<MilestoneInstalmentRow, Unit> PrintCommand { get; }

    /// <summary>Enregistre le rattachement des échéances au jalon.</summary>
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }

    /// <summary>Ferme sans toucher au jalon.</summary>
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    /// <inheritdoc />
    protected override async Task OnLoadAsync()
    {
        var instalments = await _construction.GetLinkableInstalmentsAsync(_context.ProjectId, _context.MilestoneId);
        // An unknown amount counts as 0 in LinkedTotalText, so ticked rows of 1000 and unknown
        // give a total of 1000.
        Rows = instalments.Select(dto => new MilestoneInstalmentRow(dto)).ToList();
        foreach (var row in Rows)
        {
            // Each row recomputes the linked total whenever its checkbox changes. WhenAnyValue
            // also emits the current value once on subscribing, which raises the total once per
            // row at load.
            row.WhenAnyValue(x => x.IsLinked).Subscribe(_ => this.RaisePropertyChanged(nameof(LinkedTotalText)));
        }

        var orders = await _construction.GetLinkableOrdersAsync(_context.ProjectId, _context.MilestoneId);
        Orders = orders.Select(dto => new MilestoneOrderRow(dto)).ToList();

        // HasRows, HasOrders and LinkedTotalText are plain getters over lists that are replaced
        // wholesale, so nothing else notifies the view after both loads.
        this.RaisePropertyChanged(nameof(HasRows));
        this.RaisePropertyChanged(nameof(HasOrders));
        this.RaisePropertyChanged(nameof(LinkedTotalText));
        Loaded();
    }

    private async Task PrintAsync(MilestoneInstalmentRow? row)
    {
        // The command may be invoked without a row; nothing is opened then.
        if (row is null) return;

        try
        {
            // A new service instance is created for each letter.
            await ApplicationServiceProvider.CreatePerCallService<IFundCallDocumentService>().OpenAsync(row.Id);
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Lettre d'appel de fonds");
            Report(exception.Message, isError: true);
        }
    }

    private async Task SaveAsync()
    {
        try
        {
            // Rows are saved one at a time, in order. On the first failure the loop stops, the
            // rows already sent stay saved, and the panel stays open with the error.
            foreach (var row in Rows)
            {
                // Every row is sent, changed or not, and an unchecked row sends a null milestone.
                // The decimal term is truncated (30.9 becomes 30), and a value outside int's range
                // throws OverflowException, which is caught below.
                await _construction.LinkInstalmentAsync(row.Id,
                    row.IsLinked ? _context.MilestoneId : null,
                    (int)row.PaymentTermDays);
            }

            // Orders are saved only after all instalments have gone through, each with its
            // checkbox state.
            foreach (var row in Orders)
            {
                await _construction.SetOrderLinkAsync(_context.MilestoneId, row.Id, row.IsLinked);
            }

            // The success message is set just before the panel closes.
            Report(LanguageLocalizer.Instance["Saved"], isError: false);
            SlidingContentService.Instance.CloseSlidingContent<MilestoneInstalmentsViewModel>(this);
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Rattachement des échéances au jalon");
            Report(exception.Message, isError: true);
        }
    }

    private void Report(string message, bool isError)
    {
        Message = message;
        IsMessageAnError = isError;
        this.RaisePropertyChanged(nameof(HasMessage));
        this.RaisePropertyChanged(nameof(MessageBrushKey));
    }
}
