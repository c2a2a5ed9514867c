namespace CytaVex.Apps.MVVM.Activation;

/// <summary>
/// The product's licence: activation by key or trial, and the checks made at start-up and on the
/// licensing page. Statuses are the licence library's codes, 0 meaning success.
/// </summary>
public interface ICryptlexService
{
    void Initialize();

    int ActivateLicense(string licenseKey);

    int ActivateTrial();

    /// <summary>
    /// Unix time, in seconds, at which the trial ends.
    /// </summary>
    uint GetTrialExpiryDate();

    bool IsLicenseGenuine();

    bool IsTrialGenuine();

    bool IsTrialExpired();

    bool IsExpiredLicense();

    /// <summary>
    /// The status of the last call that did not succeed, 0 when none failed.
    /// </summary>
    int LastFaultStatus { get; }

    /// <summary>
    /// Asks the licence server for the current state of the licence.
    /// </summary>
    void RefreshFromServer();
}
