/*
 * Builds the release URL from an escaped channel with optional build and token parameters,
 * returning the body from HttpRequests.GetRequest.
 */
using System;
using System.Threading.Tasks;

namespace Updater.Helpers.Requests
{
    internal static class GetFullReleaseRequest
    {
        public static async Task<string> Send(string channel, string build, string accessToken)
        {
            string url = "https://api.updates.example/release?channel=" + Uri.EscapeDataString(channel);

            // Only null skips the build; an empty string still adds "&build=", unlike the token
            // check.
            if (build != null)
            {
                url += "&build=" + Uri.EscapeDataString(build);
            }

            if (!string.IsNullOrWhiteSpace(accessToken))
            {
                url += "&access_token=" + Uri.EscapeDataString(accessToken);
            }

            return await HttpRequests.GetRequest(url);
        }
    }
}
