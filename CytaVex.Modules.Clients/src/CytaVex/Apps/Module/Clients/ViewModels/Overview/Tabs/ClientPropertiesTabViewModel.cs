/*
 * Turns the viewed client's apartments, premises and parkings into uniform display rows and pages
 * them for a tab. Rows are read from the parent overview's shared property list. On each load,
 * page change or refresh, that list is sorted and sliced again. Sorting follows the column set's
 * effective sort and falls back to kind, then name. Open and Print share one single-slot lock, so
 * a second call of either returns at once while one runs. After an opened window closes, the
 * shared list is fetched again and the first page is shown.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apartments;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using CytaVex.Modularity;
using CytaVex.Print.Documents;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Projects.Premises.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Clients.ViewModels.Overview.Tabs;

/// <summary>
/// One property owned by the viewed client, shaped for display — the project, bloc and
/// floor it sits in, its size and the money that has moved on it.
/// </summary>
public sealed class ClientPropertyRow
{
    /// <summary>
    /// Private, so rows come only from the three From factories below, which fill the init-only
    /// values.
    /// </summary>
    private ClientPropertyRow(PropertyKind kind, Guid id, string entityType, object source)
    {
        Kind = kind;
        Id = id;
        EntityType = entityType;
        Source = source;
    }
    public PropertyKind Kind { get; }
    public Guid Id { get; }

    /// <summary>The entity type name of the property, passed to IEntityUi to open it.</summary>
    public string EntityType { get; }

    /// <summary>The entity behind the row, handed to the print factory once the props are loaded.</summary>
    public object Source { get; }

    public string Name { get; private init; } = string.Empty;
    public string ProjectName { get; private init; } = string.Empty;
    public string BlocName { get; private init; } = string.Empty;
    public string FloorName { get; private init; } = string.Empty;

    /// <summary>
    /// The enum name doubles as the localization key, e.g. PropertyKind.Apartment looks up
    /// "Apartment".
    /// </summary>
    public string KindLabel => LanguageLocalizer.Instance[Kind.ToString()];

    public double? Size { get; private init; }
    /// <summary>
    /// Null, zero and negative sizes show nothing; "0.##" drops trailing zeros, so 80 gives "80 m²"
    /// and 72.5 gives "72.5 m²".
    /// </summary>
    public string SizeText => Size is > 0 ? $"{Size:0.##} m²" : string.Empty;

    public decimal Price { get; private init; }
    public string PriceText => Money.Format(Price);

    public decimal Paid { get; private init; }
    public string PaidText => Money.Format(Paid);

    public decimal Outstanding { get; private init; }
    public string OutstandingText => Money.Format(Outstanding);

    /// <summary>Next expected payment (date + amount). Apartments only; others stay null and show nothing.</summary>
    public DateTime? NextPaymentDate { get; private init; }
    public decimal? NextPayment { get; private init; }

    /// <summary>
    /// A null or zero amount shows an empty cell rather than a zero figure.
    /// </summary>
    public string NextPaymentText => NextPayment is > 0 ? Money.Format(NextPayment.Value) : string.Empty;

    public string NextPaymentDateText => NextPaymentDate is { } d
        ? d.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture)
        : string.Empty;

    /// <summary>Workflow state; <see cref="IsCancelled"/> carries terminal cancellation on the parent axis.</summary>
    public Status Status { get; private init; }
    public bool IsCancelled { get; private init; }
    /// <summary>
    /// Cancellation overrides the status, so a cancelled row reports none of available, booked or
    /// sold.
    /// </summary>
    public bool IsAvailable => !IsCancelled && Status == Status.Available;
    public bool IsBooked => !IsCancelled && Status == Status.Booked;
    public bool IsSold => !IsCancelled && Status == Status.Sold;
    public string StatusLabel => IsCancelled
        ? LanguageLocalizer.Instance["PropertyCancelled"]
        : LanguageLocalizer.Instance[Status.ToString()];

    /// <summary>
    /// Apartments are the only kind that fill bloc, floor and next payment; a missing floor or bloc
    /// leaves those names empty, and missing totals count as 0.
    /// </summary>
    public static ClientPropertyRow From(GetApartmentDto dto, bool isCancelled) => new(PropertyKind.Apartment, dto.Id, "apartment", dto)
    {
        Name = dto.Name,
        ProjectName = dto.ProjectName,
        BlocName = dto.Floor?.Bloc?.Name ?? string.Empty,
        FloorName = dto.Floor?.Name ?? string.Empty,
        Size = dto.Size,
        Price = dto.TotalPrice ?? 0m,
        Paid = dto.TotalPaymentAmount ?? 0m,
        Outstanding = dto.RestOfPayments ?? 0m,
        NextPayment = dto.NextPayment,
        NextPaymentDate = dto.NextPaymentDate,
        Status = dto.Status,
        IsCancelled = isCancelled,
    };

    /// <summary>
    /// Premises use the "local" entity type and a different field name for the remaining amount;
    /// bloc, floor and next payment stay empty.
    /// </summary>
    public static ClientPropertyRow From(GetPremiseDto dto, bool isCancelled) => new(PropertyKind.Premise, dto.Id, "local", dto)
    {
        Name = dto.Name,
        ProjectName = dto.ProjectName,
        Size = (double)dto.Size,
        Price = dto.TotalPrice ?? 0m,
        Paid = dto.TotalPaymentAmount ?? 0m,
        Outstanding = dto.RestOfPayment ?? 0m,
        Status = dto.Status,
        IsCancelled = isCancelled,
    };

    /// <summary>
    /// Parkings carry no size, so SizeText is empty and a size sort treats them as 0.
    /// </summary>
    public static ClientPropertyRow From(GetParkingDto dto, bool isCancelled) => new(PropertyKind.Parking, dto.Id, "parking", dto)
    {
        Name = dto.Name,
        ProjectName = dto.ProjectName,
        Price = dto.TotalPrice ?? 0m,
        Paid = dto.TotalPaymentAmount ?? 0m,
        Outstanding = dto.RestOfPayment ?? 0m,
        Status = dto.Status,
        IsCancelled = isCancelled,
    };
}

/// <summary>
/// The properties the viewed client owns across projects, paginated; reads the filtered,
/// unpaginated list off the parent overview's property list.
/// </summary>
public class ClientPropertiesTabViewModel : PagedListViewModelBase
{
    // ── dependencies ──────────────────────────────────────────────────────
    private readonly ClientOverviewViewModel _parentVm;

    /// <summary>A second Open dropped while the app navigates, held by the lock.</summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);

    // ── constructor ───────────────────────────────────────────────────────

    public ClientPropertiesTabViewModel(ClientOverviewViewModel parentVm)
    {
        _parentVm = parentVm;
        // Set before loading starts, because Order reads Columns.EffectiveSort on every slice.
        Columns = DeclareColumns();
        OpenCommand = ReactiveCommand.CreateFromTask<ClientPropertyRow>(OpenAsync);
        PrintCommand = ReactiveCommand.CreateFromTask<ClientPropertyRow>(PrintAsync);
        // Refresh forces the parent list to be refetched, instead of reusing what is already
        // loaded.
        RefreshCommand = ReactiveCommand.CreateFromTask(() => LoadAsync(reread: true));

        BeginLoading();
    }

    // ── commands ──────────────────────────────────────────────────────────
    public ReactiveCommand<ClientPropertyRow, Unit> OpenCommand { get; }
    public ReactiveCommand<ClientPropertyRow, Unit> PrintCommand { get; }
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    // ── display properties ───────────────────────────────────────────────
    [Reactive] public ObservableCollection<ClientPropertyRow> Properties { get; set; } = new();

    // ── computed display ─────────────────────────────────────────────────

    private IReadOnlyList<ClientPropertyRow> All => _parentVm.Properties.Rows;

    /// <summary>
    /// Counts the whole shared list, not the current page; nothing notifies on its own, so Slice
    /// raises the change by hand.
    /// </summary>
    public bool HasProperties => All.Count > 0;

    // ── lifecycle ────────────────────────────────────────────────────────

    protected override Task LoadPageAsync()
    {
        // Paging is done in memory over the shared list, so a page change fetches nothing.
        Slice();
        return Task.CompletedTask;
    }

    protected override Task OnLoadAsync() => LoadAsync(reread: false);

    /// <summary>
    /// Reads the shared filtered list — fetching it here only when no parent inventory view
    /// has — and shows its first page.
    /// </summary>
    private async Task LoadAsync(bool reread)
    {
        ClearLoadError();
        if (reread)
        {
            await _parentVm.Properties.RefreshAsync();
        }
        else
        {
            await _parentVm.Properties.EnsureLoadedAsync();
        }
        // After any reload the view returns to the first page.
        CurrentPage = 1;
        Slice();
    }

    // ── paging ───────────────────────────────────────────────────────────

    private void Slice()
    {
        var ordered = Order(All);
        // If the list shrank so the current page starts past its end, e.g. a skip of 20 with 15
        // rows left, the view falls back to page 1 instead of showing an empty page.
        if (CurrentPage > 1 && PageSkipCount >= ordered.Count)
        {
            CurrentPage = 1;
        }
        var page = ordered.Skip(PageSkipCount).Take(PageSize).ToList();
        // A new collection is assigned rather than filled in place, so the reactive setter
        // notifies the view.
        Properties = new ObservableCollection<ClientPropertyRow>(page);
        UpdatePagingTotals(ordered.Count, page.Count);
        this.RaisePropertyChanged(nameof(HasProperties));
    }

    // ── ordering ────────────────────────────────────────────────────────

    private List<ClientPropertyRow> Order(IReadOnlyList<ClientPropertyRow> rows)
    {
        var sort = Columns.EffectiveSort;
        // With no sort set, sort is null, the key is null and the default branch runs.
        var descending = sort?.IsDescending == true;
        // Type sorts by enum order, not by label. Status sorts by its localized label, so the
        // order depends on the language. Null payment dates sort as DateTime.MaxValue and land
        // last when ascending. The default kind-then-name order ignores direction.
        return sort?.Key switch
        {
            "Type" => By(row => row.Kind, descending).ToList(),
            "Name" => By(row => row.Name, descending).ToList(),
            "Project" => By(row => row.ProjectName, descending).ToList(),
            "Bloc" => By(row => row.BlocName, descending).ToList(),
            "Floor" => By(row => row.FloorName, descending).ToList(),
            "Size" => By(row => row.Size ?? 0, descending).ToList(),
            "Status" => By(row => row.StatusLabel, descending).ToList(),
            "Price" => By(row => row.Price, descending).ToList(),
            "Paid" => By(row => row.Paid, descending).ToList(),
            "Outstanding" => By(row => row.Outstanding, descending).ToList(),
            "NextPayment" => By(row => row.NextPaymentDate ?? DateTime.MaxValue, descending).ToList(),
            _ => rows.OrderBy(row => row.Kind).ThenBy(row => row.Name).ToList(),
        };

        // Works on the captured rows; OrderBy is stable, so equal keys keep their incoming order.
        IEnumerable<ClientPropertyRow> By<TKey>(
            Func<ClientPropertyRow, TKey> key,
            bool descending) => descending ? rows.OrderByDescending(key) : rows.OrderBy(key);
    }

    // ── command bodies ───────────────────────────────────────────────────

    /// <summary>
    /// Opens the property's window through its module page and refreshes after it closes
    /// so a change made there — a booking, a rename, a new payment — shows here too.
    /// </summary>
    private async Task OpenAsync(ClientPropertyRow? row)
    {
        if (row is null)
        {
            return;
        }

        var entities = ApplicationServiceProvider.ResolveService<IEntityUi>();
        // Entity types the UI cannot open are ignored without a message.
        if (!entities.CanOpen(row.EntityType))
        {
            return;
        }

        // A second Open arriving while the window navigates is dropped.
        if (!await _navigationLock.WaitAsync(0))
        {
            return;
        }

        try
        {
            await entities.OpenDetailAsync(new EntityRef(row.EntityType, row.Id));
            // Loaded is set false around the reread and restored in the inner finally, even when
            // the reread throws.
            Loaded(false);
            try
            {
                // The window may have changed the property, and the list is shared with the
                // parent, so it is refetched rather than sliced again.
                await LoadAsync(reread: true);
            }
            finally
            {
                Loaded(true);
            }
        }
        catch (Exception ex)
        {
            // Failures from opening or reloading surface as an error message; the outer finally
            // still frees the lock.
            DisplayError(ex.Message);
        }
        finally
        {
            _navigationLock.Release();
        }
    }

    /// <summary>
    /// Prints the property's own sheet, read straight from the matching document service.
    /// </summary>
    private async Task PrintAsync(ClientPropertyRow? row)
    {
        if (row is null)
        {
            return;
        }

        // Shares the lock with the Open above.
        if (!await _navigationLock.WaitAsync(0))
        {
            return;
        }

        try
        {
            // Source is always the dto the row was built from. Apartments go by id to their own
            // fiche service, while premises and parkings hand the whole dto to the sheet service.
            // Any other source prints nothing.
            switch (row.Source)
            {
                case GetApartmentDto apartment:
                    // A fresh service instance is created for each print call.
                    await ApplicationServiceProvider.CreatePerCallService<IApartmentFicheDocumentService>()
                        .OpenAsync(apartment.Id);
                    break;
                case GetPremiseDto premise:
                    await ApplicationServiceProvider.CreatePerCallService<ISheetDocumentService>()
                        .OpenPremiseAsync(premise);
                    break;
                case GetParkingDto parking:
                    await ApplicationServiceProvider.CreatePerCallService<ISheetDocumentService>()
                        .OpenParkingAsync(parking);
                    break;
            }
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
        }
        finally
        {
            _navigationLock.Release();
        }
    }

    // ── columns ──────────────────────────────────────────────────────────

    private static ListColumnSet DeclareColumns() => new(
        "ClientProperties",
        null,
        false,
        [
            new("Type", "Type", true, false, true),
            new("Name", "PropertyLot", true, true, true),
            new("Project", "ProjectName", true, false, true),
            new("Bloc", "Block", false, false, true),
            new("Floor", "Floor", false, false, true),
            new("Size", "Size", false, false, true),
            new("Status", "Status", true, false, true),
            new("Price", "TotalPrice", true, false, true),
            new("Paid", "Paid", true, false, true),
            new("Outstanding", "RestOfPayments", true, false, true),
            new("NextPayment", "NextPaymentDate", false, false, true),
        ]);
}
