/*
 * Declares the installer's page values and flow event values, with no transition rules.
 */
namespace CytaVex.Installer.Core
{
    public enum InstallPage { Welcome, Options, Progress, Success, Failure }

    public enum FlowEvent { Next, Back, Install, Cancel, Succeeded, Failed }
}
