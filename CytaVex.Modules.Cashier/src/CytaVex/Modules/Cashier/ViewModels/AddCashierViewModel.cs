/*
 * Backs a form that creates or edits one cash movement (CashierLocal), which can also be prefilled
 * as the receipt of an invoice. The constructor resolves the cashier service, builds commands and
 * wires reactive subscriptions for the cashier-name, client and supplier searches. It then starts
 * InitializeAsync without awaiting it. InitializeAsync loads names and projects, and for an
 * existing entry it fetches the linked client or supplier and the attachment, then copies the
 * entry into the Selected* properties; the receipt prefill runs last. Saving copies those
 * selections back into CashierLocal, maps it to an edit or create DTO, calls the service, writes
 * an audit log and closes the sliding content.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CytaVex.Accounting;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Suppliers;
using CytaVex.Suppliers.Dtos;
using CytaVex.Files;
using CytaVex.Modules.Cashier.Models;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Projects;
using CytaVex.Users;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI.Fody.Helpers;
using CytaVex.Apps.MVVM.ViewModels.Interfaces;

namespace CytaVex.Modules.Cashier.ViewModels;

/// <summary>
/// Implements the lazy-loader contract through IsLoaded, LoadedEvent and Loaded, which the
/// attachment upload and removal switch off and back on around their file-service calls.
/// </summary>
public class AddCashierViewModel : ViewModelBase, IRoutableViewModel, ILazyLoaderViewModel
{
    #region Fields
    
    /// <summary>
    /// When not null, the form is in edit mode: InitializeAsync makes it the CashierLocal instance,
    /// so the form's changes are written straight into this object, and SaveCashier sends an
    /// EditCashierDto instead of a CreateCashierDto.
    /// </summary>
    private readonly CashierLocal? _existingCashier;
    /// <summary>
    /// When set, InitializeAsync ends by prefilling the form from this invoice, after any edit-mode
    /// setup.
    /// </summary>
    private readonly InvoiceReceiptContext? _receipt;
    /// <summary>
    /// Receives the mapped create DTO in SaveCashier when no existing entry was given.
    /// </summary>
    private CreateCashierDto? _newCashier;
    private readonly ICashierAppService _cashierAppService;
    private string? _tempAttachmentFilePath;
    
    public IEnumerable<CashierType> CashierTypes { get; } = Enum.GetValues<CashierType>();
    /// <summary>
    /// Enum.GetValues lists every named member, so names sharing one numeric value would repeat;
    /// Distinct keeps each value once for the picker.
    /// </summary>
    public IEnumerable<TransactionType> TransactionTypes { get; } = Enum.GetValues<TransactionType>().Distinct();
    public IEnumerable<CashierEntityType> EntityTypes { get; } = Enum.GetValues<CashierEntityType>();
    
    #endregion

    #region Constructor

    /// <summary>
    /// With <paramref name="receipt"/>, a new movement is prefilled as the receipt (encaissement) of
    /// that invoice.
    /// </summary>
    public AddCashierViewModel(CashierLocal? existingCashier = null, InvoiceReceiptContext? receipt = null)
    {
        // A blank entry gives the bindings a target until InitializeAsync swaps in the existing
        // entry in edit mode.
        CashierLocal = new CashierLocal();
        // init services
        _cashierAppService = ApplicationServiceProvider.ResolveService<ICashierAppService>();
        
        // Interactions
        ShowDialogDelete = new Interaction<ConfirmationViewModel, ConfirmationViewModel?>();
        
        // Commands
        SaveButtonCommand = ReactiveCommand.CreateFromTask(SaveCashier);
        CancelButtonCommand = ReactiveCommand.CreateFromTask(CancelCashier);
        
        // Cashier Name related
        DeleteCashierNameCommand = ReactiveCommand.CreateFromTask<CashierNameModel>(async x =>
        {
            // The deletion is only handed to the confirmation view model as a callback; awaiting
            // Handle waits for whichever handler is registered for ShowDialogDelete to supply an
            // output.
            ConfirmationViewModel deleteWindowViewModel = new(() => DeleteCashierName(x), LanguageLocalizer.Instance["AreYouSureYouWantToDelete"]);
            await ShowDialogDelete.Handle(deleteWindowViewModel);
        });
        
        // The child view model is given this instance as its owner, alongside the cashier-name
        // service it works with.
        AddEditCashierNameVm = new AddEditCashierNameViewModel(ApplicationServiceProvider.ResolveService<ICashierNameAppService>(), this);
        SearchedCashierNames = [];
        
        // Client related
        SearchedClients = [];
        
        // The main window freeze follows the add/edit popup's open state, throttled by 150 ms so
        // quick toggles settle, and is set on the UI thread.
        this.WhenAnyValue(x => x.IsOpenAddEditCashierNamesView)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => IsFreezeMainWindow = IsOpenAddEditCashierNamesView);
        
        // WhenAnyValue also fires once at subscription with the initial null, so the flag starts
        // false; any later selection closes the names popup.
        this.WhenAnyValue(x => x.SelectedCashierName).Subscribe(_ =>
        {
            IsThereSelectedCashierName = (SelectedCashierName is not null);
            IsCashierNamesPopupOpen = false;
        });
        
        // Search CashierName
        this.WhenAnyValue(x => x.SearchCashierNameText)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async void (_) =>
            {
                // The filtering itself is synchronous and in memory; the initial null text also
                // passes here after 150 ms and fills the list with every loaded name.
                IsCashierNameSearching = true;
                await RefreshSearchedCashierNames();
                IsCashierNameSearching = false;
            });
        
        // Search Client
        // Only typed text searches: the empty start value would query the shared context while
        // the form is still loading.
        this.WhenAnyValue(vm => vm.SearchedClientText)
            .Where(text => !string.IsNullOrWhiteSpace(text))
            .Throttle(TimeSpan.FromMilliseconds(500))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => AdjustClientSearchResults().ContinueWith(
                t => RxApp.DefaultExceptionHandler.OnNext(t.Exception!.Flatten()), TaskContinuationOptions.OnlyOnFaulted));
        
        // Rebuilt collections are new instances, so this fires on every search result.
        this.WhenAnyValue(x => x.SearchedClients).Subscribe(_ =>
        {
            // A null collection makes the lifted comparison false, so null and an empty list both
            // give false; three results give true.
            IsSearchClientHasValue = SearchedClients?.Count > 0 ? true : false;
        });
        
        this.WhenAnyValue(x => x.SelectedClient).Subscribe(_ => IsThereSelectedClient = (SelectedClient is not null));
        
        // Search Supplier
        // Only typed text searches: the empty start value would query the shared context while
        // the form is still loading.
        this.WhenAnyValue(vm => vm.SearchedSupplierText)
            .Where(text => !string.IsNullOrWhiteSpace(text))
            .Throttle(TimeSpan.FromMilliseconds(500))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => AdjustSupplierSearchResults().ContinueWith(
                t => RxApp.DefaultExceptionHandler.OnNext(t.Exception!.Flatten()), TaskContinuationOptions.OnlyOnFaulted));

        this.WhenAnyValue(x => x.SearchedSuppliers).Subscribe(_ =>
        {
            IsSearchSupplierHasValue = SearchedSuppliers?.Count > 0 ? true : false;
        });
        
        this.WhenAnyValue(x => x.SelectedSupplier).Subscribe(_ => IsThereSelectedSupplier = (SelectedSupplier is not null));

        // These are assigned before InitializeAsync starts below, because it reads both of them.
        _existingCashier = existingCashier;
        _receipt = receipt;

        // Runs in the background without being awaited. A failure goes, flattened, to ReactiveUI's
        // exception handler.
        InitializeAsync()
            .ContinueWith(t =>
            {
                // Only faults are reported; a successful run needs no continuation work.
                if (t.Exception != null)
                {
                    RxApp.DefaultExceptionHandler.OnNext(t.Exception.Flatten());
                }
            }, TaskScheduler.Default);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Names and projects load first so that the existing entry's ids can be matched against them.
    /// The client or supplier is fetched only when the entry's entity type matches and it has an
    /// EntityId. The receipt prefill comes last so that its values win.
    /// </summary>
    public async Task InitializeAsync()
    {
        await LoadAllCashierNamesAsync();
        await LoadProjectList();
        
        // Retrieve clients and suppliers
        var client = _existingCashier?.EntityType != CashierEntityType.Client || _existingCashier.EntityId == null ? null 
            : await ApplicationServiceProvider.ResolveService<IClientAppService>().GetClientByIdAsync(_existingCashier.EntityId.Value);
        
        // For example, an entry of entity type Supplier with an EntityId gives a null client and a
        // fetched supplier; with no EntityId, both stay null.
        var supplier = _existingCashier?.EntityType != CashierEntityType.Supplier || _existingCashier.EntityId == null ? null 
            : await ApplicationServiceProvider.ResolveService<ISupplierAppService>().GetSupplierByIdAsync(_existingCashier.EntityId.Value);
        
        // Load attachment if there's one
        if (_existingCashier?.AttachmentId != null)
        {
            var fileDto = await ApplicationServiceProvider.ResolveService<IFilesService>().GetFile(_existingCashier.AttachmentId.Value);
            // The attachment name and flag are shown only when the file service returns the stored
            // file.
            if (fileDto != null)
            {
                AttachmentFileName = fileDto.Name;
                IsThereAttachment = true;
            }
            else
                CashierLocal.AttachmentId = null;
        }

        // Set to edit if editing
        if (_existingCashier != null)
        {
            // PageName stays null for a new entry.
            PageName = "Edit Cashier";
            // From here the bound object is the caller's entry itself, not a copy.
            CashierLocal = _existingCashier;
            
            SelectedDate = _existingCashier.Date;
            SelectedCashierType = _existingCashier.CashierType;
            SelectedTransactionType = _existingCashier.TransactionType;
            // An entry whose project is not in ProjectList (none or a draft), or with no list loaded,
            // opens with no project chosen.
            SelectedProject = ProjectList?.FirstOrDefault(x => x.Id == _existingCashier?.ProjectId);
            
            // Clients && Suppliers
            SelectedEntityType = _existingCashier.EntityType;
            SelectedClient = client;
            SelectedSupplier = supplier;
            // With no client this yields a single space, which the whitespace filter on the client
            // search ignores; a real name starts a search 500 ms later.
            SearchedClientText = client?.FirstName + " " + client?.LastName;
            // A null supplier name leaves the text null, which the supplier search filter skips.
            SearchedSupplierText = supplier?.CompanyName;
        }

        // In edit mode this prefill overwrites the amount, comment, date, transaction type and, if
        // the invoice has one, the client.
        if (_receipt is not null)
            await PrefillReceiptAsync(_receipt.InvoiceId);
    }

    /// <summary>
    /// The receipt of an invoice: an income from its client for what is still due, linked to the
    /// invoice so that saving it settles the invoice, with the invoice's number as comment.
    /// </summary>
    private async Task PrefillReceiptAsync(Guid invoiceId)
    {
        // The movement is linked to the invoice, its amount becomes the invoice's Outstanding
        // value, and its comment becomes the invoice number.
        var invoice = await ApplicationServiceProvider.ResolveService<IInvoiceAppService>().GetAsync(invoiceId);
        CashierLocal.InvoiceId = invoice.Id;
        CashierLocal.Amount = invoice.Outstanding;
        CashierLocal.Comment = invoice.Number;
        SelectedDate = DateTime.Today;
        SelectedTransactionType = TransactionType.In;
        // The pattern fails on a null ClientId, so an invoice without a client leaves the entity
        // type and the selected client unchanged.
        if (invoice.ClientId is not { } clientId)
            return;

        var client = await ApplicationServiceProvider.ResolveService<IClientAppService>().GetClientByIdAsync(clientId);
        SelectedEntityType = CashierEntityType.Client;
        SelectedClient = client;
        SearchedClientText = client?.FirstName + " " + client?.LastName;
    }

    public bool IsLoaded { get; set; }

    public event EventHandler<bool>? LoadedEvent;

    /// <summary>
    /// The flag is stored before LoadedEvent is raised, so handlers reading IsLoaded see the new
    /// value.
    /// </summary>
    public void Loaded(bool isLoaded)
    {
        IsLoaded = isLoaded;
        LoadedEvent?.Invoke(this, IsLoaded);
    }
    
    #endregion

    #region General

    [Reactive] public string? PageName { get; set; }
    [Reactive] public bool IsFreezeMainWindow { get; set; } = false;

    #endregion
    
    #region Dialog

    public Interaction<ConfirmationViewModel, ConfirmationViewModel?> ShowDialogDelete { get; }
    
    #endregion
    
    #region ROUTING

    public string? UrlPathSegment { get; }

    public IScreen? HostScreen { get; }
    
    #endregion
    
    #region Properties

    /// <summary>
    /// The Selected* properties below are copied into this object only in SaveCashier; until then
    /// it keeps its loaded values.
    /// </summary>
    [Reactive] public CashierLocal CashierLocal { get; set; }
    [Reactive] public List<SelectItemDto>? ProjectList { get; set; }
    [Reactive] public SelectItemDto? SelectedProject { get; set; }
    [Reactive] public DateTime SelectedDate { get; set; } = DateTime.Today;
    [Reactive] public CashierType? SelectedCashierType { get; set; }
    [Reactive] public TransactionType? SelectedTransactionType { get; set; }
    [Reactive] public CashierEntityType? SelectedEntityType { get; set; }
    
    #endregion
    
    #region Command Buttons

    public ReactiveCommand<Unit, Unit> SaveButtonCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelButtonCommand { get; }
    
    #endregion

    #region Command Buttons Methods

    /// <summary>
    /// Validation failure returns silently, with no message and no service call.
    /// </summary>
    private async Task SaveCashier()
    {
        if (!ValidateInputs())
            return;
        
        CashierLocal.Date = SelectedDate;
        CashierLocal.CashierType = SelectedCashierType;
        CashierLocal.TransactionType = SelectedTransactionType;
        // ValidateInputs has already rejected a null SelectedProject, so this access is reached
        // only with a project chosen.
        CashierLocal.ProjectId = SelectedProject.Id;
        CashierLocal.CashierNameId = SelectedCashierName?.Dto.Id;
        
        CashierLocal.EntityType = SelectedEntityType;
        // Client takes the selected client's id, Supplier takes the selected supplier's id (null
        // if none is picked), and a null or other entity type keeps the EntityId the entry already
        // had.
        CashierLocal.EntityId = SelectedEntityType switch
        {
            CashierEntityType.Client => SelectedClient?.Id,
            CashierEntityType.Supplier => SelectedSupplier?.Id,
            _ => CashierLocal.EntityId
        };

        // Create versus update depends only on whether an existing entry was passed, not on the
        // receipt context.
        if (_existingCashier is not null)
        {
            var cashierDto = new EditCashierDto();
            ObjectMapper.Map(CashierLocal, cashierDto);
            
            await _cashierAppService.UpdateAsync(cashierDto);
        }
        else
        {
            _newCashier = new CreateCashierDto();
            ObjectMapper.Map(CashierLocal, _newCashier);

            await _cashierAppService.CreateAsync(_newCashier);
        }
        
        // The action text uses the transaction type name: In gives "Create In" and
        // "Cashier.In.Service", while a null type interpolates as an empty string.
        await ApplicationServiceProvider.ResolveService<IUserAppService>().SaveAuditLogs(
            $"Create {SelectedTransactionType.ToString()}",
            $"Cashier.{SelectedTransactionType}.Service");
        
        // Reached only after the service calls complete; an exception from them surfaces through
        // the command and leaves the form open.
        SlidingContentService.Instance.CloseSlidingContent(this);
    }

    /// <summary>
    /// The negated comparison rejects any amount not above zero, so 0 and -5 fail while 0.01
    /// passes. Transaction type and entity are not required.
    /// </summary>
    private bool ValidateInputs()
    {
        if (!(CashierLocal.Amount > 0))
            return false;
        
        if (SelectedCashierType is null)
            return false;

        if (SelectedProject is null)
            return false;
        
        return true;
    }
    
    /// <summary>
    /// The audit log is written before the sliding content is closed.
    /// </summary>
    private async Task CancelCashier()
    {
        await ApplicationServiceProvider.ResolveService<IUserAppService>().SaveAuditLogs(
            $"Cancel Cashier",
            $"Cashier.Cashier.Service");
        
        SlidingContentService.Instance.CloseSlidingContent<AddCashierViewModel>(null);
    }
    
    #endregion
    
    #region Project
    
    /// <summary>
    /// A null result leaves ProjectList unset, so no project can be chosen and ValidateInputs
    /// blocks saving.
    /// </summary>
    private async Task LoadProjectList()
    {
        var projectList = await ApplicationServiceProvider.ResolveService<IProjectAppService>().GetShortProjectListAsync();
        if (projectList is not null)
        {
            ProjectList = projectList;
            if(_existingCashier?.ProjectId is not null)
                SelectedProject = ProjectList.FirstOrDefault(x => x.Id == _existingCashier?.ProjectId);
        }
    }
    
    #endregion
    
    #region Delete
    
    /// <summary>
    /// Shows the confirmation modally over the main window, with the interaction's input as its
    /// DataContext.
    /// </summary>
    public async Task DoShowDeleteDialogAsync(
        IInteractionContext<ConfirmationViewModel, ConfirmationViewModel?> interaction)
    {
        var dialog = new ConfirmationWindow
        {
            DataContext = interaction.Input
        };

        // Outside a classic desktop lifetime there is no main window to own the dialog, so it
        // returns without setting an output.
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime
            desktop)
            return;

        // Whatever view model the window closes with is passed back as the interaction's output.
        var result = await dialog.ShowDialog<ConfirmationViewModel>(desktop.MainWindow);
        interaction.SetOutput(result);
    }

    #endregion

    #region Attachment

    [Reactive] public string? AttachmentFileName { get; set; }
    [Reactive] public bool IsThereAttachment { get; set; }
    
    public ReactiveCommand<Unit, Unit> AddAttachmentCommand => ReactiveCommand.CreateFromTask(AddAttachment);

    /// <summary>
    /// The file is uploaded as soon as it is picked, before saving; only its returned id is kept on
    /// CashierLocal and stored with the entry on save.
    /// </summary>
    private async Task AddAttachment()
    {
        // File picker options
        var options = new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = new List<FilePickerFileType>()
            {
                new("Attachment files (*.png, *.jpg, *.jpeg, *.pdf, *.docx, *.xlsx, *.txt)")
                {
                    // The first filter in the list is the combined one offered by default.
                    Patterns = ["*.png", "*.jpg", "*.jpeg", "*.pdf", "*.docx", "*.xlsx",  "*.txt"],
                },
                new("Image files (*.png, *.jpg, *.jpeg, *.gif, *.bmp, *.svg)")
                {
                    Patterns = ["*.png", "*.jpg", "*.jpeg", "*.gif", "*.bmp", "*.svg"],
                },
                new("Document files (*.pdf, *.docx, *.xlsx, *.txt)")
                {
                    Patterns = ["*.pdf", "*.docx", "*.xlsx",  "*.txt"],
                }
            }
        };

        // File picker will open here
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;
        
        // Only one file can be picked; a cancelled picker gives an empty list, and FirstOrDefault
        // then ends the method.
        var selectedFiles =  await TopLevel.GetTopLevel(desktop.MainWindow)!.StorageProvider.OpenFilePickerAsync(options);
        var selectedFile = selectedFiles.FirstOrDefault();
        if (selectedFile == null)
            return;
        
        // Path is a file URI with percent-encoding; its local path has it decoded, so
        // "My%20File.pdf" becomes "My File.pdf", and no slash before a Windows drive letter.
        var path = selectedFile.Path.LocalPath;
        
        // The busy state covers reading the file and uploading it; Loaded(true) follows the using
        // block.
        Loaded(false);
        await using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
        {
            // The picker's Name can still be percent-encoded, so it is unescaped to keep the
            // stored and shown name readable.
            string fileName = Uri.UnescapeDataString(selectedFile.Name);
            var bytes = await StreamBytesConvert.ToByteArrayAsync(stream);
            
            var fileAttached = await ApplicationServiceProvider.ResolveService<IFilesService>().UploadFile(fileName, bytes);

            // A null upload result leaves any previous attachment name, flag and id as they were.
            if (fileAttached != null)
            {
                AttachmentFileName = fileName;
                IsThereAttachment = true;
                CashierLocal.AttachmentId = fileAttached.Id;
            }
        }
        
        Loaded(true);
    }
    
    public ReactiveCommand<Unit, Unit> OpenAttachmentCommand => ReactiveCommand.CreateFromTask(OpenAttachment);

    private async Task OpenAttachment()
    {
        // Expects an attachment id to be set, which holds when IsThereAttachment is true.
        await ApplicationServiceProvider.ResolveService<IFilesService>().OpenFileById(CashierLocal.AttachmentId!.Value);
    }
    
    public ReactiveCommand<Unit, Unit> RemoveAttachmentCommand => ReactiveCommand.CreateFromTask(RemoveAttachment);

    private async Task RemoveAttachment()
    {
        // The id is captured first so the form can be cleared at once, before the delete call
        // runs.
        var attachmentId = CashierLocal.AttachmentId;
        AttachmentFileName = string.Empty;
        IsThereAttachment = false;
        CashierLocal.AttachmentId = null;

        Loaded(false);
        try
        {
            if (attachmentId is not null)
                await ApplicationServiceProvider.ResolveService<IFilesService>().DeleteFile(attachmentId.Value);
        }
        catch (Exception e)
        {
        }
        Loaded(true);

    }

    #endregion
    
    #region CashierName

    [Reactive] public bool IsOpenAddEditCashierNamesView { get; set; }
    [Reactive] public bool IsCashierNamesPopupOpen { get; set; }
    [Reactive] public AddEditCashierNameViewModel AddEditCashierNameVm { get; set; } = null!;

    public ReactiveCommand<Unit, Unit> OpenAddCashierNamesViewCommand =>
        ReactiveCommand.Create(OpenAddCashierNamesView);

    private void OpenAddCashierNamesView()
    {
        // A fresh model puts the popup into add mode.
        AddEditCashierNameVm.IsEdit = false;
        AddEditCashierNameVm.CashierName = new CashierNameModel();
        IsOpenAddEditCashierNamesView = true;
    }

    public ReactiveCommand<CashierNameModel, Unit> OpenEditCashierNameViewCommand =>
        ReactiveCommand.Create<CashierNameModel>(OpenEditCashierNamesView);

    private void OpenEditCashierNamesView(CashierNameModel cashierName)
    {
        AddEditCashierNameVm.IsEdit = true;
        // The listed model instance itself is handed over, so edits in the popup act on the same
        // object shown in the list.
        AddEditCashierNameVm.CashierName = cashierName;
        IsOpenAddEditCashierNamesView = true;
    }

    /// <summary>
    /// Closing without a save only hides the popup. After a save the names are reloaded, and after
    /// an edit of the currently selected name its displayed Name is updated to match.
    /// </summary>
    public void CloseAddEditCashierNamesView()
    {
        IsOpenAddEditCashierNamesView = false;

        if (!AddEditCashierNameVm.IsSaved)
            return;
        
        ReloadCashierNames();

        if (!AddEditCashierNameVm.IsEdit)
            return;
        
        if (AddEditCashierNameVm.CashierName.Dto.Id == SelectedCashierName?.Dto.Id)
            SelectedCashierName!.Name = AddEditCashierNameVm.CashierName.Name;
    }
    
    // CashierName Search, Select, Delete
    [Reactive] public string SearchCashierNameText { get; set; } = null!;
    [Reactive] public bool IsCashierNameSearching { get; set; }
    [Reactive] public ObservableCollection<CashierNameModel> SearchedCashierNames { get; set; } = null!;
    
    private readonly List<CashierNameModel> _cashierNames = [];

    /// <summary>
    /// Rebuilds the in-memory list from the service, then reapplies the current search text to it.
    /// </summary>
    private async Task ReloadCashierNames()
    {
        var dtoQuery = await ApplicationServiceProvider.ResolveService<ICashierNameAppService>().GetAllCashierNameDto();
        
        _cashierNames.Clear();
        foreach (var cashier in dtoQuery)
        {
            _cashierNames.Add(new CashierNameModel { Name = cashier.Name, Dto = cashier });
        }
        
        await RefreshSearchedCashierNames();
    }
    
    private async Task LoadAllCashierNamesAsync()
    {
        await ReloadCashierNames();
        if (_existingCashier?.CashierNameId is not null)
        {
            // Setting the selection here also runs the subscription that closes the names popup.
            SelectedCashierName = _cashierNames.FirstOrDefault(p => p.Dto.Id == _existingCashier.CashierNameId);
            if (SelectedCashierName is null)
                CashierLocal.CashierNameId = null;
        }
    }
    
    [Reactive] public CashierNameModel? SelectedCashierName { get; set; }
    [Reactive] public bool IsThereSelectedCashierName { get; set; }
    
    public ReactiveCommand<CashierNameModel, Unit> DeleteCashierNameCommand { get; }
    
    public async Task SelectCashierName(CashierNameModel cashierName)
    {
        SelectedCashierName = cashierName;
    }

    private async Task DeleteCashierName(CashierNameModel cashierName)
    {
        // The order is: server delete, audit log, local removal, refreshed search list, then
        // deselection when the selected name matches the deleted one by name.
        await ApplicationServiceProvider.ResolveService<ICashierNameAppService>().DeleteAsync(cashierName.Dto.Id);
        await ApplicationServiceProvider.ResolveService<IUserAppService>().SaveAuditLogs(
            $"Delete CashierName",
            $"CashierName.CashierName.Service");
            
        _cashierNames.Remove(cashierName);

        await RefreshSearchedCashierNames();
        
        if (SelectedCashierName?.Name == cashierName.Name)
            SelectedCashierName = null;
    }

    /// <summary>
    /// Filters in memory with a case-insensitive substring match, so "cash" matches "Petty Cash";
    /// null or empty text shows every name. A new collection is assigned each time so the binding
    /// sees the change.
    /// </summary>
    private Task RefreshSearchedCashierNames()
    {
        if (string.IsNullOrEmpty(SearchCashierNameText))
            SearchedCashierNames = new ObservableCollection<CashierNameModel>(_cashierNames);
        else
        {
            var result = _cashierNames.Where(p => p.Name.Contains(SearchCashierNameText, StringComparison.OrdinalIgnoreCase));
            SearchedCashierNames = new ObservableCollection<CashierNameModel>(result);
        }
        
        return Task.CompletedTask;
    }

    #endregion
    
    #region Client
    
    [Reactive] public ObservableCollection<GetClientDto> SearchedClients { get; set; } = null!;
    [Reactive] public GetClientDto? SelectedClient { get; set; }
    [Reactive] public string? SearchedClientText { get; set; } 
    [Reactive] public bool IsSearchClientHasValue { get; set; }
    [Reactive] public bool IsThereSelectedClient { get; set; }
    
    /// <summary>
    /// The search result replaces the whole collection, which also updates IsSearchClientHasValue.
    /// </summary>
    private async Task AdjustClientSearchResults()
    {
        var clients = await ApplicationServiceProvider.ResolveService<IClientAppService>().GetClientsBySearchAsync(SearchedClientText!);
        SearchedClients = new ObservableCollection<GetClientDto>(clients);
    }
    
    public ReactiveCommand<GetClientDto, Unit> SearchedClientClickCommand => ReactiveCommand.Create<GetClientDto>((selectedClient) =>
    {
        SelectedClient = selectedClient;
    });
    
    /// <summary>
    /// Clearing the selection leaves the search text and results as they are.
    /// </summary>
    public ReactiveCommand<Unit, Unit> DeselectSelectedClientCommand => ReactiveCommand.Create(() =>
    {
        SelectedClient = null;
    });
    
    #endregion
    
    #region Supplier

    [Reactive] public ObservableCollection<GetSupplierDto> SearchedSuppliers { get; set; } = null!;
    [Reactive] public GetSupplierDto? SelectedSupplier { get; set; }
    [Reactive] public string? SearchedSupplierText { get; set; }
    [Reactive] public bool IsSearchSupplierHasValue { get; set; }
    [Reactive] public bool IsThereSelectedSupplier { get; set; }

    /// <summary>
    /// Mirrors the client search: the current text is sent to the supplier service and the result
    /// replaces the collection, updating IsSearchSupplierHasValue.
    /// </summary>
    private async Task AdjustSupplierSearchResults()
    {
        var suppliers = await ApplicationServiceProvider.ResolveService<ISupplierAppService>().GetSuppliersBySearchAsync(SearchedSupplierText!);
        SearchedSuppliers = new ObservableCollection<GetSupplierDto>(suppliers);
    }
    
    public ReactiveCommand<GetSupplierDto, Unit> SearchedSupplierClickCommand => ReactiveCommand.Create<GetSupplierDto>((selectedSupplier) =>
    {
        SelectedSupplier = selectedSupplier;
    });
    
    public ReactiveCommand<Unit, Unit> DeselectSelectedSupplierCommand => ReactiveCommand.Create(() =>
    {
        SelectedSupplier = null;
    });
    
    #endregion
}
