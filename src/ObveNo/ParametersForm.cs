/*
 * Settings dialog that loads the stored user settings into its controls, keeps the reminder check
 * box and the frequency slider consistent with each other, and writes everything back on save.
 * Saving stores the preferences, then requires the terms check box and a passing credential check
 * before it marks the account set and disposes the form. Closing or cancelling instead recomputes
 * AccountSet from what is already stored. The password is stored encrypted with ProtectedData for
 * the current Windows user and Base64-encoded, and storedPassword reverses both steps. The
 * anti-phishing check box saves its setting and starts or stops the StopPhishing component at
 * once.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using ObveNo.Properties;
using Settings = ObveNo.Properties.Settings;

namespace ObveNo
{
    public partial class ParametersForm : Form
    {
        /// <summary>
        /// Shared handle on the project's string resources; the reminder labels, brand and
        /// password-reset address are looked up here by key.
        /// </summary>
        private static readonly System.Resources.ResourceManager ResManager = Properties.Resources.ResourceManager;

        public ParametersForm()
        {
            InitializeComponent();
        }

        private void openSite(object sender, EventArgs e)
        {
            Process.Start("https://www.report-portal.example");
        }

        private void ParametersForm_Load(object sender, EventArgs e)
        {
            LabelVersion.Text = "V" + ProductVersion;
            LabelFor.Text = ResManager.GetString("BRAND");

            labelInscription.Text = ResManager.GetString("LabelInscription");

            // Reload discards unsaved in-memory changes, so the controls show the values last
            // saved.
            Properties.Settings.Default.Reload();

            // A reminder switched on with frequency 0 gets 5 days. With Reminder off, a frequency
            // of 0 stays 0, and the next test keeps Reminder false.
            if (Properties.Settings.Default.Reminder && Properties.Settings.Default.ReminderFrequency == 0)
                Properties.Settings.Default.ReminderFrequency = 5;

            if (Properties.Settings.Default.ReminderFrequency == 0)
                Properties.Settings.Default.Reminder = false;

            UserNameTextBox.Text = Properties.Settings.Default.UserName;
            PasswordTextBox.Text = storedPassword();
            // The slider is set before the check box. A stored Reminder of false then raises
            // Reminder_CheckedChanged, which moves the slider to 0. Setting the slider afterwards
            // would run ChangeReminderLabel, which ticks the box again for any non-zero value.
            ReminderFrequencyTrackBar.Value = Properties.Settings.Default.ReminderFrequency;
            ReminderCheckBox.Checked = Properties.Settings.Default.Reminder;
            CGUCheckBox.Checked = Properties.Settings.Default.CGU;
            OneClickReportCheckBox.Checked = Properties.Settings.Default.OneClickReport;
            // Assigning Checked raises CheckedChanged when it differs from the designer's default
            // of true, so loading a stored false runs the handler that saves the setting and calls
            // Stop.
            enableStopPhishing.Checked = Properties.Settings.Default.stopPhishing;
            MoveReportsToJunk.Checked = Properties.Settings.Default.MoveReportsToJunk;

            // Called directly so the label is set even when no assignment above changed a value or
            // raised an event.
            ChangeReminderLabel(null, null);

            Update();
        }


        /// <summary>
        /// Returns the UTF-8 bytes of the text as a Base64 string.
        /// </summary>
        private static string Base64Encode(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        // The password is kept encrypted for the current Windows user; a value saved before that
        // (or the empty default) is taken as it stands.
        private static string storedPassword()
        {
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(Properties.Settings.Default.Password), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                return Properties.Settings.Default.Password;
            }
        }

        /// <summary>
        /// An empty username or password fails at once, without building a User. Otherwise the
        /// answer is whatever User.CheckCredentials returns.
        /// </summary>
        private bool checkUserNamePassword(string username, string password)
        {
            if (username.Length == 0)
                return false;
            else if (password.Length == 0)
                return false;
            else
            {
                User user = new User(username, password);
                return user.CheckCredentials();
            }
        }

        /// <summary>
        /// The title and the message labels are filled and shown together, and
        /// hideErrorOnCredentials hides both.
        /// </summary>
        private void displayErrorOnCredentials(string title, string message)
        {
            ErrorMessageTitle.Text = title;
            ErrorMessageLabel.Text = message;
            ErrorMessageLabel.Show();
            ErrorMessageTitle.Show();
        }

        private void hideErrorOnCredentials()
        {
            ErrorMessageLabel.Hide();
            ErrorMessageTitle.Hide();
        }

        private void displayErrorMsgBox(string title, string message)
        {
            MessageBox.Show(message,
                title,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error
            );
        }

        /// <summary>
        /// Preferences are saved before the terms check, so they persist even when the save is
        /// refused because the terms are not accepted.
        /// </summary>
        private void ParametersForm_SaveSettings(object sender, EventArgs e)
        {
            Properties.Settings.Default.UserName = UserNameTextBox.Text;
            // Encrypted for the current Windows user, then Base64-encoded so the bytes fit a
            // string setting. storedPassword undoes both steps.
            Properties.Settings.Default.Password = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(PasswordTextBox.Text), null, DataProtectionScope.CurrentUser));
            Properties.Settings.Default.OneClickReport = OneClickReportCheckBox.Checked;
            Properties.Settings.Default.Reminder = ReminderCheckBox.Checked;
            Properties.Settings.Default.FirstTime = false;
            Properties.Settings.Default.ReminderFrequency = ReminderFrequencyTrackBar.Value;
            Properties.Settings.Default.MoveReportsToJunk = MoveReportsToJunk.Checked;
            Properties.Settings.Default.stopPhishing = enableStopPhishing.Checked;

            Properties.Settings.Default.Save();

            if (!CGUCheckBox.Checked)
            {
                displayErrorMsgBox(Properties.Resources.cguTitle, Properties.Resources.cguMessage);
            }
            else
            {

                // CGU is only set in memory here; both branches below save it.
                Properties.Settings.Default.CGU = true;

                if (checkUserNamePassword(UserNameTextBox.Text, PasswordTextBox.Text))
                {
                    hideErrorOnCredentials();
                }
                else
                {
                    // On failed credentials the form stays open with the red inline error, focus
                    // goes back to the username box, and AccountSet false is saved at once.
                    displayErrorOnCredentials(Properties.Resources.credentialsTitle, Properties.Resources.credentialsMessage);
                    Properties.Settings.Default.AccountSet = false;
                    Properties.Settings.Default.Save();
                    UserNameTextBox.Focus();
                    return;
                }

                Properties.Settings.Default.AccountSet = true;
                Properties.Settings.Default.Save();
                // The form is disposed only after the terms are accepted and the credential check
                // passes.
                Dispose();

            }
        }

        /// <summary>
        /// Moving the slider to 0 unticks the reminder. ChangeReminderLabel then sets the label and
        /// ticks the box again for any non-zero value.
        /// </summary>
        private void ReminderFrequencyTrackBar_ValueChanged(object sender, EventArgs e)
        {
            if (ReminderFrequencyTrackBar.Value == 0)
                ReminderCheckBox.Checked = false;

            ChangeReminderLabel(sender, e);
        }

        /// <summary>
        /// Unticking forces the slider to 0, which in turn runs
        /// ReminderFrequencyTrackBar_ValueChanged.
        /// </summary>
        private void Reminder_CheckedChanged(object sender, EventArgs e)
        {
            if (!ReminderCheckBox.Checked)
            {
                ReminderFrequencyTrackBar.Value = 0;
                FrequencyLabel.Text = ResManager.GetString("reminderNever");
            }
            else
            {
                // A frequency the user has just chosen on the slider is kept.
                if (ReminderFrequencyTrackBar.Value == 0)
                    ReminderFrequencyTrackBar.Value = Properties.Settings.Default.ReminderFrequency;
                if (ReminderFrequencyTrackBar.Value == 1)
                    FrequencyLabel.Text = ResManager.GetString("reminderEveryDay");
                else
                    FrequencyLabel.Text = ResManager.GetString("reminderEveryXDay").Replace("<X>", ReminderFrequencyTrackBar.Value.ToString());
            }

        }

        /// <summary>
        /// Keeps the check box ticked exactly when the slider is non-zero and makes the label match
        /// the slider. A value of 1 uses the singular text; a value of 10 replaces "&lt;X&gt;" in
        /// the template with "10". Its own change to Checked can raise Reminder_CheckedChanged,
        /// which writes the same label.
        /// </summary>
        private void ChangeReminderLabel(object sender, EventArgs e)
        {
            if (ReminderFrequencyTrackBar.Value == 0)
            {
                FrequencyLabel.Text = ResManager.GetString("reminderNever");
                ReminderCheckBox.Checked = false;
            }
            else
            {
                ReminderCheckBox.Checked = true;
                if (ReminderFrequencyTrackBar.Value == 1)
                    FrequencyLabel.Text = ResManager.GetString("reminderEveryDay");
                else
                    FrequencyLabel.Text = ResManager.GetString("reminderEveryXDay").Replace("<X>", ReminderFrequencyTrackBar.Value.ToString());
            }

        }


        private void OpenRegistrationPage(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(Properties.Resources.UrlRegistration);
        }

        private void OpenCGU(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("https://www.report-portal.example/cgu");
        }

        /// <summary>
        /// Bound to the username box's Leave event; leaving the box does nothing.
        /// </summary>
        private void CheckUserName(object sender, EventArgs e)
        {
        }

        private void OpenPasswordReset(object sender, EventArgs e)
        {
            Process.Start(ResManager.GetString("UrlPasswordReset"));
        }

        /// <summary>
        /// Uses the stored username and the decrypted stored password, not the text boxes, so
        /// unsaved edits don't count. Without accepted terms, AccountSet is forced to false.
        /// </summary>
        private void ParametersForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (!Properties.Settings.Default.CGU)
            {
                Settings.Default.AccountSet = false;
                Properties.Settings.Default.Save();
            }
            else
            {
                Properties.Settings.Default.AccountSet =
                    checkUserNamePassword(Properties.Settings.Default.UserName, storedPassword());
                Properties.Settings.Default.Save();
            }
        }



        /// <summary>
        /// Runs the same AccountSet recomputation as ParametersForm_FormClosed.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            if (!Properties.Settings.Default.CGU)
            {
                Settings.Default.AccountSet = false;
                Properties.Settings.Default.Save();
            }
            else
            {
                Properties.Settings.Default.AccountSet =
                    checkUserNamePassword(Properties.Settings.Default.UserName, storedPassword());
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// LastReminder changes only in memory, because this handler doesn't call Save. The
        /// reminder window is shown without blocking this form.
        /// </summary>
        private void openReminder_Click(object sender, EventArgs e)
        {
            Settings.Default.LastReminder = DateTime.UtcNow;
            ReminderWindow reminderWindow = new ReminderWindow();
            reminderWindow.Show();
        }

        /// <summary>
        /// The box is disabled and shows a wait cursor while the setting is saved and the component
        /// is started or stopped, so further clicks can't re-enter. The finally blocks restore it
        /// even if Start or Stop throws. The setting is saved before the call, so it records the
        /// request even when the call fails.
        /// </summary>
        private void enableStopPhishing_CheckedChanged(object sender, EventArgs e)
        {
            if (!((CheckBox) sender).Checked)
            {
                enableStopPhishing.Cursor = Cursors.WaitCursor;
                enableStopPhishing.Enabled = false;
                try
                {
                    Properties.Settings.Default.stopPhishing = false;
                    Properties.Settings.Default.Save();
                    StopPhishing.stopPhishing.Stop();
                }
                finally
                {
                    enableStopPhishing.Enabled = true;
                    enableStopPhishing.Cursor = Cursors.Default;
                }
            }
            else
            {
                enableStopPhishing.Cursor = Cursors.WaitCursor;
                enableStopPhishing.Enabled = false;
                try
                {
                    Properties.Settings.Default.stopPhishing = true;
                    Properties.Settings.Default.Save();
                    StopPhishing.stopPhishing.Start();
                }
                finally
                {
                    enableStopPhishing.Enabled = true;
                    enableStopPhishing.Cursor = Cursors.Default;
                }
            }
        }
    }
}
