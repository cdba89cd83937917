/*
 * Fetches the updater endpoint through HttpRequests.GetRequest, adding the access token as the
 * first query parameter when it is not blank.
 */
using System;
using System.Threading.Tasks;

namespace Updater.Helpers.Requests
{
    internal static class SelfUpdateRequest
    {
        public static async Task<string> Send(string accessToken)
        {
            string url = "https://api.updates.example/updater";

            if (!string.IsNullOrWhiteSpace(accessToken))
            {
                url += "?access_token=" + Uri.EscapeDataString(accessToken);
            }

            return await HttpRequests.GetRequest(url);
        }
    }
}
