namespace CytaVex.Ai;

public sealed class AiGate
{
    readonly IAiEnvironment _environment;
    public AiGate(IAiEnvironment environment) => _environment = environment;

    /// <summary>
    /// The checks run in order, and the first one that fails gives the reason: licence, then
    /// consent, then consent text version, then connectivity. An unlicensed machine that is also
    /// offline reports NotLicensed.
    /// </summary>
    public AiAvailability Availability => !_environment.IsLicensed ? AiAvailability.NotLicensed
        : _environment.Consent is not { } consent ? AiAvailability.NoConsent
        : consent.TextVersion < AiConsentText.Version ? AiAvailability.ConsentOutdated
        : !_environment.IsOnline ? AiAvailability.Offline
        : AiAvailability.Available;

    public bool IsAvailable => Availability == AiAvailability.Available;

    /// <summary>
    /// Licensed users see AI in Settings even before consent. Consent itself
    /// is deliberately administrator-only because it commits the organisation.
    /// </summary>
    public bool IsSettingsVisible => _environment.IsLicensed;
    public bool CanGiveConsent => _environment.IsLicensed && _environment.IsCurrentUserAdministrator;

    /// <summary>Surfaces keep their entry in a normal, actionable locked state.</summary>
    public bool IsSurfaceVisible => Availability is AiAvailability.Available or AiAvailability.Offline;

    /// <summary>Resource key for disabled approved surface reasons.</summary>
    public string DisabledReasonKey => Availability switch
    {
        AiAvailability.Offline => "AiOfflineTooltip",
        _ => string.Empty,
    };
}
