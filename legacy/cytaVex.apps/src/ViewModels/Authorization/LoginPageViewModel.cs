/*
 * Backs the login page: it validates the username and password and signs in through the ABP
 * LogInManager. On success it loads the user's permissions and replaces the desktop main window
 * with the master page. Failures are reported through flags that feed validation rules, and
 * editing a field clears its matching flag. LoadMasterPage is public and static, so it can also be
 * called with a login result obtained elsewhere. It stores the result and permissions in
 * ApplicationLocalDataProvider before touching any window.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Abp;
using Abp.Authorization;
using Abp.Authorization.Users;
using Abp.Dependency;
using Abp.Runtime.Security;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using cytaVex.Authorization;
using cytaVex.Authorization.Roles;
using cytaVex.Authorization.Users;
using cytaVex.MultiTenancy;
using cytaVex.apps.MVVM.Helpers;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.ViewModels.Home;
using cytaVex.apps.Views;
using cytaVex.apps.Views.Home;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
namespace cytaVex.apps.ViewModels.Authorization;


public class LoginPageViewModel : ReactiveValidationObject
{
    private readonly LogInManager _logInManager;

    private readonly RoleManager _roleManager;

    public LoginPageViewModel()
    {
        this._logInManager = IocManager.Instance.Resolve<LogInManager>();
        this._roleManager = IocManager.Instance.Resolve<RoleManager>();

        // IsBusy stays raised for the whole login attempt, so the view can show progress.
        this.LoginCommand = ReactiveCommand.CreateFromTask(async (_) =>
        {
            this.IsBusy = true;
            await this._login();
            this.IsBusy = false;
        });

        this.ForgetPasswordCommand = ReactiveCommand.CreateFromTask(this._forgetPassword);

        // The _isOnStart flag is still true while these rules are registered and first evaluated,
        // so an empty form shows no required-field errors. The flag is cleared at the end of the
        // constructor, which a readonly field allows.
        this.ValidationRule(
            vm => vm.Username,
            username => _isOnStart || !string.IsNullOrEmpty(username),
            "Username is required");

        this.ValidationRule(
            vm => vm.Password,
            pass => _isOnStart || !string.IsNullOrEmpty(pass),
            "Password is required");

        // These two rules report the server's answers rather than the input format. Each fails
        // while its matching flag is set.
        this.ValidationRule(
            vm => vm.Username,
            this.WhenAnyValue(x => x.IsUsernameNotFound, (isUsernameNotFound) => !isUsernameNotFound),
            "The username is not found");

        this.ValidationRule(
            vm => vm.Password,
            this.WhenAnyValue(x => x.IsIncorrectPassword, (isIncorrect) => !isIncorrect),
            "The password is incorrect");

        // Any edit to a field drops its not-found or incorrect flag, so the message disappears as
        // soon as the user types.
        this.WhenAnyValue(vm => vm.Username).Subscribe(_ => this.IsUsernameNotFound = false);

        this.WhenAnyValue(vm => vm.Password).Subscribe(_ => this.IsIncorrectPassword = false);
        
        this._isOnStart = false;
    }
    
    private readonly bool _isOnStart = true;

    [Reactive]
    public string Username { get; set; }

    [Reactive]
    public string Password { get; set; }

    [Reactive]
    public bool IsBusy { get; set; }

    [Reactive]
    public bool IsUsernameNotFound { get; set; }

    [Reactive]
    public bool IsIncorrectPassword { get; set; }

    [Reactive]
    public bool IsUnknownError { get; set; }

    public ReactiveCommand<Unit, Unit> LoginCommand { get; set; }

    public ReactiveCommand<Unit, Unit> ForgetPasswordCommand { get; set; }

    private async Task _login()
    {
        this.IsUnknownError = false;

        // If either field is empty, nothing is sent and no flag changes; the required-field rules
        // already show the problem.
        if (!string.IsNullOrEmpty(this.Username) && !string.IsNullOrEmpty(this.Password))
        {
            var loginResult =
                await LoginHelper.GetLoginResultAsync(this._logInManager, this.Username, this.Password, null);
            if (loginResult == null)
            {
                this.IsUnknownError = true;
                return;
            }

            switch (loginResult.Result)
            {
                case AbpLoginResultType.Success:
                    await LoadMasterPage(loginResult);
                    break;
                case AbpLoginResultType.InvalidUserNameOrEmailAddress:
                    this.IsUsernameNotFound = true;
                    break;
                case AbpLoginResultType.InvalidPassword:
                    this.IsIncorrectPassword = true;
                    break;
                default:
                    this.IsUnknownError = true;
                    break;
            }
        }
    }

    public static async Task LoadMasterPage(AbpLoginResult<Tenant, User> loginResult)
    {
        ApplicationLocalDataProvider.LoginResult = loginResult;

        // Reads the role id claim. Convert.ToInt32 turns a value of "3" into 3, and a missing
        // claim, which gives a null string, into 0.
        var roleid = Convert.ToInt32(loginResult?.Identity?.Claims.ToList()
            .FirstOrDefault(c => c.Type == AbpClaimTypes.RoleId)?.Value);

        var permissions = await ApplicationServiceProvider.UserAppService.GetPermissionsByRoleId(
            new Repositories.Authentication.Dto.GetUserPermissionsInputDto()
            {
                UserId = loginResult?.User.Id, RoleId = roleid
            });

        ApplicationLocalDataProvider.Permissions = permissions;
        
        // Without a classic desktop lifetime, the login data is still stored but no window
        // changes.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
        {
            return;
        }

        // The old window is hidden before MainWindow is replaced, because afterwards the lifetime
        // no longer refers to it.
        desktop.MainWindow?.Hide();

        desktop.MainWindow = new MasterPage
        {
            DataContext = new MasterPageViewModel(
                ApplicationServiceProvider.ProjectAppService,
                ApplicationServiceProvider.ClientAppService,
                ApplicationServiceProvider.SupplierAppService,
                ApplicationServiceProvider.CashierAppService,
                ApplicationServiceProvider.ScheduleApartmentAppService,
                ApplicationServiceProvider.PrintService)
        };
        desktop.MainWindow.Show();
    }

    private async Task _forgetPassword()
    {
    }
}
