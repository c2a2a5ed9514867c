/*
 * Runs application start-up behind the splash screen. It shows progress messages in StatusText and
 * raises OnSplashDoneEvent when start-up succeeds. If start-up fails, it shows the error text. For
 * database faults, when a setup service can be resolved, it offers a database setup dialog and
 * waits. In every other case it writes a diagnostic file, counts down 30 seconds and exits the
 * process. Saving the setup dialog clears the error state and runs start-up again.
 */
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.Startup;
using CytaVex.Apps.Views;
using CytaVex.Infrastructure;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;

namespace CytaVex.Apps.ViewModels.SplashScreen
{
    public class SplashScreenViewModel : ViewModelBase
    {
       
        public SplashScreenViewModel()
        {
            StatusText = String.Empty;
            AppLog.Initialize();

            // HasStatus is computed, so its change is raised whenever StatusText changes.
            this.WhenAnyValue(vm => vm.StatusText).Subscribe(_ => this.RaisePropertyChanged(nameof(HasStatus)));
            // Not awaited: the constructor returns while start-up continues.
            StartAsync();
        }

        private async Task StartAsync()
        {
            // Subscribed on each attempt and removed in the finally block, so a retry does not add
            // a second handler.
            StartupProgress.Reported += OnStartupProgressReported;

            try
            {
                // The bootstrapper runs on the thread pool to keep the splash screen responsive.
                await Task.Run(async () =>
                {
                    AppLog.Information("Starting up. Logs are written to {LogDirectory}", AppLog.LogDirectory);
                    await AppBootstrapper.InitializeAsync();
                });

                await Dispatcher.UIThread.InvokeAsync(SplashDoneEvent);
            }
            catch (Exception exception)
            {
                AppLog.Error(exception, "Application start-up failed");

                // Makes sure a language is loaded before error text is built and shown.
                if (!LanguageLocalizer.Instance.IsLoaded)
                {
                    LanguageLocalizer.Instance.LoadLanguage("fr");
                }

                var isDatabaseError = FailureMessage.IsDatabaseFault(exception);
                var errorText = FailureMessage.Describe(exception);
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    ErrorText = errorText;
                    IsError = true;
                    // Setup is offered only for database faults, and only when the setup service
                    // can be resolved at this point.
                    CanConfigureDatabase = isDatabaseError && TryGetSetupService() is not null;
                });

                // The setup button only applies to database failures; anything else keeps the
                // original behaviour of closing after a fixed delay.
                if (CanConfigureDatabase)
                {
                    // Leaves the window open with the error shown and no countdown, so the user
                    // can open the database setup.
                    return;
                }

                // Best-effort: write the exception to a file so the underlying cause is visible.
                try
                {
                    var diagPath = Path.Combine(AppContext.BaseDirectory, "splash_error.log");
                    File.WriteAllText(diagPath, $"[{DateTime.Now}] Exception type: {exception.GetType().FullName}\n" +
                        $"Message: {exception.Message}\n" +
                        $"Stack:\n{exception.StackTrace}\n" +
                        $"Inner: {exception.InnerException?.Message}\n");
                }
                catch { }

                // Updates the text once per second, from "Closing in 30 seconds..." down to
                // "Closing in 1 seconds...".
                int secondCountDown = 30;
                while (secondCountDown > 0)
                {
                    await Dispatcher.UIThread.InvokeAsync(() => ClosingErrorText = $"Closing in {secondCountDown} seconds...");
                    await Task.Delay(1000);
                    secondCountDown--;
                }

                // Exits with code 0 only if the error is still flagged when the countdown ends.
                if (IsError)
                    Environment.Exit(0);
            }
            finally
            {
                StartupProgress.Reported -= OnStartupProgressReported;
            }
        }

        #region Error Proprties
        [Reactive] public bool IsError { get; set; }
        #endregion
        #region Status text
        [Reactive] public string StatusText { get; set; }

        public bool HasStatus => !string.IsNullOrWhiteSpace(StatusText);
        #endregion

        #region ErrorText
        [Reactive] public string ErrorText { get; set; }
        #endregion

        #region ClosingErrorText
        [Reactive] public string ClosingErrorText { get; set; }
        #endregion

        [Reactive] public bool CanConfigureDatabase { get; set; }

        /// <summary>
        /// Each read builds a new command around ConfigureDatabaseAsync.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ConfigureDatabaseCommand => ReactiveCommand.CreateFromTask(ConfigureDatabaseAsync);

        private static IDatabaseSetupService? TryGetSetupService()
        {
            try
            {
                // Resolution can throw if the error occurred before the services were registered.
                return ApplicationServiceProvider.ResolveService<IDatabaseSetupService>();
            }
            catch (Exception)
            {
                // The error may occur before the services are registered.
                return null;
            }
        }

        /// <summary>
        /// Returns without changes if there is no setup service or no main window to own the
        /// dialog.
        /// </summary>
        private async Task ConfigureDatabaseAsync()
        {
            var setupService = TryGetSetupService();
            if (setupService is null)
            {
                return;
            }

            var lifetime = Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
            if (lifetime?.MainWindow is null)
            {
                return;
            }

            var connectionString = AppBootstrapper.CurrentConnectionString;
            var setupWindow = new DatabaseSetupWindow { DataContext = new DatabaseSetupViewModel(setupService, connectionString) };
            // Only an explicit true counts as saved. A false or null result leaves the error
            // shown.
            var saved = await setupWindow.ShowDialog<bool?>(lifetime.MainWindow);
            if (saved != true)
            {
                return;
            }

            // The configuration changed: give the application another chance to find the database.
            IsError = false;
            CanConfigureDatabase = false;
            ErrorText = string.Empty;
            ClosingErrorText = string.Empty;
            // A new start-up attempt with the updated connection settings. It is not awaited.
            _ = StartAsync();
        }

        public event EventHandler OnSplashDoneEvent;
        /// <summary>
        /// Called on the UI thread once start-up completes.
        /// </summary>
        private void SplashDoneEvent() => OnSplashDoneEvent.Invoke(this, EventArgs.Empty);

        private void OnStartupProgressReported(string message)
        {
            // Progress can be reported from the start-up thread, so the update is posted to the UI
            // thread.
            Dispatcher.UIThread.Post(() => StatusText = message);
        }
    }
}
