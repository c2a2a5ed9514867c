using System.Reactive;
using CytaVex.Apps.MVVM.Services.Localization;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.MVVM.Controls.ViewModels;

/// <summary>
/// A question with a confirm and a cancel button, shown by <c>ConfirmationWindow</c>. Confirming
/// runs <c>deleteTask</c> before the window closes with this view model as its result; cancelling
/// runs <c>onCancel</c> and closes it with null.
/// </summary>
public class ConfirmationViewModel : ReactiveObject
{
    private readonly Func<Task> _deleteTask;
    private readonly Func<Task> _onCancel;

    /// <param name="deleteTask">The action to run once the user confirms.</param>
    /// <param name="message">The question, already translated.</param>
    /// <param name="actionType">What the action does.</param>
    /// <param name="confirmText">Text of the confirm button; null gives the text of the nature.</param>
    /// <param name="onCancel">Run when the user cancels.</param>
    /// <param name="suppText">A second line under the question.</param>
    public ConfirmationViewModel(Func<Task> deleteTask, string message,
        ConfirmationNature actionType = ConfirmationNature.Delete, string confirmText = null,
        Func<Task> onCancel = null, string suppText = null)
    {
        _deleteTask = deleteTask;
        _onCancel = onCancel;
        Message = message;
        SuppText = suppText;
        Nature = actionType;
        ConfirmText = confirmText ?? LanguageLocalizer.Instance[DefaultConfirmKey(actionType)];
        CancelText = LanguageLocalizer.Instance["Cancel"];
        ConfirmCommand = ReactiveCommand.CreateFromTask(ConfirmAsync);
        CancelCommand = ReactiveCommand.CreateFromTask(CancelAsync);
    }

    public ConfirmationViewModel(Action deleteAction, string message,
        ConfirmationNature actionType = ConfirmationNature.Delete, string confirmText = null,
        Func<Task> onCancel = null, string suppText = null)
        : this(() => { deleteAction?.Invoke(); return Task.CompletedTask; }, message, actionType, confirmText, onCancel, suppText)
    {
    }

    public string Message { get; }
    public string SuppText { get; }
    public bool HasSuppText => !string.IsNullOrWhiteSpace(SuppText);
    public ConfirmationNature Nature { get; }
    public string ConfirmText { get; }
    public string CancelText { get; }

    /// <summary>
    /// The action removes or breaks something: the confirm button is shown in red.
    /// </summary>
    public bool IsDestructive => Nature is ConfirmationNature.Negative or ConfirmationNature.Danger
        or ConfirmationNature.Destructive or ConfirmationNature.Delete or ConfirmationNature.DeleteItem
        or ConfirmationNature.Error;

    /// <summary>
    /// True once the user confirmed and the action ran without throwing.
    /// </summary>
    [Reactive] public bool IsConfirmed { get; private set; }

    [Reactive] public bool IsBusy { get; private set; }

    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    /// <summary>
    /// Asks the window to close, with this view model (confirmed) or null (cancelled).
    /// </summary>
    public event EventHandler<ConfirmationViewModel> CloseRequested;

    private async Task ConfirmAsync()
    {
        IsBusy = true;
        try
        {
            if (_deleteTask is not null) await _deleteTask();
            IsConfirmed = true;
        }
        finally
        {
            IsBusy = false;
            CloseRequested?.Invoke(this, this);
        }
    }

    private async Task CancelAsync()
    {
        if (_onCancel is not null) await _onCancel();
        CloseRequested?.Invoke(this, null);
    }

    private static string DefaultConfirmKey(ConfirmationNature nature) => nature switch
    {
        ConfirmationNature.Delete or ConfirmationNature.DeleteItem or ConfirmationNature.Destructive
            or ConfirmationNature.Danger or ConfirmationNature.Negative => "Delete",
        ConfirmationNature.Save => "Save",
        ConfirmationNature.Close => "Close",
        ConfirmationNature.Cancel => "Yes",
        _ => "Confirm"
    };
}
