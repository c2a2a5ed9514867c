/*
 * Backs the database settings tab. It shows size and row statistics, lists either snapshot copies
 * (Azure SQL Database) or backup-file history (other servers), and lets the user back up, restore,
 * create or delete snapshots, and set the accounting lock date. Every data operation gets a fresh
 * per-call service and ends by calling RefreshAsync, which re-reads all the displayed state.
 * Destructive or long actions first ask for confirmation in a modal window owned by the main
 * desktop window. The auto-backup toggles are loaded from app settings and written back on every
 * change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Company;
using CytaVex.Infrastructure;
using Microsoft.Extensions.Configuration;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Database;

public class DatabaseTabViewModel : LazyLoadedViewModelBase
{
    /// <summary>
    /// Loads database stats, backup/snapshot lists and the current
    /// accounting lock.
    /// </summary>
    protected override async Task OnLoadAsync() => await RefreshAsync();

    public DatabaseTabViewModel()
    {
        // The "—" placeholders are what the view shows until the first refresh replaces them.
        DatabaseName = "—";
        DataSizeDisplay = "—";
        LogSizeDisplay = "—";
        TotalRowsDisplay = "—";
        TopTables = new ObservableCollection<DatabaseTableStats>();
        Backups = new ObservableCollection<DatabaseBackupInfo>();
        // Starts in classic mode so the backup-history section is what shows before capability
        // detection has run.
        IsClassicDatabase = true;
        SnapshotCopies = new ObservableCollection<string>();
        // The settings values are assigned before WireAutoBackupPersistence subscribes, so loading
        // them does not trigger a save.
        AutoBackupEnabled = AppSettingsManager.Instance.Settings.AutoBackupEnabled;
        AutoBackupEveryDays = Math.Max(1, AppSettingsManager.Instance.Settings.AutoBackupEveryDays);
        WireAutoBackupPersistence();

        BeginLoading();
    }

    [Reactive] public string DatabaseName { get; set; }
    [Reactive] public string DataSizeDisplay { get; set; }
    [Reactive] public string LogSizeDisplay { get; set; }
    [Reactive] public string TotalRowsDisplay { get; set; }
    [Reactive] public ObservableCollection<DatabaseTableStats> TopTables { get; set; }
    [Reactive] public ObservableCollection<DatabaseBackupInfo> Backups { get; set; }
    [Reactive] public DatabaseBackupInfo? SelectedBackup { get; set; }
    [Reactive] public bool HasBackups { get; set; }
    [Reactive] public bool IsAzureDatabase { get; set; }
    [Reactive] public bool IsClassicDatabase { get; set; }
    [Reactive] public bool IsRemoteServer { get; set; }
    [Reactive] public ObservableCollection<string> SnapshotCopies { get; set; }
    [Reactive] public string? SelectedSnapshot { get; set; }
    [Reactive] public bool HasSnapshots { get; set; }
    [Reactive] public string? StatusMessage { get; set; }
    [Reactive] public bool AutoBackupEnabled { get; set; }
    [Reactive] public int AutoBackupEveryDays { get; set; }

    /// <summary>
    /// Persists both auto-backup toggles whenever either one changes.
    /// </summary>
    private void WireAutoBackupPersistence()
    {
        this.WhenAnyValue(x => x.AutoBackupEnabled, x => x.AutoBackupEveryDays)
            .Skip(1) // ignore the initial value
            .Subscribe(pair =>
            {
                var settings = AppSettingsManager.Instance.Settings;
                settings.AutoBackupEnabled = pair.Item1;
                // Only the stored value is clamped: entering 0 saves 1 while the bound property
                // still holds 0.
                settings.AutoBackupEveryDays = Math.Max(1, pair.Item2);
                AppSettingsManager.Instance.SaveSettings();
            });
    }

    [Reactive] public DateTime? AccountingLockedUntil { get; set; }

    /// <summary>
    /// AccountingLockedUntil is passed on unchanged, including null. On failure the exception text
    /// becomes the status message instead of the localized confirmation.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ApplyAccountingLockCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        try
        {
            var companyService = ApplicationServiceProvider.CreatePerCallService<ICompanyService>();
            await companyService.SetAccountingLockedUntilAsync(AccountingLockedUntil);
            StatusMessage = LanguageLocalizer.Instance["AccountingLockSaved"];
        }
        catch (Exception ex)
        {
            AppLog.ForContext<DatabaseTabViewModel>().Error(ex, "Failed to save accounting lock");
            StatusMessage = ex.Message;
        }
    });

    /// <summary>
    /// Rebuilds every displayed value. The stats call is outside any try block, so its failure
    /// propagates to the caller, while each later step catches its own errors and falls back to a
    /// default.
    /// </summary>
    private async Task RefreshAsync()
    {
        IDatabaseBackupService service = ApplicationServiceProvider.CreatePerCallService<IDatabaseBackupService>();
        DatabaseStats stats = await service.GetStatsAsync();
        DatabaseName = stats.DatabaseName;
        // The "0.#" format keeps at most one decimal and drops a trailing zero: 1234.56 shows as
        // "1234.6 MB" and 12.0 as "12 MB".
        DataSizeDisplay = $"{stats.DataSizeMb:0.#} MB";
        LogSizeDisplay = $"{stats.LogSizeMb:0.#} MB";
        // "N0" adds group separators in the current culture, for example 1234567 becomes
        // "1,234,567" under en-US.
        TotalRowsDisplay = stats.TotalRows.ToString("N0");
        // Each list is replaced by a new collection rather than cleared, so the view gets a
        // property change for the new instance.
        TopTables = new ObservableCollection<DatabaseTableStats>(stats.TopTables);

        // Capability detection first: Azure SQL Database gets snapshot copies,
        // every other server the backup-file history.
        try
        {
            IDatabaseCapabilities capabilities = ApplicationServiceProvider.CreatePerCallService<IDatabaseCapabilities>();
            IsAzureDatabase = await capabilities.IsAzureSqlDatabaseAsync();
        }
        catch (Exception ex)
        {
            AppLog.ForContext<DatabaseTabViewModel>().Warning(ex, "Capability detection unavailable");
            // If detection fails, the tab treats the server as classic and shows backup history.
            IsAzureDatabase = false;
        }

        IsClassicDatabase = !IsAzureDatabase;

        try
        {
            IConfiguration configuration = ApplicationServiceProvider.ResolveService<IConfiguration>();
            // Reads the "Default" entry under "ConnectionStrings". A missing entry or a parse
            // failure ends in the catch and leaves IsRemoteServer false.
            string? connectionString = configuration.GetSection("ConnectionStrings")["Default"];
            IDatabaseSetupService setupService = ApplicationServiceProvider.CreatePerCallService<IDatabaseSetupService>();
            string host = setupService.Parse(connectionString).Host;
            DatabaseTargetKind kind = setupService.ClassifyTarget(host);
            // Both Remote and Lan count as remote. IsRemoteServer only controls whether
            // BackupCommand appends the remote-backup hint.
            IsRemoteServer = kind is DatabaseTargetKind.Remote or DatabaseTargetKind.Lan;
        }
        catch (Exception)
        {
            IsRemoteServer = false;
        }

        if (IsAzureDatabase)
        {
            try
            {
                var copies = await service.GetSnapshotCopiesAsync();
                SnapshotCopies = new ObservableCollection<string>(copies);
            }
            catch (Exception ex)
            {
                AppLog.ForContext<DatabaseTabViewModel>().Warning(ex, "Snapshot list unavailable");
                SnapshotCopies = new ObservableCollection<string>();
            }

            // Selects the first snapshot, or null when the list is empty. The backup list is
            // cleared so that no stale classic-mode selection stays usable.
            HasSnapshots = SnapshotCopies.Count > 0;
            SelectedSnapshot = SnapshotCopies.FirstOrDefault();
            Backups = new ObservableCollection<DatabaseBackupInfo>();
            HasBackups = false;
        }
        else
        {
            try
            {
                var list = await service.GetBackupHistoryAsync();
                Backups = new ObservableCollection<DatabaseBackupInfo>(list);
            }
            catch (Exception ex)
            {
                AppLog.ForContext<DatabaseTabViewModel>().Warning(ex, "Backup history unavailable");
                Backups = new ObservableCollection<DatabaseBackupInfo>();
            }

            // SelectedBackup becomes the first entry, or null when the history is empty, which
            // makes RestoreCommand do nothing.
            HasBackups = Backups.Count > 0;
            SelectedBackup = Backups.FirstOrDefault();
        }

        // Monatsabschluss-Sperre: initial vom Server mitziehen.
        try
        {
            ICompanyService companyService = ApplicationServiceProvider.CreatePerCallService<ICompanyService>();
            AccountingLockedUntil = await companyService.GetAccountingLockedUntilAsync();
        }
        catch (Exception ex)
        {
            // On failure AccountingLockedUntil is left at its previous value.
            AppLog.ForContext<DatabaseTabViewModel>().Warning(ex, "Accounting lock unavailable");
        }
    }

    public ReactiveCommand<Unit, Unit> OpenConnectionSettingsCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        IConnectionSettingsLauncher launcher = ApplicationServiceProvider.CreatePerCallService<IConnectionSettingsLauncher>();
        bool saved = await launcher.OpenAsync();
        // The status changes only when the launcher reports a save. Nothing is refreshed here.
        if (saved)
        {
            StatusMessage = LanguageLocalizer.Instance["ConnectionSavedRestart"];
        }
    });

    public ReactiveCommand<Unit, Unit> RefreshCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        // Loaded(true) is in finally, so the loading state is reset even when RefreshAsync throws.
        // This command does not catch that exception itself.
        Loaded(false);
        try
        {
            await RefreshAsync();
        }
        finally
        {
            Loaded(true);
        }
    });

    public ReactiveCommand<Unit, Unit> BackupCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        Loaded(false);
        try
        {
            IDatabaseBackupService service = ApplicationServiceProvider.CreatePerCallService<IDatabaseBackupService>();
            // The returned file name goes into the status text, for example the "BackupCreated"
            // text, a space and then the file name, followed by the "RemoteBackupHint" text when
            // the server is remote.
            string file = await service.BackupAsync();
            StatusMessage = LanguageLocalizer.Instance["BackupCreated"] + " " + file
                + (IsRemoteServer ? " — " + LanguageLocalizer.Instance["RemoteBackupHint"] : "");
            // The refresh sits inside the try block, so a refresh failure also replaces the status
            // with its exception message.
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            AppLog.ForContext<DatabaseTabViewModel>().Error(ex, "Backup failed");
            StatusMessage = ex.Message;
        }
        finally
        {
            Loaded(true);
        }
    });

    public ReactiveCommand<Unit, Unit> CreateSnapshotCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        // Without a classic desktop lifetime there is no main window to own the dialog, so the
        // command returns silently.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
        {
            return;
        }

        // The first delegate runs only when the user confirms. Cancelling completes immediately
        // without changing any state.
        ConfirmationViewModel viewModel = new ConfirmationViewModel(
            async () =>
            {
                Loaded(false);
                try
                {
                    // The in-progress text is shown for the duration of the copy and then replaced
                    // by the result or the error.
                    StatusMessage = LanguageLocalizer.Instance["SnapshotInProgress"];
                    IDatabaseBackupService service = ApplicationServiceProvider.CreatePerCallService<IDatabaseBackupService>();
                    string copyName = await service.CreateSnapshotCopyAsync();
                    StatusMessage = LanguageLocalizer.Instance["SnapshotCreated"] + " " + copyName;
                    await RefreshAsync();
                }
                catch (Exception ex)
                {
                    AppLog.ForContext<DatabaseTabViewModel>().Error(ex, "Snapshot copy failed");
                    StatusMessage = ex.Message;
                }
                finally
                {
                    Loaded(true);
                }
            },
            LanguageLocalizer.Instance["SnapshotConfirm"],
            ConfirmationNature.Postive,
            onCancel: () => Task.CompletedTask);

        ConfirmationWindow window = new ConfirmationWindow { DataContext = viewModel };
        await window.ShowDialog(lifetime.MainWindow!);
    });

    public ReactiveCommand<Unit, Unit> DeleteSnapshotCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        // With no snapshot selected there is nothing to delete, so the command does nothing.
        if (SelectedSnapshot is null)
        {
            return;
        }

        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
        {
            return;
        }

        // The selection is copied here so the name shown in the confirmation text and the name
        // deleted stay the same, even if the user changes SelectedSnapshot while the dialog is
        // open.
        string target = SelectedSnapshot;
        ConfirmationViewModel viewModel = new ConfirmationViewModel(
            async () =>
            {
                Loaded(false);
                try
                {
                    IDatabaseBackupService service = ApplicationServiceProvider.CreatePerCallService<IDatabaseBackupService>();
                    await service.DeleteSnapshotCopyAsync(target);
                    StatusMessage = LanguageLocalizer.Instance["SnapshotDeleted"] + " " + target;
                    await RefreshAsync();
                }
                catch (Exception ex)
                {
                    AppLog.ForContext<DatabaseTabViewModel>().Error(ex, "Snapshot delete failed");
                    StatusMessage = ex.Message;
                }
                finally
                {
                    Loaded(true);
                }
            },
            LanguageLocalizer.Instance["SnapshotDeleteConfirm"] + " " + target,
            ConfirmationNature.Negative,
            onCancel: () => Task.CompletedTask);

        ConfirmationWindow window = new ConfirmationWindow { DataContext = viewModel };
        await window.ShowDialog(lifetime.MainWindow!);
    });

    public ReactiveCommand<Unit, Unit> RestoreCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        if (SelectedBackup is null)
        {
            return;
        }

        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
        {
            return;
        }

        ConfirmationViewModel viewModel = new ConfirmationViewModel(
            async () =>
            {
                Loaded(false);
                try
                {
                    IDatabaseBackupService service = ApplicationServiceProvider.CreatePerCallService<IDatabaseBackupService>();
                    // SelectedBackup is read when the user confirms, not when the command starts.
                    // Unlike the other operations, a successful restore sets the status but does
                    // not call RefreshAsync.
                    await service.RestoreAsync(SelectedBackup.Path);
                    StatusMessage = LanguageLocalizer.Instance["RestoreDoneRestart"];
                }
                catch (Exception ex)
                {
                    AppLog.ForContext<DatabaseTabViewModel>().Error(ex, "Restore failed");
                    StatusMessage = ex.Message;
                }
                finally
                {
                    Loaded(true);
                }
            },
            LanguageLocalizer.Instance["RestoreWarning"],
            ConfirmationNature.Postive,
            onCancel: () => Task.CompletedTask);

        ConfirmationWindow window = new ConfirmationWindow { DataContext = viewModel };
        // The command's task ends only when the modal dialog closes.
        await window.ShowDialog(lifetime.MainWindow!);
    });
}
