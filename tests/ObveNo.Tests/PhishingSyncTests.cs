using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObveNo.Properties;
using StopPhishing;
using Xunit;

namespace ObveNo.Tests
{
    [Collection("backend")]
    public class PhishingSyncTests : IDisposable
    {
        private const string Listed = "phish-login.example/account/verify/";

        public PhishingSyncTests()
        {
            TestState.Reset();
        }

        public void Dispose()
        {
            TestState.Reset();
        }

        private static uint Hash(string link)
        {
            // Calls the private XXH hash by reflection and casts the boxed result to uint.
            return (uint)TestState.Call("XXH", link);
        }

        internal static void StartAndWaitForSync()
        {
            stopPhishing.Start();
            // All three are required within 30 seconds: the listed hash is loaded, a sync time is
            // saved, and the push socket is connected.
            Assert.True(BackendFixture.Eventually(() => TestState.HashLinkArray.ContainsKey(Hash(Listed))
                && Settings.Default.latestTimeStamp > 0 && TestState.Field<bool>("socketConnected"), 30), "no sync");
            // the update asked for after connecting may still be on its way
            System.Threading.Thread.Sleep(500);
            // Waits for the queued file and settings writes, so that file assertions see them.
            TestState.Drain();
        }

        // The backend answers requests on path with status (0 drops them) while action runs.
        private static void Failing(string path, int status, Action action)
        {
            BackendFixture.Admin("/admin/fail", new { path, status });
            try { action(); }
            finally { BackendFixture.Admin("/admin/fail", new { path }); }
        }

        /// <summary>
        /// URLsChecker changes the given set in place, keeping only what it reports as phishing,
        /// and the same set is returned.
        /// </summary>
        private static HashSet<string> Check(params string[] urls)
        {
            var set = new HashSet<string>(urls);
            new stopPhishing.AsyncURLChecker().URLsChecker(set);
            return set;
        }

        [Fact]
        public void Sync_DownloadsOnce_ThenUpdates_AndAppliesPushes()
        {
            StartAndWaitForSync();
            Assert.True(File.Exists(TestState.UrlDb));
            // Kept so that an unchanged value after the restart shows the second start made no
            // reset.
            double reset = Settings.Default.latestResetTimeStamp;

            BackendFixture.Admin("/admin/links", new { url = "new-phish.example/x/" });
            Assert.True(BackendFixture.Eventually(() => TestState.HashLinkArray.ContainsKey(Hash("new-phish.example/x/")), 10));
            BackendFixture.Admin("/admin/links/remove", new { url = "new-phish.example/x/" });
            Assert.True(BackendFixture.Eventually(() => !TestState.HashLinkArray.ContainsKey(Hash("new-phish.example/x/")), 10));
            TestState.Drain();
            // The file is a 4-byte header plus 8 bytes per id. With 3 ids, for example, it is 4 +
            // 24 = 28 bytes long.
            Assert.Equal(4 + 8 * TestState.HashLinkById.Count, new FileInfo(TestState.UrlDb).Length);

            // a second start loads the file and asks only for the updates
            stopPhishing.Stop();
            // Emptying both maps makes the second start depend on reading the file back.
            TestState.HashLinkArray.Clear();
            TestState.HashLinkById.Clear();
            StartAndWaitForSync();
            Assert.Equal(reset, Settings.Default.latestResetTimeStamp);
        }

        [Fact]
        public void Start_ReplacesABrokenFile_AndAnOutdatedOne_WithAFullDownload()
        {
            // A damaged file together with a nonzero time stamp must still end in a full download.
            File.WriteAllBytes(TestState.UrlDb, new byte[] { 5, 0, 0, 0, 1, 2, 3 });
            Settings.Default.latestTimeStamp = 1;
            StartAndWaitForSync();

            // a valid file whose time is older than the server keeps: 204, reset, full download
            stopPhishing.Stop();
            // A well-formed 12-byte file: a count of 1 and one record carrying id 999.
            using (var writer = new BinaryWriter(File.Create(TestState.UrlDb)))
            {
                writer.Write(1);
                writer.Write(999u);
                writer.Write(1234u);
            }
            Settings.Default.latestTimeStamp = 1;
            TestState.HashLinkArray.Clear();
            TestState.HashLinkById.Clear();
            StartAndWaitForSync();
            // The full download replaced the old records, so the written id is gone.
            Assert.False(TestState.HashLinkById.ContainsKey(999));
        }

        [Fact]
        public void Start_TakesAFullDatabaseServedWith202()
        {
            // A 202 answer on the database path must still be taken as a full database.
            Failing("/api/urldb", 202, StartAndWaitForSync);
        }

