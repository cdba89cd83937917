/*
 * Sends a GET request to the service's ping endpoint; OnStartup exits when it throws.
 */
using System.Threading.Tasks;

namespace Updater.Helpers.Requests
{
    internal static class PingRequest
    {
        public static async Task<string> Send()
        {
            return await HttpRequests.GetRequest("https://api.updates.example/ping");
        }
    }
}
