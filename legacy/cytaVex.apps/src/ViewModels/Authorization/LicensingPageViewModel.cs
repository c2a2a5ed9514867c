/*
 * Drives the licensing page that decides whether the user may continue to the login screen. On
 * construction it asks the Cryptlex service for the current license state. It turns that state
 * into one of four mutually exclusive flags that the view binds to, plus the number of trial days
 * left. Starting a trial and activating a license go through the same service, which is
 * initialized before every call. Leaving the page switches the parent InitialWindowViewModel from
 * its license view to a new login page.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;

namespace cytaVex.apps.ViewModels.Authorization;

public class LicensingPageViewModel : ReactiveValidationObject
{
    private readonly InitialWindowViewModel _initialWindowViewModel;

    private readonly ICryptlexService _cryptlexService;
    
    public LicensingPageViewModel(InitialWindowViewModel initialWindowViewModel)
    {
        _initialWindowViewModel = initialWindowViewModel;
        _cryptlexService = IocManager.Instance.IocContainer.Resolve<ICryptlexService>();

        // CheckLicense contains no await, so although it is not awaited here, its whole body runs
        // before the constructor continues.
        this.CheckLicense();
        
        
        // Keeps IsLicenseNumberEntered in step with the text box. It is true for any non-empty
        // string, including one made only of spaces.
        this.WhenAnyValue(x => x.EnteredLicenseNumber).Subscribe(
            (_) =>
            {
                this.IsLicenseNumberEntered = !string.IsNullOrEmpty(EnteredLicenseNumber);
            }
        );

        // Marks the entered number as invalid whenever IsLicenseNotFound is true.
        this.ValidationRule(
            vm => vm.EnteredLicenseNumber,
            this.WhenAnyValue(x => x.IsLicenseNotFound, (isLicenseNumberNotFound) => !isLicenseNumberNotFound),
            "The license number is not found");
    }
    
    #region properties
    
    [Reactive] 
    public bool IsBusy {get; set; }
    
    [Reactive] 
    public string? ExpiryDays { get; set; } 
        
    [Reactive]
    public bool IsLicenseNumberEntered { get; set; }
    
    //Cases
    
    [Reactive]
    public bool IsTrialGenuine { get; set; }
    
    [Reactive]
    public bool IsTrialExpired { get; set; }
    
    [Reactive]
    public bool IsExpired { get; set; }
    
    [Reactive]
    public bool IsTrialNotStarted { get; set; }
    
    [Reactive]
    public string EnteredLicenseNumber { get; set; }
    
    [Reactive]
    public bool IsLicenseNotFound { get; set; }

    [Reactive]
    public bool IsUnknownError { get; set; }

    #endregion
    
    #region commands
    
    public ReactiveCommand<Unit, Unit> StartFreeTrialCommand => ReactiveCommand.CreateFromTask(this.StartFreeTrail);
    
    public ReactiveCommand<Unit, Unit> ActivateLicenseCommand => ReactiveCommand.CreateFromTask(this.ActivateLicense);
    
    public ReactiveCommand<Unit, Unit> CheckLicenseCommand => ReactiveCommand.CreateFromTask(this.CheckLicense);
    
    public ReactiveCommand<Unit, Unit> GoToApplicationCommand => ReactiveCommand.CreateFromTask(this.GoToApplication);
    
    private async Task ActivateLicense()
    {
        this._cryptlexService.Initialize();
        this._cryptlexService.ActivateLicense(this.EnteredLicenseNumber);   
    }

    private async Task StartFreeTrail()
    {
        this.IsBusy = true;
        this.IsUnknownError = false;
        
        this._cryptlexService.Initialize();

        // If trial activation fails, the user stays on this page with the unknown-error flag set.
        if (this._cryptlexService.ActivateTrial())
        {
           await this.GoToApplication();
        }
        else
        {
            this.IsUnknownError = true;
        }

        this.IsBusy = false;
    }

    private async Task CheckLicense()
        {
            this.IsBusy = true;
        this.IsUnknownError = false;
        this._cryptlexService.Initialize();
            
            // The checks run in this order, so an expired license wins over any trial state. Each
            // branch leaves exactly one of the four case flags true.
            if (this._cryptlexService.IsExpiredLicense())
            {
                this.IsExpired = true;
                this.IsTrialGenuine = false;
                this.IsTrialExpired = false;
                this.IsTrialNotStarted = false;
            }
            else if (this._cryptlexService.IsTrialGenuine())
            {
                this.IsTrialGenuine = true;
                this.IsTrialExpired = false;
                this.IsTrialNotStarted = false;
                this.IsExpired = false;

                var timeLeft = this._cryptlexService.GetTrialExpiryDate();
                // Takes the seconds left and divides them by 86400 using integer division. For
                // example, 172800 seconds left gives 2, 129600 seconds (1.5 days) gives 1, and
                // less than a day gives 0.
                var expPeriod = (int)((long)timeLeft - DateTimeOffset.Now.ToUnixTimeSeconds()) / 86400;
                
                this.ExpiryDays = expPeriod.ToString();
            }
            else if (this._cryptlexService.IsTrialExpired())
            {
                this.IsTrialGenuine = false;
                this.IsTrialNotStarted = false;
                this.IsTrialExpired = true;
                this.IsExpired = false;
            }
            else
            {
                // A license that is neither expired nor in a trial is treated as a trial that has
                // not started.
                this.IsTrialGenuine = false;
                this.IsTrialExpired = false;
                this.IsTrialNotStarted = true;
                this.IsExpired = false;
            }
            
            this.IsBusy = false;
        }
        

    private async Task GoToApplication()
    {
        // The login view model is set before IsLoadLogin turns true, so the parent already holds
        // it when the login flag changes.
        this._initialWindowViewModel.LoginPageVm = new LoginPageViewModel();
        this._initialWindowViewModel.IsLoadLogin = true;
        this._initialWindowViewModel.IsLoadLicense = false;
        
    }
    
    

    #endregion
}