        [Fact]
        public void FailedFullDownload_TriesAgainOnlyAfterAMinute()
        {
            int retries = 0;
            // With requests dropped, the retry callback must not run within the 2 seconds that
            // follow.
            Failing("/api/urldb", 0, () =>
            {
                // on a thread of its own: xunit's context would wait for the async void method to end
                var call = new System.Threading.Thread(() => TestState.Call("downloadDatabase", (Action)(() => retries++)));
                call.Start();
                call.Join();
                System.Threading.Thread.Sleep(2000);
            });
            Assert.Equal(0, retries);
        }

        [Fact]
        public void Check_ReportsThePhishingLinksOfAMail()
        {
            StartAndWaitForSync();
            var found = Check(
                "http://phish-login.example/account/verify/",
                "http://www.phish-login.example/account/verify/",
                "https://phish-login.example/account/verify/step/two/three",
                "https://eur01.safelinks.protection.outlook.com/?url=http%3A%2F%2Fphish-login.example%2Faccount%2Fverify%2Fw&data=05%7C01",
                "http://clean.example/account/verify/",
                "ftp://phish-login.example/account/verify/",
                "mailto:someone@phish-login.example",
                "http://localhost/account/verify/");
            // Expected in ordinal order. The www form is reported, the Safe Links wrapper is
            // reported as its decoded target, and the clean host, the ftp and mailto schemes and
            // localhost are left out.
            Assert.Equal(new[]
            {
                "http://phish-login.example/account/verify/",
                "http://phish-login.example/account/verify/w",
                "http://www.phish-login.example/account/verify/",
                "https://phish-login.example/account/verify/step/two/three"
            }, found.OrderBy(u => u));
        }

        [Fact]
        public void Check_GreyListedHostMatchesOnlyItsUrls_AndQueryOnlyWithTheFullPath()
        {
            StartAndWaitForSync();
            // On these hosts only a listed path matches, and a query counts only with the whole
            // path, so /c/d?id=42 is not reported.
            Assert.Equal(new[] { "http://secure-bank.example/update/form?id=7" },
                Check("http://secure-bank.example/update/form?id=7", "http://secure-bank.example/update/other"));
            Assert.Equal(new[] { "http://track.example/c?id=42" },
                Check("http://track.example/c?id=42", "http://track.example/c/d?id=42"));
        }

        [Fact]
        public void Check_AnswersCleanAtOnce_WhenTheLookupFails()
        {
            StartAndWaitForSync();
            // 500 is an error answer, and 0 has the server drop the request.
            foreach (int status in new[] { 500, 0 })
                Failing("/api/stopphishing", status, () =>
                {
                    var check = stopPhishing.checkURLs(new HashSet<string> { "http://phish-login.example/account/verify/" }, found => { });
                    // The task must finish within 10 seconds and report nothing rather than wait
                    // on the backend.
                    Assert.True(check.Wait(10000), "no answer with status " + status);
                    Assert.Empty(check.Result);
                });
        }

        [Fact]
        public void FalsePositive_DropsTheHash_AndReportsIt()
        {
            new AddinModule();
            StartAndWaitForSync();
            const string link = "http://phish-login.example/account/verify/";
            Assert.Single(Check(link));
            // The number of reports before, so the wait below can detect the new one.
            int before = BackendFixture.Admin("/admin/falsepositives").Count();

            stopPhishing.FalsePositive();

            Assert.True(BackendFixture.Eventually(() => BackendFixture.Admin("/admin/falsepositives").Count() > before, 10));
            var report = BackendFixture.Admin("/admin/falsepositives").Last();
            // The report carries the link last found and its hash, flagged as a false-positive
            // mail.
            Assert.Equal(link, (string)report["phishingLinks"][0]);
            Assert.Equal(Hash(Listed), (uint)report["phishingHashes"][0]);
            Assert.True((bool)report["falsePositiveEmail"]);
            Assert.False(TestState.HashLinkArray.ContainsKey(Hash(Listed)));
            // Dropping the hash also rewrites the file at the usual size for the ids left.
            Assert.Equal(4 + 8 * TestState.HashLinkById.Count, new FileInfo(TestState.UrlDb).Length);
            Assert.Empty(Check(link));
        }

        [Fact]
        public void CheckCredentials_AcceptsOnlyTheAccountsPassword()
        {
            Assert.True(new User("alice@example.com", "correct horse").CheckCredentials());
            Assert.False(new User("alice@example.com", "wrong").CheckCredentials());
        }

        [Fact]
        public void AlreadyChecked_AnswersFor120Seconds()
        {
            stopPhishing.setCheckCache("mail-1", true);
            Assert.True(stopPhishing.AlreadyChecked("mail-1"));
            TestState.Field<Dictionary<string, stopPhishing.cachedCheck>>("checkedMailIds")["mail-1"] =
                new stopPhishing.cachedCheck(true, DateTime.UtcNow.AddSeconds(-121));
            Assert.Null(stopPhishing.AlreadyChecked("mail-1"));
            // An id that was never cached gets null too, not false.
            Assert.Null(stopPhishing.AlreadyChecked("mail-2"));
        }
    }
}
