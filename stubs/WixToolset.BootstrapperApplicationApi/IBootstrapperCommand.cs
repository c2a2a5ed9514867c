// Stand-in for WixToolset.BootstrapperApplicationApi (WiX Burn, not served): the command line the
// bundle was started with.
namespace WixToolset.BootstrapperApplicationApi
{
    public interface IBootstrapperCommand
    {
        LaunchAction Action { get; }

        Display Display { get; }

        RelationType Relation { get; }
    }
}
