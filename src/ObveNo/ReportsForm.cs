using System.Windows.Forms;

namespace OutlookAddIn1
{
    public partial class ReportsForm : Form
    {
        public ReportsForm()
        {
            InitializeComponent();
        }
    }
}
