using Avalonia.Controls;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Files;
using File = CytaVex.Files.File;

namespace CytaVex.Apps.MVVM.Services.Data;

/// <summary>
/// Deletes a stored document once the user confirms; the answer is true only when the file store
/// removed it.
/// </summary>
public static class DocumentDeletion
{
    public static async Task<bool> ConfirmAndDeleteAsync(File file, Window owner = null)
    {
        if (file is null) return false;

        var removed = false;
        var confirmed = await ConfirmedDeletion.AskAsync(
            string.Format(LanguageLocalizer.Instance["DeleteDocumentConfirmFormat"], file.Name),
            async () => removed = await ApplicationServiceProvider.CreatePerCallService<IFilesService>().DeleteFile(file.Id),
            ConfirmationNature.Delete, owner);
        return confirmed && removed;
    }
}
