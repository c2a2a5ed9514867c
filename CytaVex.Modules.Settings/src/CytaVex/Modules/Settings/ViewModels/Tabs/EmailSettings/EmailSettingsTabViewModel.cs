/*
 * Edits the company's outgoing mail settings, sends a test message and lists the latest send log,
 * all through SmtpSettingsAppService. The form fields are plain reactive copies, while _stored
 * holds the settings last read from the service and drives the verification, failure and
 * password-hint properties. Save and test both go through RunAsync, which shows a localized status
 * and then always calls ReloadAsync, so the form, the computed properties and the log are
 * refreshed from the service after every attempt.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using CytaVex.Security;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.EmailSettings;

/// <summary>
/// The company's sending server (SMTP): its settings, a test message, and the last messages
/// sent.
/// </summary>
public class EmailSettingsTabViewModel : LazyLoadedViewModelBase
{
    private readonly SmtpSettingsAppService _smtp;
    /// <summary>
    /// Starts as an empty DTO so the computed properties can be read before the first load;
    /// ReloadAsync replaces it.
    /// </summary>
    private SmtpSettingsDto _stored = new();

    public EmailSettingsTabViewModel(SmtpSettingsAppService smtp)
    {
        _smtp = smtp;
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        TestCommand = ReactiveCommand.CreateFromTask(TestAsync);
        BeginLoading();
    }

    [Reactive] public string Host { get; set; } = string.Empty;
    /// <summary>
    /// These defaults show only until the first load overwrites them with the stored values.
    /// </summary>
    [Reactive] public int Port { get; set; } = 587;
    [Reactive] public int SecurityIndex { get; set; } = (int)SmtpSecurity.StartTls;
    [Reactive] public string UserName { get; set; } = string.Empty;
    [Reactive] public string Password { get; set; } = string.Empty;
    [Reactive] public string FromAddress { get; set; } = string.Empty;
    [Reactive] public string FromName { get; set; } = string.Empty;
    [Reactive] public string TestAddress { get; set; } = string.Empty;

    /// <summary>Options in the order of <see cref="SmtpSecurity"/>, so the index is the value.</summary>
    public List<string> SecurityOptions { get; } = Enum.GetValues<SmtpSecurity>()
        .Select(security => LanguageLocalizer.Instance["SmtpSecurity" + security]).ToList();

    /// <summary>A stored password is never shown; an empty field keeps it.</summary>
    public string PasswordWatermark => LanguageLocalizer.Instance[_stored.HasPassword ? "SmtpPasswordKept" : "SmtpPassword"];

    public string VerifiedText => _stored.VerifiedAt is { } at
        ? string.Format(LanguageLocalizer.Instance["SmtpVerifiedOnFormat"], at.ToString("dd/MM/yyyy HH:mm"))
        : LanguageLocalizer.Instance["SmtpNotVerified"];

    public string VerifiedBrushKey => _stored.VerifiedAt is null ? "OrangeBrush" : "GreenBrush";

    /// <summary>
    /// Computed from _stored rather than reactive, so ReloadAsync must raise its change by name, as
    /// it does for the other _stored-based properties.
    /// </summary>
    public bool HasFailureAlert => _stored.ConsecutiveFailures > 0;

    public string FailureAlertText => string.Format(LanguageLocalizer.Instance["SmtpFailuresFormat"], _stored.ConsecutiveFailures);

    [Reactive] public string StatusMessage { get; set; } = string.Empty;
    [Reactive] public string StatusBrushKey { get; set; } = "GreenBrush";

    [Reactive] public ObservableCollection<EmailLogRow> Log { get; set; } = [];
    public bool HasLog => Log.Count > 0;

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> TestCommand { get; }

    protected override async Task OnLoadAsync()
    {
        Loaded(false);
        await ReloadAsync();
        Loaded(true);
    }

    private async Task ReloadAsync()
    {
        _stored = await _smtp.GetAsync();
        Host = _stored.Host;
        Port = _stored.Port;
        // The enum value is used directly as the picker index. That holds only while
        // SmtpSecurity's values run 0, 1, 2… in declaration order, which is the order
        // SecurityOptions is built in.
        SecurityIndex = (int)_stored.Security;
        UserName = _stored.UserName;
        // Cleared on every reload so a stored password never comes back into the field.
        Password = string.Empty;
        FromAddress = _stored.FromAddress;
        FromName = _stored.FromName;
        Log = new ObservableCollection<EmailLogRow>((await _smtp.GetLogAsync()).Select(entry => new EmailLogRow(entry)));
        // These properties have no setters of their own, so the view learns of the new _stored and
        // log only through these explicit notifications.
        this.RaisePropertyChanged(nameof(HasLog));
        this.RaisePropertyChanged(nameof(PasswordWatermark));
        this.RaisePropertyChanged(nameof(VerifiedText));
        this.RaisePropertyChanged(nameof(VerifiedBrushKey));
        this.RaisePropertyChanged(nameof(HasFailureAlert));
        this.RaisePropertyChanged(nameof(FailureAlertText));
    }

    public async Task SaveAsync()
    {
        await RunAsync(async () =>
        {
            await _smtp.SaveAsync(new SmtpSettingsDto
            {
                Host = Host,
                Port = Port,
                Security = (SmtpSecurity)SecurityIndex,
                UserName = UserName,
                Password = Password,
                FromAddress = FromAddress,
                FromName = FromName
            });
            // The returned text is a localization key that RunAsync turns into the status message.
            return "SmtpSaved";
        });
    }

    /// <summary>Sends a test message with the stored settings; the log shows the attempt either way.</summary>
    public async Task TestAsync()
    {
        await RunAsync(async () =>
        {
            await _smtp.SendTestAsync(TestAddress);
            return "SmtpTestSent";
        });
    }

    private async Task RunAsync(Func<Task<string>> action)
    {
        try
        {
            var messageKey = await action();
            StatusBrushKey = "GreenBrush";
            StatusMessage = LanguageLocalizer.Instance[messageKey];
        }
        catch (Exception ex)
        {
            StatusBrushKey = "RedBrush";
            // The exception message is looked up as a localization key, the same way success keys
            // are.
            StatusMessage = LanguageLocalizer.Instance[ex.Message];
        }
        // Runs after success and failure alike. It puts the stored values back into every field,
        // so edits that did not save are replaced, and it brings in the log entry of a test
        // attempt.
        await ReloadAsync();
    }
}
