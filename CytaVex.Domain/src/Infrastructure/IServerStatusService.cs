/*
 * A single asynchronous call that yields a ServerStatus object.
 */
using System.Threading.Tasks;

namespace CytaVex.Infrastructure
{
    public interface IServerStatusService
    {
        Task<ServerStatus> GetAsync();
    }
}
