using Abp.Dependency;
using Cryptlex;

namespace cytaVex.apps.MVVM.Activation;

public class CryptlexService : ICryptlexService, ISingletonDependency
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

    public int ActivateLicense(string licenseKey)
    {
        // The key is set right before activation, and the raw LexActivator status code is returned
        // rather than a bool.
        LexActivator.SetLicenseKey(licenseKey);
        return LexActivator.ActivateLicense();
    }

    public bool ActivateTrial()
    {
        try
        {
            // Exceptions from the library count as a failed trial activation.
            int status = LexActivator.ActivateTrial();
            return status == LexStatusCodes.LA_OK;
        }
        catch (System.Exception)
        {
            return false;
        }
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
        int status = LexActivator.IsLicenseGenuine();
        return status == LexStatusCodes.LA_OK;
    }

    public bool IsTrialGenuine()
    {
        int status = LexActivator.IsTrialGenuine();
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
