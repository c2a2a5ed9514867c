/*
 * Drives a form that creates a new supplier or edits an existing one, optionally prefilled from
 * fields read out of a document, and saves it with its categories, clients, tags, bank accounts
 * and profile picture. OnLoadAsync loads in a fixed order: LoadSupplier sets SupplierLocal and
 * _existingSupplier, and the picture, category, tag and client loaders then read them. Form fields
 * are separate reactive properties that ReadFieldsFrom fills from SupplierLocal and WriteFieldsTo
 * copies back at save time; _fillingTheForm stops those code-driven writes from clearing the "from
 * document" markers. Categories and clients are kept as full lists of selectable models, with a
 * filtered copy rebuilt whenever the search text settles. Saving first waits for any running
 * picture upload, then sends the supplier's own fields, and then saves categories, clients and
 * bank accounts through separate calls keyed by the supplier id.
 */
using DynamicData;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.Module.Suppliers.Models;
using CytaVex.Clients;
using CytaVex.Configuration.Dto;
using CytaVex.Files;
using CytaVex.Finance;
using CytaVex.Suppliers;
using CytaVex.Suppliers.Dtos;
using CytaVex.Users;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.ViewModels.Interfaces;

namespace CytaVex.Apps.Module.Suppliers.ViewModels;

/// <summary>
/// Passes itself as the owner to the category editor and to the client quick-add factory, so those
/// overlays can report back through members such as CloseAddEditCategoryView, CloseAddClientView
/// and OnClientCreatedAsync.
/// </summary>
public class AddSupplierViewModel : LazyLoadedViewModelBase, IClientAdderViewModel, ISupplierAdderViewModel
{
    /// <summary>
    /// Data read from a document; null means no prefill, which also makes IsFromDocument false and
    /// turns ApplyLetterhead into a no-op.
    /// </summary>
    private readonly CytaVex.Ai.ExtractedSupplier _letterhead;
    /// <summary>
    /// True only while code writes the form fields, so WatchField subscribers can tell a
    /// programmatic fill from a user edit.
    /// </summary>
    private bool _fillingTheForm;

    private readonly ISupplierAppService _supplierAppService;
    private readonly IClientAppService _clientAppService;
    private readonly IFilesService _filesService;
    private readonly IUserAppService _userAppService;

    /// <summary>
    /// Stays null for a new supplier or when the id lookup returns nothing; SaveSupplier uses it to
    /// choose update or create and to pick the audit label.
    /// </summary>
    private Supplier? _existingSupplier;
    private readonly Guid? _existingSupplierId;
    /// <summary>
    /// Latest background picture upload; it is awaited before another upload starts and before
    /// saving, so ProfilePictureId is final when the supplier is sent.
    /// </summary>
    private Task? _uploadPfpProcessTask;
    /// <summary>
    /// Every category as a selectable model; SearchedCategories holds a filtered copy that shares
    /// the same model instances, so selection set here also shows in the search results.
    /// </summary>
    private List<CategoryModel> _categories = [];
    /// <summary>
    /// The existing supplier's categories at load time, used only to mark the initial selection.
    /// </summary>
    private List<Category> _initialCategories = [];
    private readonly ITagAppService _tagAppService;
    /// <summary>
    /// Same scheme as the categories: full list here, filtered copy in SearchedClients, initial
    /// links in _initialClients.
    /// </summary>
    private List<ClientModel> _clients = [];
    private List<Client> _initialClients = [];

    public AddSupplierViewModel(
        ISupplierAppService supplierAppService,
        IClientAppService clientAppService,
        IFilesService filesService,
        IUserAppService userAppService,
        ITagAppService tagAppService,
        Guid? existingSupplierId = null,
        CytaVex.Ai.ExtractedSupplier letterhead = null)
    {
        // A default that holds only until loading copies SupplierLocal's Country into the form. It
        // is set before the Country watcher exists, so it cannot clear CountryFromDocument.
        Country = CytaVex.Geography.Atlas.DefaultCountry.NameFr;

        _supplierAppService = supplierAppService;
        _clientAppService = clientAppService;
        _filesService = filesService;
        _userAppService = userAppService;
        _tagAppService = tagAppService;
        _existingSupplierId = existingSupplierId;
        _letterhead = letterhead;

        // Each watcher clears the matching FromDocument flag as soon as the user changes that
        // field, so the document marker is dropped for values the user has overridden.
        WatchField(x => x.CompanyName, () => CompanyNameFromDocument = false);
        WatchField(x => x.Phone, () => PhoneFromDocument = false);
        WatchField(x => x.Fax, () => FaxFromDocument = false);
        WatchField(x => x.Email, () => EmailFromDocument = false);
        WatchField(x => x.Website, () => WebsiteFromDocument = false);
        WatchField(x => x.CompanyAddress, () => AddressFromDocument = false);
        WatchField(x => x.City, () => CityFromDocument = false);
        WatchField(x => x.Country, () => CountryFromDocument = false);
        WatchField(x => x.Nis, () => NisFromDocument = false);
        WatchField(x => x.RegistrationNumber, () => RegistrationFromDocument = false);
        WatchField(x => x.Tva, () => TvaFromDocument = false);

        UploadProfilePictureCommand = ReactiveCommand.CreateFromTask(UploadProfilePicture);

        // The category editor works on the form's own database context, which holds the categories.
        AddEditCategoryVm = (AddEditCategoryViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditCategoryViewModel), new object[] { this, _supplierAppService });

