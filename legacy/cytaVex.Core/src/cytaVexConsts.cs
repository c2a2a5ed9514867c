/*
 * App-wide constants: the localization source name, the connection string key, the multi-tenancy
 * switch, a cipher pass phrase chosen by build mode, and paging limits.
 */
using cytaVex.Debugging;

namespace cytaVex;

public class cytaVexConsts
{
    public const string LocalizationSourceName = "cytaVex";

    public const string ConnectionStringName = "Default";

    public const bool MultiTenancyEnabled = true;

    /// <summary>
    /// Default pass phrase for SimpleStringCipher decrypt/encrypt operations
    /// </summary>
    public static readonly string DefaultPassPhrase =
        DebugHelper.IsDebug ? "<DEBUG_PASS_PHRASE>" : "<PASS_PHRASE>";
    public const int DefaultPageSize = 10;
    public const int MaxPageSize = 1000;
}
