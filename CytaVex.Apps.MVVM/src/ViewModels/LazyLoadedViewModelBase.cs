using System.Reactive;
using System.Reactive.Concurrency;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels.Interfaces;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.MVVM.ViewModels;

/// <summary>
/// Base of the screens that load their data after they are built. A subclass calls
/// <see cref="BeginLoading"/> at the end of its constructor and puts its loading in
/// <see cref="OnLoadAsync"/>; a failure there lands in <see cref="ReportLoadFailureAsync"/>, which
/// by default logs it and shows the load error. <see cref="IsLoaded"/> is false while a load runs.
/// </summary>
public abstract class LazyLoadedViewModelBase : ViewModelBase, ILazyLoaderViewModel
{
    protected LazyLoadedViewModelBase()
    {
        ReloadCommand = ReactiveCommand.CreateFromTask(InitializeAsync);
    }

    [Reactive] public bool IsLoaded { get; set; }

    public event EventHandler<bool> LoadedEvent;

    /// <summary>
    /// Runs the load again; the views' "Retry" of a load error.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ReloadCommand { get; }

    /// <summary>
    /// Starts the first load on the main thread's scheduler, once the constructors have run.
    /// </summary>
    protected void BeginLoading()
    {
        IsLoaded = false;
        RxApp.MainThreadScheduler.Schedule(() => { _ = InitializeAsync(); });
    }

    /// <summary>
    /// Loads (again) through <see cref="OnLoadAsync"/>.
    /// </summary>
    public Task InitializeAsync() => WhileLoadingAsync(OnLoadAsync);

    protected virtual Task OnLoadAsync() => Task.CompletedTask;

    /// <summary>
    /// Runs <paramref name="load"/> with the screen marked as loading; the previous load error is
    /// cleared first, and a failure is handed to <see cref="ReportLoadFailureAsync"/>.
    /// </summary>
    protected async Task WhileLoadingAsync(Func<Task> load)
    {
        ClearLoadError();
        Loaded(false);
        try
        {
            await load();
        }
        catch (Exception exception)
        {
            await ReportLoadFailureAsync(exception);
        }
        finally
        {
            Loaded(true);
        }
    }

    protected virtual Task ReportLoadFailureAsync(Exception exception)
    {
        AppLog.Error(exception, "{ViewModel} failed to load", GetType().Name);
        DisplayLoadError(LanguageLocalizer.Instance["LoadFailed"]);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Marks the screen as loaded (or loading again, with false).
    /// </summary>
    protected void Loaded(bool isLoaded = true)
    {
        IsLoaded = isLoaded;
        LoadedEvent?.Invoke(this, isLoaded);
    }
}
