// Stand-in for WixToolset.BootstrapperApplicationApi (WiX Burn, not served): the launch, display and
// relation values the setup UI reads from the engine's command.
namespace WixToolset.BootstrapperApplicationApi
{
    /// <summary>What the bundle was started to do.</summary>
    public enum LaunchAction
    {
        Unknown,
        Install,
        Uninstall,
    }

    /// <summary>How much user interface the bundle was started with.</summary>
    public enum Display
    {
        Unknown,
        None,
        Passive,
        Full,
    }

    /// <summary>How this bundle relates to the bundle that started it, or to a bundle found installed.</summary>
    public enum RelationType
    {
        None,
        Upgrade,
    }
}
