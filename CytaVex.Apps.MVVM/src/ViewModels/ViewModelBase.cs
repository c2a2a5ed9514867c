using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Startup;
using MapsterMapper;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.MVVM.ViewModels;

/// <summary>
/// Shared base for screen models; ReactiveUI.Fody weaves change notification into the [Reactive]
/// properties at build time. It carries the two kinds of error a screen shows: a passing save
/// error (<see cref="SaveErrorText"/>) and a load error that stays until the next load
/// (<see cref="LoadErrorText"/>).
/// </summary>
public class ViewModelBase : ReactiveObject
{
    private CancellationTokenSource _saveErrorTimer;

    public ViewModelBase()
    {
        ObjectMapper = AutoMapperConfiguration.ObjectMapper;
        Desktop = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
    }

    /// <summary>
    /// Rows per page of the lists.
    /// </summary>
    public int PageSize { get; protected set; } = 10;

    protected IMapper ObjectMapper { get; set; }
    protected IClassicDesktopStyleApplicationLifetime Desktop { get; set; }

    [Reactive] public bool IsSuccess { get; set; }
    [Reactive] public bool IsBusyButton { get; set; }
    [Reactive] public FlowDirection FlowDirection { get; set; }

    /// <summary>
    /// A save can start while no other save runs.
    /// </summary>
    public virtual bool CanSave => !IsBusyButton;

    [Reactive] public string SaveErrorText { get; set; }
    [Reactive] public bool IsShowSaveError { get; set; }

    [Reactive] public string LoadErrorText { get; set; }
    public bool HasLoadError => !string.IsNullOrEmpty(LoadErrorText);

    /// <summary>
    /// Shows <paramref name="message"/> in the screen's error banner for
    /// <paramref name="seconds"/> seconds; a later message replaces it and restarts the time.
    /// </summary>
    public void DisplayError(string message, int seconds = 4)
    {
        _saveErrorTimer?.Cancel();
        var timer = _saveErrorTimer = new CancellationTokenSource();
        SaveErrorText = message;
        IsShowSaveError = true;

        _ = HideSaveErrorAsync(TimeSpan.FromSeconds(seconds), timer.Token);
    }

    public void DisplayError(string message, MessageSeverity severity) =>
        DisplayError(message, severity switch
        {
            MessageSeverity.Error => 8,
            MessageSeverity.Warning => 6,
            _ => 4
        });

    private async Task HideSaveErrorAsync(TimeSpan delay, CancellationToken token)
    {
        try
        {
            await Task.Delay(delay, token);
        }
        catch (TaskCanceledException)
        {
            return;
        }

        IsShowSaveError = false;
        SaveErrorText = null;
    }

    /// <summary>
    /// The screen could not load: the message replaces its content until the next load.
    /// </summary>
    public void DisplayLoadError(string message)
    {
        LoadErrorText = message;
        this.RaisePropertyChanged(nameof(HasLoadError));
    }

    public void ClearLoadError()
    {
        if (LoadErrorText is null) return;
        LoadErrorText = null;
        this.RaisePropertyChanged(nameof(HasLoadError));
    }

    /// <summary>
    /// Shows <paramref name="message"/> in an alert over the main window and waits until it is
    /// closed; does nothing when no main window exists.
    /// </summary>
    public static async Task ShowAlertAsync(string message)
    {
        var owner = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        if (owner is null) return;

        var alert = new AlertWindow { DataContext = new AlertWindowViewModel(message) };
        await alert.ShowDialog(owner);
    }
}
