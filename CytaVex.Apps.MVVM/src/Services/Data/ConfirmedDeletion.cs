using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;

namespace CytaVex.Apps.MVVM.Services.Data;

/// <summary>
/// Asks before deleting and deletes on confirmation. The answer is true only when the user
/// confirmed and the deletion went through; a failure is logged and shown in an alert, whose text
/// is the exception's message read as a language key.
/// </summary>
public static class ConfirmedDeletion
{
    /// <param name="title">Text of the confirm button; null gives the text of the nature.</param>
    public static async Task<bool> AskAsync(string question, Func<Task> delete,
        ConfirmationNature nature = ConfirmationNature.Delete, Window owner = null, string title = null)
    {
        Exception failure = null;
        var confirmed = await ConfirmationDialog.ShowAsync(new ConfirmationViewModel(async () =>
        {
            try
            {
                await delete();
            }
            catch (Exception exception)
            {
                failure = exception;
            }
        }, question, nature, title), owner);

        if (!confirmed) return false;
        if (failure is null) return true;

        AppLog.Error(failure, "Deletion failed");
        await ViewModelBase.ShowAlertAsync(LanguageLocalizer.Instance[failure.Message]);
        return false;
    }
}

/// <summary>
/// Asks the user to confirm an action the caller then runs itself.
/// </summary>
public static class ConfirmedAction
{
    public static Task<bool> AskAsync(string question, string confirmText,
        ConfirmationNature nature = ConfirmationNature.None) =>
        ConfirmationDialog.ShowAsync(new ConfirmationViewModel(() => Task.CompletedTask, question, nature, confirmText));
}

internal static class ConfirmationDialog
{
    /// <summary>
    /// Shows the question over <paramref name="owner"/>, by default the main window; with no
    /// window nothing is asked and the answer is no.
    /// </summary>
    public static async Task<bool> ShowAsync(ConfirmationViewModel viewModel, Window owner = null)
    {
        owner ??= (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        if (owner is null) return false;

        var window = new ConfirmationWindow { DataContext = viewModel };
        return await window.ShowDialog<ConfirmationViewModel>(owner) is not null;
    }
}
