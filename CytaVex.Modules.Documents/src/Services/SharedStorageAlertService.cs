using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Files;
using CytaVex.Modularity;

namespace CytaVex.Modules.Documents.Services;

/// <summary>
/// Signale, en tout poste, que l'espace des dossiers est inaccessible ou que des fichiers ne s'y sont pas encore
/// déposés — sans quoi un poste resterait jusqu'au bout silencieusement coupé des documents.
/// </summary>
public class SharedStorageAlertService : IShellNotificationProvider
{
    private readonly ISharedFileStorageService _storage;
    private readonly IFilesService _files;

    public SharedStorageAlertService(ISharedFileStorageService storage, IFilesService files)
    {
        _storage = storage;
        _files = files;
    }

    public async Task<IReadOnlyList<ShellNotification>> GetNotificationsAsync()
    {
        var loc = LanguageLocalizer.Instance;
        var status = await _storage.CheckAsync();

        if (status.IsReady)
            return [];

        // The root path is shown in the detail.
        if (status.State == SharedStorageState.Unreachable)
            return
            [
                new ShellNotification(
                    loc["SharedStorageAlertTitle"],
                    string.Format(loc["SharedStorageUnreachableFormat"], status.Root))
            ];

        // For any other not-ready state, the alert appears only when stranded documents exist.
        // Their count is shown in the detail.
        var stranded = await _files.CountStrandedDocumentsAsync();
        if (stranded == 0)
            return [];

        return
        [
            new ShellNotification(
                loc["SharedStorageAlertTitle"],
                stranded.Sentence("SharedStorageStrandedOne", "SharedStorageStrandedMany"))
        ];
    }
}
