/*
 * Binds the grid to the shared report list; closing clears the shared form reference, so the
 * ribbon opens a fresh form.
 */
using System.Windows.Forms;
using ObveNo;

namespace OutlookAddIn1
{
    public partial class ReportsForm : Form
    {
        public ReportsForm()
        {
            InitializeComponent();
            reportsGrid.DataSource = userReportsDB.bindableReportsList;
        }

        private void ReportsForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            userReportsDB.reportsForm = null;
        }
    }
}
