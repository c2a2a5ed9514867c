/*
 * Edits the settings of the company currently in context. On load it reads the company, copies its
 * fields into a separate CompanySettingDto for binding, and fills the country list, shared-storage
 * status, contact editor and logo. Several properties are computed from that copy: the fiscal
 * warnings, the currency preview and the save message styling. They are refreshed by explicit
 * property-change calls or, for the currency preview, by a subscription. Saving copies the edited
 * values back onto the loaded CompanyDto, sends it to the company service and reports the outcome
 * in SaveMessage. A separate command creates a database backup and shows the resulting path or
 * error in an alert window.
 */
using System.Globalization;
using System.Reactive;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Company;
using CytaVex.Company.Services;
using CytaVex.Configuration.Dto;
using CytaVex.Files;
using CytaVex.Modules.Settings.Editors;
using CytaVex.Utilities;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;

public class CompanySettingsTabViewModel : LazyLoadedViewModelBase
{
    private Guid _companyId;
    private CompanyDto _companyDto;
    private readonly ICompanyContextService _companyContextService;
    private readonly ICompanyService _companyService;

    public CompanySettingsTabViewModel(ICompanyService companyService, ICompanyContextService companyContextService, IFilesService filesService)
    {
        _companyService = companyService;
        _companyContextService = companyContextService;

        // The commands are built once here and keep their instances for the lifetime of the view
        // model.
        Logo = new ProfilePictureEditor(filesService);
        UpdateCommand = ReactiveCommand.CreateFromTask(UpdateCompanyAsync);
        BackupDatabaseCommand = ReactiveCommand.CreateFromTask(BackupDatabaseAsync);
        BeginLoading();
    }

    protected override async Task OnLoadAsync()
    {
        await LoadCompanyAsync();
    }

    private async Task LoadCompanyAsync()
    {
        // With no current company the method stops early. _companyId then stays Guid.Empty, which
        // makes UpdateCompanyAsync do nothing.
        if (_companyContextService.GetCurrentCompanyId() is not { } companyId)
            return;

        _companyId = companyId;

        _companyDto = await _companyService.GetAsync(_companyId);

        // Edits go to this copy. _companyDto changes only when UpdateCompanyAsync writes the
        // values back.
        CompanySettingDto = new CompanySettingDto
        {
            Name = _companyDto.Name,
            ProfilePictureId = _companyDto.ProfilePictureId,
            Address = _companyDto.Address,
            City = _companyDto.City,
            SharedFileStoragePath = _companyDto.SharedFileStoragePath,
            Nif = _companyDto.Nif,
            Nis = _companyDto.Nis,
            RegistreCommerce = _companyDto.RegistreCommerce,
            ArticleImposition = _companyDto.ArticleImposition,
            VatOnCollection = _companyDto.VatOnCollection,
            CollectsStampDuty = _companyDto.CollectsStampDuty,
            StampDutyRate = _companyDto.StampDutyRate,
            StampDutyMinimum = _companyDto.StampDutyMinimum,
            StampDutyMaximum = _companyDto.StampDutyMaximum,
            CurrencySymbol = _companyDto.CurrencySymbol,
            CurrencySymbolFirst = _companyDto.CurrencySymbolFirst,
            CurrencyDecimals = _companyDto.CurrencyDecimals
        };

        // This must follow the assignment above, since it subscribes to the new CompanySettingDto
        // instance. LoadCountryAsync needs _companyDto, and RaiseFiscalState comes last so the
        // warnings read the loaded values.
        WatchCurrency();
        await LoadCountryAsync();
        await RefreshSharedStorageAsync();
        Contact.Load(_companyDto.ContactData);
        await Logo.LoadAsync(_companyDto.ProfilePictureId);
        RaiseFiscalState();
    }

    [Reactive]
    public CompanySettingDto CompanySettingDto { get; set; }

    public CompanyContactEditor Contact { get; } = new CompanyContactEditor();

    public ProfilePictureEditor Logo { get; }

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> UpdateCommand { get; }

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> BackupDatabaseCommand { get; }


    /// <summary>
    /// Rebuilt on every read, in a fixed order. For example, a blank NIF and NIS give "NIF, NIS" in
    /// MissingFiscalText. Bindings only re-read it when RaiseFiscalState runs, which happens after
    /// loading and after each save attempt that reaches the try block.
    /// </summary>
    public List<string> MissingFiscalMentions
    {
        get
        {
            var missing = new List<string>();
            if (CompanySettingDto == null) return missing;
            if (string.IsNullOrWhiteSpace(CompanySettingDto.Address)) missing.Add("Adresse");
            if (string.IsNullOrWhiteSpace(CompanySettingDto.Nif)) missing.Add("NIF");
            if (string.IsNullOrWhiteSpace(CompanySettingDto.Nis)) missing.Add("NIS");
            if (string.IsNullOrWhiteSpace(CompanySettingDto.RegistreCommerce)) missing.Add("Registre de commerce");
            if (string.IsNullOrWhiteSpace(CompanySettingDto.ArticleImposition)) missing.Add("Article d'imposition");
            return missing;
        }
    }

