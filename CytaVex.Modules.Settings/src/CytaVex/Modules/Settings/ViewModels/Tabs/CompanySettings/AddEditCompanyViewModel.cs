/*
 * A form model for adding a company or editing an existing one. It covers the company's details,
 * country, currency and stamp duty settings, logo, contact data, and which users belong to it with
 * which role. OnLoadAsync loads the logo and country list and copies the company's values when
 * editing. It then builds one selectable row per user, with the logged-in user placed first and
 * locked. SaveCommand validates the form, creates or updates the company, replaces its user list
 * and refreshes the logged-in user's role and permissions. Role choices are stored as positions in
 * Roles, so Roles must keep the order it had when the rows were built.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using Avalonia.Media.Imaging;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Company;
using CytaVex.Company.Services;
using CytaVex.Files;
using CytaVex.Modules.Settings.Editors;
using CytaVex.Roles;
using CytaVex.Roles.Dto;
using CytaVex.Users;
using CytaVex.Users.Dto;
using CytaVex.Utilities;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;

public class AddEditCompanyViewModel : LazyLoadedViewModelBase
{
    private readonly IRoleAppService _roleAppService;
    private readonly ICompanyService _companyService;
    private readonly ICompanyContextService _companyContextService;
    private readonly IUserAppService _userAppService;
    /// <summary>
    /// The company being edited, or a blank DTO when adding. After a save it is replaced by the
    /// created or re-fetched company, so the user links and any later save use its Id and
    /// RowVersion.
    /// </summary>
    private CompanyDto _company;

    [Reactive] public bool IsEditing { get; set; }

    public AddEditCompanyViewModel(IRoleAppService roleAppService, ICompanyService companyService, ICompanyContextService companyContextService, IUserAppService userAppService, IFilesService filesService, CompanyDto? company = null)
    {
        _roleAppService = roleAppService;
        _companyService = companyService;
        _companyContextService = companyContextService;
        _userAppService = userAppService;
        Logo = new ProfilePictureEditor(filesService);
        _company = company ?? new CompanyDto();
        // Edit mode depends only on whether a company was passed in. It decides whether fields are
        // filled on load, whether the frozen-country check runs and whether saving creates or
        // updates.
        IsEditing = company != null;
        PageName = IsEditing ? "EditCompany" : "AddCompany";
        Roles = new ObservableCollection<RoleDto>();
        CompanyUserRoles = new ObservableCollection<CompanyUserRoleSelectModel>();
        BeginLoading();
    }

    protected override async Task OnLoadAsync()
    {
        // When adding, this loads the blank DTO's ProfilePictureId.
        await Logo.LoadAsync(_company.ProfilePictureId);
        await LoadCountryAsync();

        // When adding, the fields keep their property initialisers: stamp duty rate 1, minimum 5,
        // maximum 2500 and the CurrencyFormat.Default values.
        if (IsEditing)
        {
            CompanyName = _company.Name;
            Address = _company.Address;
            City = _company.City;
            Nif = _company.Nif;
            Nis = _company.Nis;
            RegistreCommerce = _company.RegistreCommerce;
            ArticleImposition = _company.ArticleImposition;
            BankAccount = _company.BankAccount;
            FormalNoticeMentions = _company.FormalNoticeMentions;
            OffPlanMention = _company.OffPlanMention;
            VatOnCollection = _company.VatOnCollection;
            CollectsStampDuty = _company.CollectsStampDuty;
            StampDutyRate = _company.StampDutyRate;
            CurrencySymbol = _company.CurrencySymbol;
            CurrencySymbolFirst = _company.CurrencySymbolFirst;
            CurrencyDecimals = _company.CurrencyDecimals;
            StampDutyMinimum = _company.StampDutyMinimum;
            StampDutyMaximum = _company.StampDutyMaximum;
        }

        IReadOnlyList<RoleDto> rolesResult = await _roleAppService.GetAllRolesWithBasicDetails();
        Roles = new ObservableCollection<RoleDto>(rolesResult);

        List<RoleDto> rolesList = Roles.ToList();
        // The position of the role named "Admin", or -1 if there is none. The logged-in user
        // always gets this index, and members whose stored role is not in Roles fall back to it.
        int defaultCompanyAdminUserRoleIndex = rolesList.FindIndex(r => r.Name == "Admin");

        List<CompanyUser> companyUsers = new();
        if (IsEditing)
        {
            // Only an existing company has members to fetch. For a new company the list stays
            // empty, so only the logged-in user starts selected.
            companyUsers = await _companyService.GetCompanyUsersByCompanyId(_company.Id);
        }

        // This is null when there is no login result. In that case no user matches, so no row is
        // pinned first or locked.
        long? userId = ApplicationLocalDataProvider.LoginResult?.User.Id;

        List<UserDto> allUsers = await _userAppService.GetAllUsers();
        CompanyUserRoles = [];
        foreach (UserDto user in allUsers)
        {
            bool isCurrentUser = user.Id == userId;
            // The logged-in user counts as a member even when not linked to the company, so that
            // row is always preselected.
            bool isInCompany = isCurrentUser || companyUsers.Any(cu => cu.UserId == user.Id);
            // Users outside the company start at index 0, the first role, in case they are ticked
            // later.
            var selectedRoleIndex = 0;
            if (isCurrentUser)
            {
                selectedRoleIndex = defaultCompanyAdminUserRoleIndex;
            }
            else if (isInCompany)
            {
                // First cannot fail here because isInCompany is true and this is not the current
                // user, so the Any above matched. If a user has several links, the first one's
                // role is used.
                var userRoleId = companyUsers.First(cu => cu.UserId == user.Id).RoleId;
                // For example, with Roles [User, Admin, Viewer], a member whose RoleId is Viewer's
                // gets 2. An unknown RoleId gives -1 and falls back to Admin's index, 1.
                selectedRoleIndex = Roles.ToList().FindIndex(r => r.Id == userRoleId);
                if (selectedRoleIndex == -1)
                    selectedRoleIndex = defaultCompanyAdminUserRoleIndex;
            }

            var model = new CompanyUserRoleSelectModel
            {
                IsNotEditable = isCurrentUser,
                User = user,
                IsSelected = isInCompany,
                SelectedRoleIndex = selectedRoleIndex
            };
            // Place current user at first index
            if (isCurrentUser)
                CompanyUserRoles.Insert(0, model);
            else
                CompanyUserRoles.Add(model);
        }

        // A new company starts the contact editor with an empty CompanyContactData.
        Contact.Load(IsEditing ? _company.ContactData : new CompanyContactData());
    }

    public CompanyContactEditor Contact { get; } = new();
    public ProfilePictureEditor Logo { get; }

    [Reactive] public string PageName { get; set; }
    [Reactive] public string CompanyName { get; set; }
    [Reactive] public string Address { get; set; }
    [Reactive] public string City { get; set; }
    [Reactive] public string Nif { get; set; }
    [Reactive] public string Nis { get; set; }
    [Reactive] public string RegistreCommerce { get; set; }
    [Reactive] public string ArticleImposition { get; set; }
    [Reactive] public string BankAccount { get; set; }
    [Reactive] public string FormalNoticeMentions { get; set; }
    [Reactive] public string OffPlanMention { get; set; }
    [Reactive] public bool VatOnCollection { get; set; }
    [Reactive] public bool CollectsStampDuty { get; set; }
    [Reactive] public decimal StampDutyRate { get; set; } = 1;
    [Reactive] public List<CountryOption> Countries { get; set; } = [];
    [Reactive] public CountryOption? SelectedCountry { get; set; }
    [Reactive] public string CountryFrozenReason { get; set; } = string.Empty;
    /// <summary>
    /// This value is computed rather than reactive, so LoadCountryAsync raises its change
    /// notification by hand after setting the reason.
    /// </summary>
    public bool IsCountryFrozen => !string.IsNullOrEmpty(CountryFrozenReason);

    private async Task LoadCountryAsync()
    {
        // Country labels are built in the current UI language, with "fr" used when none is set.
        string language = LanguageLocalizer.Instance.Language ?? "fr";
        Countries = SupportedCountry.All.Select(c => new CountryOption(c, language)).ToList();
        // The option whose code matches FromCode of the company's code (when editing) or of the
        // default code (when adding) is selected. If none matches, SelectedCountry stays null and
        // saving is refused.
        SelectedCountry = Countries.FirstOrDefault(o =>
            o.Code == SupportedCountry
                .FromCode(IsEditing ? _company.CountryCode : SupportedCountry.Default.Code)
                .Code);

        // A new company skips the frozen check, so its country can always be chosen.
        if (!IsEditing)
            return;

        string? reason = await _companyService.ReasonCountryIsFrozenAsync(_company.Id);
        CountryFrozenReason = reason ?? string.Empty;
        this.RaisePropertyChanged(nameof(IsCountryFrozen));
    }

    // ── Currency ───────────────────────────────────────────────────────────
    [Reactive] public string CurrencySymbol { get; set; } = CurrencyFormat.Default.Symbol;
    [Reactive] public bool CurrencySymbolFirst { get; set; } = CurrencyFormat.Default.SymbolFirst;
    [Reactive] public int CurrencyDecimals { get; set; } = CurrencyFormat.Default.Decimals;

    // ── Stamp duty ─────────────────────────────────────────────────────────
    [Reactive] public decimal StampDutyMinimum { get; set; } = 5m;
    [Reactive] public decimal StampDutyMaximum { get; set; } = 2500m;

    public ObservableCollection<RoleDto> Roles { get; set; }

    [Reactive] public ObservableCollection<CompanyUserRoleSelectModel> CompanyUserRoles { get; set; }

    /// <summary>
    /// Each read of this property creates a new command.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CloseCommand
    {
        get
        {
            return ReactiveCommand.Create(() =>
            {
                SlidingContentService.Instance.CloseSlidingContent<AddEditCompanyViewModel>();
            });
        }
    }

    public ReactiveCommand<Unit, Unit> SaveCommand
    {
        get
        {
            return ReactiveCommand.CreateFromTask(async () =>
            {
                // The checks run in order: name, address, at least one selected user, then
                // country. The first failure shows its message and stops before any service call.
                if (string.IsNullOrWhiteSpace(CompanyName))
                {
                    DisplayError("Company Name is required");
                    return;
                }

                if (string.IsNullOrWhiteSpace(Address))
                {
                    DisplayError("Address is required");
                    return;
                }

                if (CompanyUserRoles.All(cu => !cu.IsSelected))
                {
                    DisplayError("At least one user must be selected");
                    return;
                }

                if (SelectedCountry is null)
                {
                    DisplayError(LanguageLocalizer.Instance["CountryRequired"]);
                    return;
                }

                var contactData = Contact.ToContactData();

                // Id and RowVersion are set further down and only when updating.
                CompanyDto companyDto = new CompanyDto
                {
                    Name = CompanyName,
                    Address = Address,
                    City = City,
                    Nif = Nif,
                    Nis = Nis,
                    RegistreCommerce = RegistreCommerce,
                    ArticleImposition = ArticleImposition,
                    BankAccount = BankAccount,
                    FormalNoticeMentions = FormalNoticeMentions,
                    OffPlanMention = OffPlanMention,
                    VatOnCollection = VatOnCollection,
                    CollectsStampDuty = CollectsStampDuty,
                    StampDutyRate = StampDutyRate,
                    CountryCode = SelectedCountry.Code,
                    CurrencySymbol = CurrencySymbol,
                    CurrencySymbolFirst = CurrencySymbolFirst,
                    CurrencyDecimals = CurrencyDecimals,
                    StampDutyMinimum = StampDutyMinimum,
                    StampDutyMaximum = StampDutyMaximum,
                    ProfilePictureId = Logo.PictureId,
                    ContactDataJson = JsonHelper.SafeSerialize(contactData)
                };
                try
                {
                    // Loaded(false) here and Loaded() in finally bracket the save.
                    Loaded(false);

                    // Wait for any in-progress logo upload to finish so ProfilePictureId is stable
                    await Logo.WaitForUploadAsync();
                    // This is reassigned because the picture id copied into the DTO above may have
                    // been read before the upload finished.
                    companyDto.ProfilePictureId = Logo.PictureId;

                    if (!IsEditing)
                    {
                        // The created company is kept so its Id is used for the user links below.
                        _company = await _companyService.CreateAsync(companyDto);
                    }
                    else
                    {
                        companyDto.Id = _company.Id;
                        // The update sends the RowVersion of the loaded company. Re-fetching
                        // afterwards refreshes _company, so a second save from this form sends the
                        // stored version.
                        companyDto.RowVersion = _company.RowVersion;
                        await _companyService.UpdateAsync(companyDto);
                        _company = await _companyService.GetAsync(companyDto.Id);
                    }

                    // Each selected row becomes a link whose RoleId is read by position from
                    // Roles, so SelectedRoleIndex must be a valid index; for example, index 2 maps
                    // to the third role. The whole selected set is sent for this company.
                    List<CompanyUser> data = CompanyUserRoles
                        .Where(cu => cu is not null && cu.IsSelected && cu.User is not null).Select(cu =>
                            new CompanyUser
                            {
                                UserId = cu.User.Id,
                                CompanyId = _company.Id,
                                RoleId = Roles.ElementAt(cu.SelectedRoleIndex).Id
                            }).ToList();
                    await _companyService.UpdateUsersInCompany(data, _company.Id);
                    // The logged-in user's membership may have changed, so their role and
                    // permissions are reloaded.
                    await UpdateCurrentUserRoleAndPermission();
                }
                catch (Exception ex)
                {
                    // On failure the error is shown and return skips the notification and closing
                    // below, so the form stays open. The finally block still runs.
                    Loaded();
                    DisplayError("Error while saving the template. Please try again.");
                    return;
                }
                finally
                {
                    Loaded();
                }

                // Other views are told about the change, and the form is closed, only after a
                // successful save.
                _companyContextService.NotifyCompaniesDetailsChanged();
                SlidingContentService.Instance.CloseSlidingContent<AddEditCompanyViewModel>(this);
            });
        }
    }

    private async Task UpdateCurrentUserRoleAndPermission()
    {
        long? userId = ApplicationLocalDataProvider.LoginResult?.User.Id;
        // Only a selected row for the logged-in user counts. If there is none, the stored role and
        // permissions are left unchanged.
        CompanyUserRoleSelectModel? currentUserRoleModel = CompanyUserRoles.FirstOrDefault(cu => cu.User?.Id == userId && cu.IsSelected);

        if (currentUserRoleModel is not null)
        {
            // The role is resolved by position, as in SaveCommand. The permissions for that role
            // are then fetched and stored alongside it.
            RoleDto currentUserRole = Roles.ElementAt(currentUserRoleModel.SelectedRoleIndex);
            ApplicationLocalDataProvider.CurrentUserRole = currentUserRole;

            // Load permissions for the new company role
            ApplicationLocalDataProvider.Permissions = await _userAppService.GetPermissionsByRoleId(new() { UserId = userId, RoleId = currentUserRole.Id });
        }
    }
}
