/*
 * Tests the rules of the stopPhishing record store and helpers without a backend. Store feeds JSON
 * records to the private storeDBRecords, and the test then checks the two link maps, the saved
 * time stamp and the file size. Splice and Join on myArray are checked against JavaScript's
 * splice. A check on an empty database must report no URLs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using StopPhishing;
using Xunit;

namespace ObveNo.Tests
{
    public class StopPhishingRulesTests : IDisposable
    {
        public StopPhishingRulesTests()
        {
            TestState.Reset();
        }

        public void Dispose()
        {
            TestState.Reset();
        }

        private static void Store(params string[] records)
        {
            // Joins the records into one JSON array text before parsing, as the private method
            // takes a JArray.
            TestState.Call("storeDBRecords", JArray.Parse("[" + string.Join(",", records) + "]"));
        }

        [Fact]
        public void StoreDBRecords_KeepsEveryIdOfAHash_AndRemovalDropsThemAll()
        {
            // The socketPort record carries no id and adds nothing, so three ids are stored.
            Store("{\"socketPort\": 1}",
                  "{\"id\": 1, \"url\": 77, \"action\": \"1\", \"time\": 100}",
                  "{\"id\": 2, \"url\": 77, \"action\": \"1\", \"time\": 300}",
                  "{\"id\": 5, \"url\": 88, \"action\": \"1\", \"time\": 200}");

            // Both ids of hash 77 are kept, in the order they came.
            Assert.Equal(new uint[] { 1, 2 }, TestState.HashLinkArray[77]);
            Assert.Equal(3, TestState.HashLinkById.Count);
            // The saved time is the largest one, 300, not that of the last record, 200.
            Assert.Equal(300, ObveNo.Properties.Settings.Default.latestTimeStamp);
            // Three ids give 4 + 3 × 8 = 28 bytes.
            Assert.Equal(4 + 3 * 8, new FileInfo(TestState.UrlDb).Length);

            // a removal names one id, and drops the hash with all of its ids
            Store("{\"id\": 3, \"url\": 77, \"action\": \"0\", \"time\": 400}");

            Assert.False(TestState.HashLinkArray.ContainsKey(77));
            Assert.Equal(new[] { 5u }, TestState.HashLinkById.Keys);
            Assert.Equal(4 + 8, new FileInfo(TestState.UrlDb).Length);
        }

        [Fact]
        public void Splice_WorksLikeJavaScript()
        {
            var labels = new stopPhishing.myArray("a.b.c.d.e.f.g".Split('.'));
            // On 7 labels, -5 starts at index 2, so five labels are cut out and returned, leaving
            // a.b.
            Assert.Equal("c.d.e.f.g", labels.Splice(-5, 5).Join('.'));
            Assert.Equal("a.b", labels.Join('.'));

            var path = new stopPhishing.myArray("a/b/c/d/e".Split('/'));
            // With no count, every label from index 3 on is removed.
            path.Splice(3);
            Assert.Equal("a/b/c", path.Join("/"));
        }

        [Fact]
        public void URLsChecker_OnAnEmptyDatabase_ReportsNothing()
        {
            var urls = new HashSet<string> { "http://phish.example/login/" };
            // With no hashes loaded, every URL is removed from the set.
            new stopPhishing.AsyncURLChecker().URLsChecker(urls);
            Assert.Empty(urls);
        }
    }
}
