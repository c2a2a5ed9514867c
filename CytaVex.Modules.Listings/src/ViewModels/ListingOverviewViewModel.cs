/*
 * Drives a listing's detail sheet: the constructor sets up the tab strip, empty collections and
 * the AI menu, then calls BeginLoading, and OnLoadAsync runs LoadData. LoadData builds the tab
 * view models, fetches the listing again with its pieces, raises change notifications for the
 * values derived from ListingDto, loads the owner's profile picture and then starts the picture
 * gallery load in the background. Editing, owner assignment and AI description writes all change
 * ListingDto and then raise notifications for its derived properties themselves, because those
 * properties only compute from ListingDto and have no notification of their own. The edit and
 * delete commands share one lock, so only one of them can be running at a time.
 */
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Apps.MVVM.Controls.Ai;
using CytaVex.Modularity;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Domain;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Files;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>
/// View model for listing.
/// </summary>
public class ListingOverviewViewModel : LazyLoadedViewModelBase, IEntityPage
{
    private readonly IListingAppService _listingAppService;
    private readonly IClientAppService _clientAppService;
    private readonly IFilesService _filesService;
    /// <summary>
    /// The edit and delete commands share this single-slot semaphore and take it with a zero
    /// timeout, so a second click while one is running returns at once instead of waiting.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);
    /// <summary>
    /// Backing field for SelectedOwner, kept by hand because its setter also starts the owner
    /// assignment.
    /// </summary>
    private SelectItemDto? _selectedOwner;

    /// <summary>
    /// Context menu offering AI actions for this listing.
    /// </summary>
    public AiActionsMenu AiMenu { get; }

    public ListingOverviewViewModel(IListingAppService listingAppService,
                                    IFilesService filesService,
                                    IClientAppService clientAppService,
                                    ListingDto? dto)
    {
        // Ten tabs, with Overview active at the start; each tab after Overview has a matching tab
        // view model created in LoadData.
        TabStrip = new TabLayoutSet("ListingSheet",
            new TabOption("Overview", "Overview", isActive: true),
            new TabOption("Pieces", "Pieces"),
            new TabOption("Leases", "Leases"),
            new TabOption("Calendar", "Calendar"),
            new TabOption("Seasons", "Seasons"),
            new TabOption("Mandate", "Mandate"),
            new TabOption("Activity", "Activity"),
            new TabOption("Charges", "Charges"),
            new TabOption("Works", "Works"),
            new TabOption("Sale", "Sale"));
        OwnerCandidates = new ObservableCollection<SelectItemDto>();
        Pictures = new ObservableCollection<Bitmap>();

        _listingAppService = listingAppService;
        _filesService = filesService;
        _clientAppService = clientAppService;
        ListingDto = dto;

        // The menu's insert callback ignores its first argument and sends the generated text to
        // InsertDescriptionAsync.
        AiMenu = AiActionsMenu.For("listing", dto.Id, dto.Name ?? "",
            insertIntoField: (_, text) => InsertDescriptionAsync(text));

        // The services, tab strip and collections are all set before this call, so they exist by
        // the time loading begins.
        BeginLoading();
    }

    /// <summary>
    /// Gets a value indicating whether a listing is currently displayed.
    /// </summary>
    public bool HasListing => ListingDto is not null;

    /// <summary>
    /// Charge les données à la première visualisation.
    /// </summary>
    protected override async Task OnLoadAsync() => await LoadData();