    public bool IsFiscalIdentityComplete => MissingFiscalMentions.Count == 0;

    public string MissingFiscalText => string.Join(", ", MissingFiscalMentions);

    private void RaiseFiscalState()
    {
        // These three properties are computed, not [Reactive], so their notifications have to be
        // raised by hand.
        this.RaisePropertyChanged(nameof(MissingFiscalMentions));
        this.RaisePropertyChanged(nameof(IsFiscalIdentityComplete));
        this.RaisePropertyChanged(nameof(MissingFiscalText));
    }

    #region country

    [Reactive]
    public List<CountryOption> Countries { get; set; } = [];

    [Reactive]
    public CountryOption SelectedCountry { get; set; }

    [Reactive]
    public string CountryFrozenReason { get; set; } = string.Empty;

    /// <summary>
    /// Whether the country can no longer be changed, i.e. the company service gave a reason.
    /// </summary>
    public bool IsCountryFrozen => !string.IsNullOrEmpty(CountryFrozenReason);

    private async Task LoadCountryAsync()
    {
        // Country names are shown in the current language, or in "fr" when none is set.
        var language = LanguageLocalizer.Instance.Language ?? "fr";
        Countries = SupportedCountry.All.Select(c => new CountryOption(c, language)).ToList();
        // Matches on the code that SupportedCountry.FromCode yields for the stored value. If no
        // option matches, SelectedCountry is null, and saving keeps the old CountryCode.
        SelectedCountry = Countries.FirstOrDefault(o => o.Code == SupportedCountry.FromCode(_companyDto.CountryCode).Code);

        // A null reason becomes an empty string, which means not frozen. IsCountryFrozen is
        // computed, so its change is raised by hand.
        CountryFrozenReason = await _companyService.ReasonCountryIsFrozenAsync(_companyId) ?? string.Empty;
        this.RaisePropertyChanged(nameof(IsCountryFrozen));
    }

    #endregion

    #region currency preview

    /// <summary>
    /// How the configured mask renders an amount — recomputed whenever the fields change so
    /// the user sees the effect before saving.
    /// </summary>
    public string CurrencyPreview
    {
        get
        {
            if (CompanySettingDto == null)
                return string.Empty;

            // A blank symbol falls back to the default format's symbol, so the preview always
            // shows one.
            var symbol = string.IsNullOrWhiteSpace(CompanySettingDto.CurrencySymbol)
                ? CurrencyFormat.Default.Symbol
                : CompanySettingDto.CurrencySymbol.Trim();

            // Decimals are clamped to 0..4 for the preview only, so 6 renders with 4 decimals and
            // -1 with none. The sample amount is always 2108000.
            return new CurrencyFormat(symbol, CompanySettingDto.CurrencySymbolFirst,
                Math.Clamp(CompanySettingDto.CurrencyDecimals, 0, 4))
                .Write(2108000m, LanguageLocalizer.Instance.Culture ?? CultureInfo.CurrentCulture);
        }
    }

