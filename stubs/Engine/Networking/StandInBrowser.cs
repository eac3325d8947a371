// Stand-in for the system browser behind Application.OpenURL: fetches the page in the background
// (through WEB_SERVER_URL like UnityWebRequest), follows http redirects itself, and hands a
// redirect to a non-http URL (the app's own scheme) back to the game as a deep link.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public static class StandInBrowser
    {
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false })
        { Timeout = TimeSpan.FromSeconds(30) };

        public static void Open(string url)
        {
            Debug.Log("StandInBrowser - open " + url);
            UnityWebRequest.Begin();
            Task.Run(async () =>
            {
                try { await Browse(url); }
                catch (Exception e) { Debug.LogWarning("StandInBrowser - " + url + ": " + e.Message); }
                finally { UnityWebRequest.End(); }
            });
        }

        static async Task Browse(string url)
        {
            var page = new Uri(url);
            for (int hop = 0; hop < 20; hop++)
            {
                if (page.Scheme != Uri.UriSchemeHttp && page.Scheme != Uri.UriSchemeHttps)
                {
                    if (hop == 0) { Debug.LogWarning("StandInBrowser - no handler for " + url); return; }
                    Debug.Log("StandInBrowser - deep link " + page.OriginalString);
                    Application.DeliverDeepLink(page.OriginalString);
                    return;
                }
                using HttpResponseMessage response = await client.GetAsync(UnityWebRequest.Target(page.AbsoluteUri));
                int code = (int)response.StatusCode;
                Uri location = response.Headers.Location;
                if (code < 300 || code >= 400 || location == null)
                {
                    Debug.Log($"StandInBrowser - page {page} shown ({code})");
                    return;
                }
                page = location.IsAbsoluteUri ? location : new Uri(page, location);
            }
            Debug.LogWarning("StandInBrowser - too many redirects from " + url);
        }
    }
}
