using System.Reactive;
using CytaVex.Apps.MVVM.Services.Localization;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.MVVM.Controls.ViewModels;

/// <summary>
/// Asks whether to delete and deletes, shown by <c>DeleteWindow</c>. The window closes with this
/// view model as its result; <see cref="IsDeleted"/> tells whether the deletion went through.
/// With <c>autoClose</c> it closes as soon as the deletion is done, otherwise it says so first.
/// </summary>
public class DeleteWindowViewModel : ReactiveObject
{
    private readonly Func<Task> _deleteTask;
    private readonly bool _autoClose;

    public DeleteWindowViewModel(Func<Task> deleteTask, string message = null, bool autoClose = false)
    {
        _deleteTask = deleteTask;
        _autoClose = autoClose;
        Message = message ?? LanguageLocalizer.Instance["AreYouSureYouWantToDelete"];
        DeleteCommand = ReactiveCommand.CreateFromTask(DeleteAsync);
        CancelCommand = ReactiveCommand.Create(() => CloseRequested?.Invoke(this, this));
        CloseCommand = ReactiveCommand.Create(() => CloseRequested?.Invoke(this, this));
    }

    [Reactive] public string Message { get; private set; }

    [Reactive] public bool IsDeleted { get; private set; }

    [Reactive] public bool IsBusy { get; private set; }

    public ReactiveCommand<Unit, Unit> DeleteCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public event EventHandler<DeleteWindowViewModel> CloseRequested;

    private async Task DeleteAsync()
    {
        IsBusy = true;
        try
        {
            if (_deleteTask is not null) await _deleteTask();
            IsDeleted = true;
        }
        finally
        {
            IsBusy = false;
        }

        if (_autoClose)
            CloseRequested?.Invoke(this, this);
        else
            Message = LanguageLocalizer.Instance["Deleted"];
    }
}