        // The deletion is wrapped in a ConfirmationViewModel callback and handed to the
        // ShowDialogDelete interaction, so nothing is deleted until the view's handler shows the
        // dialog.
        DeleteCategoryCommand = ReactiveCommand.CreateFromTask<CategoryModel>(async category =>
        {
            var confirmation = new ConfirmationViewModel(
                () => DeleteCategoryGroup(category),
                LanguageLocalizer.Instance["AreYouSureYouWantToDelete"],
                ConfirmationNature.Danger,
                null,
                null,
                null);
            await ShowDialogDelete.Handle(confirmation);
        });

        // The main window stays frozen while either overlay is open. The 150 ms throttle merges
        // quick toggles, so closing one overlay and opening the other within that window produces
        // a single update.
        this.WhenAnyValue(x => x.IsOpenAddEditCategoryView, x => x.IsOpenAddClientView)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => IsFreezeMainWindow = IsOpenAddEditCategoryView || IsOpenAddClientView);

        this.WhenAnyValue(x => x.UserProfileImage)
            .Subscribe(_ => IsUserProfileImageSet = UserProfileImage is not null);

        this.WhenAnyValue(x => x.SelectedCategoriesCount)
            .Subscribe(_ => IsThereSelectedCategory = SelectedCategoriesCount > 0);

        this.WhenAnyValue(x => x.SelectedClientsCount)
            .Subscribe(_ => IsThereSelectedClient = SelectedClientsCount > 0);

        // Throttled so that typing several characters within 150 ms triggers a single refresh.
        // IsCategorySearching brackets the refresh for the view.
        this.WhenAnyValue(x => x.SearchCategoryText)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async _ =>
            {
                IsCategorySearching = true;
                await RefreshSearchedCategories();
                IsCategorySearching = false;
            });

        // Same throttled refresh as the category search, applied to the client list.
        this.WhenAnyValue(x => x.SearchClientText)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async _ =>
            {
                IsClientSearching = true;
                await RefreshSearchedClients();
                IsClientSearching = false;
            });

        // Called last, after every subscription above exists, so the values set during loading
        // reach the watchers and derived flags.
        BeginLoading();
    }

    /// <summary>
    /// The order matters: the later loaders depend on SupplierLocal and _existingSupplier, which
    /// LoadSupplier sets.
    /// </summary>
    protected override async Task OnLoadAsync()
    {
        await LoadSupplier();
        await LoadProfilePictureAsync();
        await LoadAllCategoriesAsync();
        await LoadAllTagsAsync();
        await LoadAllClientsAsync();
    }

    private async Task LoadSupplier()
    {
        // Starts from a blank supplier and keeps it when there is no id or the lookup returns
        // null, so a later save creates a new record.
        SupplierLocal = new Supplier();
        if (_existingSupplierId.HasValue)
        {
            _existingSupplier = await _supplierAppService.GetByIdAsync(_existingSupplierId);
            if (_existingSupplier is not null)
            {
                SupplierLocal = _existingSupplier;
                // Bank accounts are mapped to DTOs for editing in the form; SaveBankAccounts maps
                // them back when saving.
                BankAccounts = new ObservableCollection<BankAccountDto>(ObjectMapper.Map<List<BankAccountDto>>(_existingSupplier.BankAccounts));
            }
        }
        // The letterhead is applied after the stored values, so document values override the
        // existing supplier only for fields the document actually read.
        ReadFieldsFrom(SupplierLocal);
        ApplyLetterhead();
    }

    public bool IsFromDocument => _letterhead is not null;

    /// <summary>
    /// Each flag marks a field whose current value came from the document; ApplyLetterhead sets
    /// them and WatchField clears them.
    /// </summary>
    [Reactive]
    public bool CompanyNameFromDocument { get; set; }
    [Reactive]
    public bool PhoneFromDocument { get; set; }
    [Reactive]
    public bool FaxFromDocument { get; set; }
    [Reactive]
    public bool EmailFromDocument { get; set; }
    [Reactive]
    public bool WebsiteFromDocument { get; set; }
    [Reactive]
    public bool AddressFromDocument { get; set; }
    [Reactive]
    public bool CityFromDocument { get; set; }
    [Reactive]
    public bool CountryFromDocument { get; set; }
    [Reactive]
    public bool NisFromDocument { get; set; }
    [Reactive]
    public bool RegistrationFromDocument { get; set; }
    [Reactive]
    public bool TvaFromDocument { get; set; }
    /// <summary>
    /// These control whether the address and legal sections start expanded; ApplyLetterhead sets
    /// both.
    /// </summary>
    [Reactive]
    public bool IsAddressExpanded { get; set; }
    [Reactive]
    public bool IsLegalsExpanded { get; set; }

    /// <summary>
    /// Each field is keyed by the name the extraction uses. For example, if only "nis" and "rc"
    /// were read, Nis and RegistrationNumber take the document values, IsLegalsExpanded becomes
    /// true and IsAddressExpanded becomes false.
    /// </summary>
    private void ApplyLetterhead()
    {
        var d = _letterhead;
        if (d is null) return;

        // The flag stays raised while the fields are written, so the watchers don't clear flags
        // that are being set in the same pass; the finally block lowers it even if a setter
        // throws.
        _fillingTheForm = true;
        try
        {
            CompanyNameFromDocument = Fill(d, "fournisseur", d.CompanyName, value => CompanyName = value);
            PhoneFromDocument = Fill(d, "fournisseur_telephone", d.Phone, value => Phone = value);
            FaxFromDocument = Fill(d, "fournisseur_fax", d.Fax, value => Fax = value);
            EmailFromDocument = Fill(d, "fournisseur_email", d.Email, value => Email = value);
            WebsiteFromDocument = Fill(d, "fournisseur_site", d.Website, value => Website = value);
            AddressFromDocument = Fill(d, "fournisseur_adresse", d.CompanyAddress, value => CompanyAddress = value);
            CityFromDocument = Fill(d, "fournisseur_ville", d.CompanyCity, value => City = value);
            CountryFromDocument = Fill(d, "fournisseur_pays", d.Country, value => Country = value);
            NisFromDocument = Fill(d, "nis", d.Nis, value => Nis = value);
            RegistrationFromDocument = Fill(d, "rc", d.CompantRegistrationNumber, value => RegistrationNumber = value);
            TvaFromDocument = Fill(d, "nif", d.Tva, value => Tva = value);

            IsAddressExpanded = AddressFromDocument || CityFromDocument || CountryFromDocument;
            IsLegalsExpanded = NisFromDocument || RegistrationFromDocument || TvaFromDocument;
        }
        finally
        {
            _fillingTheForm = false;
        }
    }

    /// <summary>
    /// Writes the value whenever the field is reported as read, even if that value is null, and
    /// returns whether it wrote, which becomes the field's FromDocument flag.
    /// </summary>
    private static bool Fill(CytaVex.Ai.ExtractedSupplier read, string field, string? value, Action<string?> write)
    {
        if (!read.WasRead(field)) return false;
        write(value);
        return true;
    }

    private void WatchField<T>(System.Linq.Expressions.Expression<Func<AddSupplierViewModel, T>> field, Action drop)
    {
        // WhenAnyValue emits the current value on subscription; Skip(1) drops it so only later
        // changes count as edits.
        this.WhenAnyValue(field).Skip(1).Subscribe(_ =>
        {
            if (!_fillingTheForm) drop();
        });
    }

    [Reactive]
    public bool IsFreezeMainWindow { get; set; }

    #region New Supplier Fields
    [Reactive]
    public string? CompanyName { get; set; }
    [Reactive]
    public string? Phone { get; set; }
    [Reactive]
    public string? Fax { get; set; }
    [Reactive]
    public string? Email { get; set; }
    [Reactive]
    public string? Website { get; set; }
    [Reactive]
    public string? CompanyAddress { get; set; }
    [Reactive]
    public string? Country { get; set; }
    [Reactive]
    public string? City { get; set; }
    [Reactive]
    public string? Nis { get; set; }
    [Reactive]
    public string? RegistrationNumber { get; set; }
    [Reactive]
    public string? Tva { get; set; }
    /// <summary>
    /// The entity that gets saved. Form edits stay in the separate properties until WriteFieldsTo
    /// copies them in during SaveSupplier.
    /// </summary>
    [Reactive]
    public Supplier SupplierLocal { get; set; } = null!;
    #endregion

    #region PageName
    [Reactive]
    public string? PageName { get; set; }
    #endregion

    public Interaction<ConfirmationViewModel, ConfirmationViewModel?> ShowDialogDelete { get; } = new();
    public ReactiveCommand<Unit, Unit> ClosePageCommand => ReactiveCommand.CreateFromTask(ClosePage);
    public ReactiveCommand<Unit, Unit> UploadProfilePictureCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCommand => ReactiveCommand.CreateFromTask(SaveSupplier);

    #region ProfilePicture
    [Reactive]
    public Bitmap? UserProfileImage { get; set; }
    /// <summary>
    /// Id of the most recently uploaded file; after a successful upload it is copied into
    /// SupplierLocal.ProfilePictureId.
    /// </summary>
    [Reactive]
    public Guid? UserProfilePictureId { get; set; } = null;
    [Reactive]
    public bool IsUserProfileImageSet { get; set; } = false;

    #endregion

    /// <summary>
    /// Lets the user pick one image, shows it as a preview at once, then uploads it in the
    /// background. The previous file is deleted only after the new upload succeeds.
    /// </summary>
    private async Task UploadProfilePicture()
    {
        var options = new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter =
            [
                new FilePickerFileType("Image files (*.png, *.jpg, *.jpeg)")
                {
                    Patterns = ["*.png", "*.jpg", "*.jpeg"]
                }
            ]
        };

        // Outside a classic desktop lifetime there is no main window to host the picker, so the
        // method returns without doing anything.
        if (Application.Current?.ApplicationLifetime
            is not IClassicDesktopStyleApplicationLifetime desktop)
            return;

        var files = await TopLevel.GetTopLevel(desktop.MainWindow)!
            .StorageProvider
            .OpenFilePickerAsync(options);

        // A cancelled picker returns no files, which ends the method here.
        var pickedFile = files.FirstOrDefault();
        if (pickedFile is null)
            return;

        var filePath = pickedFile.Path.LocalPath;
        // This stream only feeds the preview bitmap. The upload opens its own stream inside the
        // task, because this one is disposed when the try block ends.
        try
        {
            using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            UserProfileImage = new Bitmap(stream);
        }
        catch (Exception ex)
        {
            // If the preview cannot be read, the error goes to Error and no upload starts.
            Error = ex.Message;
            return;
        }

        // Waits for any earlier upload so that two uploads never overlap and previousPfpId below
        // sees the earlier result.
        if(_uploadPfpProcessTask is not null)
            await _uploadPfpProcessTask;

        _uploadPfpProcessTask = Task.Run(async () =>
        {
            try
            {
                await using var toWriteStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

                // Captured before the upload because SavePfpToDb overwrites UserProfilePictureId.
                var previousPfpId = UserProfilePictureId;

                // The picked name is unescaped before upload, so "my%20logo.png" is stored as "my
                // logo.png".
                if (await SavePfpToDb(Uri.UnescapeDataString(pickedFile.Name), toWriteStream))
                {
                    // Property changes are marshalled to the UI thread because this code runs on a
                    // pool thread.
                    await Dispatcher.UIThread.InvokeAsync(() => SupplierLocal.ProfilePictureId = UserProfilePictureId);
                    if (previousPfpId.HasValue)
                        await DeletePreviousPfp(previousPfpId.Value);
                }
                else
                    return;
            }
            catch (Exception ex)
            {
                // Failures are caught inside the task and shown in an alert, so the task still
                // completes normally and SaveSupplier's later await does not see the error.
                await Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    if (Application.Current?.ApplicationLifetime
                        is not IClassicDesktopStyleApplicationLifetime desktop)
                        return;

                    var errorWindow = new AlertWindow
                    {
                        DataContext = new AlertWindowViewModel(ex.Message)
                    };
                    await errorWindow.ShowDialog(desktop.MainWindow);
                });
            }
        });
    }

    /// <summary>
    /// Reads the whole stream into memory and uploads it. A null result returns false and leaves
    /// UserProfilePictureId unchanged.
    /// </summary>
    private async Task<bool> SavePfpToDb(string fileName, Stream fileStream)
    {
        var fileBytes = await StreamBytesConvert.ToByteArrayAsync(fileStream);

        var file = await _filesService.UploadFile(fileName, fileBytes);

        if (file is null) return false;

        await Dispatcher.UIThread.InvokeAsync(() => UserProfilePictureId = file.Id);

        return true;
    }

    private async Task DeletePreviousPfp(Guid id)
    {
        await _filesService.DeleteFile(id);
    }

    /// <summary>
    /// If the stored picture cannot be loaded or decoded, its id is cleared on SupplierLocal, so
    /// the next save stores no picture reference.
    /// </summary>
    private async Task LoadProfilePictureAsync()
    {
        if (_existingSupplier?.ProfilePictureId is null)
            return;
        try
        {
            var file = await _filesService.GetFile(_existingSupplier.ProfilePictureId.Value);
            // Throwing here only routes a missing file into the same catch path as a read failure.
            if (file is null) throw new Exception();
            UserProfileImage = new Bitmap(StreamBytesConvert.ToStream(file.Content));
        }
        catch (Exception)
        {
            SupplierLocal.ProfilePictureId = null;
        }
    }
    #region AddEditCategory

    [Reactive]
    public bool IsOpenAddEditCategoryView { get; set; }
    [Reactive]
    public string? SearchCategoryText { get; set; }
    [Reactive]
    public bool IsCategorySearching { get; set; }
    [Reactive]
    public ObservableCollection<CategoryModel> SearchedCategories { get; set; } = [];
    [Reactive]
    public int SelectedCategoriesCount { get; set; }
    [Reactive]
    public bool IsThereSelectedCategory { get; set; }
    [Reactive]
    public bool IsCategoryPopupOpen { get; set; }
    /// <summary>
    /// One editor instance is reused for both add and edit; the open methods reset its mode and
    /// category each time.
    /// </summary>
    [Reactive]
    public AddEditCategoryViewModel AddEditCategoryVm { get; set; } = null!;

    public ReactiveCommand<CategoryModel, Unit> DeleteCategoryCommand { get; }

    public ReactiveCommand<Unit, Unit> OpenAddCategoryViewCommand => ReactiveCommand.Create(OpenAddCategoryView);


    private void OpenAddCategoryView()
    {
        // Resets the shared editor so a previous edit doesn't carry over into a new category.
        AddEditCategoryVm.IsEdit = false;
        AddEditCategoryVm.Category = new CategoryModel();
        IsOpenAddEditCategoryView = true;
    }

    public ReactiveCommand<CategoryModel, Unit> OpenEditCategoryViewCommand => ReactiveCommand.Create<CategoryModel>(OpenEditCategoryView);

    private void OpenEditCategoryView(CategoryModel group)
    {
        AddEditCategoryVm.IsEdit = true;
        // Passes the list's own model instance, not a copy.
        AddEditCategoryVm.Category = group;
        IsOpenAddEditCategoryView = true;
    }

    #endregion

    #region Tags

    [Reactive]
    public ObservableCollection<SupplierTagModel> AllTags { get; set; } = [];
    [Reactive]
    public int SelectedTagsCount { get; set; }
    [Reactive]
    public bool IsThereSelectedTag { get; set; }

    /// <summary>
    /// Flips the tag and then recounts over all tags instead of adjusting a counter.
    /// </summary>
    public ReactiveCommand<SupplierTagModel, Unit> ToggleTagCommand => ReactiveCommand.Create<SupplierTagModel>(tag =>
    {
        tag.IsSelected = !tag.IsSelected;
        SelectedTagsCount = AllTags.Count(t => t.IsSelected);
        IsThereSelectedTag = SelectedTagsCount > 0;
    });

    /// <summary>
    /// Tag selection is stored on the supplier as a JSON array of ids in TagIds. An empty, null or
    /// unparsable value selects no tag, and stored ids that match no loaded tag are ignored.
    /// </summary>
    private async Task LoadAllTagsAsync()
    {
        var tags = await _tagAppService.GetAllTagDto();

        List<Guid> selectedTagIds = [];
        if (!string.IsNullOrEmpty(SupplierLocal?.TagIds))
        {
            try
            {
                selectedTagIds = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Guid>>(SupplierLocal.TagIds) ?? [];
            }
            catch (Newtonsoft.Json.JsonException)
            {
                selectedTagIds = [];
            }
        }

        var tagModels = new ObservableCollection<SupplierTagModel>();
        foreach (var tag in tags)
        {
            SolidColorBrush brush;
            // A tag colour that cannot be parsed falls back to gray rather than stopping the whole
            // load.
            try
            {
                brush = SolidColorBrush.Parse(tag.Color);
            }
            catch (Exception)
            {
                brush = new SolidColorBrush(Colors.Gray); // Fallback
            }

            tagModels.Add(new SupplierTagModel
            {
                Dto = tag,
                Color = brush,
                IsSelected = selectedTagIds.Contains(tag.Id)
            });
        }

        AllTags = tagModels;
        SelectedTagsCount = tagModels.Count(t => t.IsSelected);
        IsThereSelectedTag = SelectedTagsCount > 0;
    }

    #endregion

    /// <summary>
    /// After loading, marks the existing supplier's categories as selected by id; ids that no
    /// longer match a loaded category are skipped. No refresh is needed afterwards because the
    /// search results share these model instances.
    /// </summary>
    private async Task LoadAllCategoriesAsync()
    {
        await ReloadCategories();

        await RefreshSearchedCategories();

        _initialCategories = _existingSupplier?.Categories?.ToList() ?? [];

        List<Guid> categoryIDs = _initialCategories.Select(c => c.Id).ToList();

        if (categoryIDs.Count <= 0)
            return;

        foreach (var categoryId in categoryIDs)
        {
            var model = _categories.FirstOrDefault(t => t.Dto.Id == categoryId);
            if (model != null)
                model.IsSelected = true;
        }

        await CategoriesSelectionCountChanged();
    }

    /// <summary>
    /// Replaces every model with a fresh, unselected one, so callers that need to keep the
    /// selection must restore it themselves.
    /// </summary>
    private async Task ReloadCategories()
    {
        var categories = await _supplierAppService.GetAllCategoriesAsync();

        _categories = categories.Select(c => new CategoryModel { Name = c.Name, Dto = c }).ToList();

        await RefreshSearchedCategories();

    }

    /// <summary>
    /// Reloads only when the editor saved. Selection is restored by Dto.Id, and because the lookup
    /// uses First, every previously selected id must still exist after the reload.
    /// </summary>
    public async Task CloseAddEditCategoryView()
    {
        IsOpenAddEditCategoryView = false;

        if (AddEditCategoryVm.IsSaved)
        {
            var selectedCategories = _categories.Where(t => t.IsSelected).ToList();

            await ReloadCategories();

            foreach (var tag in selectedCategories)
            {
                _categories.First(t => t.Dto.Id == tag.Dto.Id).IsSelected = true;
            }

            await RefreshSearchedCategories();
        }
    }

    public async Task CategoriesSelectionCountChanged()
    {
        // The count is read from the full list, so selected categories hidden by the current
        // search still count.
        SelectedCategoriesCount = _categories.Count(x => x.IsSelected);
    }

    /// <summary>
    /// Deletes on the server, writes an audit log, then removes the category locally and recounts
    /// so a deleted selected category stops counting.
    /// </summary>
    private async Task DeleteCategoryGroup(CategoryModel category)
    {
        await _supplierAppService.DeleteCategoryAsync(category.Dto);

        _userAppService.SaveAuditLogs("Delete Category", "Category.Category.Service");

        _categories.Remove(category);

        await RefreshSearchedCategories();

        await CategoriesSelectionCountChanged();
    }

    /// <summary>
    /// Empty search text shows every category; otherwise names are matched as case-insensitive
    /// substrings, so "pap" matches "Papier".
    /// </summary>
    private Task RefreshSearchedCategories()
    {
        if (string.IsNullOrEmpty(SearchCategoryText))
        {
            SearchedCategories = new ObservableCollection<CategoryModel>(_categories);
        }
        else
        {
            var filteredCategories =
                _categories.Where(p => p.Name.Contains(SearchCategoryText, StringComparison.OrdinalIgnoreCase));
            SearchedCategories = new ObservableCollection<CategoryModel>(filteredCategories);
        }
        return Task.CompletedTask;
    }

    #region BankAccounts

    [Reactive]
    public ObservableCollection<BankAccountDto> BankAccounts { get; set; } = [];

    /// <summary>
    /// Adds a blank row; rows left completely empty are dropped by SaveBankAccounts.
    /// </summary>
    public ReactiveCommand<Unit, Unit> AddBankAccountCommand => ReactiveCommand.Create(() =>
    {
        BankAccounts.Add(new BankAccountDto());
    });

    public ReactiveCommand<BankAccountDto, Unit> RemoveBankAccountCommand => ReactiveCommand.Create<BankAccountDto>((BankAccountDto bankAccount) =>
    {
        BankAccounts.Remove(bankAccount);
    });

    #endregion BankAccounts

    #region AddClient
    [Reactive]
    public bool IsOpenAddClientView { get; set; }
    [Reactive]
    public string? SearchClientText { get; set; }
    [Reactive]
    public bool IsClientSearching { get; set; }
    [Reactive]
    public ObservableCollection<ClientModel> SearchedClients { get; set; } = [];
    [Reactive]
    public int SelectedClientsCount { get; set; }
    [Reactive]
    public bool IsThereSelectedClient { get; set; }
    [Reactive]
    public bool IsClientPopupOpen { get; set; }
    /// <summary>
    /// Holds whatever the quick-add factory returns, typed as object.
    /// </summary>
    [Reactive]
    public object? AddClientVm { get; set; }

    public ReactiveCommand<Unit, Unit> OpenAddClientViewCommand => ReactiveCommand.Create(OpenAddClientView);

    private void OpenAddClientView()
    {
        // A new quick-add view model is built each time, with this form as its owner.
        AddClientVm = ApplicationServiceProvider.ResolveService<IClientQuickAddFactory>().Create(this);
        // The client selection popup is closed before the add overlay opens.
        IsClientPopupOpen = false;
        IsOpenAddClientView = true;
    }

    public async Task CloseAddClientView()
    {
        IsOpenAddClientView = false;
        await RefreshSearchedClients();
    }

    public async Task ClientsSelectionCountChanged()
    {
        SelectedClientsCount = _clients.Count(x => x.IsSelected);
    }

    /// <summary>
    /// Same filtering rule as the categories, applied to each client's FullName.
    /// </summary>
    private Task RefreshSearchedClients()
    {
        if (string.IsNullOrEmpty(SearchClientText))
        {
            SearchedClients = new ObservableCollection<ClientModel>(_clients);
        }
        else
        {
            var filtered = _clients
                .Where(p => p.Dto.FullName.Contains(SearchClientText, StringComparison.OrdinalIgnoreCase));
            SearchedClients = new ObservableCollection<ClientModel>(filtered);
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Same pattern as LoadAllCategoriesAsync: reload, then mark the existing supplier's clients as
    /// selected by id, skipping ids that are not found.
    /// </summary>
    private async Task LoadAllClientsAsync()
    {
        await ReloadClients();

        await RefreshSearchedClients();

        _initialClients = _existingSupplier?.Clients?.ToList() ?? [];

        var clientIds = _initialClients.Select(c => c.Id).ToList();

        if (clientIds.Count <= 0)
            return;

        foreach (var clientId in clientIds)
        {
            var model = _clients.FirstOrDefault(t => t.Dto.Id == clientId);
            if (model != null)
                model.IsSelected = true;
        }

        await ClientsSelectionCountChanged();
    }

    /// <summary>
    /// Builds fresh, unselected models for every client.
    /// </summary>
    private async Task ReloadClients()
    {
        var clients = await _clientAppService.GetClientsAsync();

        _clients = clients.Select(c => new ClientModel { Dto = c }).ToList();

        await RefreshSearchedClients();
    }

    /// <summary>
    /// Adds only the new client, already selected, instead of reloading, so the current selection
    /// is kept.
    /// </summary>
    public async Task OnClientCreatedAsync(Guid clientId)
    {
        var client = await _clientAppService.GetClientByIdAsync(clientId);
        _clients.Add(new ClientModel { Dto = client, IsSelected = true });
        await RefreshSearchedClients();
        await ClientsSelectionCountChanged();
    }

    #endregion

    /// <summary>
    /// Shows the confirmation as a modal over the main window and returns the dialog's result as
    /// the interaction output.
    /// </summary>
    public async Task DoShowDeleteDialogAsync(IInteractionContext<ConfirmationViewModel, ConfirmationViewModel?> interaction)
    {
        var dialog = new ConfirmationWindow
        {
            DataContext = interaction.Input
        };

        if (Application.Current?.ApplicationLifetime
            is not IClassicDesktopStyleApplicationLifetime desktop)
            return;

        var result = await dialog.ShowDialog<ConfirmationViewModel>(desktop.MainWindow);
        interaction.SetOutput(result);
    }

    /// <summary>
    /// An empty string means there is no error to show; SaveSupplier resets it at the start of each
    /// attempt.
    /// </summary>
    [Reactive]
    public string? Error { get; set; } = string.Empty;

    /// <summary>
    /// Besides copying, this maps differently named entity members: CompanyCity to City and
    /// CompantRegistrationNumber to RegistrationNumber. The flag keeps the FromDocument markers
    /// intact during the copy.
    /// </summary>
    private void ReadFieldsFrom(Supplier supplier)
    {
        _fillingTheForm = true;
        try
        {
            CompanyName = supplier.CompanyName;
            Phone = supplier.Phone;
            Fax = supplier.Fax;
            Email = supplier.Email;
            Website = supplier.Website;
            CompanyAddress = supplier.CompanyAddress;
            Country = supplier.Country;
            City = supplier.CompanyCity;
            Nis = supplier.Nis;
            RegistrationNumber = supplier.CompantRegistrationNumber;
            Tva = supplier.Tva;
        }
        finally
        {
            _fillingTheForm = false;
        }
    }

    /// <summary>
    /// The inverse of ReadFieldsFrom, using the same name mapping.
    /// </summary>
    private void WriteFieldsTo(Supplier supplier)
    {
        supplier.CompanyName = CompanyName;
        supplier.Phone = Phone;
        supplier.Fax = Fax;
        supplier.Email = Email;
        supplier.Website = Website;
        supplier.CompanyAddress = CompanyAddress;
        supplier.Country = Country;
        supplier.CompanyCity = City;
        supplier.Nis = Nis;
        supplier.CompantRegistrationNumber = RegistrationNumber;
        supplier.Tva = Tva;
    }

    private async Task SaveSupplier()
    {
        // Fields are copied in before validation, so the company name check sees what the user
        // typed; a blank or whitespace-only name stops the save before any server call.
        Error = string.Empty; 
        WriteFieldsTo(SupplierLocal);

        if (string.IsNullOrWhiteSpace(SupplierLocal.CompanyName))
        {
            Error = LanguageLocalizer.Instance["SupplierNameRequired"];
            return;
        }

        // The relation collections are cleared so the create or update call carries only the
        // supplier's own fields; the relations are written afterwards by the dedicated calls.
        SupplierLocal.Clients = null!;
        SupplierLocal.Categories = null!;
        SupplierLocal.BankAccounts = null!;
        // Written in the same JSON id-array format that LoadAllTagsAsync parses.
        SupplierLocal.TagIds = Newtonsoft.Json.JsonConvert.SerializeObject(
            AllTags.Where(t => t.IsSelected).Select(t => t.Dto.Id).ToList());

        // Loading state is lowered before the server calls and restored on both the success and
        // failure paths.
        Loaded(false);

        try
        {
            // Ensures a picture upload still in progress has set ProfilePictureId before the
            // supplier is sent.
            if (_uploadPfpProcessTask is not null)
                await _uploadPfpProcessTask;

            if (_existingSupplier is not null)
            {
                var newEditSupplierDto = new EditSupplierDto();
                ObjectMapper.Map(SupplierLocal, newEditSupplierDto);
                await _supplierAppService.UpdateAsync(newEditSupplierDto);
            }
            else
            {
                var createdSupplier = await _supplierAppService.CreateAsync(SupplierLocal);
                // The new id is needed by the category, client and bank account calls that follow.
                SupplierLocal.Id = createdSupplier.Id;
            }

            // Each relation call sends the complete selected set from the full list, including
            // selected items hidden by the current search.
            await _supplierAppService.UpdateSupplierCategoriesAsync(SupplierLocal.Id,
                _categories.Where(t => t.IsSelected).Select(t => t.Dto.Id).ToList());
            await _supplierAppService.UpdateSupplierClientsAsync(SupplierLocal.Id,
                _clients.Where(t => t.IsSelected).Select(t => t.Dto.Id).ToList());

            await SaveBankAccounts();

            _userAppService.SaveAuditLogs(_existingSupplier is null ? "Create Supplier" : "Edit Supplier",
                "Supplier.Supplier.Service");
        }
        catch (Exception ex)
        {
            // On failure the form stays open with the message. Calls that already succeeded
            // earlier in this block are not undone here.
            Error = ex.Message;
            Loaded(true);
            return;
        }

        Loaded(true);

        // The form closes only after every save step has succeeded.
        SlidingContentService.Instance.CloseSlidingContent<AddSupplierViewModel>(this);
    }

    /// <summary>
    /// A row is kept if any one of its four text fields is non-empty. For example, a row with only
    /// AccountNumber filled is saved, while a row with all four empty is dropped.
    /// </summary>
    private async Task SaveBankAccounts()
    {
        var validBankAccounts = BankAccounts.Where(bankAccount =>
            !string.IsNullOrEmpty(bankAccount.BankName) ||
            !string.IsNullOrEmpty(bankAccount.BankAddress) ||
            !string.IsNullOrEmpty(bankAccount.AccountName) ||
            !string.IsNullOrEmpty(bankAccount.AccountNumber));

        await _supplierAppService.UpdateSupplierBankAccountsAsync(SupplierLocal.Id,
            ObjectMapper.Map<List<BankAccount>>(validBankAccounts));
    }

    /// <summary>
    /// Closes without saving. Unsaved edits are discarded here, and a picture uploaded in this
    /// session is left in file storage.
    /// </summary>
    private async Task ClosePage()
    {
        SlidingContentService.Instance.CloseSlidingContent<AddSupplierViewModel>(null);
    }
}
