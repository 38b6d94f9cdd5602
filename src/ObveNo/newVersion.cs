/*
 * Dialog offering a newer release. Download opens newVersionUrl with the shell and closes the
 * dialog; Cancel stops AddinModule's update timer, then closes.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace ObveNo
{
    public partial class newVersion : Form
    {
        /// <summary>
        /// Null here, so it must be assigned before Download is clicked.
        /// </summary>
        internal string newVersionUrl = null;

        public newVersion()
        {
            InitializeComponent();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            AddinModule.timerOnUpdate.Stop();
            Close();
        }

        private void downloadButton_Click(object sender, EventArgs e)
        {
            Process.Start(newVersionUrl);
            Close();
        }
    }
}
