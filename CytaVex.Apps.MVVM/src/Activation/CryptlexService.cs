using Cryptlex;

namespace CytaVex.Apps.MVVM.Activation;

public class CryptlexService : ICryptlexService
{
    // Schritt 0: Produktdaten setzen
    private const string ProductData = "YOUR_CRYPTLEX_PRODUCT_DATA";
    private const string ProductId = "YOUR_CRYPTLEX_PRODUCT_ID";
    private const string AppVersion = "1.0.0";
    /// <summary>
    /// Product data and ID must be set before any activation or validation call; USER scope stores
    /// the activation per user.
    /// </summary>
    public void Initialize()
    {
        LexActivator.SetProductData(ProductData);
        LexActivator.SetProductId(ProductId, LexActivator.PermissionFlags.USER);
        LexActivator.SetAppVersion(AppVersion);
    }

    public int LastFaultStatus { get; private set; }

    public int ActivateLicense(string licenseKey)
    {
        // The key is set right before activation, and the raw LexActivator status code is returned
        // rather than a bool.
        LexActivator.SetLicenseKey(licenseKey);
        return Track(LexActivator.ActivateLicense());
    }

    public int ActivateTrial()
    {
        try
        {
            return Track(LexActivator.ActivateTrial());
        }
        catch (System.Exception)
        {
            // Exceptions from the library count as a failed trial activation.
            return Track(LexStatusCodes.LA_FAIL);
        }
    }

    /// <summary>
    /// Checks the licence again, which asks the licence server for its state.
    /// </summary>
    public void RefreshFromServer() => Track(LexActivator.IsLicenseGenuine());

    /// <summary>
    /// Keeps the status of the last failed call for the licensing page.
    /// </summary>
    private int Track(int status)
    {
        if (status != LexStatusCodes.LA_OK) LastFaultStatus = status;
        return status;
    }

    /// <summary>
    /// Returns the library value unchanged, with no status check.
    /// </summary>
    public uint GetTrialExpiryDate()
    {
        // Direct call to LexActivator.GetTrialExpiryDate(), no exception handling needed
        return LexActivator.GetTrialExpiryDate();
    }

    /// <summary>
    /// Only LA_OK counts as genuine; expired or suspended states also return false here.
    /// </summary>
    public bool IsLicenseGenuine()
    {
        int status = Track(LexActivator.IsLicenseGenuine());
        return status == LexStatusCodes.LA_OK;
    }

    public bool IsTrialGenuine()
    {
        int status = Track(LexActivator.IsTrialGenuine());
        return status == LexStatusCodes.LA_OK;
    }

    public bool IsTrialExpired()
    {
            // Expiry is read from the status of IsTrialGenuine, so each call checks the trial
            // again.
            int status = LexActivator.IsTrialGenuine();
            return LexStatusCodes.LA_TRIAL_EXPIRED == status;
    }

    public bool IsExpiredLicense()
    {
        // Check whether the license has expired
        int status = LexActivator.IsLicenseGenuine();
        // Any status other than LA_EXPIRED, including errors, yields false.
        return LexStatusCodes.LA_EXPIRED == status;
    }
}

public static class CryptlexServiceFactory
{
    /// <summary>
    /// Builds a separate instance outside dependency injection, so it is not the registered
    /// singleton and Initialize must be called on it too.
    /// </summary>
    public static ICryptlexService Create()
    {
        return new CryptlexService();
    }
}
