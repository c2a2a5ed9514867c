using System;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Infrastructure;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Server;

/// <summary>
/// Onglet « Serveur » des réglages : état de santé de l'installation —
/// instance SQL Server, version, postes connectés, dernière sauvegarde et
/// espace disque. Données issues de <see cref="IServerStatusService"/>.
/// </summary>
public class ServerTabViewModel : LazyLoadedViewModelBase
{
    public ServerTabViewModel()
    {
        // Placeholders until a refresh succeeds. A failed refresh changes no label, so they keep
        // "—" or the last good values.
        ServerText = "—"; VersionText = "—"; WorkstationsText = "—";
        BackupText = "—"; DiskText = "—";
        RefreshCommand = ReactiveCommand.CreateFromTask(RefreshAsync);
        BeginLoading();
    }

    protected override async Task OnLoadAsync() => await RefreshAsync();

    [Reactive] public string ServerText { get; private set; }
    [Reactive] public string VersionText { get; private set; }
    [Reactive] public string WorkstationsText { get; private set; }
    [Reactive] public string BackupText { get; private set; }
    [Reactive] public string DiskText { get; private set; }
    [Reactive] public bool IsRefreshing { get; private set; }

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> RefreshCommand { get; }

    private async Task RefreshAsync()
    {
        IsRefreshing = true;
        try
        {
            // A new service instance is obtained on every refresh and none is kept between calls.
            var service = ApplicationServiceProvider.CreatePerCallService<IServerStatusService>();
            var status = await service.GetAsync();

            ServerText = status.DataSource;
            // Version "16.0" with Edition "Standard" gives "16.0 — Standard". A null edition gives
            // the version alone.
            VersionText = status.Version is null ? "—"
                : status.Version + (status.Edition is null ? "" : " — " + status.Edition);
            WorkstationsText = FormatWorkstations(status.ConnectedWorkstations);
            BackupText = FormatBackup(status.LastBackup, DateTime.Now);
            DiskText = FormatDisk(status.DiskMountPoint, status.DiskAvailableBytes);
        }
        catch (Exception ex)
        {
            // État non déterminable : signalé dans le journal, les libellés
            // restent en tiret « — » plutôt que de bloquer le reste de
            // l'onglet.
            AppLog.ForContext<ServerTabViewModel>()
                .Warning(ex, "Server status unavailable");
        }
        finally
        {
            // Runs on both success and failure, so the refreshing flag is always cleared.
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// Formate le nombre de postes connectés. « — » quand
    /// l'information n'est pas disponible.
    /// </summary>
    public static string FormatWorkstations(int? count) => count switch
    {
        null => "—",
        0 => LanguageLocalizer.Instance["ServerStatusNoWorkstation"],
        1 => LanguageLocalizer.Instance["ServerStatusOneWorkstation"],
        _ => string.Format(LanguageLocalizer.Instance["ServerStatusWorkstationsFormat"], count)
    };

    /// <summary>
    /// Formate l'âge de la dernière sauvegarde. « Jamais » quand aucune
    /// sauvegarde n'est connue.
    /// </summary>
    public static string FormatBackup(DateTime? lastBackup, DateTime now)
    {
        if (lastBackup is null) return LanguageLocalizer.Instance["ServerStatusBackupNever"];
        // Only calendar dates are compared, not hours. A backup at 23:50 yesterday seen at 00:10
        // today counts as 1 day.
        var age = (int)(now.Date - lastBackup.Value.Date).TotalDays;
        // A backup dated after today gives a negative age and is also shown as today.
        if (age <= 0) return LanguageLocalizer.Instance["ServerStatusBackupToday"];
        if (age == 1) return LanguageLocalizer.Instance["ServerStatusBackupYesterday"];
        return string.Format(LanguageLocalizer.Instance["ServerStatusBackupDaysFormat"], age);
    }

    /// <summary>
    /// Formate le point de montage de la sauvegarde et son espace libre
    /// en Go, à une décimale près. « — » quand le point de montage ou
    /// l'espace libre est inconnu.
    /// </summary>
    public static string FormatDisk(string? mountPoint, long? availableBytes)
    {
        if (mountPoint is null || availableBytes is null) return "—";
        // Bytes are divided by 1024³ and shown with at most one decimal in the UI culture. 1 610
        // 612 736 bytes gives "1.5", and exactly 5 GiB gives "5".
        var gb = (availableBytes.Value / (1024.0 * 1024 * 1024))
            .ToString("0.#", LanguageLocalizer.Instance.Culture);
        return string.Format(LanguageLocalizer.Instance["ServerStatusDiskFormat"], mountPoint, gb);
    }
}
