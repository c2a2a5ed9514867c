using System.Reactive;
using CytaVex.Apps.MVVM.Services.Localization;
using ReactiveUI;

namespace CytaVex.Apps.MVVM.Controls.ViewModels;

/// <summary>
/// A yes/no question shown inside a page's slide-up panel (<c>ConfirmSliderView</c>): the owner
/// opens the panel, and each answer runs its callback, which closes it.
/// </summary>
public class ConfirmSliderViewModel : ReactiveObject
{
    /// <param name="confirm">Run on "yes".</param>
    /// <param name="cancel">Run on "no".</param>
    /// <param name="message">A language key, or a text already translated.</param>
    public ConfirmSliderViewModel(Func<Task> confirm, Func<Task> cancel, string message)
    {
        Message = LanguageLocalizer.Instance[message];
        ConfirmCommand = ReactiveCommand.CreateFromTask(() => confirm?.Invoke() ?? Task.CompletedTask);
        CancelCommand = ReactiveCommand.CreateFromTask(() => cancel?.Invoke() ?? Task.CompletedTask);
    }

    public string Message { get; }
    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
}
