using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Realtime;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Apps.MVVM.Services.Realtime;

/// <summary>
/// The realtime bus of the running application, or null when none is registered or the services
/// are not built yet.
/// </summary>
public static class RealtimeBusAccess
{
    public static IRealtimeBus Current
    {
        get
        {
            try
            {
                return ApplicationServiceProvider.Provider.GetService<IRealtimeBus>();
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}
