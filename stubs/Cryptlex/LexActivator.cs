// Stand-in for the Cryptlex LexActivator licence library, which talks to the licence server. No
// licence server can be had here, so this stand-in always refuses: no key, trial or check ever
// succeeds. It keeps the settings it is given and answers every request with "server not
// reachable".
namespace Cryptlex;

public static class LexStatusCodes
{
    public const int LA_OK = 0;
    public const int LA_FAIL = 1;
    public const int LA_EXPIRED = 2;
    public const int LA_TRIAL_EXPIRED = 3;

    /// <summary>The licence server could not be reached.</summary>
    public const int LA_E_SERVER = 4;

    /// <summary>Product data or product id was not set before the call.</summary>
    public const int LA_E_PRODUCT_ID = 5;

    /// <summary>No licence key was given.</summary>
    public const int LA_E_LICENSE_KEY = 6;
}

public static class LexActivator
{
    public enum PermissionFlags : uint
    {
        USER = 1,
        SYSTEM = 2
    }

    private static string _productData;
    private static string _productId;
    private static string _licenseKey;

    public static string AppVersion { get; private set; }

    public static void SetProductData(string productData) => _productData = productData;

    public static void SetProductId(string productId, PermissionFlags flags) => _productId = productId;

    public static void SetAppVersion(string appVersion) => AppVersion = appVersion;

    public static void SetLicenseKey(string licenseKey) => _licenseKey = licenseKey;

    public static int ActivateLicense()
    {
        if (!IsConfigured) return LexStatusCodes.LA_E_PRODUCT_ID;
        if (string.IsNullOrWhiteSpace(_licenseKey)) return LexStatusCodes.LA_E_LICENSE_KEY;
        return LexStatusCodes.LA_E_SERVER;
    }

    public static int ActivateTrial() =>
        IsConfigured ? LexStatusCodes.LA_E_SERVER : LexStatusCodes.LA_E_PRODUCT_ID;

    public static int IsLicenseGenuine() =>
        IsConfigured ? LexStatusCodes.LA_E_SERVER : LexStatusCodes.LA_E_PRODUCT_ID;

    public static int IsTrialGenuine() =>
        IsConfigured ? LexStatusCodes.LA_E_SERVER : LexStatusCodes.LA_E_PRODUCT_ID;

    /// <summary>No trial was ever started, so it has no end.</summary>
    public static uint GetTrialExpiryDate() => 0;

    private static bool IsConfigured =>
        !string.IsNullOrEmpty(_productData) && !string.IsNullOrEmpty(_productId);
}
