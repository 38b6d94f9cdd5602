using System;
using System.IO;
using System.Reflection;
using AddinExpress.MSO;

namespace ObveNo
{
    /// <summary>
    /// The add-in module that the mail client loads.
    /// </summary>
    public partial class AddinModule : ADXAddinModule
    {
        private static readonly object logLock = new object();

        // Checks the version service; the module starts it once the add-in is up.
        internal static System.Windows.Forms.Timer timerOnUpdate = new System.Windows.Forms.Timer();

        public AddinModule()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.AddinName = "ObveNo";
        }

        public static new AddinModule CurrentInstance
        {
            get { return ADXAddinModule.CurrentInstance as AddinModule; }
        }

        internal static double DateTimeToUnixTimeStamp(DateTime dateTime)
        {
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
                lock (logLock) File.AppendAllText(path, line);
            }
            catch
            {
                // logging never stops the add-in
            }
        }
    }
}
