/*
 * Shows the resource reminder text in a fixed, topmost dialog that its button closes.
 */
using System;
using System.Windows.Forms;

namespace ObveNo
{
    public partial class ReminderWindow : Form
    {
        public ReminderWindow()
        {
            InitializeComponent();
            reminderLabel.Text = Properties.Resources.reminderText;
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
