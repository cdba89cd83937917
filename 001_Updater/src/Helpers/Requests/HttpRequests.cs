/*
 * Sends GET requests through one shared HttpClient and returns the body as a string, turning any
 * non-success status into a TransportException.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Updater.Helpers.Exceptions;

namespace Updater.Helpers.Requests
{
    internal static class HttpRequests
    {
        private static readonly HttpClient Client = new HttpClient();

        public static async Task<string> GetRequest(string url)
        {
            using (HttpResponseMessage response = await Client.GetAsync(url))
            {
                if (!response.IsSuccessStatusCode)
                {
                    // The status enum formats by name, so 404 gives "NotFound".
                    throw new TransportException($"Received exception with HTTP status code: {response.StatusCode}");
                }

                return await response.Content.ReadAsStringAsync();
            }
        }
    }
}
