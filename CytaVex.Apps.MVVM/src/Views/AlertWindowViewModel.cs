/*
 * Holds the alert's text; pressing OK raises CloseRequested, and the window showing it closes
 * itself in response.
 */
using System.Reactive;
using ReactiveUI;

namespace CytaVex.Apps.MVVM.Controls.ViewModels;

/// <summary>
/// A message with one button, shown by <c>AlertWindow</c>.
/// </summary>
public class AlertWindowViewModel : ReactiveObject
{
    public AlertWindowViewModel(string message)
    {
        Message = message;
        // Until a window subscribes to CloseRequested, pressing OK raises nothing and the alert
        // stays open.
        OkCommand = ReactiveCommand.Create(() => CloseRequested?.Invoke(this, EventArgs.Empty));
    }

    public string Message { get; }

    public ReactiveCommand<Unit, Unit> OkCommand { get; }

    public event EventHandler CloseRequested;
}
