/*
 * Lets the user edit a SQL connection's host, port, database, credentials and certificate-trust
 * flag, starting from the parsed current connection string. Every Host change asks the setup
 * service to classify the target, and that sets the hint key and whether the trust option is
 * visible. Test and Save both go through ProbeAsync, which builds a connection string from the
 * fields and has the service test it. Save writes the user override and raises Closed(true) only
 * when the probe reports the server reachable, while Cancel raises Closed(false).
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Infrastructure;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.ViewModels;



/// <summary>
/// Modal for choosing the SQL connection. The caller listens to
/// <see cref="Closed"/>: true after a successful save, false on Cancel.
/// </summary>
public class DatabaseSetupViewModel : CytaVex.Apps.MVVM.ViewModels.ViewModelBase
{
    private readonly IDatabaseSetupService _setup;

    public DatabaseSetupViewModel(IDatabaseSetupService setup, string currentConnectionString)
    {
        _setup = setup;

        // The current string is parsed once here, and a null TrustServerCertificate in the parsed
        // info becomes false for the checkbox.
        var info = setup.Parse(currentConnectionString);
        Host = info.Host;
        Port = info.Port;
        Database = info.Database;
        UserId = info.UserId;
        Password = info.Password;
        TrustServerCertificate = info.TrustServerCertificate ?? false;

        // The hint key and the TrustServerCertificate visibility follow the
        // host without ever auto-changing a choice.
        this.WhenAnyValue(x => x.Host).Subscribe(host =>
        {
            // WhenAnyValue also emits the Host value current at subscription, so the key and both
            // flags are already set from the parsed host before any edit.
            var kind = _setup.ClassifyTarget(host);
            // Any kind not listed here falls back to the "DatabaseKindLocal" key.
            TargetKindKey = kind switch
            {
                DatabaseTargetKind.AzureSql => "DatabaseKindAzure",
                DatabaseTargetKind.Remote => "DatabaseKindRemote",
                DatabaseTargetKind.Lan => "DatabaseKindLan",
                _ => "DatabaseKindLocal"
            };
            IsAzureTarget = kind == DatabaseTargetKind.AzureSql;
            // Only remote targets show the trust checkbox; hiding it leaves its value untouched,
            // but BuildConnectionString ignores that value while it is hidden.
            ShowTrustOption = kind == DatabaseTargetKind.Remote;
        });

        TestCommand = ReactiveCommand.CreateFromTask(TestAsync);
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
    }

    [Reactive] public string Host { get; set; }
    [Reactive] public int Port { get; set; }
    [Reactive] public string Database { get; set; }
    [Reactive] public string UserId { get; set; }
    [Reactive] public string Password { get; set; }
    [Reactive] public bool TrustServerCertificate { get; set; }
    [Reactive] public string TargetKindKey { get; set; } = "DatabaseKindLocal";
    [Reactive] public bool IsAzureTarget { get; set; }
    [Reactive] public bool ShowTrustOption { get; set; }
    [Reactive] public string StatusText { get; set; }
    [Reactive] public bool IsSuccess { get; set; }
    [Reactive] public bool IsDatabaseMissing { get; set; }
    [Reactive] public bool IsBusy { get; set; }

    /// <summary>Where the chosen values will be saved.</summary>
    public string OverridePath => _setup.UserOverridePath;

    public ReactiveCommand<Unit, Unit> TestCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }

    /// <summary>true = user saved (caller restarts), false/absent = cancelled.</summary>
    public event EventHandler<bool>? Closed;

    public void Cancel() => Closed?.Invoke(this, false);

    /// <summary>
    /// Text fields are trimmed and nulls become empty strings, but the password is passed
    /// untrimmed. TrustServerCertificate goes through as true only when the option is shown and
    /// checked, otherwise as null.
    /// </summary>
    private string BuildConnectionString() => _setup.Build(new DatabaseConnectionInfo
    {
        Host = Host?.Trim() ?? "",
        Port = Port,
        Database = Database?.Trim() ?? "",
        UserId = UserId?.Trim() ?? "",
        Password = Password ?? "",
        TrustServerCertificate = ShowTrustOption && TrustServerCertificate ? true : null
    });

    /// <summary>Runs the real connection test. Returns true when the server was
    /// reachable (DB may still be missing).</summary>
    private async Task<bool> ProbeAsync()
    {
        // Clears the previous outcome before awaiting, so no stale success, missing-database flag
        // or error text stays visible while IsBusy is set.
        IsBusy = true;
        IsSuccess = false;
        IsDatabaseMissing = false;
        StatusText = null;
        var result = await _setup.TestAsync(BuildConnectionString());
        IsBusy = false;
        IsSuccess = result.Success;
        IsDatabaseMissing = result.DatabaseMissing;
        StatusText = result.Error;
        // A missing database still counts as reachable: Success false with DatabaseMissing true
        // returns true, so Save goes ahead.
        return result.Success || result.DatabaseMissing;
    }

    private async Task TestAsync() => await ProbeAsync();

    private async Task SaveAsync()
    {
        // On a failed probe the modal stays open and StatusText holds the service's error.
        if (!await ProbeAsync()) return;
        // The string is built again from the fields as they are after the await.
        _setup.SaveUserOverride(BuildConnectionString());
        Closed?.Invoke(this, true);
    }
}
