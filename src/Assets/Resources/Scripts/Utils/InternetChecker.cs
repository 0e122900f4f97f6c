using System;
using System.Net.Http;
using Resources.Scripts.Server;

namespace Assets.Resources.Scripts.Utils
{
    /// <summary>
    /// Whether the game's server can be reached: any answer from it counts.
    /// </summary>
    public static class InternetChecker
    {
        public static bool internetAvailable;

        /// <summary>
        /// Asks the game's server and waits at most the given time for its answer.
        /// </summary>
        public static void updateInternetStatus(float timeoutSeconds)
        {
            try
            {
                using (var client = new HttpClient {Timeout = TimeSpan.FromSeconds(timeoutSeconds)})
                {
                    client.GetAsync(ServerSettings.SERVER_URL).Wait();
                }
                internetAvailable = true;
            }
            catch (Exception)
            {
                internetAvailable = false;
            }
        }
    }
}