    /// <summary>
    /// Creates the tab view models, then loads the listing with its pieces, the client data and the pictures.
    /// </summary>
    private async Task LoadData()
    {
        // The tab view models get the listing instance held before the refetch below, not the
        // reloaded one. Because EditListingCommand calls LoadData again, each edit replaces all
        // nine tab view models with new instances.
        ListingPieceOverViewTabVm = (ListingPieceOverviewTabViewModel?)ApplicationServiceProvider.CreateInstance(typeof(ListingPieceOverviewTabViewModel), ListingDto!);
        ListingLeasesTabVm = (ListingLeasesTabViewModel?)ApplicationServiceProvider.CreateInstance(typeof(ListingLeasesTabViewModel), ListingDto!);
        ListingCalendarTabVm = (ListingCalendarTabViewModel?)ApplicationServiceProvider.CreateInstance(typeof(ListingCalendarTabViewModel), ListingDto!);
        ListingSeasonsTabVm = (ListingSeasonsTabViewModel?)ApplicationServiceProvider.CreateInstance(typeof(ListingSeasonsTabViewModel), ListingDto!);
        ListingSaleTabVm = (ListingSaleTabViewModel?)ApplicationServiceProvider.CreateInstance(typeof(ListingSaleTabViewModel), ListingDto!);
        ListingMandateTabVm = (ListingMandateTabViewModel?)ApplicationServiceProvider.CreateInstance(typeof(ListingMandateTabViewModel), ListingDto!);
        ListingActivityTabVm = (ListingActivityTabViewModel?)ApplicationServiceProvider.CreateInstance(typeof(ListingActivityTabViewModel), ListingDto!);
        ListingWorksTabVm = (ListingWorksTabViewModel?)ApplicationServiceProvider.CreateInstance(typeof(ListingWorksTabViewModel), ListingDto!);
        ListingChargesTabVm = (ListingChargesTabViewModel?)ApplicationServiceProvider.CreateInstance(typeof(ListingChargesTabViewModel), ListingDto!);

        // This replaces the listing with a fresh copy that includes its pieces. Setting ListingDto
        // notifies only ListingDto itself, so the computed properties are raised one by one below.
        ListingDto = await _listingAppService.GetListingWithPiecesIncludedAsync(ListingDto!.Id);

        this.RaisePropertyChanged(nameof(HasListing));
        this.RaisePropertyChanged(nameof(CompositionText));
        this.RaisePropertyChanged(nameof(HasComposition));
        this.RaisePropertyChanged(nameof(PiecesExceedSize));
        this.RaisePropertyChanged(nameof(PiecesExceedSizeText));
        this.RaisePropertyChanged(nameof(IsShortTerm));
        this.RaisePropertyChanged(nameof(IsForSale));
        this.RaisePropertyChanged(nameof(IsRentable));
        this.RaisePropertyChanged(nameof(IsManaged));
        this.RaisePropertyChanged(nameof(HasDescription));
        this.RaisePropertyChanged(nameof(HasNoOwner));
        // The profile picture is awaited before the gallery task starts, so its UI update is
        // posted first.
        await LoadClientData();

        // LoadData does not wait for this task, so the sheet can show before the pictures arrive.
        // Exceptions are caught inside the task and shown in an alert window created on the UI
        // thread.
        _ = Task.Run(async () =>
        {
            try
            {
                await LoadPictures();
            }
            catch (Exception ex)
            {
                await Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    // An alert needs a main window to own it, so without a classic desktop
                    // lifetime the error is dropped.
                    if (Avalonia.Application.Current?.ApplicationLifetime is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
                    {
                        return;
                    }
                    AlertWindow alertWindow = new() { DataContext = new AlertWindowViewModel(ex.Message) };
                    await alertWindow.ShowDialog(desktop.MainWindow);
                });
            }
        });
    }

    private async Task LoadClientData()
    {
        // With no profile picture id, an earlier picture is cleared and the loaded flag is reset.
        if (ListingDto?.Client?.ProfilePictureId != null)
        {
            try
            {
                // The file is fetched and decoded on the calling thread; only the property
                // assignments are posted to the UI thread. If fetching or decoding fails, the
                // picture and flag keep their earlier values.
                var profilePic = await _filesService.GetFile(ListingDto.Client.ProfilePictureId!.Value);
                 Bitmap bitmap = new Bitmap(StreamBytesConvert.ToStream(profilePic.Content));

                // Dispatch to UI thread
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    // Post is not awaited, so LoadClientData can return before these assignments
                    // take effect.
                    ClientProfilePicture = bitmap; 
                    IsClientProfilePictureLoaded = true;
                });
            }
            catch (Exception)
            {

            }
        }
        else
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                ClientProfilePicture = null;
                IsClientProfilePictureLoaded = false;
            });
        }
    }

    #region  TAB VIEW MODELS

    [Reactive]
    public ListingPieceOverviewTabViewModel? ListingPieceOverViewTabVm { get; set; }
    [Reactive]
    public ListingLeasesTabViewModel? ListingLeasesTabVm { get; set; }
    [Reactive]
    public ListingCalendarTabViewModel? ListingCalendarTabVm { get; set; }
    [Reactive]
    public ListingSeasonsTabViewModel? ListingSeasonsTabVm { get; set; }
    [Reactive]
    public ListingSaleTabViewModel? ListingSaleTabVm { get; set; }
    [Reactive]
    public ListingMandateTabViewModel? ListingMandateTabVm { get; set; }
    [Reactive]
    public ListingChargesTabViewModel? ListingChargesTabVm { get; set; }
    [Reactive]
    public ListingWorksTabViewModel? ListingWorksTabVm { get; set; }
    [Reactive]
    public ListingActivityTabViewModel? ListingActivityTabVm { get; set; }

    #endregion

    /// <summary>
    /// This is computed on each read from the pieces and the listing size. Anything that replaces
    /// or changes ListingDto must raise CompositionText, HasComposition and the properties that
    /// follow for the view to update.
    /// </summary>
    public string CompositionText => ListingCompositionText.Of(ListingDto?.Pieces, ListingDto?.Size);

    public bool HasComposition => !string.IsNullOrEmpty(CompositionText);

    /// <summary>
    /// Null pieces count as an empty list, so the total is computed over no sizes; a listing
    /// without a size is passed on as null.
    /// </summary>
    public bool PiecesExceedSize => ListingComposition.PiecesExceedListing(
        ListingComposition.TotalPieceSize((ListingDto?.Pieces ?? new List<ListingPieceDto>()).Select(piece => piece.Size)), ListingDto?.Size);

    /// <summary>
    /// Both sizes use the "0.##" pattern in the localizer's culture. For example, piece sizes 20.5
    /// and 22 give "42.5", and a listing size of 40 gives "40". A comma-decimal culture would show
    /// "42,5".
    /// </summary>
    public string PiecesExceedSizeText => string.Format(LanguageLocalizer.Instance["PiecesExceedListingSizeFormat"],
        ListingComposition.TotalPieceSize((ListingDto?.Pieces ?? new List<ListingPieceDto>()).Select(piece => piece.Size))
            .ToString("0.##", LanguageLocalizer.Instance.Culture),
        (ListingDto?.Size ?? 0).ToString("0.##", LanguageLocalizer.Instance.Culture));

    /// <summary>
    /// Booking vs. Rental.
    /// </summary>
    public bool IsShortTerm => ListingDto?.Kind == ListingKindType.Booking;

    /// <summary>
    /// Vente.
    /// </summary>
    public bool IsForSale => ListingDto?.Kind == ListingKindType.Sale;

    /// <summary>
    /// Location (long ou court terme).
    /// </summary>
    public bool IsRentable => ListingDto?.Kind is ListingKindType.LongTerm or ListingKindType.Booking;

    /// <summary>
    /// Gestion déléguée.
    /// </summary>
    public bool IsManaged => ListingDto?.ManagementMode == ListingManagementMode.Managed;

    /// <summary>
    /// Command to publish an announcement for the displayed listing.
    /// </summary>
    public ReactiveCommand<Unit, Unit> PublishCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        if (ListingDto == null)
        {
            return;
        }

        // The publish panel needs only the id and name of the listing; a missing name is passed as
        // an empty string.
        ListingPublishViewModel? publishViewModel = (ListingPublishViewModel?)ApplicationServiceProvider.CreateInstance(
            typeof(ListingPublishViewModel), new ListingPublishContext(ListingDto.Id, ListingDto.Name ?? string.Empty));
        await SlidingContentService.Instance.OpenSlidingContentAsync<ListingPublishViewModel>(publishViewModel);
    });

    /// <summary>
    /// <c>true</c> quand le bien dispose d'une description à afficher.
    /// </summary>
    public bool HasDescription => !string.IsNullOrWhiteSpace(ListingDto?.Description);

    /// <summary>
    /// Bien affiché.
    /// </summary>
    [Reactive]
    public ListingDto? ListingDto { get; set; }

    /// <summary>
    /// Référence du bien affiché, dérivée de <see cref="ListingDto"/>.
    /// </summary>
    public EntityRef EntityRef
        => new("listing", ((EntityDto<Guid>?)ListingDto)?.Id ?? Guid.Empty);

    /// <summary>Libellé d'affichage (nom du bien).</summary>
    public string EntityDisplayName => ListingDto?.Name ?? string.Empty;

    /// <summary>
    /// Bandeau d'onglets de la fiche bien.
    /// </summary>
    public TabLayoutSet TabStrip { get; }

    /// <summary>
    /// Client profile picture.
    /// </summary>
    [Reactive]
    public Bitmap? ClientProfilePicture { get; set; }

    /// <summary>
    /// Determines wether or not the client profile picture is loaded.
    /// </summary>
    [Reactive]
    public bool IsClientProfilePictureLoaded { get; set; }

    /// <summary>
    /// Command to close the view.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        // This only asks the sliding panel service to close this sheet; nothing is saved or
        // reloaded.
        SlidingContentService.Instance.CloseSlidingContent<ListingOverviewViewModel>(this);
    });


    /// <summary>
    /// Command to edit listing.
    /// </summary>
    public ReactiveCommand<Unit, Unit> EditListingCommand => ReactiveCommand.CreateFromTask(async (_) =>
    {
        // WaitAsync(0) returns false right away when the delete or another edit holds the lock.
        if (!await _navigationLock.WaitAsync(0))
        {
            return;
        }
        try
        {
            AddEditListingViewModel? viewModel = (AddEditListingViewModel?)ApplicationServiceProvider.CreateInstance(typeof(AddEditListingViewModel), ListingDto!);
            // A null result from the edit panel skips the reload. Any other result reruns LoadData
            // while the lock is still held, so delete cannot start during the reload. The
            // background picture task is not covered by the lock.
            if (await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditListingViewModel>(viewModel) == null)
            {
                return;
            }
            await LoadData();
        }
        finally
        {
            _navigationLock.Release();
        }
    });

    /// <summary>
    /// Command to delete listing.
    /// </summary>
    public ReactiveCommand<Unit, Unit> DeleteListingCommand => ReactiveCommand.CreateFromTask(async (_) =>
    {
        if (!await _navigationLock.WaitAsync(0))
        {
            return;
        }
        try
        {
            // DeleteListing runs through the confirmation helper. The sheet closes only when
            // AskAsync returns true.
            if (await ConfirmedDeletion.AskAsync(string.Format(LanguageLocalizer.Instance["ListingDeleteConfirmFormat"], ListingDto?.Name ?? string.Empty), DeleteListing))
            {
                SlidingContentService.Instance.CloseSlidingContent<ListingOverviewViewModel>(this);
            }
        }
        finally
        {
            _navigationLock.Release();
        }
    });

    /// <summary>
    /// A listing with no ClientId has no owner, and that drives the owner picker.
    /// </summary>
    public bool HasNoOwner => !ListingDto!.ClientId.HasValue;

    [Reactive]
    public ObservableCollection<SelectItemDto> OwnerCandidates { get; private set; }
    public SelectItemDto? SelectedOwner
    {
        get => _selectedOwner;
        set
        {
            // After the change notification, assignment starts for any non-null value, even one
            // equal to the current selection. Setting null only clears the selection and leaves
            // the listing unchanged.
            this.RaiseAndSetIfChanged(ref _selectedOwner, value);
            if (value != null)
            {
                // The assignment is fire-and-forget; its errors are caught and shown inside
                // AssignOwnerAsync.
                _ = AssignOwnerAsync(value);
            }
        }
    }
    public ReactiveCommand<Unit, Unit> LoadOwnerCandidatesCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        var clients = await _clientAppService.GetClientsAsync();
        // The whole collection is replaced rather than filled. OwnerCandidates is reactive, so
        // bound views receive the new instance through its property change.
        OwnerCandidates = new ObservableCollection<SelectItemDto>(
            clients.Select(client => new SelectItemDto
            {
                Id = client.Id,
                Name = client.FullName
            }));
    });

    /// <summary>
    /// Sets the selected client as listing owner and reloads the client data.
    /// </summary>
    private async Task AssignOwnerAsync(SelectItemDto owner)
    {
        try
        {
            ListingDto!.ClientId = owner.Id;
            await _listingAppService.UpdateAsync(ListingDto);
            // The listing is fetched again so that ListingDto.Client, which LoadClientData reads
            // for the profile picture id, matches the new owner.
            ListingDto = await _listingAppService.GetListingWithPiecesIncludedAsync(ListingDto.Id);
            this.RaisePropertyChanged(nameof(ListingDto));
            this.RaisePropertyChanged(nameof(HasNoOwner));
            await LoadClientData();
        }
        catch (Exception ex)
        {
            // Failures from the update, the reload or the client data are logged with the listing
            // id and then shown to the user.
            AppLog.Error(ex, "Attribution du propriétaire au bien {Listing}", ListingDto!.Id);
            DisplayError(ex.Message);
        }
    }

    /// <summary>
    /// Reçoit un texte généré depuis le menu IA : l'enregistre comme description
    /// du bien si elle est vide, sinon demande confirmation avant de l'écraser. Sur validation,
    /// <see cref="SaveDescriptionAsync"/> persiste le texte.
    /// </summary>
    private async Task InsertDescriptionAsync(string text)
    {
        // Empty or whitespace-only generated text is ignored and leaves the description unchanged.
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        // Description vide : la remplacer directement, sans confirmation inutile.
        if (string.IsNullOrWhiteSpace(ListingDto!.Description))
        {
            await SaveDescriptionAsync(text);
            return;
        }

        // Overwriting requires a confirmation dialog, so without a desktop main window the
        // generated text is discarded.
        if (Avalonia.Application.Current?.ApplicationLifetime
                is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
        {
            return;
        }

        // The save runs through the confirmation view model's callback. The dialog is awaited, so
        // this method ends only after the user has answered.
        ConfirmationViewModel confirmation = new(() => SaveDescriptionAsync(text),
            LanguageLocalizer.Instance["AiActionOverwriteDescription"]);
        ConfirmationWindow window = new() { DataContext = confirmation };
        await window.ShowDialog(desktop.MainWindow);
    }

    /// <summary>
    /// Saves the generated description on the listing.
    /// </summary>
    private async Task SaveDescriptionAsync(string text)
    {
        // The text is trimmed before it is stored. Because the DTO is changed in place and the
        // ListingDto setter does not run, notifications are raised by hand after the update.
        ListingDto!.Description = text.Trim();
        await _listingAppService.UpdateAsync(ListingDto);
        this.RaisePropertyChanged(nameof(ListingDto));
        this.RaisePropertyChanged(nameof(HasDescription));
    }

    /// <summary>
    /// Deletes the displayed listing (called behind a confirmation dialog).
    /// </summary>
    private async Task DeleteListing()
    {
        // This only deletes on the server; closing the sheet is left to DeleteListingCommand once
        // the confirmation succeeds.
        await _listingAppService.DeleteAsync(ListingDto!.Id);
    }

    #region Pictures

    [Reactive]
    public ObservableCollection<Bitmap> Pictures { get; set; }

    /// <summary>
    /// This runs on a thread-pool thread through Task.Run, so the bitmaps are decoded off the UI
    /// thread. A null or empty result leaves Pictures as it was.
    /// </summary>
    private async Task LoadPictures()
    {
        var pictures = await _listingAppService.GetPicturesAsync(ListingDto!.Id);
        if (pictures == null || pictures.Count == 0)
            return;

        var loadedPictures = new List<Bitmap>();

        // Only items of the File type are decoded, and any picture that fails to decode is
        // skipped. The gallery therefore shows only pictures that decoded successfully.
        foreach (var filePicture in pictures.OfType<CytaVex.Files.File>())
        {
            try
            {
                loadedPictures.Add(new Bitmap(StreamBytesConvert.ToStream(filePicture.Content)));
            }
            catch (Exception)
            {
            }
        }

        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            // The collection is replaced on the UI thread in a single assignment instead of being
            // filled item by item from the background thread.
            Pictures = new ObservableCollection<Bitmap>(loadedPictures);
        });
    }

    public ReactiveCommand<Bitmap, Unit> PictureClickCommand => ReactiveCommand.Create<Bitmap>((bitmap) =>
            {
                // The gallery gets a copy of the current pictures and the position of the clicked
                // one. For example, clicking the third picture opens the gallery at index 2.
                PicturesGalleryService.Instance.OpenPicturesInFullScreen(Pictures.ToList(), Pictures.IndexOf(bitmap));
            });

    #endregion
}
