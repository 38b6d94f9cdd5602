/*
 * Detects phishing links in mail by hashing host and path combinations with 32-bit xxHash, looking
 * them up in a local table of known link hashes and confirming hits through an online lookup
 * cached per hash. The table is stored in urldb.bin. Start queues loadDBRecords, which rebuilds
 * the maps and then calls updatePhishingDatabase to fetch changes since latestTimeStamp, or to run
 * a full download when the table is empty or an update request does not succeed. A Socket.IO
 * connection pushes further changes into storeDBRecords. Verdicts travel through callbacks:
 * checkURLs starts its result task when the last answer arrives, and FalsePositive withdraws the
 * last hits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using ObveNo;
using ObveNo.Properties;
using AddinExpress.MSO;
using SocketIOClient;
using HtmlAgilityPack;
using K4os.Hash.xxHash;
using BlockingCollectionQueue = ObveNo.userReportsDB.BlockingCollectionQueueForDB;


namespace StopPhishing
{
    /// <summary>
    /// All state is static and shared by socket event threads, timer threads, queued work and
    /// online-lookup continuations. Every change to the two link maps is made under lockDBMT, the
    /// connection flags are mostly changed under lockSocket, and checkHostHashCache is locked on
    /// itself.
    /// </summary>
    internal static class stopPhishing
    {
        /// <summary>
        /// Stop sets this under lockSocket, and OnDisconnected then stops queuing Reconnect.
        /// Nothing in this class sets it back to false, so after Stop only an explicit
        /// connectToPushProxy brings a socket back, such as the one updatePhishingDatabase makes.
        /// </summary>
        private static Boolean shutdown = false;

        /// <summary>
        /// Holds the port last announced by the server in a socketPort record. storeDBRecords
        /// overwrites it only while a socket is connected and the announced value differs, and then
        /// calls Reconnect.
        /// </summary>
        static int socketPort = -1;
        /// <summary>
        /// OnConnected and OnReconnected set socketConnected, and a disconnect or failure clears
        /// it. While socketConnecting is set, connectToPushProxy returns early unless forced, and
        /// OnDisconnected skips queuing Reconnect.
        /// </summary>
        static Boolean  socketConnected=false;
        static Boolean socketConnecting = false;

        /// <summary>
        /// Created by the first setCheckCache call and never replaced. Every 15 minutes it empties
        /// checkedMailIds, whatever the age of the entries.
        /// </summary>
        static System.Timers.Timer clearCacheTimer = null;
        /// <summary>
        /// Highest record time stored so far, kept in user settings. The setter calls Save, so each
        /// assignment is written at once. A value of zero or less means the table was never filled
        /// or was reset, and updatePhishingDatabase then starts a full download.
        /// </summary>
        static double latestTimeStamp
        {
            get { return Settings.Default.latestTimeStamp; }
            set { Settings.Default.latestTimeStamp = value; Settings.Default.Save(); }
        }

        /// <summary>
        /// Time of the last full reset or full download, sent with each update request. The setter
        /// does not call Save, so the value reaches disk with the next Settings.Default.Save, such
        /// as the one in the latestTimeStamp setter.
        /// </summary>
        static double latestResetTimeStamp
        {
            get { return Settings.Default.latestResetTimeStamp; }
            set {  Settings.Default.latestResetTimeStamp = value; }
        }

        // hits database

        static Dictionary<uint, uint[]> hashLinkArray = new Dictionary<uint, uint[]>();
        /// <summary>
        /// hashLinkById maps a link id to its URL hash and is the only map written to urldb.bin.
        /// hashLinkArray above is the reverse index from a URL hash to the link ids filed under it.
        /// loadDBRecords rebuilds it from this map, and CheckHostPathCombination reads it.
        /// </summary>
        static Dictionary<uint, uint> hashLinkById = new Dictionary<uint, uint>();
        /// <summary>
        /// Hits of the most recent checkURLs call that had links, cleared at its start.
        /// FalsePositive reports and withdraws them.
        /// </summary>
        static HashSet<string> lastPhishingUris = new HashSet<string>();
        static HashSet<uint> lastPhishingHash = new HashSet<uint>();
        /// <summary>
        /// URL hashes the user marked as false positives. CheckHostPathCombination skips them even
        /// if an update adds them again. saveDB does not write this set, so it lasts only as long
        /// as the process.
        /// </summary>
        static HashSet<uint> hashLinkFalsePositive = new HashSet<uint>();

        /// <summary>
        /// lockDBMT guards the link maps and the write of urldb.bin. lockSocket guards the socket
        /// field and the connection flags.
        /// </summary>
        static readonly object lockDBMT = new object();
        static readonly object lockSocket = new object();

        /// <summary>
        /// Mail id of the last setCheckCache call. FalsePositive rewrites that entry as clean and
        /// then clears this field.
        /// </summary>
        static string lastMailIdChecked = null;

        /// <summary>
        /// Online lookup answers keyed by the URL hash that was looked up. The cache is emptied
        /// whenever the table changes, so later checks fetch answers again.
        /// </summary>
        static Dictionary<uint, JObject> checkHostHashCache = new Dictionary<uint, JObject>();
        /// <summary>
        /// Per-mail verdicts. AlreadyChecked honours them for 120 seconds, and the timer drops all
        /// of them every 15 minutes.
        /// </summary>
        static Dictionary<string, cachedCheck> checkedMailIds = new Dictionary<string, cachedCheck>();

        /// <summary>
        /// Holds the verdict for one mail and the UTC time it was set. The one-argument constructor
        /// stamps the current time.
        /// </summary>
        internal class cachedCheck
        {
            internal Boolean positive = false;
            internal DateTime dateTime = DateTime.UtcNow;
            public cachedCheck(Boolean positive) { this.positive = positive; }
            public cachedCheck(Boolean positive, DateTime dateTime) { this.positive = positive; this.dateTime = dateTime; }
        }
        /// <summary>
        /// Reports only whether an entry exists, however old it is. Use AlreadyChecked when the
        /// 120-second limit matters.
        /// </summary>
        internal static Boolean CheckedIds(string mailId) { return checkedMailIds.ContainsKey(mailId); }
        /// <summary>
        /// Returns the cached verdict while it is younger than 120 seconds. An older entry is
        /// removed and null is returned, the same as for an unknown id. For example, a verdict
        /// stored at time t is returned up to t+119 s and discarded from t+120 s.
        /// </summary>
        internal static bool? AlreadyChecked(string mailId)
        {
            if (checkedMailIds.TryGetValue(mailId, out cachedCheck cached))
            {
                // check time between DateTime.Now and cached.dateTime
                if ((DateTime.UtcNow - cached.dateTime).TotalSeconds < 120) return cached.positive;
                // delete entry
                else checkedMailIds.Remove(mailId);
            }
            return null;
        }
        /// <summary>
        /// Records the verdict for a mail and remembers that mail as the last one checked. Storing
        /// the same verdict again returns early and keeps the original time, so repeated calls do
        /// not extend its 120-second life. A changed verdict is overwritten with a fresh time. The
        /// clearing timer is started on first use.
        /// </summary>
        internal static void setCheckCache(string mailId, Boolean positive)
        {
            lastMailIdChecked = mailId;
            if (checkedMailIds.TryGetValue(mailId, out cachedCheck cached))
            {
                // nothing to do
                if (cached.positive == positive) return;
                cached.positive = positive;
                cached.dateTime = DateTime.UtcNow;
                checkedMailIds[mailId] = cached;
            }
            else
            {
                checkedMailIds.Add(mailId, new cachedCheck(positive));
            }
            if (clearCacheTimer == null) setClearCacheTimer();
        }
        /// <summary>
        /// The 15-minute timer repeats because AutoReset keeps its default of true. Its Elapsed
        /// handler runs on a thread-pool thread, not on the thread that filled the cache.
        /// </summary>
        static void setClearCacheTimer()
        {
            // setup timer
            if (clearCacheTimer == null)
            {
                clearCacheTimer = new System.Timers.Timer();
                clearCacheTimer.Interval = 900000; // 15 minutes
                clearCacheTimer.Elapsed += new System.Timers.ElapsedEventHandler(clearCheckCache);
                clearCacheTimer.Enabled = true;
            }
        }
        /// <summary>
        /// Drops every cached verdict at once, including ones that are only seconds old.
        /// </summary>
        static void clearCheckCache(Object source, ElapsedEventArgs e)
        {
            checkedMailIds.Clear();
        }

        /// <summary>
        /// Reconnecting goes through the update path. updatePhishingDatabase calls
        /// connectToPushProxy and then asks for the changes missed while offline. If the table is
        /// empty, it starts a full download first.
        /// </summary>
        internal static void Reconnect()
        {
            updatePhishingDatabase();
        }

        /// <summary>
        /// Handlers are detached before DisconnectAsync, so the closing socket's own disconnect
        /// event no longer reaches OnDisconnected and does not queue another Reconnect. The
        /// disconnect is awaited for at most 2 seconds. socketConnecting is cleared first, and
        /// nothing else is done unless socketConnected is set.
        /// </summary>
        internal static void disconnectFromProxy()
        {
            AddinModule.DebugWriteLine("disconnectFromProxy - in - Thread ID " + Thread.CurrentThread.ManagedThreadId, false);
            try
            {
                try
                {
                    lock (lockSocket)
                    {
                        socketConnecting = false;
                        if (socketConnected && socket != null)
                        {
                            deactivateHandlers(socket);
                            socket.DisconnectAsync().Wait(2000);
                            socketConnected = false;
                            AddinModule.DebugWriteLine("disconnectFromProxy - socket disconnected", false);
                        }
                    }
                }
                catch (Exception e)
                {
                    AddinModule.DebugWriteLine("disconnectFromProxy - Exception1:" + e.Message + " Trace:" + e.StackTrace, true);
                    socketConnected = false;
                    socketConnecting = false;
                }
            }
            catch (Exception e)
            {
                AddinModule.DebugWriteLine("disconnectFromProxy - Exception:" + e.Message + " Trace:" + e.StackTrace, true);
            }
        }

        /// <summary>
        /// Events from a SocketIO instance other than the current socket field come from an older
        /// connection. Its handlers are removed and it is told to disconnect, so only the newest
        /// socket changes the flags. For the current socket the flags are set and an update request
        /// is queued, to fetch records pushed while the connection was down.
        /// </summary>
        internal static void OnReconnected(object sender, int e)
        {
            AddinModule.DebugWriteLine(String.Format("SocketIO - RE-CONNECTED - {0} - Thread ID {1}", e, Thread.CurrentThread.ManagedThreadId), false);
            if (socket != sender)
            {
                AddinModule.DebugWriteLine("SocketIO - RE-CONNECTED - sender is not socket, event ignored "+sender.ToString()+" vs "+socket?.ToString(), true);
                deactivateHandlers(sender as SocketIO);
                (sender as SocketIO).DisconnectAsync();
            }
            else
            {
                lock (lockSocket)
                {
                    socketConnected = true;
                    socketConnecting = false;
                }
                BlockingCollectionQueue.Enqueue(updatePhishingDatabase);
            }
        }

        /// <summary>
        /// Uses the same stale-instance filter as OnReconnected. A first connection only sets the
        /// flags and queues no update request.
        /// </summary>
        internal static void OnConnected(object sender, EventArgs e)
        {
            AddinModule.DebugWriteLine(String.Format("SocketIO - CONNECTED - Thread ID {0}", Thread.CurrentThread.ManagedThreadId), false);
            if (socket != sender)
            {
                AddinModule.DebugWriteLine("SocketIO - CONNECTED - sender is not socket, event ignored " + sender?.ToString() + " vs " + socket?.ToString(), true);
                deactivateHandlers(sender as SocketIO);
                (sender as SocketIO).DisconnectAsync();
            }
            else
            {
                lock (lockSocket)
                {
                    socketConnected = true;
                    socketConnecting = false;
                }
            }
        }
        /// <summary>
        /// For the current socket, the connected flag is cleared and a Reconnect is queued. This is
        /// skipped when Stop has set shutdown or when a connection attempt is flagged as under way.
        /// </summary>
        internal static void OnDisconnected(object sender, string e)
        {
            AddinModule.DebugWriteLine(String.Format("SocketIO - DISCONNECTED - {0} - Thread ID {1}", e, Thread.CurrentThread.ManagedThreadId), false);
            if (socket != sender)
            {
                AddinModule.DebugWriteLine("SocketIO - DISCONNECTED - sender is not socket, event ignored " + sender.ToString() + " vs " + socket?.ToString(), true);
                deactivateHandlers(sender as SocketIO);
                (sender as SocketIO).DisconnectAsync();
            }
            else
            {
                lock (lockSocket) socketConnected = false;
                if (shutdown || socketConnecting) return;
                BlockingCollectionQueue.Enqueue(Reconnect);
            }
        }

        /// <summary>
        /// The first event argument must be a JSON object. It is passed unchanged to OnReportUpdate
        /// subscribers, with a null sender.
        /// </summary>
        internal static void OnReportStatus(SocketIOResponse response)
        {
            AddinModule.DebugWriteLine("SocketIO - OnReportStatus", false);
            OnReportUpdate(null, new onReportUpdateEventArgs() { update = JObject.Parse(response.GetValue<Object>(0).ToString()) });
        }
        /// <summary>
        /// This is async void, so the handler returns to the socket at the first await. The old
        /// socket is dropped at once, and a new connection is opened after 30 seconds without the
        /// forceReconnect flag.
        /// </summary>
        internal static async void OnClose(SocketIOResponse response)
        {
            AddinModule.DebugWriteLine("SocketIO - close command received", false);
            disconnectFromProxy();
            socketConnecting = false;
            socketConnected = false;
            await Task.Delay(30000);
            connectToPushProxy();
        }

        /// <summary>
        /// The first argument must be a JSON array of records in the shape storeDBRecords reads.
        /// Parsing and storing are queued instead of running on the socket's callback thread.
        /// Errors are only logged, so a push that fails to parse changes nothing.
        /// </summary>
        internal static void OnUpdates(SocketIOResponse response)
        {
            BlockingCollectionQueue.Enqueue(() =>
            {
                AddinModule.DebugWriteLine("SocketIO - updates event - Thread ID " + Thread.CurrentThread.ManagedThreadId, false);
                try
                {
                    object o = response.GetValue<Object>(0);
                    JArray jsonRes = JArray.Parse(o.ToString());
                    foreach (JObject obj in jsonRes)
                    {
                        AddinModule.DebugWriteLine("SocketIO - item :" + obj.ToString(), false);
                    }
                    storeDBRecords(jsonRes);
                }
                catch (Exception e)
                {
                    AddinModule.DebugWriteLine("SocketIO - updates event - Exception:" + e.Message + " " + e.StackTrace, true);
                }
            });
        }

        /// <summary>
        /// Subscribes the three lifecycle events and the server events updates, reportstatus and
        /// close. Pair it with deactivateHandlers on the same instance; otherwise a discarded
        /// socket keeps these handlers subscribed.
        /// </summary>
        internal static void activateHandlers(SocketIO sock)
        {
            if (sock == null)
            {
                AddinModule.DebugWriteLine("SocketIO - activateHandlers - sock is null", false);
                return;
            }
            sock.OnReconnected += OnReconnected;
            sock.OnConnected += OnConnected;
            sock.OnDisconnected += OnDisconnected;
            sock.On("updates", OnUpdates);
            sock.On("reportstatus", OnReportStatus);
            sock.On("close", OnClose);
        }
        /// <summary>
        /// Undoes activateHandlers. Off removes the handler for each named server event.
        /// </summary>
        internal static void deactivateHandlers(SocketIO sock)
        {
            if (sock == null)
            {
                AddinModule.DebugWriteLine("SocketIO - deactivateHandlers - sock is null", false);
                return;
            }
            sock.OnReconnected -= OnReconnected;
            sock.OnConnected -= OnConnected;
            sock.OnDisconnected -= OnDisconnected;
            sock.Off("updates");
            sock.Off("reportstatus");
            sock.Off("close");
        }

        /// <summary>
        /// Replaces the socket: the previous one is disconnected, a new SocketIO is built and
        /// ConnectAsync starts without being awaited. Success therefore shows only later, through
        /// OnConnected. Handlers are attached before connecting, so the connected event is not
        /// missed. A call while socketConnecting is set returns at once unless forceReconnect is
        /// true.
        /// </summary>
        internal static void connectToPushProxy(Boolean forceReconnect=false)
        {
            try
            {
                AddinModule.DebugWriteLine("connectToPushProxy - in - Thread ID " + Thread.CurrentThread.ManagedThreadId, false);
                if (socketConnecting && !forceReconnect)
                {
                    AddinModule.DebugWriteLine("connectToPushProxy - already connecting", false);
                    return;
                }
                try
                {
                    AddinModule.DebugWriteLine("connectToPushProxy - connecting - Thread ID " + Thread.CurrentThread.ManagedThreadId, false);
                    lock (lockSocket)
                    {
                        socketConnecting = true;
                    }
                    disconnectFromProxy();
                    AddinModule.DebugWriteLine("connectToPushProxy - disconnected", false);

                    // Library-side retries wait 60 seconds at first, at most 600 seconds, for up
                    // to 300 attempts. Each connection attempt times out after 3 seconds.
                    SocketIOOptions SIOoptions = new SocketIOOptions();
                    SIOoptions.Reconnection = true;
                    SIOoptions.ReconnectionDelay = 60000;
                    SIOoptions.ReconnectionDelayMax = 600000;
                    SIOoptions.ReconnectionAttempts = 300;
                    SIOoptions.Path = Resources.ProxyPath != null ? Resources.ProxyPath : "/sync/v4";
                    SIOoptions.ConnectionTimeout = new TimeSpan(0, 0, 3);

                    // The server address and path come from resources, with built-in defaults when
                    // a resource is null.
                    lock (lockSocket)
                    {
                        SIOoptions.AutoUpgrade = true;
                        string server = Resources.ProxyServer != null ? Resources.ProxyServer : "https://push.example";
                        string path = Resources.ProxyPath != null ? Resources.ProxyPath : "/sync/v4";
                        AddinModule.DebugWriteLine("connectToPushProxy - connect at "+server+path, false);
                        socket = new SocketIO(server, SIOoptions);
                    }
                    activateHandlers(socket);
                    socket.ConnectAsync();
                }
                catch (Exception e)
                {
                    AddinModule.DebugWriteLine("connectToPushProxy - Exception:" + e.Message + " " + e.StackTrace , true);
                    socketConnecting = false;
                    socketConnected = false;
                }
            }
            catch (Exception e)
            {
                AddinModule.DebugWriteLine("connectToPushProxy - Exception:" + e.Message + " " + e.StackTrace , true);
                socketConnecting = false;
                socketConnected = false;
            }
        }

        /// <summary>
        /// The current connection. Event handlers compare the sender with this field to ignore
        /// older instances. Start treats a non-null value as already running, and Stop sets it to
        /// null.
        /// </summary>
        static SocketIO socket;



        /// <summary>
        /// Does nothing when the stopPhishing setting is off or a socket already exists. Otherwise
        /// only loadDBRecords is queued. It loads urldb.bin and then chains into
        /// updatePhishingDatabase, which opens the socket.
        /// </summary>
        internal static void Start()
        {
            if (!Settings.Default.stopPhishing)
            {
                AddinModule.DebugWriteLine("stopPhishing.Start - in - Thread Id : " + Thread.CurrentThread.ManagedThreadId, false);
                return;
            }

            AddinModule.DebugWriteLine("stopPhishing.Start - in - Thread Id : " + Thread.CurrentThread.ManagedThreadId, false);
            try
            {
                if (socket!=null) return;
                AddinModule.DebugWriteLine("stopPhishing.Start - latestTimeStamp=" + latestTimeStamp + " lastReset=" + latestResetTimeStamp, false);
                // first, let's load previous records
                BlockingCollectionQueue.Enqueue(loadDBRecords);
                AddinModule.DebugWriteLine("stopPhishing.Start - records loaded", false);
            }
            catch (Exception e)
            {
                AddinModule.DebugWriteLine("stopPhishing.Start - Exception " + e.Message + " " + e.StackTrace, false);
            }
        }

        /// <summary>
        /// Sets shutdown, so later disconnects no longer queue Reconnect. It then waits up to 2
        /// seconds for a connected socket to close and drops the reference. downloadDatabase also
        /// calls this, so after a full download the socket comes back only when the callback
        /// reaches connectToPushProxy.
        /// </summary>
        internal static void Stop()
        {
            try
            {
                AddinModule.DebugWriteLine("Stop - in - Thread Id : " + Thread.CurrentThread.ManagedThreadId, false);
                lock (lockSocket)
                {
                    // we do not try to reset the data base once Stop is requested, StopPhishing is expected to shutdown soon
                    shutdown = true;
                    if (socket != null && socket.Connected) socket.DisconnectAsync().Wait(2000);
                    socket = null;
                }
            }
            catch (Exception e)
            {
                AddinModule.DebugWriteLine("stopPhishing.Stop - Exception:" + e.Message + " Trace:" + e.StackTrace, true);
            }
        }

        // Failed full downloads in a row; after ten the download is given up.
        static int attempts = 0;

        /// <summary>
        /// Downloads the whole table from Resources.UrlDatabase. The request is awaited
        /// synchronously for up to the two-minute client timeout. On a status other than 200 or
        /// 202, the callback is queued after a minute so the caller retries. attempts counts
        /// failures and is reset only by a success. Trace: failures one to ten each schedule a
        /// retry; the eleventh returns without calling back, which ends the chain.
        /// </summary>
        static async void downloadDatabase(Action callback=null)
        {
            Boolean callbacked = false;

            try
            {
                AddinModule.DebugWriteLine("downloadDatabase - download all database- Thread Id : " + Thread.CurrentThread.ManagedThreadId, false);
                Stop();
                var client = new System.Net.Http.HttpClient();
                client.Timeout = TimeSpan.FromMinutes(2);
                var responseTask = client.GetAsync(Resources.UrlDatabase);
                Boolean completed = responseTask.Wait(client.Timeout);
                if ((completed && (responseTask?.IsCompleted ?? false) && responseTask.Result?.StatusCode == System.Net.HttpStatusCode.Accepted) || responseTask.Result?.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    AddinModule.DebugWriteLine("DownloadDatabase - request success", false);
                    attempts = 0;
                    // The body is read here, but parsing and storing are queued. The cache reset,
                    // the latestResetTimeStamp stamp and the callback run in the same queued step,
                    // after storeDBRecords has put the records in the maps and saved them.
                    var content = await responseTask.Result.Content.ReadAsStringAsync();
                    BlockingCollectionQueue.Enqueue(()=>
                    {
                        JArray jsonRes = JArray.Parse(content);
                        storeDBRecords(jsonRes);
                        lock (checkHostHashCache) checkHostHashCache.Clear();
                        latestResetTimeStamp = AddinModule.DateTimeToUnixTimeStamp(DateTime.UtcNow);
                        callbacked = true;
                        callback?.Invoke();
                    });
                }
                else
                {
                    AddinModule.DebugWriteLine("DownloadDatabase - request error :" + responseTask?.Result?.StatusCode, false);
                    if (++attempts > 10) return;
                    // wait a minute, then let the callback try again
                    await Task.Delay(60000);
                    callbacked = true;
                    if (callback != null) BlockingCollectionQueue.Enqueue(callback);
                }
            }
            catch (Exception e)
            {
                AddinModule.DebugWriteLine("DownloadDatabase - Exception:" + e.Message + " Trace:" + e.StackTrace, false);
                // callbacked tells whether a retry was already handed over. Only if it was not
                // does the callback run after a one-minute pause, so an exception does not end the
                // retry chain.
                if (!callbacked) await Task.Delay(60000);
                if (!callbacked) callback?.Invoke();
            }
        }


        /// <summary>
        /// Applies a JSON array of change records to both maps. Each record holds url (the URL
        /// hash), id (the link id), action and time. Each record has its own try, so a malformed
        /// one is logged and skipped. The finally block calls saveDB with the highest time seen, so
        /// the file and latestTimeStamp follow even a partial run.
        /// </summary>
        static void storeDBRecords(JArray recordsArray)
        {
            AddinModule.DebugWriteLine("storeDBRecords - in - Thread Id : " + Thread.CurrentThread.ManagedThreadId, false);

            double _latestTimeStamp = latestTimeStamp;

            try
            {
                Boolean init = false;
                foreach (JObject record in recordsArray)
                {
                    try
                    {
                        // 1st element may be object with socketPort object
                        if (!init && record.Property("socketPort") != null)
                        {
                            // Only the first object that carries socketPort is read as a header.
                            // Once init is set, later objects go to the record branch.
                            int _socketPort = Convert.ToInt32(record.Property("socketPort").Value.ToString());
                            // The port is adopted only while connected. A change calls Reconnect
                            // directly, before the remaining records are applied.
                            if (socketConnected && _socketPort != socketPort)
                            {
                                // port has changed, reconnect
                                socketPort = _socketPort;
                                Reconnect();
                            }
                            init = true;
                        }
                        else
                        {
                            uint urlHash = Convert.ToUInt32(record.Property("url").Value.ToString());
                            uint linkId = Convert.ToUInt32(record.Property("id").Value.ToString());
                            // Only the first character of action is compared: '1' adds, '0'
                            // removes, and any other character changes nothing.
                            char action = record.Property("action").Value.ToString()[0];
                            double timeStamp = Convert.ToDouble(record.Property("time").Value.ToString());
                            uint[] linkIdArray=null;
                            lock(lockDBMT)
                            {
                                switch (action)
                                {
                                    case '1':
                                        // Appends by growing the array by one. Example: H holding
                                        // [5] plus id 9 gives [5, 9]. No duplicate check is made,
                                        // and hashLinkById points the id at H.
                                        if (hashLinkArray.TryGetValue(urlHash, out linkIdArray))
                                        {
                                            Array.Resize(ref linkIdArray, linkIdArray.Length+1);
                                            linkIdArray[linkIdArray.Length-1] = linkId ;
                                            hashLinkArray[urlHash] = linkIdArray;
                                        }
                                        else
                                        {
                                            if (linkIdArray == null) linkIdArray = new uint[0];
                                            Array.Resize(ref linkIdArray, linkIdArray.Length+1);
                                            linkIdArray[0] = linkId;
                                            hashLinkArray[urlHash] =  linkIdArray;
                                        }
                                        hashLinkById[linkId] = urlHash;
                                        break;
                                    case '0':
                                        // Removal works per hash, not per link. Example: with H
                                        // holding [5, 9], a record for id 5 removes ids 5 and 9
                                        // from hashLinkById and removes H from hashLinkArray.
                                        if (hashLinkArray.TryGetValue(urlHash, out linkIdArray))
                                        {
                                            if (linkIdArray != null && linkIdArray.Length > 0)
                                            {
                                                foreach(uint id in linkIdArray) hashLinkById.Remove(id);
                                            }
                                            hashLinkArray.Remove(urlHash);
                                        }
                                        hashLinkArray.Remove(urlHash);
                                        hashLinkById.Remove(linkId);
                                        break;
                                }
                            }
                            // The timestamp advances for every parsed record, even one whose
                            // action is ignored.
                            if (timeStamp > _latestTimeStamp) _latestTimeStamp = timeStamp;
                        }
                    }
                    catch (Exception e)
                    {
                        AddinModule.DebugWriteLine("storeDBRecords - Exception1 :" + e.Message + " " + e.StackTrace, true);
                    }
                }
                // clear cached checks
                lock (checkHostHashCache) checkHostHashCache.Clear();
            }
            catch (Exception e)
            {
                AddinModule.DebugWriteLine("storeDBRecords - Exception2 :" + e.Message + " " + e.StackTrace, true);
            }
            finally
            {
                AddinModule.DebugWriteLine("storeDBRecords - Finished - Number of records ids:"+hashLinkById.Count.ToString()+" hashes:"+hashLinkArray.Count.ToString(), false);
                saveDB(_latestTimeStamp);
            }
        }
        /// <summary>
        /// Disconnects the socket, empties both maps, writes an empty urldb.bin and sets
        /// latestTimeStamp to -1, so the next updatePhishingDatabase starts a full download.
        /// hashLinkFalsePositive and checkHostHashCache are left as they are; the callers clear the
        /// cache themselves.
        /// </summary>
        static void ResetDB()
        {
            try
            {
                AddinModule.DebugWriteLine("ResetDB - in - Thread Id : " + Thread.CurrentThread.ManagedThreadId, false);
                disconnectFromProxy();
                lock (lockDBMT)
                {
                    hashLinkArray.Clear();
                    hashLinkById.Clear();
                }
                latestResetTimeStamp = AddinModule.DateTimeToUnixTimeStamp(DateTime.UtcNow);
                latestTimeStamp = -1;
                saveDB(-1);
            }
            catch (Exception e)
            {
                AddinModule.DebugWriteLine("ResetDB - Exception :" + e.Message + " Trace:" + e.StackTrace, true);
            }
        }
        /// <summary>
        /// Refreshes the table. With latestTimeStamp at zero or below, it starts a full download
        /// that calls this method back once stored. By then storeDBRecords has saved the highest
        /// record time, so the second pass takes the incremental path. Otherwise it makes sure the
        /// socket is up and requests the changes since latestTimeStamp.
        /// </summary>
        static async void updatePhishingDatabase()
        {
            try
            {
                AddinModule.DebugWriteLine("updatePhishingDatabase - in - Thread Id : " + Thread.CurrentThread.ManagedThreadId, false);
                double _lastTimeStamp = latestTimeStamp;
                // never been initialized (should be initialized empty)
                if (_lastTimeStamp <= 0)
                {
                    AddinModule.DebugWriteLine("updatePhishingDatabase - StopPhishing DB has never been initialized or has been resetted - latestTimeStamp=" + _lastTimeStamp, false);
                    downloadDatabase(updatePhishingDatabase);
                    return;
                }

                // check sockets are Connected

                connectToPushProxy();

                var client = new System.Net.Http.HttpClient();
                client.Timeout = TimeSpan.FromMinutes(2);
                // The update address is a format string filled with latestTimeStamp,
                // latestResetTimeStamp and the number of distinct URL hashes, in that order.
                string updateUrl = String.Format(Resources.UrlUpdateStopPhishingPreprod, latestTimeStamp.ToString(), latestResetTimeStamp.ToString(), hashLinkArray.Count);

                try
                {
                    var response = await client.GetAsync(updateUrl);
                    // Statuses 200 and 202 carry change records. 204 leads to a reset and a full
                    // download. Any other status waits one minute and then does the same. An
                    // exception in this block is only logged, and no retry is scheduled from here.
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Accepted:
                        case HttpStatusCode.OK:
                            AddinModule.DebugWriteLine("updatePhishingDatabase - update request success", false);
                            var content = await response.Content.ReadAsStringAsync();
                            BlockingCollectionQueue.Enqueue(() =>
                            {
                                JArray jsonRes = JArray.Parse(content);
                                AddinModule.DebugWriteLine("updatePhishingDatabase - number of records:" + jsonRes.Count.ToString(), false);
                                storeDBRecords(jsonRes);
                            });
                            break;
                        case HttpStatusCode.NoContent:
                            // seems the response is too old, redownload the full base
                            BlockingCollectionQueue.Enqueue(() =>
                            {
                                ResetDB();
                                lock (checkHostHashCache) checkHostHashCache.Clear();
                                downloadDatabase(updatePhishingDatabase);
                            });
                            break;
                        default:
                            AddinModule.DebugWriteLine("updatePhishingDatabase - unexpected response :" + response.StatusCode, false);
                            // wait a minute, and try again
                            await Task.Delay(60000);
                            // redownload the full base
                            BlockingCollectionQueue.Enqueue(() =>
                            {
                                ResetDB();
                                lock (checkHostHashCache) checkHostHashCache.Clear();
                                downloadDatabase(updatePhishingDatabase);
                            });
                            break;
                    }
                }
                catch (Exception e)
                {
                    AddinModule.DebugWriteLine("updatePhishingDatabase - Exception processing update :" + e.Message + " Trace:" + e.StackTrace, true);
                }
            }
            catch (Exception e)
            {
                AddinModule.DebugWriteLine("updatePhishingDatabase - Exception:" + e.Message + " Trace:" + e.StackTrace, true);
            }
        }

        /// <summary>
        /// Loads urldb.bin from the folder of the executing assembly into hashLinkById, rebuilds
        /// hashLinkArray from it and then calls updatePhishingDatabase. A missing, empty or
        /// unreadable file leads instead to ResetDB and a full download, whose callback reaches the
        /// update step. The nested lock(lockDBMT) blocks, and the calls into ResetDB and saveDB
        /// that lock it again, work because Monitor locks are re-entrant on the same thread.
        /// </summary>
        static void loadDBRecords()
        {
            try
            {
                AddinModule.DebugWriteLine("loadDBRecords - in - Thread Id : " + Thread.CurrentThread.ManagedThreadId, false);
                Assembly assembly = Assembly.GetExecutingAssembly();
                Uri assemblyUri = new Uri(assembly.CodeBase);

                string path = Path.GetDirectoryName(assemblyUri.LocalPath) + @"\urldb.bin";
                FileInfo fi = new FileInfo(path);
                if (fi != null && fi.Exists)
                {
                    lock (lockDBMT)
                    {
                        try
                        {
                            using (FileStream f = fi.Open(FileMode.Open))
                            using (BinaryReader reader = new BinaryReader(f))
                            {
                                // read records from bin file: count, then id/hash pairs
                                int count = reader.ReadInt32();
                                // Records go into a new dictionary that replaces hashLinkById only
                                // after the whole file has been read, so a failed read never
                                // leaves a half-filled map.
                                Dictionary<uint, uint> records = new Dictionary<uint, uint>();
                                for (int i = 0; i < count; i++)
                                {
                                    uint linkId = reader.ReadUInt32();
                                    uint urlHash = reader.ReadUInt32();
                                    records[linkId] = urlHash;
                                }
                                // The layout is an Int32 count, then that many pairs of a UInt32
                                // link id and a UInt32 hash, little-endian as BinaryReader reads
                                // them. Example: a count of 3 needs exactly 4 + 3 × 8 = 28 bytes.
                                // A 30-byte file fails here; a 26-byte one fails earlier with an
                                // end-of-stream error.
                                if (f.Position != f.Length) throw new InvalidDataException("urldb.bin has an unexpected format");
                                lock (lockDBMT) hashLinkById = records;
                            }
                        }
                        catch (Exception e)
                        {
                            AddinModule.DebugWriteLine("loadDBRecords - Exception :" + e.Message + " " + e.StackTrace, true);
                            // The using blocks have closed the file before this catch runs, so it
                            // can be deleted. The next saveDB writes a new one.
                            if (fi != null) fi.Delete();
                            lock (lockDBMT) { if (hashLinkById != null) hashLinkById.Clear(); }
                        }
                    }
                }
                else
                {
                    lock (lockDBMT) { if (hashLinkById != null) hashLinkById.Clear(); if (hashLinkArray != null) hashLinkArray.Clear(); }
                }

                lock (lockDBMT)
                {
                    // An empty map here covers a missing file, a file with count 0 and a corrupt
                    // file that was deleted.
                    if (hashLinkById.Count == 0)
                    {
                        AddinModule.DebugWriteLine("loadDBRecords - no records in file", false);
                        ResetDB();
                        lock (checkHostHashCache) checkHostHashCache.Clear();
                        downloadDatabase(updatePhishingDatabase);
                        return;
                    }
                    else
                    {
                        // rebuild hashLinkArray out of hashLinkById
                        try
                        {
                            // Groups link ids by hash. Example: 5→H, 9→H, 7→K gives H:[5, 9] and
                            // K:[7], in the order of the dictionary enumeration. The Contains
                            // check keeps an id from being listed twice under one hash.
                            hashLinkArray.Clear();
                            foreach (KeyValuePair<uint, uint> p in hashLinkById)
                            {
                                uint hash = p.Value;
                                uint[] linkIds = null;
                                if (!hashLinkArray.TryGetValue(hash, out linkIds))
                                {
                                    if (linkIds == null) linkIds = new uint[0];
                                    Array.Resize(ref linkIds, linkIds.Length + 1);
                                    linkIds[0] = p.Key;
                                    hashLinkArray[hash] = linkIds;
                                }
                                else
                                {
                                    if (!linkIds.Contains(p.Key))
                                    {
                                        Array.Resize(ref linkIds, linkIds.Length + 1);
                                        linkIds[linkIds.Length - 1] = p.Key;
                                    }
                                    hashLinkArray[hash] = linkIds;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            AddinModule.DebugWriteLine("loadDBRecords - Exception1 :" + e.Message + " Trace:" + e.StackTrace, true);
                        }

                        AddinModule.DebugWriteLine("loadDBRecords - Number of records - ids: " + hashLinkById.Count + " hashes: " + hashLinkArray.Count, false);
                    }
                }
                AddinModule.DebugWriteLine("loadDBRecords - Finished - will launch update", false);
                updatePhishingDatabase();
            }
            catch (Exception e)
            {
                AddinModule.DebugWriteLine("loadDBRecords - Exception2 :" + e.Message + " Trace:" + e.StackTrace, true);
            }
        }
        /// <summary>
        /// Overwrites urldb.bin in the format loadDBRecords reads. The write runs under lockDBMT,
        /// so the map cannot change between the count and the pairs. latestTimeStamp is set only
        /// after the records are flushed. If writing throws, the previous timestamp stays, so the
        /// stored time does not run ahead of the file.
        /// </summary>
        static void saveDB(double _latestTimeStamp)
        {
            try {
                try
                {
                    AddinModule.DebugWriteLine("saveDB - in - Thread Id : " + Thread.CurrentThread.ManagedThreadId, false);
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    Uri assemblyUri = new Uri(assembly.CodeBase);

                    string path = Path.GetDirectoryName(assemblyUri.LocalPath) + @"\urldb.bin";
                    FileInfo fi = new FileInfo(path);
                    using (FileStream f = fi.Open(FileMode.Create))
                    using (BinaryWriter writer = new BinaryWriter(f))
                    {
                        lock (lockDBMT)
                        {
                            writer.Write(hashLinkById.Count);
                            foreach (KeyValuePair<uint, uint> record in hashLinkById)
                            {
                                writer.Write(record.Key);
                                writer.Write(record.Value);
                            }
                            writer.Flush();
                            latestTimeStamp = _latestTimeStamp;
                        }
                    }
                }
                catch (Exception e)
                {
                    AddinModule.DebugWriteLine("saveDB - Exception :" + e.Message + " " + e.StackTrace, true);
                }
            }
            finally
            {
                AddinModule.DebugWriteLine("saveDB - Finished", false);
            }
        }

        internal static string normalizeHostName(string hostname)
        {
            try
            {
                string _hostname = WebUtility.HtmlDecode(hostname);

                while (_hostname != WebUtility.HtmlDecode(_hostname)) _hostname = WebUtility.HtmlDecode(_hostname);

                _hostname = _hostname.Trim(" ".ToCharArray());
                _hostname = Regex.Replace(_hostname, @"([^:]*:[\/]{ 1,2})(.*)", @"$2", RegexOptions.IgnoreCase | RegexOptions.ECMAScript);
                _hostname = _hostname.Trim(".".ToCharArray());
                _hostname = _hostname.ToLower();
                _hostname = Regex.Replace(_hostname, @"^www\.", "", RegexOptions.IgnoreCase | RegexOptions.ECMAScript);
                _hostname = WebUtility.HtmlEncode(_hostname);
                return _hostname;
            }
            catch (Exception e)
            {
                AddinModule.DebugWriteLine("normalizeHostName - Exception:" + e.Message + " Trace:" + e.StackTrace, true);
                return hostname;
            }
        }

        /// <summary>
        /// Confirms a local hit online. The host hash is XXH32 over the ASCII bytes of the
        /// normalized host. The JSON for urlHash comes from checkHostHashCache, or from a GET to
        /// Resources.UrlCheckHostHash with the hash appended. Its hostname array lists objects with
        /// hash32_hostname and, optionally, hash32_url. urlHash is reported when the host hash
        /// matches and there is no hash32_url, or when hash32_url contains hashFullCanonLink.
        /// Otherwise 0 is reported.
        /// </summary>
        internal static async void checkHostHash(string _hostname, uint urlHash, uint hashFullCanonLink, Action<uint> onPhishingCallback)
        {
            try
            {

                AddinModule.DebugWriteLine("checkHostHash - in - Thread Id : " + Thread.CurrentThread.ManagedThreadId, false);

                string hostname = normalizeHostName(_hostname);

                var hasher = new XXH32();
                byte[] input = Encoding.ASCII.GetBytes(hostname);
                hasher.Update(input, 0, input.Length);
                uint hostHash = hasher.Digest();
                Boolean hostHashMatching = false;


                JObject previousResponse;
                Boolean previousResponseExists;
                lock (checkHostHashCache)
                {
                    previousResponseExists = checkHostHashCache.TryGetValue(urlHash, out previousResponse);
                }
                // The cached answer is judged exactly like a fresh one. The finally block reports
                // 0 when nothing matched, including after an exception.
                if (previousResponseExists)
                {
                    AddinModule.DebugWriteLine("checkHostHash got info from Cache"+previousResponse?.ToString(), false);

                    // use cache
                    try
                    {
                        // load body and check
                        if (previousResponse != null)
                        {
                            var hostnameProp = previousResponse.Property("hostname");
                            JArray hostnameArray = (JArray)hostnameProp.Value;
                            foreach (JObject prevHostnameHash in hostnameArray)
                            {
                                try
                                {
                                    // The cast to uint throws for values outside its range. The
                                    // inner catch then logs that entry and moves on to the next
                                    // one.
                                    if ((uint)prevHostnameHash.Property("hash32_hostname").Value == hostHash)
                                    {
                                        // do we have information on the url as well?
                                        if (prevHostnameHash.TryGetValue("hash32_url", out JToken hash32_url))
                                        {
                                            AddinModule.DebugWriteLine("checkHostHash - Grey listed hostname in cache - hashFullCanonLink:" + hashFullCanonLink, false);
                                            JArray hash32_url_Array = JArray.FromObject(hash32_url);

                                            foreach (JValue hash32Url in hash32_url_Array)
                                            {
                                                if (hash32Url.Value<uint>() == hashFullCanonLink)
                                                {
                                                    AddinModule.DebugWriteLine("checkHostHash - Phishing URL confirmed with hostname hash " + hostname + " " + hostHash + " " + urlHash + " " + prevHostnameHash.ToString(), false);
                                                    hostHashMatching = true;
                                                    onPhishingCallback(urlHash);
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            AddinModule.DebugWriteLine("checkHostHash - Phishing URL confirmed with hostname hash " + hostname + " " + hostHash + " " + urlHash + " " + prevHostnameHash.ToString(), false);
                                            hostHashMatching = true;
                                            onPhishingCallback(urlHash);
                                        }
                                    }
                                    if (hostHashMatching) break;
                                }
                                catch (Exception el)
                                {
                                    if (hostHashMatching) break;
                                    AddinModule.DebugWriteLine("checkHostHash - Exception in loop:" + el.Message + " " + el.StackTrace, true);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        AddinModule.DebugWriteLine("checkHostHash - Exception:" + e.Message + " " + e.StackTrace, true);
                    }
                    finally
                    {
                        if (!hostHashMatching) onPhishingCallback(0);
                    }
                }
                else
                { 

                    var client = new System.Net.Http.HttpClient();
                    client.Timeout = TimeSpan.FromMinutes(2);
                    string url = Resources.UrlCheckHostHash + urlHash;

                    // The Valbemex-id header carries Settings.Default.GadgetID on the lookup
                    // request.
                    client.DefaultRequestHeaders.Add("Valbemex-id", Settings.Default.GadgetID);

                    // This is async void, so the caller gets control back at this await. The
                    // callback then runs on whatever thread the continuation resumes on, which is
                    // why checkURLs locks inside its callback.
                    var response = await client.GetAsync(url);   
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Accepted:
                        case HttpStatusCode.OK:
                            AddinModule.DebugWriteLine("checkHostHash - check hash request success", false);

                            try
                            {
                                var content = await response.Content.ReadAsStringAsync();
                                JObject JSONresponse = JObject.Parse(content);
                                // Only a non-empty object is cached, and it replaces any earlier
                                // entry for the same hash. An empty answer is not cached and ends
                                // as 0 through the finally block.
                                if (JSONresponse != null && JSONresponse.Count > 0)
                                {
                                    // do we already have this in cache?
                                    lock (checkHostHashCache)
                                    {
                                        try
                                        {
                                            if (checkHostHashCache.ContainsKey(urlHash)) checkHostHashCache.Remove(urlHash);
                                            checkHostHashCache.Add(urlHash, JSONresponse);
                                        }
                                        catch { }
                                    }

                                    var hostnameProp = JSONresponse.Property("hostname");
                                    JArray hostnameArray = (JArray)hostnameProp.Value;
                                    foreach (JObject hostnameHash in hostnameArray)
                                    {
                                        if ((uint)hostnameHash.Property("hash32_hostname").Value == hostHash)
                                        {
                                            // do we have information on the url as well?
                                            if (hostnameHash.TryGetValue("hash32_url", out JToken hash32_url))
                                            {
                                                AddinModule.DebugWriteLine("checkHostHash - Grey listed hostname - hashFullCanonLink:" + hashFullCanonLink, false);
                                                JArray hash32_url_Array = JArray.FromObject(hash32_url);
                                                foreach (JValue hash32Url in hash32_url_Array)
                                                {
                                                    AddinModule.DebugWriteLine("checkHostHash - Phishing URL confirmed with hostname hash " + hostname + " " + hostHash + " " + urlHash + " " + JSONresponse.ToString(), false);
                                                    if (hash32Url.Value<uint>() == hashFullCanonLink)
                                                    {
                                                        hostHashMatching = true;
                                                        onPhishingCallback(urlHash);
                                                        break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                AddinModule.DebugWriteLine("checkHostHash - Phishing URL confirmed with hostname hash " + hostname + " " + hostHash + " " + urlHash + " " + JSONresponse.ToString(), false);
                                                hostHashMatching = true;
                                                onPhishingCallback(urlHash);
                                            }
                                        }
                                        else
                                            AddinModule.DebugWriteLine("checkHostHash - Phishing URL NOT CONFIRMED with hostname hash " + hostname + " " + hostHash + " " + urlHash + " " + JSONresponse.ToString(), false);
                                        if (hostHashMatching) break;
                                    }
                                }

                            }
                            catch (Exception e)
                            {
                                AddinModule.DebugWriteLine("checkHostHash - Exception after check hash request:" + e.Message + " " + e.StackTrace, true);
                            }
                            finally
                            {
                                response = null;
                                if (!hostHashMatching) onPhishingCallback(0);
                            }
                            break;
                        // Any status other than 200 or 202 counts as clean and is not cached.
                        default:
                            AddinModule.DebugWriteLine("checkHostHash - unexpected response :" + response.StatusCode, false);
                            onPhishingCallback(0);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure outside the inner handlers, such as a network error on the request,
                // counts as clean.
                AddinModule.DebugWriteLine("checkHostHash : Exception calling StopPhishing API :" + e.Message, false);
                onPhishingCallback(0);
                return;
            }
        }

        /// <summary>
        /// Computes XXH32 over the ASCII bytes of the string. Characters outside ASCII are encoded
        /// as '?', so strings that differ only in those characters hash alike. A failure returns 0,
        /// the same value the callbacks use for clean.
        /// </summary>
        static uint XXH(string stringForHash)
        {
            try
            {
                var hasher = new XXH32();
                byte[] input = Encoding.ASCII.GetBytes(stringForHash);
                hasher.Update(input, 0, input.Length);
                return hasher.Digest();
            }
            catch (Exception e)
            {
                AddinModule.DebugWriteLine("XXH : Exception :" + e.Message, false);
                return 0;
            }
        }

        // this method:
        // - loop over possible hostnames (1234.56.789 -> 56.789 -> 789)
        // - if any combination of host/path are found in hashLinkArray, then
        // we call checkHostHash (an async function), which
        // itself ask StopPhishing backend for check
        // result are on checkHostHash
        static Boolean CheckHostPathCombination(string hostname, Boolean ipv4v6Addr, string port, string path, string query, Action<uint> onPhishingCallback)
        {
            // The result reaches onPhishingCallback. A hit hands the callback to checkHostHash,
            // which answers later, while every miss path answers 0 itself. The return value only
            // says whether an online lookup was started.
            AddinModule.DebugWriteLine("CheckHostPathCombination - in - Thread Id : " + Thread.CurrentThread.ManagedThreadId, false);
            try
            {
                path = path.Trim(" ".ToArray());
                // trailingSlash records whether the original path ended in '/'. The full-length
                // candidate keeps that ending, and every shorter candidate ends in '/'.
                string trailingSlash = (path != null && Regex.IsMatch(path, @"/$", RegexOptions.IgnoreCase)) ? "/" : "";

                // A host without a dot is never checked and answers clean at once.
                myArray hostnameArray = new myArray(hostname.Split('.'));
                if (hostnameArray.Length <= 1)
                {
                    onPhishingCallback(0);
                    // Clearing the parameter tells the catch block below that an answer was
                    // already given, so it does not call back a second time.
                    onPhishingCallback = null;
                    return false;
                }
                // A non-default port becomes part of every hashed string, for example ':8443'. An
                // empty port adds nothing.
                port = (port != null && port.Length > 0) ? ":" + port : "";

                uint hashCanonLink;

                string stringForHashFullLink = Regex.Replace(hostname, @"^www\.", "", RegexOptions.IgnoreCase) + port + path + query;
                uint hashFullCanonLink = XXH(stringForHashFullLink);
                while (hostnameArray.Length > 1)
                {
                    var hostnameString = hostnameArray.Join(".");
                    // When there is a query, the exact host + port + path + query string is tried
                    // first for each host suffix.
                    if (query.Length > 0)
                    {
                        hashCanonLink = XXH(hostnameString + port + path + query);
                        if (hashLinkArray.ContainsKey(hashCanonLink) && !hashLinkFalsePositive.Contains(hashCanonLink))
                        {
                            AddinModule.DebugWriteLine("Hash for " + hostnameString + port + path + query + " = " + hashCanonLink, false);
                            checkHostHash(hostname, hashCanonLink, hashFullCanonLink, onPhishingCallback);
                            return true;
                        }
                    }
                    // try multiple combinations up to 3 iterations
                    myArray pathArray = new myArray(path.Split('/'));
                    // remove leading and trailing empty path
                    if (pathArray.First().Length == 0) pathArray.Shift();
                    if (pathArray.Last().Length == 0) pathArray.Pop();
                    // Candidates run from the full path down to '/'. Trace for '/a/b/c/d/e': that
                    // string first; a cut to three segments gives '/a/b/c/'; pops then give
                    // '/a/b/', '/a/' and finally '/'. Count is then 0 and the break ends the loop,
                    // since the loop condition alone never does.
                    while (pathArray.Count >= 0)
                    {
                        string pathString = "/" + pathArray.Join('/');
                        if (pathString.Length == path.Length) pathString += trailingSlash; else pathString += "/";
                        // An empty segment list gives '//' once the slash is added. This check
                        // collapses that, and any run of slashes, to '/'.
                        if (Regex.IsMatch(pathString, @"^/*$", RegexOptions.ECMAScript)) pathString = "/";
                        hashCanonLink = XXH(hostnameString + port + pathString);
                        if (hashLinkArray.ContainsKey(hashCanonLink) && !hashLinkFalsePositive.Contains(hashCanonLink))
                        {
                            checkHostHash(hostnameString, hashCanonLink, hashFullCanonLink, onPhishingCallback);
                            AddinModule.DebugWriteLine("URL : " + hostnameString + port + pathString + " hashFullCanonLink=" + hashFullCanonLink + " , hashCanonLink=" + hashCanonLink + " probably phishing", false);
                            return true;
                        }
                        else
                        {
                            AddinModule.DebugWriteLine("URL : " + hostnameString + port + pathString + " hashFullCanonLink=" + hashFullCanonLink + " , hashCanonLink=" + hashCanonLink + " not phishing", false);
                        }
                        if (pathArray.Count == 0) break;
                        // More than three segments are cut to the first three in one step. Three
                        // or fewer lose the last segment at each step.
                        if (pathArray.Count > 3) pathArray.Splice(3); else pathArray.Pop();
                    }
                    // IPV4 and IPV6 have no subdomains, just check IP/path combination, do not try to cycle subdomains 
                    if (ipv4v6Addr)
                    {
                        onPhishingCallback(0);
                        onPhishingCallback = null;
                        return false;
                    }
                    // When there are more than five labels, they are cut to the last five in one
                    // step; otherwise the first label is dropped. Trace for a.b.c.d.e.f.com: that
                    // host, then c.d.e.f.com, d.e.f.com, e.f.com and f.com. A single label such as
                    // com is never tried.
                    if (hostnameArray.Length > 5) hostnameArray = hostnameArray.Splice(-5, 5); else hostnameArray.Shift();
                }
                onPhishingCallback(0);
                onPhishingCallback = null;
                return false;
            }
            catch (Exception e)
            {
                AddinModule.DebugWriteLine("CheckHostPathCombination - Exception:" + e.Message + " Trace:" + e.StackTrace, true);
                if (onPhishingCallback!=null) onPhishingCallback(0);
                return false;
            }
        }

        /// <summary>
        /// Parses one link and passes its host, port, path and query to CheckHostPathCombination.
        /// The answer arrives through onPhishingCallback. Surrounding whitespace and '&gt;'
        /// characters are trimmed first. Only schemes that begin with http are checked; other
        /// schemes, and strings that fail to parse, answer 0.
        /// </summary>
        internal static void checkURL(string uriString, Action<uint> onPhishingCallback)
        {
            // called stays true until the callback has been handed on. An exception from parsing
            // therefore still produces an answer of 0, while an exception after the hand-off does
            // not produce a second answer.
            Boolean called = true;
            try
            {
                uriString = uriString.Trim();
                uriString = uriString.Trim(">".ToCharArray());
                AddinModule.DebugWriteLine("checkURL - in - Thread Id : " + Thread.CurrentThread.ManagedThreadId + " Check:" + uriString, false);
                Uri uri = new Uri(uriString);
                if (uri != null)
                {
                    if (Regex.IsMatch(uri.Scheme, @"^https?", RegexOptions.IgnoreCase))
                    {
                        var hostname = uri.Host;
                        // Only IPv4 hosts are flagged as addresses. The flag stops
                        // CheckHostPathCombination from stripping labels.
                        Boolean ipv4Addr = uri.HostNameType == UriHostNameType.IPv4;

                        // The port is kept only when it is not the scheme's default: https on 443
                        // gives an empty port, and https on 8443 gives '8443'. AbsolutePath is the
                        // escaped path, and Query starts with '?' when present.
                        string port = uri.Port > 0 ? uri.Port.ToString() : "";
                        if (uri.IsDefaultPort) port = "";
                        string path = uri.AbsolutePath;
                        string query = uri.Query;
                        called = false;
                        CheckHostPathCombination(hostname, ipv4Addr, port, path, query, onPhishingCallback);
                    }
                    else
                    {
                        // invalid scheme - no phishing threat for us
                        called = false;
                        onPhishingCallback(0);
                    }
                }
                else
                {
                    // undecodable link - no phishing threat for us
                    called = false;
                    onPhishingCallback(0);
                }
            }
            catch (Exception e)
            {
                AddinModule.DebugWriteLine("checkURL - Got Exception " + e.Message, true);
                if (called) onPhishingCallback(0);
            }
        }

        
        /// <summary>
        /// Wraps checkURLs in a blocking call whose set argument serves as both input and output.
        /// </summary>
        internal class AsyncURLChecker
        {
            /// <summary>
            /// Has the same signature as URLsChecker.
            /// </summary>
            public delegate void AsyncMethodCheckURLs(HashSet<string> reports);

            /// <summary>
            /// Replaces the content of urls with the links judged phishing. With the setting off,
            /// it returns at once and leaves the set as given. With an empty table, after an
            /// exception, or after 20 seconds without a result, it empties the set. The result
            /// callback clears timeout; it runs inside the task that Wait observes.
            /// </summary>
            internal void URLsChecker(HashSet<string> urls)
            {
                if (!Settings.Default.stopPhishing) return;

                Boolean timeout = true;
                AddinModule.DebugWriteLine("URLsChecker - thread id:" + Thread.CurrentThread.ManagedThreadId,false);
                if (hashLinkArray == null || hashLinkArray.Count == 0 || hashLinkById == null || hashLinkById.Count == 0)
                {
                    AddinModule.DebugWriteLine("URLsChecker - DB is not initialized", false);
                    urls.Clear();
                    return;
                }
                try
                {
                    var checker = stopPhishing.checkURLs(urls, (HashSet<string> phishingURLs) =>
                    {
                        timeout = false;
                        AddinModule.DebugWriteLine("URLsChecker - got result - thread id:" + Thread.CurrentThread.ManagedThreadId, false);
                        urls.Clear();
                        urls.UnionWith(phishingURLs);
                        phishingURLs = null;
                    });

                    checker.Wait(20000);
                    if (timeout)
                    {
                        urls.Clear(); // nothing to report
                        AddinModule.DebugWriteLine("URLsChecker - Got Timeout checking URLs", false);
                    }
                }
                catch (Exception e)
                {
                    AddinModule.DebugWriteLine("URLsChecker - Exception:" + e.Message, false);
                    urls.Clear(); // nothing to report
                }
                AddinModule.DebugWriteLine("URLsChecker - thread id:" + Thread.CurrentThread.ManagedThreadId + " - finished", false);
            }

        }

        /// <summary>
        /// Checks every link and collects the hits. The returned task is created unstarted; its
        /// body calls onPhishingCallback with the hit set. The answer that brings expecting to zero
        /// starts it, so waiting on the task means waiting for all answers. An empty input starts
        /// it at once with an empty set. Setting expecting to -1 after Start keeps the task from
        /// being started twice, which would throw.
        /// </summary>
        internal static Task<HashSet<String>> checkURLs(HashSet<string> uriStringArray, Action<HashSet<String>> onPhishingCallback)
        {
            HashSet<String> phishingUris = new HashSet<String>();
            Task<HashSet<String>> t = new Task<HashSet<string>>(() =>
            {
                    onPhishingCallback(phishingUris);
                    return phishingUris;
            });
            AddinModule.DebugWriteLine("checkURLs - in - Thread Id : " + Thread.CurrentThread.ManagedThreadId, false);
            if (uriStringArray.Count == 0)
            {
                t.Start();
                return t;
            }

            // The last-hit sets are reset only when there are links to check.
            lastPhishingUris.Clear();
            lastPhishingHash.Clear();
            Boolean phishingDetected = false;
            int expecting = uriStringArray.Count;
            // The loop walks a copy: the last callback hands the result on, and the caller then
            // refills the set it passed in, maybe before this loop has ended.
            foreach (string originalUri in uriStringArray.ToList())
            {
                try
                {
                    string inspectedUri;
                    inspectedUri = Regex.Replace(originalUri, @"^https://.*?\.safelinks\.protection\.outlook\.com/\?url=", "", RegexOptions.IgnoreCase | RegexOptions.ECMAScript);
                    // remove &data=xxxx part
                    if (Regex.IsMatch(originalUri, @"^https://.*?\.safelinks\.protection\.outlook\.com/\?url=")) inspectedUri = Regex.Replace(inspectedUri, @"(&amp;|&)data=.*", "");

                    string decodedUri = WebUtility.UrlDecode(inspectedUri);
                    // If decoding yields null or an empty string, the undecoded text is kept.
                    if (decodedUri != null && decodedUri.Length > 0) { inspectedUri = decodedUri; decodedUri = null; }

                    Action<uint> onAnswer = (uint hash) =>
                    {
                        // Online lookups call back from pool threads of their own, maybe at the
                        // same time: one callback at a time counts and adds.
                        lock (phishingUris)
                        {
                            expecting--;
                            if (hash != 0)
                            {
                                phishingDetected = true;
                                // The unwrapped, decoded link is recorded instead of the wrapper
                                // text, so the results and the FalsePositive report use that form.
                                phishingUris.Add(inspectedUri);
                                lastPhishingUris.Add(inspectedUri);
                                lastPhishingHash.Add(hash);
                                AddinModule.DebugWriteLine("checkURLs - PHISHING DETECTED - URL : " + inspectedUri, false);
                            }
                            if (expecting==0)
                            {
                                expecting = -1;
                                t.Start();
                            }
                        }
                    };
                    // An empty link has nothing to check: it counts as a clean answer.
                    if (inspectedUri.Length > 0) checkURL(inspectedUri, onAnswer); else onAnswer(0);
                }
                catch (Exception e)
                {
                    AddinModule.DebugWriteLine("checkURLs - Got Exception " + e.Message + " " + e.StackTrace, true);
                    if (expecting == 0)
                    {
                        expecting = -1;
                        t.Start();
                    }
                }
            }
            return t;
        }
    


        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check.
        /// OnReportStatus raises OnReportUpdate with the server's JSON object.
        /// </summary>
        internal static event EventHandler<onReportUpdateEventArgs> OnReportUpdate = delegate { };
        internal class onReportUpdateEventArgs : EventArgs
        {
            public JObject update;
            public onReportUpdateEventArgs() : base() { }
        }

        internal static event EventHandler<onPhishingEventArgs> OnPhishingDetected = delegate { };
        internal class onPhishingEventArgs : EventArgs
        {
            public UInt32 hash;
            public onPhishingEventArgs() : base() { }
        }

        /// <summary>
        /// A small list with JavaScript-style array operations over a LinkedList, used to walk host
        /// labels and path segments. Pop, Shift, First and Last return null on an empty list. Count
        /// and Length return the same value.
        /// </summary>
        internal class myArray
        {
            LinkedList<string> t;
            internal int Count { get { return t.Count; } }
            internal int Length { get { return t.Count; } }
            internal myArray(string[] s)
            {
                t = new LinkedList<String>(s);
            }
            internal string Pop()
            {
                if (t == null || t.Count == 0) return null;
                string ret = t.Last.Value;
                t.RemoveLast();
                return ret;
            }
            internal string Shift()
            {
                if (t == null || t.Count == 0) return null;
                string ret = t.First.Value;
                t.RemoveFirst();
                return ret;
            }
            /// <summary>
            /// Returns null when index is at or past the end.
            /// </summary>
            internal string ElementAt(int index)
            {
                if (t == null || index+1 > t.Count) return null;
                return t.ElementAt(index);
            }
            internal string First()
            {
                if (t == null || t.Count == 0) return null;
                return t.First.Value;
            }
            internal string Last()
            {
                if (t == null || t.Count == 0) return null;
                return t.Last.Value;
            }
            internal string Join(string c)
            {
                if (t == null) return "";
                return string.Join(c, t);
            }
            internal string Join(char c)
            {
                if (t == null) return "";
                return string.Join(c.ToString(), t);
            }
            /// <summary>
            /// Removes nbElement items starting at position start and returns them as a new
            /// myArray, leaving the rest in this one. A negative start counts from the end, -1 for
            /// nbElement means up to the end, and a count that runs past the end is clipped.
            /// Example: on [a, b, c, d, e], Splice(3) returns [d, e] and leaves [a, b, c].
            /// </summary>
            internal myArray Splice(int start, int nbElement=-1)
            {
                if (t == null) return new myArray(new string[] { });
                if (nbElement == -1) nbElement = t.Count;
                if (start < 0) start = t.Count + start;
                if (start + nbElement > t.Count) nbElement = t.Count - start;
                string[] r = new ArraySegment<string>(t.ToArray(), start, nbElement).ToArray();
                // Each pass removes the node now at position start, because the list closes up
                // after every removal.
                for (int i = 0; i < nbElement; i++)
                {
                    if (start < t.Count)
                    {
                        // by position: Remove(value) would drop an earlier equal item
                        LinkedListNode<string> node = t.First;
                        for (int j = 0; j < start; j++) node = node.Next;
                        t.Remove(node);
                    }
                }
                return new myArray(r);
            }
        }

        /// <summary>
        /// Withdraws the hits of the last checkURLs call when the user reports them as false
        /// positives. Nothing happens when there were no hits. Otherwise, on the thread pool, it
        /// marks the last checked mail clean with a fresh time. It then removes each hit hash and
        /// its link ids, adds the hash to hashLinkFalsePositive, saves the file and posts a JSON
        /// report to Resources.UrlFalsePositive.
        /// </summary>
        internal static void FalsePositive()
        {
            if (lastPhishingUris.Count == 0) return;
            Task.Run(async () =>
            {
                try
                {
                    // remove the key from the hash, and remove the related URI from the data base
                    if (lastMailIdChecked!=null)
                    {
                        checkedMailIds[lastMailIdChecked] = new cachedCheck(false);
                        lastMailIdChecked = null;
                    }
                    foreach (uint hash in lastPhishingHash)
                    {
                        uint[] ids;
                        // under the database lock, like every other change of the maps
                        lock (lockDBMT)
                        if (hashLinkArray.TryGetValue(hash, out ids))
                        {
                            // The ids filed under the hash are removed from hashLinkById, which is
                            // the map saveDB writes, so the entry stays gone after a restart.
                            if (ids.Length > 0)
                            {
                                AddinModule.DebugWriteLine("FalsePositive - will remove hashes from hashLinkById, number is "+ids.Length, false);
                                foreach (uint id in ids)
                                {
                                    hashLinkById.Remove(id);
                                }
                            }
                            else
                                AddinModule.DebugWriteLine("FalsePositive - no ids found for hash "+ hash, false);

                            hashLinkArray.Remove(hash);
                            hashLinkFalsePositive.Add(hash);
                        }
                        else AddinModule.DebugWriteLine("FalsePositive - hash not found in hashLinkArray :" + hash, false);


                        // saveDB keeps the current latestTimeStamp. It runs once per hash,
                        // including hashes that were not found.
                        saveDB(latestTimeStamp);
                        ids = null;
                    }

                    //////////// send Request REST /////////////////
                    JObject falsePositiveReport = new JObject();
                    // The report body holds phishingLinks with the unwrapped links, phishingHashes
                    // with the hashes, and falsePositiveEmail set to true.
                    falsePositiveReport.Add("phishingLinks", new JArray(lastPhishingUris));
                    falsePositiveReport.Add("phishingHashes", new JArray(lastPhishingHash));
                    falsePositiveReport.Add("falsePositiveEmail", true);


                    var client = new System.Net.Http.HttpClient();
                    client.Timeout = TimeSpan.FromMinutes(2);
                    var contentToSend = new StringContent(falsePositiveReport.ToString(), Encoding.UTF8, "application/json");
                    // The x-user-agent header names the add-in and the host application with its
                    // version.
                    string xUserAgent = "Plugin Outlook - Version " + AddinModule.CurrentInstance.AddinName + " Webmail none - " + Application.ProductName + " v" + Application.ProductVersion;
                    client.DefaultRequestHeaders.Add("x-user-agent", xUserAgent);

                    AddinModule.DebugWriteLine("FalsePositive - request content : " + falsePositiveReport.ToString(), false);
                    try
                    {
                        var response = await client.PostAsync(Resources.UrlFalsePositive, contentToSend);
                        if (response.StatusCode == HttpStatusCode.Accepted || response.StatusCode == HttpStatusCode.OK)
                        {
                            AddinModule.DebugWriteLine("FalsePositive - request success", false);
                        }
                        else
                        {
                            AddinModule.DebugWriteLine("FalsePositive - request error :" + response.StatusCode, false);
                        }
                    }
                    catch (Exception e)
                    {
                        AddinModule.DebugWriteLine("FalsePositive - Exception:" + e.Message + " " + e.StackTrace, true);
                    }
                }
                catch (Exception e)
                {
                    AddinModule.DebugWriteLine("FalsePositive - Exception:" + e.Message + " Trace:" + e.StackTrace, true);
                }
            });
        }
    }
}
