/*
 * Backs a supplier's record page. The constructor sets up the tab strip, AI menu and commands from
 * the supplier it is given, then starts loading. OnLoadAsync fetches the supplier again, builds
 * the overview and purchases tab view models and, when possible, the activity tab, then fills the
 * project list, the document list and the profile picture. Editors opened in the sliding panel
 * trigger a reload only when they return a non-null result: a full reload after a supplier edit,
 * or just the document list after a document change. Every load and action is keyed on Id, which
 * is read from the current Supplier.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using CytaVex.Apps.Module.Suppliers.ViewModels.Overview;
using CytaVex.Apps.MVVM.Controls.Ai;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Cashiers;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Files;
using File = CytaVex.Files.File;
using CytaVex.Helpers;
using CytaVex.Modularity;
using CytaVex.Projects;
using CytaVex.Repositories.Projects.Dto;
using CytaVex.Suppliers;
using CytaVex.Suppliers.SupplierProjects;
using CytaVex.Users;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Suppliers.ViewModels;

/// <summary>
/// A supplier's record: header actions and the tabs (overview, activity, purchases, history,
/// documents).
/// </summary>
public class SupplierOverviewViewModel : LazyLoadedViewModelBase, IRoutableViewModel, IEntityPage
{
    private readonly ISupplierAppService _suppliers;
    private readonly IFilesService _files;

    public SupplierOverviewViewModel(ISupplierAppService suppliers, IFilesService files, Supplier supplier, IScreen screen = null)
    {
        _suppliers = suppliers;
        _files = files;
        Supplier = supplier;
        HostScreen = screen;
        // The header shows the supplier it was given, with a null company name shown as an empty
        // string; OnLoadAsync sets the title again from the fetched record.
        Title = supplier.CompanyName ?? string.Empty;

        // Tab keys are the SupplierTab member names, and Overview starts active; the History tab's
        // label key is not the same as its name.
        TabStrip = new TabLayoutSet("SupplierSheet",
            new TabOption(nameof(SupplierTab.Overview), "Overview", isActive: true),
            new TabOption(nameof(SupplierTab.Activity), "Activity"),
            new TabOption(nameof(SupplierTab.Purchases), "Purchases"),
            new TabOption(nameof(SupplierTab.History), "SupplierHistoryTitle"),
            new TabOption(nameof(SupplierTab.Documents), "Documents"));
        AiMenu = AiActionsMenu.For(SupplierUiProvider.Supplier, supplier.Id, Title);

        EditSupplierCommand = ReactiveCommand.CreateFromTask(EditSupplierAsync);
        DeleteSupplierCommand = ReactiveCommand.CreateFromTask(ConfirmDeleteAsync);
        UploadDocumentCommand = ReactiveCommand.CreateFromTask(UploadDocumentAsync);
        // Opening a document leaves the list as it is, so no reload follows.
        OpenDocumentCommand = ReactiveCommand.CreateFromTask<File>(async file => { await _files.OpenFileById(file.Id); });
        EditDocumentCommand = ReactiveCommand.CreateFromTask<File>(EditDocumentAsync);
        DeleteDocumentCommand = ReactiveCommand.CreateFromTask<File>(async file =>
        {
            // The list reloads only when the helper reports a deletion, so cancelling changes
            // nothing.
            if (await DocumentDeletion.ConfirmAndDeleteAsync(file))
                await LoadDocumentsAsync();
        });
        OpenEmailCommand = ReactiveCommand.Create(() =>
        {
            // A blank or whitespace-only email makes the command do nothing.
            if (!string.IsNullOrWhiteSpace(Supplier.Email))
                UrlUtils.OpenUrl("mailto:" + Supplier.Email);
        });
        OpenWhatsAppCommand = ReactiveCommand.Create(() =>
        {
            // Same guard for the phone; the link is built with an empty message text.
            if (!string.IsNullOrWhiteSpace(Supplier.Phone))
                UrlUtils.OpenUrl(ReminderMessage.WhatsAppLink(Supplier.Phone, string.Empty));
        });
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent(this));

        // Loading starts last, once every command, the tab strip and the AI menu exist.
        BeginLoading();
    }

    /// <summary>
    /// Id follows whatever Supplier holds, and OnLoadAsync refetches by this same Id.
    /// </summary>
    public Guid Id => Supplier.Id;
    [Reactive] public Supplier Supplier { get; set; }
    [Reactive] public string Title { get; set; }
    [Reactive] public Bitmap? ProfilePicture { get; set; }
    [Reactive] public bool IsProfilePictureLoaded { get; set; }
    [Reactive] public ObservableCollection<File> FileList { get; set; } = new();
    /// <summary>The projects the supplier is linked to (the History tab).</summary>
    [Reactive] public ObservableCollection<GetAllProjectsDto> ProjectsList { get; set; } = new();

    public TabLayoutSet TabStrip { get; }
    public AiActionsMenu AiMenu { get; }
    /// <summary>
    /// Uploading is always offered on this page.
    /// </summary>
    public bool CanUploadDocument => true;

    [Reactive] public SupplierOverviewTabViewModel? OverViewTabVm { get; set; }
    /// <summary>
    /// Typed as object because an optional host builds it; it stays null when no IPartyActivityHost
    /// is registered.
    /// </summary>
    [Reactive] public object? ActivityTabVm { get; set; }
    [Reactive] public SupplierPurchasesTabViewModel? PurchasesTabVm { get; set; }

    public IScreen HostScreen { get; }
    /// <summary>
    /// Each read returns the first five characters of a new GUID, so two reads never have to match.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString()[..5];
    public EntityRef EntityRef => new(SupplierUiProvider.Supplier, Id);
    public string EntityDisplayName => Supplier.CompanyName ?? string.Empty;

    public Interaction<AddSupplierViewModel, AddSupplierViewModel> ShowCreateDialog { get; } = new();
    public ReactiveCommand<Unit, Unit> EditSupplierCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteSupplierCommand { get; }
    public ReactiveCommand<Unit, Unit> UploadDocumentCommand { get; }
    public ReactiveCommand<File, Unit> OpenDocumentCommand { get; }
    public ReactiveCommand<File, Unit> EditDocumentCommand { get; }
    public ReactiveCommand<File, Unit> DeleteDocumentCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenEmailCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenWhatsAppCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    protected override async Task OnLoadAsync()
    {
        // If the fetch returns null, the supplier already held is kept, so Id and Title stay
        // valid.
        Supplier = await _suppliers.GetByIdAsync(Id) ?? Supplier;
        Title = Supplier.CompanyName ?? string.Empty;
        // The overview tab receives the supplier Id as its constructor argument.
        OverViewTabVm = ApplicationServiceProvider.CreateInstance<SupplierOverviewTabViewModel>(new object[] { Id });
        PurchasesTabVm = ApplicationServiceProvider.CreateInstance<SupplierPurchasesTabViewModel>();
        // Each step is awaited in turn, so if one throws, the steps after it, such as projects and
        // documents, do not run.
        await PurchasesTabVm.LoadData(Id);
        // When no host is registered, ActivityTabVm keeps its previous value, which is null on the
        // first load.
        if (ApplicationServiceProvider.Provider.GetService(typeof(IPartyActivityHost)) is IPartyActivityHost crm)
            ActivityTabVm = crm.CreateActivityViewModel(PartyRef.Supplier(Id));
        // The whole collection is replaced rather than changed in place, so the [Reactive] setter
        // raises a change notification.
        ProjectsList = new ObservableCollection<GetAllProjectsDto>(
            await ApplicationServiceProvider.CreatePerCallService<IProjectAppService>().GetSupplierProjectsAsync(Id));
        await LoadDocumentsAsync();
        await LoadProfilePictureAsync();
    }

    private async Task LoadDocumentsAsync()
    {
        // Replaced as a whole for the same reason; every upload, edit or delete of a document ends
        // here.
        FileList = new ObservableCollection<File>(await _files.GetAllFileByModuleAndId(CytaVex.Enums.Module.Supplier, Id));
    }

    private async Task LoadProfilePictureAsync()
    {
        // With no picture id the method returns early, and IsProfilePictureLoaded keeps its
        // current value.
        if (Supplier.ProfilePictureId is not { } pictureId)
            return;
        // A failed fetch or decode is only logged. The picture then stays unset and the flag stays
        // false, so the page shows without it.
        try
        {
            var file = await _files.GetFile(pictureId);
            ProfilePicture = new Bitmap(StreamBytesConvert.ToStream(file.Content));
            IsProfilePictureLoaded = true;
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Profile picture of supplier {SupplierId}", Id);
        }
    }

    private async Task EditSupplierAsync()
    {
        // Passing the Id as a Guid? opens the editor on this supplier.
        var editor = ApplicationServiceProvider.CreateInstance<AddSupplierViewModel>(new object[] { (Guid?)Id });
        editor.PageName = "EditSupplier";
        // A null result leaves the record as it is.
        if (await SlidingContentService.Instance.OpenSlidingContentAsync<AddSupplierViewModel>(editor) is null)
            return;
        // After a save the whole page reloads inside WhileLoadingAsync, and supplier lists
        // elsewhere are told to refresh.
        await WhileLoadingAsync(OnLoadAsync);
        ServiceNotifications.Instance.RaiseSuppliersListUpdate();
    }

    private async Task ConfirmDeleteAsync()
    {
        // Outside a classic desktop lifetime there is no main window to own the dialog, so the
        // command does nothing.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
            return;
        // DeleteSupplierAsync is handed to the confirmation as its action; the prompt text comes
        // from the localizer.
        var confirmation = new ConfirmationViewModel(DeleteSupplierAsync,
            LanguageLocalizer.Instance["AreYouSureYouWantToDelete"], ConfirmationNature.Delete);
        await new ConfirmationWindow { DataContext = confirmation }.ShowDialog(lifetime.MainWindow);
    }

    /// <summary>The project links and the cash records go first, then the supplier itself.</summary>
    private async Task DeleteSupplierAsync()
    {
        try
        {
            // Each step is awaited in turn. If one throws, the steps after it are skipped, so the
            // supplier remains, the page stays open, and removals already done stay done.
            await ApplicationServiceProvider.CreatePerCallService<ISupplierProjectAppService>().RemovedSupplierProjectsBySupplierIdAsync(Id);
            await ApplicationServiceProvider.CreatePerCallService<ICashierAppService>().RemovedSupplierCashByClientIdAsync(Id);
            await _suppliers.DeleteAsync(Id);
            ApplicationServiceProvider.CreatePerCallService<IUserAppService>().SaveAuditLogs("Delete Supplier", "Supplier.Supplier.Service");
            ServiceNotifications.Instance.RaiseSuppliersListUpdate();
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception ex)
        {
            // The exception message is used as a localization key for the error shown.
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    private async Task UploadDocumentAsync()
    {
        // A new document is tied to the Supplier module and this supplier's Id.
        var viewModel = new AddEditDocumentViewModel(CytaVex.Enums.Module.Supplier, Id);
        if (await SlidingContentService.Instance.OpenSlidingContentAsync(viewModel) is not null)
            await LoadDocumentsAsync();
    }

    private async Task EditDocumentAsync(File file)
    {
        // An edit reloads the document list only when the editor returns a non-null result.
        if (await SlidingContentService.Instance.OpenSlidingContentAsync(new AddEditDocumentViewModel(file)) is not null)
            await LoadDocumentsAsync();
    }
}
