/*
 * Drives a licensing page by asking a licensing service whether a license or trial is in force,
 * then showing matching state flags and the trial days left. It also lets the user activate a
 * license key or start a trial. Each operation initializes the service first, sets IsBusy around
 * the work and fills ErrorMessage from a status code. On success, it hands the initial window over
 * to a login page.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Activation;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.ViewModels.Authorization;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.ViewModels;

public class LicensingPageViewModel : ReactiveObject
{
    private readonly InitialWindowViewModel _initialWindowViewModel;
    private readonly ICryptlexService _cryptlexService;
    /// <summary>
    /// Status code the service returns for success; any other value is turned into a message.
    /// </summary>
    private const int LexStatusOk = 0;

    public LicensingPageViewModel(ICryptlexService cryptlexService, InitialWindowViewModel initialWindowViewModel)
    {
        ErrorMessage = string.Empty;
        _initialWindowViewModel = initialWindowViewModel;
        _cryptlexService = cryptlexService;
        // CheckLicense contains no await, so the whole check runs synchronously inside the
        // constructor and the state flags are set before the constructor returns.
        CheckLicense();

        // Keeps IsLicenseNumberEntered in step with the key text; null and empty both count as not
        // entered.
        this.WhenAnyValue(x => x.EnteredLicenseNumber)
            .Subscribe(_ => { IsLicenseNumberEntered = !string.IsNullOrEmpty(EnteredLicenseNumber); });
    }

    [Reactive] public bool IsBusy { get; set; }
    [Reactive] public string? ExpiryDays { get; set; }

    [Reactive]
    public bool IsLicenseNumberEntered { get; set; }

    [Reactive]
    public bool IsTrialGenuine { get; set; }

    [Reactive]
    public bool IsTrialExpired { get; set; }
    [Reactive] public bool IsExpired { get; set; }

    [Reactive]
    public bool IsTrialNotStarted { get; set; }

    [Reactive]
    public string? EnteredLicenseNumber { get; set; }

    [Reactive]
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Each read of these properties builds a new command around the same private method.
    /// </summary>
    public ReactiveCommand<Unit, Unit> StartFreeTrialCommand => ReactiveCommand.CreateFromTask(StartFreeTrail);
    public ReactiveCommand<Unit, Unit> ActivateLicenseCommand => ReactiveCommand.CreateFromTask(ActivateLicense);
    public ReactiveCommand<Unit, Unit> CheckLicenseCommand => ReactiveCommand.CreateFromTask(CheckLicense);
    public ReactiveCommand<Unit, Unit> GoToApplicationCommand => ReactiveCommand.CreateFromTask(GoToApplication);

    private async Task ActivateLicense()
    {
        IsBusy = true;
        ErrorMessage = string.Empty;
        try
        {
            _cryptlexService.Initialize();
            var status = _cryptlexService.ActivateLicense(EnteredLicenseNumber!);
            if (status == LexStatusOk) { await GoToApplication(); }
            else { Report(status); }
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Licensing operation failed");
            // Exceptions are logged, and the message comes from the service's last recorded fault
            // status.
            ReportLastFault();
        }
        // Reached after success, a failed status and a caught exception alike.
        IsBusy = false;
    }

    private async Task StartFreeTrail()
    {
        IsBusy = true;
        ErrorMessage = string.Empty;
        try
        {
            _cryptlexService.Initialize();
            var status = _cryptlexService.ActivateTrial();
            if (status == LexStatusOk) { await GoToApplication(); }
            else { Report(status); }
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Licensing operation failed");
            ReportLastFault();
        }
        IsBusy = false;
    }

    private async Task CheckLicense()
    {
        IsBusy = true;
        ErrorMessage = string.Empty;
        try
        {
            CheckLicenseCore();
            // Runs even after a successful check, so ErrorMessage is filled from the last fault
            // status in that case too.
            ReportLastFault();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Licensing operation failed");
            ReportLastFault();
        }
        IsBusy = false;
    }

    private void Report(int status)
    {
        ErrorMessage = status == LexStatusOk ? string.Empty : LicenseStatusMessage.Describe(status);
    }

    private void ReportLastFault()
    {
        var status = _cryptlexService.LastFaultStatus;
        // A last fault of 0 is passed to Describe as 1, so Describe is never given the success
        // code here.
        ErrorMessage = LicenseStatusMessage.Describe(status == LexStatusOk ? 1 : status);
    }

    /// <summary>
    /// Lets code outside the page fill ErrorMessage from the service's last fault.
    /// </summary>
    public void ReportStartupCheckFailed() => ReportLastFault();

    private void CheckLicenseCore()
    {
        _cryptlexService.Initialize();

        // Checks run in this order and the first match wins, so an expired license hides any trial
        // state. Each branch sets exactly one of the four flags true.
        if (_cryptlexService.IsExpiredLicense())
        {
            IsExpired = true;
            IsTrialGenuine = false;
            IsTrialExpired = false;
            IsTrialNotStarted = false;
        }
        else if (_cryptlexService.IsTrialGenuine())
        {
            IsTrialGenuine = true;
            IsTrialExpired = false;
            IsTrialNotStarted = false;
            IsExpired = false;
            var time = _cryptlexService.GetTrialExpiryDate();
            var nowTime = DateTimeOffset.Now.ToUnixTimeSeconds();
            // The seconds difference is cast to int and then integer-divided by 86400, which
            // truncates: an expiry 100000 seconds ahead shows 1 day, and 172800 seconds shows 2.
            var days = (int)((long)time - nowTime) / 86400;
            ExpiryDays = days.ToString();
        }
        else if (_cryptlexService.IsTrialExpired())
        {
            IsTrialGenuine = false;
            IsTrialNotStarted = false;
            IsTrialExpired = true;
            IsExpired = false;
        }
        else
        {
            IsTrialGenuine = false;
            IsTrialExpired = false;
            IsTrialNotStarted = true;
            IsExpired = false;
        }
    }
    private async Task GoToApplication()
    {
        // Swaps the initial window from the licensing view to a newly created login page view
        // model; the method has no await and finishes synchronously.
        _initialWindowViewModel.LoginPageVm = (LoginPageViewModel) ApplicationServiceProvider.CreateInstance(typeof(LoginPageViewModel));
        _initialWindowViewModel.IsLoadLogin = true;
        _initialWindowViewModel.IsLoadLicense = false;
    }
}
