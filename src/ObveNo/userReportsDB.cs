/*
 * Keeps a local SQLite table of user reports in step with an in-memory dictionary and a sortable
 * list bound to a reports window. The constructor opens the database, loads every stored row into
 * both collections, and then starts the StopPhishing feed. Each pushed update is turned into a
 * userReport and queued to one background thread, which adds it or updates it in memory, in the
 * bound list and in the table. When a row is removed from the bound list, a Removing event fires
 * first and the report is deleted from memory and from the table. The connection, the collections
 * and the form reference are static, so all instances share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SocketIOClient;
using OutlookAddIn1;
using System.Net.Cache;
using System.Threading;
using Newtonsoft.Json.Linq;
using System.Timers;
using System.Collections;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace ObveNo
{
    class userReportsDB : IDisposable
    {
        private bool eventHandlerSet = false;
        private bool databaseOpened = false;
        /// <summary>
        /// The database is opened and loaded before the feed starts, so updates for known ids find
        /// their report in reportsMem and go to UpdateReport.
        /// </summary>
        internal userReportsDB()
        {
            AddinModule.DebugWriteLine("userReportsDB constructor - Thread ID " + Thread.CurrentThread.ManagedThreadId, false);

            openDatabase();

            startSocketIO();
        }

        /// <summary>
        /// A connection is closed only if one exists. The feed is stopped in any case, so Stop can
        /// run twice after closeDatabase. Exceptions are logged and not rethrown.
        /// </summary>
        public void Dispose()
        {
            AddinModule.DebugWriteLine("userReportsDB - Dispose - Thread ID " + Thread.CurrentThread.ManagedThreadId, false);
            try
            {
                if (dbConnection != null) closeDatabase();
                stopSocketIO();
            }
            catch(Exception e) {
                AddinModule.DebugWriteLine("userReportsDB - Dispose - Exception:"+e.Message,true);
            }
        }

        /// <summary>
        /// Runs queued actions one at a time on a single background thread, so feed-driven changes
        /// to reportsMem and the table never overlap each other. IsBackground keeps this thread
        /// from holding the process open.
        /// </summary>
        static internal class BlockingCollectionQueueForDB
        {
            private static BlockingCollection<Action> _jobs;
            private static Thread thread;
            public static void init()
            {
                _jobs = new BlockingCollection<Action>();
                thread = new Thread(OnStart);
                thread.IsBackground = true;
                thread.Start();
            }

            private static void OnStart()
            {
                // GetConsumingEnumerable blocks until a job arrives. With CancellationToken.None
                // the loop ends only if the collection is marked complete.
                foreach (var action in _jobs.GetConsumingEnumerable(CancellationToken.None))
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        // Each job's exception is logged here, so one failing job does not end the
                        // consumer loop.
                        AddinModule.DebugWriteLine("Queue - Exception:" + ex.Message + " Trace:" + ex.StackTrace, true);
                    }
                }
            }
            internal static void Enqueue(Action a)
            {
                // The queue and its thread are created on the first Enqueue.
                if (thread == null) init();
                _jobs.Add(a);
            }
        }
        private static SQLiteConnection dbConnection = null;
        // In memory reports list
        static private Dictionary<string, userReport> reportsMem = new Dictionary<string, userReport>();

        /// <summary>
        /// Wraps a List copy of reportsMem's values, taken at static initialisation while the
        /// dictionary is still empty. It does not follow the dictionary; each change is applied to
        /// both separately. Because ToList returns a List&lt;T&gt;, the cast in ApplySortCore
        /// holds.
        /// </summary>
        public static UserReportBindList bindableReportsList = new UserReportBindList(reportsMem.Values.ToList());
        // to be updated in db
        static private List<userReport> pendingReports = new List<userReport>();
        static private System.Timers.Timer updateTimer;
        /// <summary>
        /// Read by changeList to decide whether list changes must be marshalled to the window's
        /// thread.
        /// </summary>
        internal static ReportsForm reportsForm = null;

        private static void stopSocketIO()
        {
            StopPhishing.stopPhishing.Stop();
        }
        private void startSocketIO()
        {
            StopPhishing.stopPhishing.Start();

            // The handler is attached after Start; each instance attaches its own.
            StopPhishing.stopPhishing.OnReportUpdate += OnReportUpdateHandler;
           
        }

        private void OnReportUpdateHandler(object sender, StopPhishing.stopPhishing.onReportUpdateEventArgs eventArg) {
            // The add-or-update choice is made inside the job, on the queue thread, so it sees
            // every earlier queued change. For example, two updates with a new id become an
            // AddReport followed by an UpdateReport.
            userReport report = eventArg.update.ToObject<userReport>();
            BlockingCollectionQueueForDB.Enqueue(() =>
            {
                if (reportsMem.ContainsKey(report.id)) UpdateReport(report);
                else AddReport(report);
            });
        }

        // Runs a change of bindableReportsList on the thread of the open reports window, if any.
        private static void changeList(Action change)
        {
            // Invoke is synchronous, so the queue thread waits until the UI thread has applied the
            // change. When no form is open, or the caller is already on its thread, the change
            // runs directly.
            if (reportsForm != null && !reportsForm.IsDisposed && reportsForm.InvokeRequired) reportsForm.Invoke(change);
            else change();
        }

        private static SQLiteCommand command(string sql, userReport report)
        {
            SQLiteCommand command = new SQLiteCommand(sql, dbConnection);
            command.Parameters.AddWithValue("@id", report.id);
            command.Parameters.AddWithValue("@dateTime", report.dateTime.ToString("o"));
            command.Parameters.AddWithValue("@feedbackTime", report.feedbackTime.HasValue ? (object)report.feedbackTime.Value.ToString("o") : DBNull.Value);
            command.Parameters.AddWithValue("@sender", report.sender);
            command.Parameters.AddWithValue("@subject", report.subject);
            command.Parameters.AddWithValue("@status", report.status);
            command.Parameters.AddWithValue("@statusToDisplay", report.statusToDisplay);
            return command;
        }

        private void openDatabase()
        {
            // The database file sits next to the add-in assembly; the CodeBase URI is converted to
            // a local directory path.
            string path = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), "userReports.db");
            dbConnection = new SQLiteConnection("Data Source=" + path);
            dbConnection.Open();
            // id is the primary key, so the INSERT OR REPLACE in AddReportInDB overwrites a stored
            // row with the same id instead of failing.
            using (SQLiteCommand create = new SQLiteCommand("CREATE TABLE IF NOT EXISTS reports (id TEXT PRIMARY KEY, dateTime TEXT, feedbackTime TEXT, sender TEXT, subject TEXT, status TEXT, statusToDisplay TEXT)", dbConnection))
                create.ExecuteNonQuery();
            databaseOpened = true;
            loadReports();
            // Subscribed after loadReports, and loadReports clears the list without removing
            // single items, so the reload deletes no rows.
            if (!eventHandlerSet) bindableReportsList.Removing += listChangeHandler;
            eventHandlerSet = true;
        }

        private void cleanReports()
        {
        }
        private void loadReports()
        {
            // All rows are read into a temporary list before reportsMem and the bound list are
            // replaced, so both collections end up with the same report objects.
            List<userReport> stored = new List<userReport>();
            using (SQLiteCommand select = new SQLiteCommand("SELECT id, dateTime, feedbackTime, sender, subject, status, statusToDisplay FROM reports", dbConnection))
            using (SQLiteDataReader reader = select.ExecuteReader())
            {
                while (reader.Read())
                {
                    stored.Add(new userReport
                    {
                        id = reader.GetString(0),
                        dateTime = DateTime.Parse(reader.GetString(1), null, DateTimeStyles.RoundtripKind),
                        feedbackTime = reader.IsDBNull(2) ? (DateTime?)null : DateTime.Parse(reader.GetString(2), null, DateTimeStyles.RoundtripKind),
                        sender = reader.IsDBNull(3) ? null : reader.GetString(3),
                        subject = reader.IsDBNull(4) ? null : reader.GetString(4),
                        status = reader.IsDBNull(5) ? null : reader.GetString(5),
                        statusToDisplay = reader.IsDBNull(6) ? null : reader.GetString(6)
                    });
                }
            }
            reportsMem.Clear();
            foreach (userReport report in stored) reportsMem[report.id] = report;
            changeList(() =>
            {
                // Clear goes through ClearItems, not the RemoveItem override, so Removing does not
                // fire and no rows are deleted.
                bindableReportsList.Clear();
                foreach (userReport report in stored) bindableReportsList.Add(report);
            });
        }
        
        private void listChangeHandler(object sender, ListChangedEventArgs e)
        {
            // Removing fires before the base removal, so NewIndex still points at the item being
            // removed.
            DeleteReport(bindableReportsList[e.NewIndex]);
        }

        private void setPeriodicClean()
        {
        }
        
        private void OnTimedCleanEvent(Object source, ElapsedEventArgs e)
        {
        }
        private void setPeriodicUpdate()
        {
        }
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
        }

        private void checkReportsUpdate()
        {
        }

        /// <summary>
        /// Memory first, then the bound list on the UI thread, then the table. The indexer means a
        /// repeated id replaces the dictionary entry, and INSERT OR REPLACE replaces the row.
        /// </summary>
        internal void AddReport(userReport report)
        {
            reportsMem[report.id] = report;
            changeList(() => bindableReportsList.Add(report));
            AddReportInDB(report);
        }

        internal void AddReportInDB(userReport report)
        {
            using (SQLiteCommand insert = command("INSERT OR REPLACE INTO reports (id, dateTime, feedbackTime, sender, subject, status, statusToDisplay) VALUES (@id, @dateTime, @feedbackTime, @sender, @subject, @status, @statusToDisplay)", report))
                insert.ExecuteNonQuery();
        }
        /// <summary>
        /// Copies only status, statusToDisplay and feedbackTime into the object already held.
        /// Because the bound list holds that same reference, ResetItem on its index is enough to
        /// repaint the row. The id must already be in reportsMem, or the indexer throws
        /// KeyNotFoundException; OnReportUpdateHandler checks this first.
        /// </summary>
        internal void UpdateReport(userReport report)
        {
            userReport known = reportsMem[report.id];
            known.status = report.status;
            known.statusToDisplay = report.statusToDisplay;
            known.feedbackTime = report.feedbackTime;
            changeList(() => bindableReportsList.ResetItem(bindableReportsList.IndexOf(known)));
            // The command is built from known, so @id matches the stored row.
            using (SQLiteCommand update = command("UPDATE reports SET status = @status, statusToDisplay = @statusToDisplay, feedbackTime = @feedbackTime WHERE id = @id", known))
                update.ExecuteNonQuery();
        }

        // Called while the report leaves bindableReportsList.
        internal void DeleteReport(userReport report)
        {
            // The item has not yet left the bound list, but only reportsMem and the table are
            // changed here.
            reportsMem.Remove(report.id);
            using (SQLiteCommand delete = command("DELETE FROM reports WHERE id = @id", report))
                delete.ExecuteNonQuery();
        }
        
        internal void closeDatabase()
        {
            try
            {
                AddinModule.DebugWriteLine("closeDatabase", false);
                // When dbConnection is null or already closed, the method returns before the feed
                // is stopped.
                if (dbConnection == null) return;// do nothing if the database is not openned
                if (dbConnection.State == System.Data.ConnectionState.Closed) return; // do nothing if the database connection is already closed
                if (dbConnection.State == System.Data.ConnectionState.Open)
                {
                    dbConnection.Close();
                    dbConnection.Dispose();
                }
                // Setting the field to null makes later Dispose calls skip closeDatabase.
                dbConnection = null;
                StopPhishing.stopPhishing.Stop();
            }
            catch (Exception e)
            {
                AddinModule.DebugWriteLine("closeDatabase - Exception " + e.Message + " " + e.StackTrace, false);
            }
        }

        /// <summary>
        /// Gives a BindingList the sort hooks a bound grid calls. Subclasses supply one comparison
        /// per column property.
        /// </summary>
        public abstract class SortableBindingList<T> : BindingList<T>
        {
            protected bool isSortedValue = false;
            protected PropertyDescriptor sortPropertyValue = null;
            /// <summary>
            /// Reported as the direction before any sort has been applied.
            /// </summary>
            protected ListSortDirection sortDirectionValue = ListSortDirection.Descending;

            public SortableBindingList(IList<T> list) : base(list)
            {
            }

            protected abstract Comparison<T> GetComparer(PropertyDescriptor prop);

            protected override bool SupportsSortingCore
            {
                get
                {
                    // Support sorting
                    return true;
                }
            }

            protected override bool IsSortedCore
            {
                get
                {
                    // Return the value of a member variable defined in this class
                    return isSortedValue;
                }
            }

            protected override ListSortDirection SortDirectionCore
            {
                get { return sortDirectionValue; }
                
            }

            protected override PropertyDescriptor SortPropertyCore
            {
                get { return sortPropertyValue; }

            }

            /// <summary>
            /// Sorts the wrapped list in place, ascending, then reverses it for descending. For
            /// example, dates 1, 3, 2 sort to 1, 2, 3 and become 3, 2, 1. If the sort throws,
            /// IsSorted stays false but the property and direction are still recorded. A Reset is
            /// raised in both cases.
            /// </summary>
            protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
            {
                // Get list to sort
                List<T> items = (List<T>)this.Items;

                try
                {
                    Comparison<T> comparer = GetComparer(prop);

                    items.Sort(comparer);

                    // Reverse if direction is other than ascending
                    if (direction == ListSortDirection.Descending)
                        items.Reverse();

                    // Save sorted state
                    isSortedValue = true;

                    // Save sort descriptor
                    sortPropertyValue = prop;


                    // Save new sort direction
                    sortDirectionValue = direction;
                }
                catch
                {
                    isSortedValue = false;

                    // Save sort descriptor
                    sortPropertyValue = prop;


                    // Save new sort direction
                    sortDirectionValue = direction;

                }

                // The items were reordered in place: a bound grid reads them again.
                OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
            }
        }

        /// <summary>
        /// Adds a Removing event raised with the index before a single item is removed, so handlers
        /// can still read that item.
        /// </summary>
        public class BindListWithRemoving<T> : SortableBindingList<T>
        {
            public BindListWithRemoving(IList<T> list) : base(list) {}
            protected override void RemoveItem(int index)
            {
                Removing?.Invoke(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
                base.RemoveItem(index);
            }

            public event EventHandler<ListChangedEventArgs> Removing;

            protected override Comparison<T> GetComparer(PropertyDescriptor prop)
            {
                return null;
            }
        }

        public class UserReportBindList : BindListWithRemoving<userReport>
        {
            public UserReportBindList(IList<userReport> list) : base(list) { }

            /// <summary>
            /// Chooses a comparison by the column's property name. Any unknown name compares every
            /// pair as equal.
            /// </summary>
            protected override Comparison<userReport> GetComparer(PropertyDescriptor prop)
            {
                Comparison<userReport> comparer = null;
                switch (prop.Name)
                {
                    case "dateTime":
                    case "feedbackTime":
                        comparer = (a, b) =>
                        {
                            // Both date columns share one ordering. It compares feedbackTime when
                            // both reports have one and the times differ, and otherwise falls back
                            // to dateTime. For example, if a has feedback at 10:00 and b has none,
                            // their dateTime values decide.
                            if ((a.feedbackTime != null) && (b.feedbackTime != null) && (a.feedbackTime != b.feedbackTime))
                            {
                                return (a.feedbackTime < b.feedbackTime) ? -1 : ((a.feedbackTime > b.feedbackTime) ? 1 : 0);
                            }
                            else
                            {
                                return (a.dateTime < b.dateTime) ? -1 : ((a.dateTime > b.dateTime) ? 1 : 0);
                            }
                        };
                        break; 
                    case "sender":
                        // String.CompareTo orders by the current culture, not by ordinal value.
                        comparer = (a, b) => a.sender.CompareTo(b.sender);
                        break;
                    case "subject":
                        comparer = (a, b) => a.subject.CompareTo(b.subject);
                        break;
                    case "statusToDisplay":
                        comparer = (a, b) => a.statusToDisplay.CompareTo(b.statusToDisplay);
                        break;
                    case "status":
                        comparer = (a, b) => a.status.CompareTo(b.status);
                        break;
                    default:
                        comparer = (a, b) => 0;
                        break;

                };
                return comparer;
            }
        }
    }
}
