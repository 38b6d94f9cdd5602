using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;

namespace ObveNo.Tests
{
    [Collection("backend")]
    public class UserReportsTests : IDisposable
    {
        private static readonly string ReportsDb = Path.Combine(TestState.Bin, "userReports.db");

        public UserReportsTests()
        {
            TestState.Reset();
            File.Delete(ReportsDb);
        }

        public void Dispose()
        {
            TestState.Reset();
            File.Delete(ReportsDb);
        }

        private static object Report(string id, string status)
        {
            // A "new" report carries no feedbackTime, and any other status has one at 09:30 UTC on
            // 2 December.
            return new { id, dateTime = "2026-12-01T10:00:00Z", sender = "bank@phish.example", subject = "Your account", status, statusToDisplay = status + " (shown)", feedbackTime = status == "new" ? null : "2026-12-02T09:30:00Z" };
        }

        // The status stored in the reports table for a report id, or null.
        private static string StoredStatus(string id)
        {
            using (var connection = new SQLiteConnection("Data Source=" + ReportsDb))
            {
                connection.Open();
                using (var select = new SQLiteCommand("SELECT status FROM reports WHERE id = @id", connection))
                {
                    select.Parameters.AddWithValue("@id", id);
                    // ExecuteScalar gives null when no row matches, and the cast keeps it null.
                    return (string)select.ExecuteScalar();
                }
            }
        }

        private static userReportsDB.UserReportBindList List { get { return userReportsDB.bindableReportsList; } }

        [Fact]
        public void PushedReports_AreKeptInTheListAndTheTable_UntilDeleted()
        {
            var db = new userReportsDB();
            // Pushes can only arrive once the socket is connected.
            Assert.True(BackendFixture.Eventually(() => TestState.Field<bool>("socketConnected"), 30));

            BackendFixture.Admin("/admin/reports", Report("r-1", "new"));
            Assert.True(BackendFixture.Eventually(() => List.Any(r => r.id == "r-1"), 10));
            TestState.Drain();
            // The row is read only after Drain, as the insert runs on the database queue.
            Assert.Equal("new", StoredStatus("r-1"));

            BackendFixture.Admin("/admin/reports", Report("r-1", "phishing"));
            // A second push with the same id updates the existing entry rather than adding one,
            // which Single relies on.
            Assert.True(BackendFixture.Eventually(() => List.Single(r => r.id == "r-1").status == "phishing", 10));
            TestState.Drain();
            Assert.Equal("phishing", StoredStatus("r-1"));
            // The UTC time stamp survives the round trip once converted back to universal time.
            Assert.Equal(new DateTime(2026, 12, 2, 9, 30, 0, DateTimeKind.Utc), List.Single().feedbackTime.Value.ToUniversalTime());

            db.Dispose();
            List.Clear();
            // After the list is cleared, a new instance must fill it from the table.
            db = new userReportsDB();
            var loaded = List.Single();
            Assert.Equal("r-1", loaded.id);
            Assert.Equal("phishing (shown)", loaded.statusToDisplay);

            // Removing the entry from the bound list deletes its row from the table.
            List.Remove(loaded);
            Assert.Null(StoredStatus("r-1"));
            db.Dispose();
        }
    }
}
