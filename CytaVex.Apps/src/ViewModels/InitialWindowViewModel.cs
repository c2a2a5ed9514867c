/*
 * Runs the startup window, where flags choose whether the splash, login or licensing child view
 * model is shown. Constructed with isLoadLogin, it goes straight to a login page. Otherwise it
 * shows the splash, and when the splash reports done it checks the license. If the license is not
 * confirmed genuine, it opens the licensing page; if it is, it tries remembered credentials for an
 * automatic login and falls back to the login page. The finally block runs on every path,
 * including the early return for the licensing page: it hides the splash on the UI thread and
 * starts the update check. Startup exceptions are written to named log files in the application
 * directory instead of being thrown.
 */
using System;
using System.IO;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Activation;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.Services;
using CytaVex.Apps.ViewModels.Authorization;
using CytaVex.Apps.ViewModels.SplashScreen;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace CytaVex.Apps.ViewModels;

public class InitialWindowViewModel : ViewModelBase,
    IRoutableViewModel
{
    private AutoUpdateService? _autoUpdateService;

    /// <summary>
    /// The login-only path skips the splash, the license check and the update-service resolution,
    /// so _autoUpdateService stays null.
    /// </summary>
    public InitialWindowViewModel( bool isLoadLogin = false)
    {
        if (isLoadLogin)
        {
            IsLoadSplash = false;
            IsLoadLogin = true;
            IsLoadingAfterSplash = false;

            LoginPageVm = ApplicationServiceProvider.CreateInstance<LoginPageViewModel>();

            return;
        }

        IsLoadSplash = true;
        IsLoadLogin = false;

        SplashScreenVm = new SplashScreenViewModel();
        // An exception thrown out of this async event handler would not reach the splash, so every
        // step below catches its own failures.
        SplashScreenVm.OnSplashDoneEvent += async (_, _) =>
        {
            // Fire-and-forget refresh of license info.
            _ = Task.Run(() =>
            {
                // This runs on a thread-pool task alongside the Initialize and genuine check
                // below, and any exception it throws is discarded.
                try { ApplicationServiceProvider.ResolveService<ICryptlexService>().RefreshFromServer(); }
                catch (Exception) { /* transient failures ignored */ }
            });

            try
            {
                // genuine stays false if resolving, initializing or checking the license throws,
                // so any failure leads to the licensing page, and startupCheckFailed lets that
                // page report why.
                var genuine = false;
                var startupCheckFailed = false;
                try
                {
                    var cryptlexService = ApplicationServiceProvider.ResolveService<ICryptlexService>();
                    cryptlexService.Initialize();
                    genuine = cryptlexService.IsLicenseGenuine();
                }
                catch (Exception ex)
                {
                    LogStartupError("license_check_error.log", ex);
                    startupCheckFailed = true;
                }

                if (!genuine)
                {
                    IsLoadingAfterSplash = true;
                    IsLoadLogin = false;

                    try
                    {
                        // Passes this window view model to the licensing page. IsLoadLicense below
                        // is set whether or not this creation succeeded.
                        LicensePageVm = ApplicationServiceProvider.CreateInstance<LicensingPageViewModel>(this);
                        if (startupCheckFailed)
                        {
                            LicensePageVm.ReportStartupCheckFailed();
                        }
                    }
                    catch (Exception licEx)
                    {
                        LogStartupError("license_page_error.log", licEx);
                    }

                    IsLoadLicense = true;
                    return;
                }

                var isAutoLogin = false;
                try
                {
                    // A non-null result means remembered credentials were accepted; LoadMasterPage
                    // then takes over and no login page is created. An exception from either call
                    // falls back to the normal login page.
                    var loginResult = await LoginPageViewModel.CheckRememberedCredentials();
                    if (loginResult != null)
                    {
                        await LoginPageViewModel.LoadMasterPage(loginResult);
                        isAutoLogin = true;
                    }
                }
                catch (Exception) { /* no remembered credentials, show login */ }

                if (!isAutoLogin)
                {
                    LoginPageVm = ApplicationServiceProvider.CreateInstance<LoginPageViewModel>();
                    IsLoadLogin = true;
                }
            }
            catch (Exception ex)
            {
                // Any other failure in the license or login flow is logged and the login page is
                // shown; IsLoadLogin is set even if creating that page also throws.
                LogStartupError("splash_done_error.log", ex);
                try
                {
                    LoginPageVm = ApplicationServiceProvider.CreateInstance<LoginPageViewModel>();
                }
                catch { }
                IsLoadLogin = true;
            }
            finally
            {
                // Resolve the update service here, outside the worker task;
                // the update check itself runs on the UI thread.
                try
                {
                    // If resolution fails, _autoUpdateService stays null, and both the check below
                    // and CheckForUpdates then skip the update.
                    _autoUpdateService = ApplicationServiceProvider.ResolveService<AutoUpdateService>();
                }
                catch { }

                // The returned task is not awaited, so the handler ends without waiting for the
                // update check; IsLoadSplash is cleared on the UI thread before that check starts.
                Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    IsLoadSplash = false;
                    try
                    {
                        if (_autoUpdateService != null)
                        {
                            await _autoUpdateService.CheckForUpdates();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogStartupError("auto_update_error.log", ex);
                    }
                });
            }
        };

    }

    [Reactive] public bool IsLoadSplash { get; set; }

    [Reactive] public bool IsLoadLogin { get; set; }

    [Reactive] public bool IsLoadLicense { get; set; }

    [Reactive] public bool IsLoadingAfterSplash { get; set; }
    
    [Reactive] public SplashScreenViewModel SplashScreenVm { get; set; }
        
    [Reactive] public LoginPageViewModel LoginPageVm { get; set; }

    [Reactive] public LicensingPageViewModel LicensePageVm { get; set; }

    public string UrlPathSegment { get; }

    public IScreen HostScreen { get; }

    /// <summary>
    /// Logs in with the default_username and default_password environment variables and opens the
    /// master page.
    /// </summary>
    private static async Task LoginDirectly()
    {
        var loginResult = await CytaVex.Apps.MVVM.Helpers.LoginHelper
            .GetLoginResultAsync(
                ApplicationServiceProvider.ResolveService<CytaVex.Authorization.LoginService>(),
                Environment.GetEnvironmentVariable("default_username"),
                Environment.GetEnvironmentVariable("default_password"));

        // A null result or any non-zero Status ends here without touching the session.
        if (loginResult == null || loginResult.Status != 0) return;

        await LoginHelper.SetUserIntoSessionAsync(loginResult);
        await LoginPageViewModel.LoadMasterPage(loginResult);
    }

    public ReactiveCommand<Unit, Unit> OpenLicensePageCommand
    {
        get => ReactiveCommand.Create(() =>
        {
        });
    }

    /// <summary>
    /// Runs the update check when the update service is available;
    /// failures are written to a startup log file.
    /// </summary>
    public async Task CheckForUpdates()
    {
        // This is a no-op when the service was never resolved, as on the login-only constructor
        // path or after a resolution failure.
        if (_autoUpdateService == null) return;
        try { await _autoUpdateService.CheckForUpdates(); }
        catch (Exception ex) { LogStartupError("auto_update_error.log", ex); }
    }

    /// <summary>
    /// Writes an exception caught during startup to a file in the
    /// application directory. Never throws.
    /// </summary>
    private static void LogStartupError(string fileName, Exception ex)
    {
        try
        {
            // Each error kind has its own file name, and WriteAllText overwrites it, so only the
            // latest exception of each kind is kept.
            var path = Path.Combine(AppContext.BaseDirectory, fileName);
            File.WriteAllText(path,
                $"[{DateTime.Now}] Exception: {ex.GetType().FullName}\n" +
                $"Message: {ex.Message}\n" +
                $"Stack:\n{ex.StackTrace}\n" +
                $"Inner: {ex.InnerException?.Message}\n");
        }
        catch { /* never throw out of a splash/startup catch-block */ }
    }
}
