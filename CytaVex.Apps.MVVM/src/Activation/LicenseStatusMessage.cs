using Cryptlex;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Apps.MVVM.Activation;

/// <summary>
/// The licensing page's text for a licence status code.
/// </summary>
public static class LicenseStatusMessage
{
    public static string Describe(int status) => LanguageLocalizer.Instance[status switch
    {
        LexStatusCodes.LA_OK => "LicenseStatusOk",
        LexStatusCodes.LA_EXPIRED => "LicenseStatusExpired",
        LexStatusCodes.LA_TRIAL_EXPIRED => "LicenseStatusTrialExpired",
        LexStatusCodes.LA_E_SERVER => "LicenseStatusServerUnreachable",
        LexStatusCodes.LA_E_LICENSE_KEY => "LicenseStatusInvalidKey",
        LexStatusCodes.LA_E_PRODUCT_ID => "LicenseStatusNotConfigured",
        _ => "LicenseStatusFailed"
    }];
}
