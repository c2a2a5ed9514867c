/*
 * Decides which page the initial window shows. When isLoadLogin is true it goes straight to the
 * login page. Otherwise it shows the splash screen and waits for the splash screen's done event.
 * It then checks the license through the licensing service and shows either the login page or the
 * licensing page. Finally it resolves the update service and, on the UI thread, starts an update
 * check and clears the splash flag. The pages are switched only through the reactive IsLoad flags
 * and the page view-model properties, so each change raises a property notification.
 */
using Abp.Dependency;
using Abp.Domain.Uow;
using cytaVex.apps.MVVM.Helpers;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.apps.Services;
using cytaVex.apps.ViewModels.Authorization;
using cytaVex.apps.ViewModels.SplashScreen;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using ReactiveUI.Validation.Helpers;
using Splat;
using cytaVex.Authorization.Users;
using Abp.Authorization;
using Abp.Authorization.Users;

namespace cytaVex.apps.ViewModels;

public class InitialWindowViewModel : ViewModelBase, IRoutableViewModel, IEnableLogger
{
    /// <summary>
    /// Assigned only inside the splash-done handler, so it stays null when the window starts at the
    /// login page.
    /// </summary>
    private ICryptlexService _cryptlexService;

    AutoUpdateService _autoUpdateService;

    #region Properties
    [Reactive]
    public bool IsLoadSplash { get; set; }

    [Reactive]
    public bool IsLoadLogin { get; set; }

    [Reactive]
    public bool IsLoadLicense { get; set; }

    [Reactive]
    public bool IsLoadingAfterSplash { get; set; }

    [Reactive]
    public SplashScreenViewModel SplashScreenVm { get; set; }

    [Reactive]
    public LoginPageViewModel LoginPageVm { get; set; }

    [Reactive]
    public LicensingPageViewModel LicensePageVm { get; set; }

    #endregion

    #region Observables

    /// <summary>
    /// Passing true skips both the splash screen and the license check.
    /// </summary>
    public InitialWindowViewModel(bool isLoadLogin = false)
    {
        if (isLoadLogin)
        {
            IsLoadSplash = false;
            IsLoadLogin = true;
            IsLoadingAfterSplash = false;

            LoginPageVm = new LoginPageViewModel();
        }
        else
        {
            IsLoadSplash = true;
            IsLoadLogin = false;

            SplashScreenVm = new SplashScreenViewModel();
            // The handler runs after the splash screen has initialized the ABP bootstrapper, so
            // IocManager.Instance can only resolve these services from this point on.
            SplashScreenVm.OnSplashDoneEvent += async (sender, args) =>
            {
                _cryptlexService = IocManager.Instance.Resolve<ICryptlexService>();
                _cryptlexService.Initialize();
                //-- Already activated
                if (_cryptlexService.IsLicenseGenuine())
                {
                    LoginPageVm = new LoginPageViewModel();
                    IsLoadLogin = true;
                }
                else
                {
                    // IsLoadingAfterSplash is set only on this unlicensed path.
                    IsLoadingAfterSplash = true;
                    LicensePageVm = new LicensingPageViewModel(this);
                    IsLoadLicense = true;
                    IsLoadLogin = false;
                }

                _autoUpdateService = IocManager.Instance.Resolve<AutoUpdateService>();

                // The splash flag is cleared only after the login or licensing page has already
                // been chosen, so the window is not left without a page.
                _ = Task.Run(async () =>
                    {
                        Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            _autoUpdateService?.CheckForUpdates();
                            IsLoadSplash = false;
                        });
                    }
                );
            };
        }
    }
    #endregion

    #region LoadPages

    /// <summary>
    /// Reads default_username and default_password from the environment and tries a login only when
    /// both are non-empty. It opens the master page only when the ABP result is Success; any other
    /// result does nothing.
    /// </summary>
    private async static Task LoginDirectly()
    {
        string username = Environment.GetEnvironmentVariable("default_username");
        string password = Environment.GetEnvironmentVariable("default_password");

        if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
        {
            AbpLoginResult<MultiTenancy.Tenant, User> loginResult = await LoginHelper.GetLoginResultAsync(IocManager.Instance.Resolve<cytaVex.Authorization.LogInManager>(), username, password);
            if (loginResult is not null && loginResult.Result == AbpLoginResultType.Success)
                await LoginPageViewModel.LoadMasterPage(loginResult);
        }
    }

    #endregion


    #region Handled events

    public ReactiveCommand<Unit, Unit> OpenLicensePageCommand => ReactiveCommand.Create(() =>
    {
    });
    
    /// <summary>
    /// Uses the update service resolved in the splash-done handler.
    /// </summary>
    public async Task CheckForUpdates()
    {
        await _autoUpdateService.CheckForUpdates();
    }

    public string UrlPathSegment { get; }

    public IScreen HostScreen { get; }

    #endregion
}
