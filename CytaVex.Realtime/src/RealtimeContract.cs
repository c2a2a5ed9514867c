namespace CytaVex.Realtime;

/// <summary>
/// Shared constants for the real-time layer, referenced identically by every client and by
/// the presence-hub service.
/// </summary>
public static class RealtimeContract
{
    /// <summary>Hub endpoint path. The full URL is the resolved base + this path.</summary>
    public const string HubPath = "/realtime";

    /// <summary>Default TCP port of the hub.</summary>
    public const int DefaultPort = 5601;

    /// <summary>Setting key holding the hub port.</summary>
    public const string PortSettingKey = "Realtime:Port";

    /// <summary>Setting key telling whether real-time is enabled.</summary>
    public const string EnabledSettingKey = "Realtime:Enabled";

    // --- Message names (the strings on the hub connection) ---

    public const string Announce = nameof(Announce);

    /// <summary>
    /// These names are sent as strings on the hub connection; renaming a constant changes the wire
    /// name and breaks clients and hub running different builds.
    /// </summary>
    public const string Viewing = nameof(Viewing);

    public const string Publish = nameof(Publish);

    public const string EntityChanged = nameof(EntityChanged);

    public const string PresenceChanged = nameof(PresenceChanged);
}
