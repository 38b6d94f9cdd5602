using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObveNo.Tests
{
    /// <summary>
    /// Starts the backend replacement (stubs/server) for the tests that need it, and stops it after.
    /// </summary>
    public class BackendFixture : IDisposable
    {
        internal const string Url = "http://127.0.0.1:8517";
        private static readonly HttpClient client = new HttpClient();
        private readonly Process server;

        public BackendFixture()
        {
            if (Answers()) return; // one started by hand is used as it is
            // Five levels up from the test binaries' folder is taken as the repository root that
            // holds stubs/server.
            string root = Path.GetFullPath(Path.Combine(TestState.Bin, "..", "..", "..", "..", ".."));
            server = Process.Start(new ProcessStartInfo("node", "\"" + Path.Combine(root, "stubs", "server", "server.js") + "\"") { UseShellExecute = false });
            // Polling stops after 20 seconds, and the constructor then fails the assertion.
            Assert.True(Eventually(Answers, 20), "the backend replacement did not start");
        }

        public void Dispose()
        {
            // server stays null when a running backend was found, so a server started by hand is
            // never killed.
            if (server != null && !server.HasExited) server.Kill();
        }

        private static bool Answers()
        {
            // Any exception, such as a refused connection while the server is still starting,
            // counts as not answering.
            try { return Task.Run(() => client.GetAsync(Url + "/api/version")).Result.IsSuccessStatusCode; }
            catch { return false; }
        }

        // Off the calling thread, so that a UI thread's context cannot block the answer.
        internal static JToken Admin(string path, object body = null)
        {
            return Task.Run(async () =>
            {
                // A null body sends a GET, and any other object is serialized to JSON and POSTed.
                var response = body == null
                    ? await client.GetAsync(Url + path)
                    : await client.PostAsync(Url + path, new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json"));
                // A non-success status throws, so a test's admin call fails instead of parsing an
                // error page.
                response.EnsureSuccessStatusCode();
                return JToken.Parse(await response.Content.ReadAsStringAsync());
            }).Result;
        }

        /// <summary>
        /// The condition is checked before any sleep, so one already true returns at once. After
        /// the deadline passes one more false check returns false, so the wait can run about 100 ms
        /// past seconds.
        /// </summary>
        internal static bool Eventually(Func<bool> condition, int seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(100);
            }
            return true;
        }
    }

    /// <summary>
    /// Test classes marked [Collection("backend")] share this fixture and run after the server is
    /// up.
    /// </summary>
    [CollectionDefinition("backend")]
    public class BackendCollection : ICollectionFixture<BackendFixture>
    {
    }
}
