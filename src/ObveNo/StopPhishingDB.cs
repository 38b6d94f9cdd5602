/*
 * Holds empty handlers shaped for the settings-changing and settings-saving events. The
 * constructor subscribes neither, so they do nothing on their own.
 */
using System.ComponentModel;
using System.Configuration;
using System.Windows.Forms;
using ObveNo.Properties;

namespace ObveNo
{
    internal sealed class StopPhishingDB
    {
        public StopPhishingDB()
        {
        }

        private void SettingChangingEventHandler(object sender, SettingChangingEventArgs e)
        {
        }

        private void SettingsSavingEventHandler(object sender, CancelEventArgs e)
        {
        }
    }
}
