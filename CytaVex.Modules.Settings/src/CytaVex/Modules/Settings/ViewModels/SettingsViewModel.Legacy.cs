/*
 * Hosts the settings screen as a routable view model. The constructor builds one instance of each
 * settings tab view model and exposes them internally, wires back navigation to the host screen's
 * router, and starts initialization without awaiting it. Load state is published two ways at once:
 * the reactive IsLoaded property and LoadedEvent, both set through Loaded.
 */
#nullable enable

using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Avalonia.Controls;
using cytaVex.Modules.Settings.ViewModels.Tabs.AddEditWindows.AddUsersViewModels;
using cytaVex.Modules.Settings.ViewModels.Tabs.AddEditWindows.Documents;
using cytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;
using cytaVex.Modules.Settings.ViewModels.Tabs.LogsViewModels;
using cytaVex.Modules.Settings.ViewModels.Tabs.Setting;
using cytaVex.Modules.Settings.ViewModels.Tabs.User;
using cytaVex.Modules.Settings.ViewModels.Tabs.UserSettings;
using cytaVex.Modules.Settings.Views;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.apps.MVVM.ViewModels.Interfaces;
using cytaVex.apps.MVVM.Wrappers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using File = cytaVex.Files.File;

namespace cytaVex.Modules.Settings.ViewModels;

using Abp.Runtime.Session;

public class SettingsViewModel : ViewModelBase,
    IRoutableViewModel,
    ILazyLoaderViewModel
{
    private readonly IAbpSession abpSession;

    public SettingsViewModel(IScreen screen, int? selectedTabItemIndex = null)
    {
        HostScreen = screen;
        // The command runs ExecuteGoBackCommand, which pops this view model off the host screen's
        // navigation stack.
        GoBackCommand = ReactiveCommand.CreateFromTask(ExecuteGoBackCommand);
        // A handler registered by the view receives a DocumentsViewModel and may answer with a
        // result or null.
        ShowDialog = new Interaction<DocumentsViewModel, DocumentsViewModel?>();

        #region load settings

        // These get-only properties are still null when the constructor runs, so each ??= creates
        // a new instance every time.
        AddUsersViewModel ??= new AddUsersViewModel(null);
        CompanySettingsTabViewModel ??= new CompanySettingsTabViewModel();
        SettingTabViewModel ??= new SettingTabViewModel();
        DocumentsViewModel ??= new DocumentsViewModel();
        UserTabViewModel ??= new UserTabViewModel();
        UserSettingsTabViewModel ??= new UserSettingsTabViewModel();
        LogsViewModel ??= new LogsViewModel();

        #endregion load setTttings

        // call async initialization
        InitializeAsync().ContinueWith(t =>
        {
            // Nothing awaits this continuation, so a failure goes to ReactiveUI's exception handler.
            if (t.Exception != null)
                RxApp.DefaultExceptionHandler.OnNext(t.Exception.Flatten());
        }, TaskScheduler.Default);
    }

    public Window VisualRoot { get; set; }

    [Reactive]
    public DateTime SelectedDate { get; set; }

    public IScreen HostScreen { get; }

    [Reactive]
    public bool IsLoaded { get; set; }

    #region --attributes--

    internal DocumentsViewModel DocumentsViewModel { get; }

    internal AddUsersViewModel AddUsersViewModel { get; }

    internal CompanySettingsTabViewModel CompanySettingsTabViewModel { get; }

    internal SettingTabViewModel SettingTabViewModel { get; }

    internal UserTabViewModel UserTabViewModel { get; }

    internal UserSettingsTabViewModel UserSettingsTabViewModel { get; }

    internal LogsViewModel LogsViewModel { get; }

    #endregion

    #region --Commands and Action--

    public event EventHandler<bool> LoadedEvent;

    /// <summary>
    /// The new modifier hides an inherited member of the same name; callers typed as
    /// SettingsViewModel see this interaction.
    /// </summary>
    public new Interaction<DocumentsViewModel, DocumentsViewModel?> ShowDialog { get; }

    #endregion

    public string UrlPathSegment => throw new NotSupportedException();

    public ReactiveCommand<Unit, Unit> GoBackCommand { get; }

    /// <summary>
    /// Nothing here awaits, so the method completes synchronously. LoadedEvent fires twice, first
    /// with false and then with true.
    /// </summary>
    public async Task InitializeAsync()
    {
        Loaded(false);

        Loaded(true);
    }

    /// <summary>
    ///     Is called when Go back command was executed
    /// </summary>
    private async Task ExecuteGoBackCommand()
    {
        // NavigateBack returns an observable; awaiting it waits until the router has finished
        // navigating back.
        await HostScreen.Router.NavigateBack.Execute();
    }

    /// <summary>
    /// IsLoaded is assigned before the event fires, so handlers that read the property see the new
    /// value.
    /// </summary>
    public void Loaded(bool isLoaded)
    {
        IsLoaded = isLoaded;
        LoadedEvent?.Invoke(this, IsLoaded);
    }
}
