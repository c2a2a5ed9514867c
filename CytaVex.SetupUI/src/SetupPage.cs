/*
 * Names the installer's screens and the four states an install step can be in.
 */
namespace CytaVex.SetupUI
{
    public enum SetupPage
    {
        Eula,
        Options,
        LocalSql,
        PickSql,
        RemoteSql,
        Components,
        AlreadyInstalled,
        Progress,
        Done,
        Failed,
        Uninstall
    }

    public enum StepState
    {
        Pending,
        Running,
        Done,
        Failed
    }
}
