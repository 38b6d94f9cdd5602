/*
 * Runs the add-in inside the mail client. Startup shows a reminder when one is due, creates the
 * report store and starts a daily version check; shutdown disposes the store. Selecting a mail
 * collects its link targets and checks them on a pool thread. Back on the UI thread, it warns if
 * any links are left and lets the user report a false positive. The ribbon buttons open the
 * settings dialog and one shared reports window. Log lines go to a file beside the assembly,
 * behind a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using ObveNo.Properties;
using StopPhishing;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ObveNo
{
    /// <summary>
    /// The add-in module that the mail client loads.
    /// </summary>
    public partial class AddinModule : ADXAddinModule
    {
        /// <summary>
        /// Serializes appends to the log file across all threads that log.
        /// </summary>
        private static readonly object logLock = new object();

        // Checks the version service: at startup, then every day.
        internal static System.Windows.Forms.Timer timerOnUpdate = new System.Windows.Forms.Timer();

        /// <summary>
        /// Created at startup and disposed at shutdown; the tests see the sync stop once it is
        /// disposed.
        /// </summary>
        private userReportsDB reportsDB;

        /// <summary>
        /// Runs once per process, so each new module instance does not add another Tick handler; 24
        /// × 60 × 60 × 1000 = 86,400,000 ms, one day.
        /// </summary>
        static AddinModule()
        {
            timerOnUpdate.Interval = 24 * 60 * 60 * 1000;
            timerOnUpdate.Tick += new EventHandler(timerOnUpdate_Tick);
        }

        public AddinModule()
        {
            InitializeComponent();
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;
        private ADXRibbonButton settingsButton;
        private ADXRibbonButton reportsButton;
        private ADXOutlookAppEvents outlookAppEvents;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.settingsButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.reportsButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.outlookAppEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
            // 
            // settingsButton
            // 
            this.settingsButton.Caption = "Settings";
            this.settingsButton.OnClick += new System.EventHandler(this.settingsButton_OnClick);
            // 
            // reportsButton
            // 
            this.reportsButton.Caption = "My reports";
            this.reportsButton.OnClick += new System.EventHandler(this.reportsButton_OnClick);
            // 
            // outlookAppEvents
            // 
            this.outlookAppEvents.ExplorerSelectionChange += new AddinExpress.MSO.ADXOlExplorer_EventHandler(this.outlookAppEvents_ExplorerSelectionChange);
            // 
            // AddinModule
            // 
            this.AddinName = "ObveNo";
            this.AddinStartupComplete += new System.EventHandler(this.AddinModule_AddinStartupComplete);
            this.AddinBeginShutdown += new System.EventHandler(this.AddinModule_AddinBeginShutdown);
        }

        #endregion

        /// <summary>
        /// Hides the base property and yields null when the most recently constructed module is not
        /// an AddinModule.
        /// </summary>
        public static new AddinModule CurrentInstance
        {
            get { return ADXAddinModule.CurrentInstance as AddinModule; }
        }

        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            // Before the sync starts: it saves the settings from its own thread.
            if (Settings.Default.Reminder && (DateTime.UtcNow - Settings.Default.LastReminder).TotalDays >= Settings.Default.ReminderFrequency)
            {
                // Stamped and saved before the window shows, so the reminder is not due again for
                // ReminderFrequency days. Example with frequency 5: shown 6 days ago, 6 ≥ 5 and it
                // shows; shown 4 days ago, it does not.
                Settings.Default.LastReminder = DateTime.UtcNow;
                Settings.Default.Save();
                new ReminderWindow().Show();
            }

            reportsDB = new userReportsDB();

            // Start only schedules the first tick a day later, so the direct call runs the first
            // check now.
            timerOnUpdate.Start();
            timerOnUpdate_Tick(timerOnUpdate, EventArgs.Empty);
        }

        private void AddinModule_AddinBeginShutdown(object sender, EventArgs e)
        {
            // A shutdown without a startup, or a second shutdown, does nothing.
            reportsDB?.Dispose();
            reportsDB = null;
        }

        /// <summary>
        /// async void, so nothing awaits it: network errors, unparsable JSON and a missing or
        /// malformed version are all caught here and only logged.
        /// </summary>
        private static async void timerOnUpdate_Tick(object sender, EventArgs e)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    JObject served = JObject.Parse(await client.GetStringAsync(Resources.UrlVersion));
                    if (new Version((string)served["version"]) > Assembly.GetExecutingAssembly().GetName().Version)
                    {
                        newVersion notice = new newVersion();
                        notice.newVersionUrl = (string)served["url"];
                        notice.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugWriteLine("timerOnUpdate - Exception:" + ex.Message, true);
            }
        }

        private void settingsButton_OnClick(object sender, EventArgs e)
        {
            new ParametersForm().ShowDialog();
        }

        private void reportsButton_OnClick(object sender, EventArgs e)
        {
            // ReportsForm clears this field when it closes, so a click after closing builds a new
            // window and a click while it is open only brings it forward.
            if (userReportsDB.reportsForm == null) userReportsDB.reportsForm = new OutlookAddIn1.ReportsForm();
            userReportsDB.reportsForm.Show();
            userReportsDB.reportsForm.BringToFront();
        }

        private void outlookAppEvents_ExplorerSelectionChange(object sender, object explorer)
        {
            // Returns early in four cases: protection is off, nothing is selected, the first item
            // (counted from 1) is not a mail, or the EntryID is already cached. The last case
            // means each mail is checked once.
            if (!Settings.Default.stopPhishing) return;
            Outlook.Selection selection = ((Outlook.Explorer)explorer).Selection;
            if (selection.Count == 0) return;
            Outlook.MailItem mail = selection[1] as Outlook.MailItem;
            if (mail == null || stopPhishing.AlreadyChecked(mail.EntryID) != null) return;

            HtmlAgilityPack.HtmlDocument document = new HtmlAgilityPack.HtmlDocument();
            // A null body parses as empty; SelectNodes gives null when no anchor matches, and the
            // set drops repeated hrefs.
            document.LoadHtml(mail.HTMLBody ?? "");
            HtmlNodeCollection anchors = document.DocumentNode.SelectNodes("//a[@href]");
            HashSet<string> urls = new HashSet<string>();
            if (anchors != null) urls.UnionWith(anchors.Select(a => a.GetAttributeValue("href", "")));

            // The check runs off the UI thread; the warning comes back to it.
            SynchronizationContext ui = SynchronizationContext.Current;
            // The UI context is captured before BeginInvoke because the callback runs on a pool
            // thread.
            stopPhishing.AsyncURLChecker.AsyncMethodCheckURLs check = new stopPhishing.AsyncURLChecker().URLsChecker;
            check.BeginInvoke(urls, result =>
            {
                // EndInvoke rethrows any failure of the check. The set's count after the check
                // decides: above zero caches the mail as phishing and posts the warning; zero
                // caches it with no warning.
                check.EndInvoke(result);
                stopPhishing.setCheckCache(mail.EntryID, urls.Count > 0);
                if (urls.Count > 0) ui.Post(state => warnOfPhishing(urls), null);
            }, null);
        }

        private void warnOfPhishing(HashSet<string> phishingUrls)
        {
            DialogResult answer = MessageBox.Show(String.Format(Resources.phishingWarningText, String.Join(Environment.NewLine, phishingUrls)),
                Resources.phishingWarningTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            // Yes reports the listed links as a false positive.
            if (answer == DialogResult.Yes) stopPhishing.FalsePositive();
        }

        internal static double DateTimeToUnixTimeStamp(DateTime dateTime)
        {
            // Local input is converted to UTC first; one day after the epoch gives 86,400.
            return (dateTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>
        /// Appends a timestamped line to ObveNo.log beside the assembly; errors are marked.
        /// </summary>
        internal static void DebugWriteLine(string message, bool error)
        {
            try
            {
                string path = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), "ObveNo.log");
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + (error ? " ERROR " : " ") + message + Environment.NewLine;
                // The lock keeps lines from different threads from interleaving or colliding on
                // the file.
                lock (logLock) File.AppendAllText(path, line);
            }
            catch
            {
                // logging never stops the add-in
            }
        }
    }
}
