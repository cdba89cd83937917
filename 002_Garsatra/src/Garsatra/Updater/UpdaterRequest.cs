/*
 * Fetches the updater endpoint body as a string through its own static HttpClient, without a
 * token.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Garsatra.Updater
{
	internal static class UpdaterRequest
	{
		private static readonly HttpClient Client = new HttpClient();

		public static Task<string> Send()
		{
			return Client.GetStringAsync("https://api.updates.example/updater");
		}
	}
}