    private void WatchCurrency()
    {
        // Any change to the symbol, its position or the decimals re-raises CurrencyPreview.
        CompanySettingDto.WhenAnyValue(d => d.CurrencySymbol, d => d.CurrencySymbolFirst, d => d.CurrencyDecimals)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(CurrencyPreview)));
    }

    #endregion

    #region shared storage

    [Reactive]
    public string SharedStorageText { get; set; } = string.Empty;

    [Reactive]
    public bool IsSharedStorageInTrouble { get; set; }

    /// <summary>
    /// Runs the same check as loading, on demand.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CheckSharedStorageCommand => ReactiveCommand.CreateFromTask(RefreshSharedStorageAsync);

    private async Task RefreshSharedStorageAsync()
    {
        try
        {
            var status = await ApplicationServiceProvider.CreatePerCallService<ISharedFileStorageService>().CheckAsync();
            // Only the Unreachable state sets the trouble flag. Any state other than NotConfigured
            // or Ready still shows the unreachable hint text.
            IsSharedStorageInTrouble = status.State == CytaVex.Files.SharedStorageState.Unreachable;

            SharedStorageText = status.State switch
            {
                CytaVex.Files.SharedStorageState.NotConfigured => LanguageLocalizer.Instance["SharedStorageNotSet"],
                CytaVex.Files.SharedStorageState.Ready => LanguageLocalizer.Instance["SharedStorageReady"],
                _ => LanguageLocalizer.Instance["SharedStorageUnreachableHint"]
            };
        }
        catch (Exception exception)
        {
            // A failed check is logged and shown the same way as an unreachable store.
            AppLog.Error(exception, "Checking the shared document storage");
            IsSharedStorageInTrouble = true;
            SharedStorageText = LanguageLocalizer.Instance["SharedStorageUnreachableHint"];
        }
    }

    #endregion

    #region outcome

    /// <summary>
    /// The outcome of the last save attempt — empty while a new attempt starts.
    /// </summary>
    [Reactive]
    public string SaveMessage { get; set; } = string.Empty;

    [Reactive]
    public bool IsSaveMessageAnError { get; set; }

    public bool HasSaveMessage => !string.IsNullOrEmpty(SaveMessage);

    public string SaveMessageBgKey => IsSaveMessageAnError ? "LightRedBrush" : "LightGreenBrush2";

    public string SaveMessageFgKey => IsSaveMessageAnError ? "RedBrush" : "GreenBrush";

    /// <summary>
    /// Records the outcome of the last attempt, so the user sees it here.
    /// </summary>
    private void Report(string message, bool isError)
    {
        SaveMessage = message;
        IsSaveMessageAnError = isError;

        // These three are computed from SaveMessage and IsSaveMessageAnError, so they are notified
        // here after both are set.
        this.RaisePropertyChanged(nameof(HasSaveMessage));
        this.RaisePropertyChanged(nameof(SaveMessageBgKey));
        this.RaisePropertyChanged(nameof(SaveMessageFgKey));
    }

    #endregion

    private async Task UpdateCompanyAsync()
    {
        // The id is empty when no company was loaded, so there is nothing to save.
        if (_companyId == Guid.Empty)
            return;

        // Clears the previous outcome before validating, so an old success message does not stay
        // next to a new error.
        Report(string.Empty, isError: false);

        // Name and address are required. When either is blank the save ends here, without touching
        // the loading state or the fiscal warnings.
        if (string.IsNullOrWhiteSpace(CompanySettingDto.Name) || string.IsNullOrWhiteSpace(CompanySettingDto.Address))
        {
            Report(LanguageLocalizer.Instance["CompanyNameAndAddressRequired"], isError: true);
            return;
        }

        Loaded(false);

        try
        {
            // Waits for any pending logo upload before reading PictureId, so the saved id is the
            // one just uploaded.
            await Logo.WaitForUploadAsync();

            // The values are written onto the instance loaded earlier, so any field not copied
            // here keeps its loaded value.
            _companyDto.Name = CompanySettingDto.Name;
            _companyDto.ProfilePictureId = Logo.PictureId;
            _companyDto.Address = CompanySettingDto.Address;
            _companyDto.City = CompanySettingDto.City;
            _companyDto.SharedFileStoragePath = CompanySettingDto.SharedFileStoragePath;
            _companyDto.ContactDataJson = JsonHelper.SafeSerialize(Contact.ToContactData());
            _companyDto.Nif = CompanySettingDto.Nif;
            _companyDto.Nis = CompanySettingDto.Nis;
            _companyDto.RegistreCommerce = CompanySettingDto.RegistreCommerce;
            _companyDto.ArticleImposition = CompanySettingDto.ArticleImposition;
            _companyDto.VatOnCollection = CompanySettingDto.VatOnCollection;
            _companyDto.CollectsStampDuty = CompanySettingDto.CollectsStampDuty;
            _companyDto.StampDutyRate = CompanySettingDto.StampDutyRate;
            _companyDto.StampDutyMinimum = CompanySettingDto.StampDutyMinimum;
            _companyDto.StampDutyMaximum = CompanySettingDto.StampDutyMaximum;
            // A null selection keeps the stored country code.
            _companyDto.CountryCode = SelectedCountry?.Code ?? _companyDto.CountryCode;
            _companyDto.CurrencySymbol = CompanySettingDto.CurrencySymbol;
            _companyDto.CurrencySymbolFirst = CompanySettingDto.CurrencySymbolFirst;
            _companyDto.CurrencyDecimals = CompanySettingDto.CurrencyDecimals;

            await _companyService.UpdateAsync(_companyDto);

            // Listeners are notified only after the update has returned without throwing.
            _companyContextService.NotifyCompaniesDetailsChanged();

            Report(LanguageLocalizer.Instance["CompanySettingsSaved"], isError: false);
        }
        catch (Exception exception)
        {
            // The exception message is shown as the error text.
            Report(exception.Message, isError: true);
        }
        finally
        {
            // Runs whether the save succeeded or failed, so the fiscal warnings reflect the edited
            // values and the loading state is cleared.
            RaiseFiscalState();
            Loaded(true);
        }
    }

    private async Task BackupDatabaseAsync()
    {
        // Without a classic desktop lifetime there is no window to show the result, so no backup
        // is attempted.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;

        string message;
        try
        {
            Loaded(false);
            var path = await ApplicationServiceProvider.CreatePerCallService<CytaVex.Infrastructure.IDatabaseBackupService>().BackupAsync();
            message = LanguageLocalizer.Instance["BackupCreated"] + "\n" + path;
        }
        catch (Exception ex)
        {
            // A failed backup is logged, and its exception message becomes the text of the alert.
            AppLog.ForContext<CompanySettingsTabViewModel>().Error(ex, "Database backup failed");
            message = ex.Message;
        }
        finally
        {
            Loaded(true);
        }

        // The alert is built after the finally block, so the loading state is already cleared
        // before the modal opens.
        var alertWindow = new AlertWindow
        {
            DataContext = new AlertWindowViewModel(message)
        };
        await alertWindow.ShowDialog(desktop.MainWindow);
    }
}
