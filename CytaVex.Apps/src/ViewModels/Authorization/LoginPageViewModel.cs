/*
 * Drives the sign-in screen and the handover to the main window. The login command checks the
 * typed credentials through LoginHelper, puts the user into the session, stores or clears
 * remembered credentials, and then calls LoadMasterPage. CheckRememberedCredentials runs the same
 * check silently from saved settings and returns the result, so the caller can pass it to
 * LoadMasterPage itself. LoadMasterPage first runs the first-use password gate, then resolves
 * company, role and permissions, and finally replaces the main window. CurrentAttemptPassword is
 * static state that both paths set and the password gate reads.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.Services;
using CytaVex.Apps.ViewModels.Home;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using CytaVex.Apps.Views.Authorization;
using CytaVex.Apps.Views.Home;
using CytaVex.Authorization;
using CytaVex.Authorization.Roles;
using CytaVex.Company;
using CytaVex.Company.Services;
using CytaVex.Domain;
using CytaVex.Roles;
using CytaVex.Roles.Dto;
using CytaVex.Users;
using CytaVex.Realtime;
using CytaVex.Repositories.Authentication.Dto;

namespace CytaVex.Apps.ViewModels.Authorization;

public class LoginPageViewModel : ReactiveValidationObject
{
    private readonly LoginService _loginService;
    private readonly RoleManager _roleManager;
    private readonly bool _isOnStart;

    public LoginPageViewModel(LoginService loginService, RoleManager roleManager)
    {
        // _isOnStart is true only while the validation rules below are registered, so their first
        // check of the empty fields reports no error. It turns false at the end of the
        // constructor, and from then on the closures enforce the required fields.
        _isOnStart = true;
        ErrorMessage = string.Empty;
        _loginService = loginService;
        _roleManager = roleManager;

        // IsBusy is set around the whole sign-in, including settings writes and the window swap.
        LoginCommand = ReactiveCommand.CreateFromTask(async (_) =>
        {
            IsBusy = true;
            await _login();
            IsBusy = false;
        });

        ForgetPasswordCommand = ReactiveCommand.CreateFromTask(_forgetPassword);

        this.ValidationRule(vm => vm.Username,
            username => _isOnStart || !string.IsNullOrEmpty(username),
            LanguageLocalizer.Instance["UsernameRequired"]);

        this.ValidationRule(vm => vm.Password, pass =>
                _isOnStart || !string.IsNullOrEmpty(pass),
            LanguageLocalizer.Instance["PasswordRequired"]);

        // Username and Password are joined only to get one change signal. Skip(1) drops the value
        // emitted on subscription, so only real edits clear a shown error.
        this.WhenAnyValue(vm => vm.Username, vm => vm.Password, (user, password) => user + password)
            .Skip(1)
            .Subscribe((_) =>
            {
                ErrorMessage = string.Empty;
            });

        _isOnStart = false;
    }

    // First-use gate: if the account still carries its system-generated password, make the user set
    // a real one before they reach the shell. Returns false when they won't (dismissed/abandoned),
    // which aborts sign-in. This only collects the new value.
    private static async Task<bool> EnsurePasswordChangedAsync(LoginResult loginResult)
    {
        // A missing user or a cleared MustChangePassword flag lets sign-in continue unchanged.
        var user = loginResult?.User;
        if (user is null || !user.MustChangePassword)
            return true;

        // Without a desktop lifetime there is nowhere to show the dialog, so sign-in is aborted.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
            return false;

        // The context carries the password of the current attempt, which must already be set in
        // CurrentAttemptPassword before this runs.
        var context = new ForcedPasswordChangeContext(user.Id, user.UserName ?? string.Empty, CurrentAttemptPassword);
        var viewModel = (ForcedPasswordChangeViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(ForcedPasswordChangeViewModel), context);
        var window = new ForcedPasswordChangeWindow { DataContext = viewModel };

        if (lifetime.MainWindow is { } owner)
        {
            await window.ShowDialog(owner);
        }
        else
        {
            // No window to own a dialog — show plainly and wait for it to close.
            window.Show();
            // TrySetResult completes the wait once the window's Closed event fires, which makes
            // the unowned case behave like an awaited dialog.
            var closed = new System.Threading.Tasks.TaskCompletionSource();
            window.Closed += (_, _) => closed.TrySetResult();
            await closed.Task;
        }

        if (!viewModel.Succeeded)
            AppLog.Warning("Sign-in abandoned at the first-use password change for {User}", user.UserName);

        // The outcome is whatever the view model recorded when the window closed, so closing it
        // without finishing returns false.
        return viewModel.Succeeded;
    }

    // The credential used for the current sign-in, kept for the forced first-use change.
    private static string CurrentAttemptPassword { get; set; } = string.Empty;

    [Reactive]
    public string Username { get; set; }

    [Reactive]
    public string Password { get; set; }

    [Reactive]
    public bool RememberMe { get; set; }

    [Reactive]
    public bool IsBusy { get; set; }

    [Reactive]
    public string ErrorMessage { get; set; }

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> LoginCommand { get; set; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ForgetPasswordCommand { get; set; }

    private async Task _login()
    {
        ErrorMessage = string.Empty;
        // When either field is empty nothing else happens, and the validation rules supply the
        // message.
        if (!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password))
        {
            LoginResult? loginResult;
            try
            {
                // CurrentAttemptPassword is updated only when this call returns; if it throws, the
                // value from an earlier attempt is left as it was.
                loginResult = await LoginHelper.GetLoginResultAsync(_loginService, Username, Password);
                // The password the user actually typed, still held in memory here.
                CurrentAttemptPassword = Password;
            }
            catch (Exception exception)
            {
                ErrorMessage = FailureMessage.Describe(exception);
                return;
            }

            if (loginResult is null)
            {
                AppLog.Error("Login returned no result for {User}", Username);
                ErrorMessage = FailureMessage.Describe(null);
                return;
            }

            if (loginResult.Status != LoginStatus.Success)
            {
                AppLog.Warning("Login refused for {User}: {Status}", Username, loginResult.Status);
                // The status name forms the localization key; a status named X looks up "SignInX".
                ErrorMessage = LanguageLocalizer.Instance["SignIn" + loginResult.Status];
                return;
            }

            // The session is filled before the credentials are saved and before the shell is
            // loaded.
            await LoginHelper.SetUserIntoSessionAsync(loginResult);

            if (RememberMe)
            {
                await AddCredentialsToAppSettings();
            }
            else
            {
                await RemoveCredentialsToAppSettings();
            }

            try
            {
                // LoadMasterPage also returns quietly when the first-use password change is
                // abandoned; the user then stays on this page and no error is shown.
                await LoadMasterPage(loginResult);
            }
            catch (Exception exception)
            {
                // Sign-in already succeeded against the server, so it must not be reported as refused.
                AppLog.Error(exception, "Signed in but the main window could not load");
                ErrorMessage = FailureMessage.Describe(exception);
            }
        }
    }

    private async Task AddCredentialsToAppSettings()
    {
        // If the saved settings already hold these credentials with RememberMe set, the file is
        // not rewritten.
        if (AppSettingsManager.Instance.Settings.Username == Username &&
            AppSettingsManager.Instance.Settings.Password == Password &&
            AppSettingsManager.Instance.Settings.RememberMe)
        {
            return;
        }

        AppSettingsManager.Instance.Settings.RememberMe = true;
        AppSettingsManager.Instance.Settings.Username = Username;
        AppSettingsManager.Instance.Settings.Password = Password;

        await AppSettingsManager.Instance.SaveSettings();
    }

    private async Task RemoveCredentialsToAppSettings()
    {
        // If the settings are already cleared, no save is done.
        if (!AppSettingsManager.Instance.Settings.RememberMe &&
            string.IsNullOrEmpty(AppSettingsManager.Instance.Settings.Username) &&
            string.IsNullOrEmpty(AppSettingsManager.Instance.Settings.Password))
        {
            return;
        }

        AppSettingsManager.Instance.Settings.RememberMe = false;
        AppSettingsManager.Instance.Settings.Username = string.Empty;
        AppSettingsManager.Instance.Settings.Password = string.Empty;

        await AppSettingsManager.Instance.SaveSettings();
    }

    private async Task _forgetPassword()
    {
    }

    /// <summary>
    /// Silent sign-in using credentials remembered in AppSettings. Returns the LoginResult
    /// on success and puts the user into the session; returns null otherwise.
    /// </summary>
    public static async Task<LoginResult?> CheckRememberedCredentials()
    {
        // The comparison with true also covers a null settings instance.
        if (AppSettingsManager.Instance?.Settings.RememberMe != true)
        {
            return null;
        }

        var username = AppSettingsManager.Instance?.Settings.Username ?? string.Empty;
        var password = AppSettingsManager.Instance?.Settings.Password ?? string.Empty;

        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            return null;
        }

        var loginService = ApplicationServiceProvider.ResolveService<LoginService>();
        // Unlike the login command, this path does not catch exceptions from the check; they reach
        // the caller.
        var loginResult = await LoginHelper.GetLoginResultAsync(loginService, username, password);
        CurrentAttemptPassword = password;

        if (loginResult?.Status != LoginStatus.Success)
        {
            return null;
        }

        await LoginHelper.SetUserIntoSessionAsync(loginResult);
        return loginResult;
    }

    public static async Task LoadMasterPage(LoginResult loginResult)
    {
        // The password gate runs before any session data is stored, so abandoning it leaves the
        // window and company context as they were.
        if (!await EnsurePasswordChangedAsync(loginResult))
            return;

        ApplicationLocalDataProvider.LoginResult = loginResult;

        // A result without a user falls back to id 0.
        var userId = loginResult?.User?.Id ?? 0;
        var defaultCompanyId = AppSettingsManager.Instance?.Settings.DefaultCompanyId;

        var companyService = ApplicationServiceProvider.ResolveService<ICompanyService>();
        var ourCompanies = await companyService.GetAllCompaniesByUserIdAsync(userId);
        // Example: with a saved default of 7 and companies [3, 7], company 7 is chosen. With a
        // default of 9 that is not in the list, company 3 is chosen. An empty list leads to the
        // exception below.
        var company = ourCompanies.FirstOrDefault(x => x.Id == defaultCompanyId) ?? ourCompanies.FirstOrDefault();

        if (company is null)
        {
            throw new AppException("SignInNoCompany");
        }

        ApplicationServiceProvider.ResolveService<ICompanyContextService>().SetCurrentCompanyId(company.Id);
        CompanyCurrency.Adopt(company);

        // Only the first sign-in without a saved default records the chosen company; an existing
        // default that was not found stays saved.
        if (!defaultCompanyId.HasValue)
        {
            AppSettingsManager.Instance.Settings.DefaultCompanyId = company.Id;
            await AppSettingsManager.Instance.SaveSettings();
        }

        var companyUsers = await companyService.GetCompanyUsersByCompanyId(company.Id);

        //Context company id
        var companyUser = companyUsers.FirstOrDefault(s => s.UserId == userId);
        // The user must have a membership row in the chosen company, and that row must carry a
        // role.
        if (companyUser is null)
        {
            throw new AppException("SignInNotInCompany");
        }

        if (companyUser.RoleId is null)
        {
            throw new AppException("SignInNoRole");
        }

        var roleAppService = ApplicationServiceProvider.ResolveService<IRoleAppService>();
        var role = await roleAppService.GetAsync(companyUser.RoleId.Value);

        if (role is null)
        {
            throw new AppException("SignInRoleMissing");
        }

        ApplicationLocalDataProvider.CurrentUserRole = role;

        var userService = ApplicationServiceProvider.ResolveService<IUserAppService>();
        // Permissions are loaded for the role assigned in this company, not for the user across
        // all companies.
        var permissions = await userService.GetPermissionsByRoleId(new GetUserPermissionsInputDto
        {
            UserId = loginResult?.User.Id,
            RoleId = role.Id
        });

        ApplicationLocalDataProvider.Permissions = permissions;

        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
        {
            // The previous window is held so it can be closed after the new shell becomes
            // MainWindow, which keeps the lifetime from seeing no main window.
            var oldMainWindow = lifetime.MainWindow;

            lifetime.MainWindow = new MasterPage
            {
                DataContext = (MasterPageViewModel)ApplicationServiceProvider.CreateInstance(typeof(MasterPageViewModel))
            };

            lifetime.MainWindow.Show();

            AutoBackupScheduler.Start();

            // Begin receiving change notifications for this account right away.
            ApplicationServiceProvider.ResolveService<IRealtimeBus>()
                .StartAsync(userId, loginResult?.User?.Name ?? loginResult?.User?.UserName ?? string.Empty,
                    company.Id);

            // The shell has just been replaced; closing the old window must not exit the application.
            if (oldMainWindow is MasterPage oldMasterPage)
            {
                // Clearing this flag before Close keeps the old shell from ending the application
                // when it closes.
                oldMasterPage.IsAppExitOnClose = false;

                // Stop the outgoing window's model too.
                if (oldMasterPage.DataContext is MasterPageViewModel oldMasterPageViewModel)
                    oldMasterPageViewModel.Deactivate();
            }

            // A login window that was the main window is closed here as well.
            oldMainWindow?.Close();
        }
    }
}
