/*
 * Builds the diff URL from an escaped version plus an optional access token and returns the body
 * fetched by HttpRequests.GetRequest.
 */
using System;
using System.Threading.Tasks;

namespace Updater.Helpers.Requests
{
    internal static class GetDiffUpdateRequest
    {
        public static async Task<string> Send(string version, string accessToken)
        {
            string url = "https://api.updates.example/diff?version=" + Uri.EscapeDataString(version);

            // Blank tokens add no parameter.
            if (!string.IsNullOrWhiteSpace(accessToken))
            {
                url += "&access_token=" + Uri.EscapeDataString(accessToken);
            }

            return await HttpRequests.GetRequest(url);
        }
    }
}
