/*
 * Answers the AI gate from live sources: the licence service, the current user's role name and
 * network availability. It also keeps consent and sharing level in a small JSON file beside the
 * settings file. The file is read once, in the constructor, and every change to consent or sharing
 * level rewrites it immediately. Read and write failures are logged, never thrown, so an
 * unreadable file simply starts with no consent and the default sharing level.
 */
using System.Net.NetworkInformation;
using System.Text.Json;
using CytaVex.Ai;
using CytaVex.Apps.MVVM.Activation;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Authorization.Roles;
using CytaVex.Authorization;

namespace CytaVex.Apps.Services;

/// <summary>
/// What the AI gate asks of the application: the licence (the licence service's answer, so no
/// licence means no AI), the signed-in user's role, the network, and the administrator's consent
/// and sharing level, kept for this workstation beside the settings file.
/// </summary>
public sealed class AiEnvironment : IAiEnvironment, IAiConsentStore
{
    private readonly ICryptlexService _licence;
    private readonly string _filePath;
    private Saved _saved;

    /// <summary>
    /// The default path is "ai-consent.json" in the folder of the settings file.
    /// </summary>
    public AiEnvironment(ICryptlexService licence)
        : this(licence, Path.Combine(Path.GetDirectoryName(AppSettingsManager.DefaultFilePath)!, "ai-consent.json"))
    {
    }

    public AiEnvironment(ICryptlexService licence, string filePath)
    {
        _licence = licence;
        _filePath = filePath;
        try
        {
            // A missing file, or one holding the JSON literal null, also starts from an empty
            // Saved.
            _saved = File.Exists(filePath) ? JsonSerializer.Deserialize<Saved>(File.ReadAllText(filePath)) ?? new Saved() : new Saved();
        }
        catch (Exception exception)
        {
            AppLog.Warning(exception, "AI consent could not be read from {Path}", filePath);
            _saved = new Saved();
        }
    }

    public bool IsLicensed
    {
        get
        {
            try
            {
                // Any exception from the licence check counts as not licensed.
                return _licence.IsLicenseGenuine();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public AiConsent Consent => _saved.Consent;

    /// <summary>
    /// The role name is compared ignoring case. With no current role, the user is not an
    /// administrator.
    /// </summary>
    public bool IsCurrentUserAdministrator =>
        string.Equals(ApplicationLocalDataProvider.CurrentUserRole?.Name, StaticRoleNames.Tenants.Admin, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// This only reports that some network interface is up, not that any service can be reached.
    /// </summary>
    public bool IsOnline => NetworkInterface.GetIsNetworkAvailable();

    public AiSharingLevel SharingLevel
    {
        get => _saved.SharingLevel;
        set
        {
            _saved.SharingLevel = value;
            // Every assignment is saved at once, even when the value has not changed.
            Save();
        }
    }

    public void GiveConsent()
    {
        // Records the signed-in user's name (empty when nobody is signed in), the UTC time and the
        // version of the consent text.
        _saved.Consent = new AiConsent(AppSession.CurrentUser?.UserName ?? string.Empty, DateTime.UtcNow, AiConsentText.Version);
        Save();
    }

    public void WithdrawConsent()
    {
        _saved.Consent = null;
        Save();
    }

    private void Save()
    {
        try
        {
            // Creates the folder first if it does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            File.WriteAllText(_filePath, JsonSerializer.Serialize(_saved));
        }
        catch (Exception exception)
        {
            // After a failed save, the change lives in memory only, for this run.
            AppLog.Warning(exception, "AI consent could not be saved to {Path}", _filePath);
        }
    }

    /// <summary>
    /// The persisted shape, serialized with default options, so the property names are written as
    /// declared.
    /// </summary>
    private sealed class Saved
    {
        public AiConsent Consent { get; set; }
        public AiSharingLevel SharingLevel { get; set; }
    }
}
