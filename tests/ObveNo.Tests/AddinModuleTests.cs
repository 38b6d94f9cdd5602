/*
 * Drives AddinModule as the mail client would, against a backend fixture. The tests cover startup
 * sync, phishing warnings, the reminder, the update notice and the settings form. Each test gets a
 * fresh module and reset shared state, and Dispose shuts the module down and disposes every open
 * form. Ui.Run raises an action and hands each window it opens to a callback until a condition
 * holds, so callbacks must close or answer what they receive.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinExpress.MSO;
using ObveNo.Properties;
using StopPhishing;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ObveNo.Tests
{
    /// <summary>
    /// Tests in one xUnit collection do not run in parallel, which they need because they share
    /// static settings, the timer and the backend.
    /// </summary>
    [Collection("backend")]
    public class AddinModuleTests : IDisposable
    {
        /// <summary>
        /// Of these two links, the test expects only the first to reach the false-positive report.
        /// </summary>
        private const string PhishingMail = "<p><a href=\"http://phish-login.example/account/verify/\">Unlock</a> <a href=\"https://help.example/\">Help</a></p>";
        /// <summary>
        /// Neither link is expected to be flagged, so selecting this mail must raise no warning.
        /// </summary>
        private const string CleanMail = "<p><a href=\"https://www.restaurant.example/menu/\">Menu</a> <a href=\"mailto:team@example.com\">Reply</a></p>";

        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own module, which also
        /// becomes CurrentInstance.
        /// </summary>
        private readonly AddinModule module = new AddinModule();

        public AddinModuleTests()
        {
            TestState.Reset();
            // Keeps startup from opening the reminder window in tests that do not ask for it.
            Settings.Default.Reminder = false;
        }

        public void Dispose()
        {
            // Shuts down even if the test failed midway. The forms are copied to a list first
            // because disposing one removes it from OpenForms during the loop.
            module.RaiseBeginShutdown();
            Ui.Invoke(() => { foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose(); });
            TestState.Reset();
        }

        private static bool Synced()
        {
            // Synced means both that link hashes arrived and that the socket is connected.
            return TestState.HashLinkArray.Count > 0 && TestState.Field<bool>("socketConnected");
        }

        private void Select(string entryId, string html)
        {
            // Single throws unless the module holds exactly one events component.
            module.FindComponents<ADXOutlookAppEvents>().Single().RaiseExplorerSelectionChange(
                new Outlook.Explorer(new Outlook.MailItem { EntryID = entryId, HTMLBody = html }));
        }

        private void ClickRibbon(string caption)
        {
            module.FindComponents<ADXRibbonButton>().Single(b => b.Caption == caption).Click();
        }

        // Starts the add-in as the mail client does; the windows it opens are handed to onForm.
        private void Startup(Action<Form> onForm, Func<bool> done)
        {
            Ui.Run(module.RaiseStartupComplete, onForm, done);
        }

        // Starts the add-in and waits for its sync and its version check; closes what they open.
        private void StartupAndSync()
        {
            bool versionChecked = false;
            Startup(form =>
            {
                // The wait ends only if a notice appears, so the fixture must serve a version
                // newer than the assembly's; every window is closed so the run does not block.
                versionChecked |= form is newVersion;
                form.Close();
            }, () => versionChecked && Synced());
        }

        [Fact]
        public void Startup_StartsTheSync_AndShutdownStopsIt()
        {
            StartupAndSync();
            Assert.True(Synced());

            module.RaiseBeginShutdown();
            // Disposing the report store at shutdown clears the socket.
            Assert.Null(TestState.Field<object>("socket"));
        }

        [Fact]
        public void SelectingAMail_WarnsOfItsPhishingLinks_AndYesReportsAFalsePositive()
        {
            StartupAndSync();
            // The count is taken first because the backend keeps earlier reports; the wait below
            // looks for growth.
            int reports = BackendFixture.Admin("/admin/falsepositives").Count();

            string warning = null;
            Ui.Run(() => Select("mail-phishing", PhishingMail), form =>
            {
                if (form is newVersion) return;
                warning = form.Text;
                // Setting DialogResult closes the message box with Yes, which files the report.
                form.DialogResult = DialogResult.Yes;
            }, () => BackendFixture.Admin("/admin/falsepositives").Count() > reports);
            Assert.Equal(Resources.phishingWarningTitle, warning);
            Assert.Equal("http://phish-login.example/account/verify/", (string)BackendFixture.Admin("/admin/falsepositives").Last()["phishingLinks"].Single());

            warning = null;
            // Waits until the clean mail is cached; a warning caught here would fail the
            // assertions below.
            Ui.Run(() => Select("mail-clean", CleanMail), form => warning = form is newVersion ? warning : form.Text, () => stopPhishing.AlreadyChecked("mail-clean") != null, 10);
            // Cached as false: checked, but no phishing links left.
            Assert.False(stopPhishing.AlreadyChecked("mail-clean"));
            Assert.Null(warning);
        }

        [Fact]
        public void Reminder_ShowsAtStartupOnlyWhenDue()
        {
            Settings.Default.Reminder = true;
            Settings.Default.ReminderFrequency = 5;
            // With frequency 5, 6 days ago is due (6 ≥ 5) and 4 days ago is not; both the window
            // and the new stamp follow that.
            foreach (int daysAgo in new[] { 6, 4 })
            {
                DateTime last = DateTime.UtcNow.AddDays(-daysAgo);
                Settings.Default.LastReminder = last;
                bool reminded = false, versionChecked = false;
                Startup(form =>
                {
                    reminded |= form is ReminderWindow;
                    versionChecked |= form is newVersion;
                    form.Close();
                }, () => versionChecked);
                // Disposes this round's report store before the next startup.
                module.RaiseBeginShutdown();

                Assert.Equal(daysAgo == 6, reminded);
                Assert.Equal(daysAgo == 6, Settings.Default.LastReminder > last);
            }
        }

        [Fact]
        public void NewerServedVersion_ShowsTheNotice_AndCancelStopsTheTimer()
        {
            newVersion notice = null;
            bool enabledBefore = false, enabledAfter = true;
            Startup(form =>
            {
                notice = form as newVersion;
                if (notice == null) return;
                // Recorded before Escape to show the timer ran until the notice was cancelled.
                enabledBefore = AddinModule.timerOnUpdate.Enabled;
                // the user presses Escape (were it Download, opening the page would throw here)
                try { typeof(Form).GetMethod("ProcessDialogKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(notice, new object[] { Keys.Escape }); }
                catch (TargetInvocationException) { }
                enabledAfter = AddinModule.timerOnUpdate.Enabled;
            }, () => notice != null);

            // The notice carries the url the version service served.
            Assert.Equal((string)BackendFixture.Admin("/api/version")["url"], notice.newVersionUrl);
            Assert.True(enabledBefore);
            Assert.False(enabledAfter);
        }

        // Opens Settings from the ribbon, fills the form and saves it; returns the error label's text,
        // the password the form showed, whether it stayed open and AccountSet just after the save.
        private (string error, string shownPassword, bool keptOpen, bool accountSet) SaveSettings(string userName, string password, bool acceptTerms, Action<Form> onMessageBox)
        {
            string error = null, shownPassword = null;
            bool closed = false, keptOpen = false, accountSet = false;
            ParametersForm settings = null;
            // ShowDialog blocks inside the click, so closed turns true only after the settings
            // dialog has gone.
            Ui.Run(() => { ClickRibbon("Settings"); closed = true; }, form =>
            {
                // The first ParametersForm is kept; any other window is a message box, handed to
                // onMessageBox and answered OK.
                settings = form as ParametersForm ?? settings;
                if (form != settings)
                {
                    onMessageBox(form);
                    form.DialogResult = DialogResult.OK;
                    return;
                }
                // Read before typing, to show what the form loaded from the stored settings.
                shownPassword = Ui.Get<TextBox>(settings, "PasswordTextBox").Text;
                Ui.Get<TextBox>(settings, "UserNameTextBox").Text = userName;
                Ui.Get<TextBox>(settings, "PasswordTextBox").Text = password;
                Ui.Get<CheckBox>(settings, "CGUCheckBox").Checked = acceptTerms;
                // button1 is the save button; its outcome is read right after the click.
                Ui.Get<Button>(settings, "button1").PerformClick();
                error = Ui.Get<Label>(settings, "ErrorMessageLabel").Text;
                accountSet = Settings.Default.AccountSet;
                // A successful save disposes the form, so IsDisposed tells whether it stayed open.
                keptOpen = !settings.IsDisposed;
                if (keptOpen) settings.Close();
            }, () => closed);
            return (error, shownPassword, keptOpen, accountSet);
        }

        [Fact]
        public void SettingsSave_ChecksTheTermsAndTheAccount()
        {
            string message = null;
            // Without the terms, a message box with the terms title appears and neither CGU nor
            // AccountSet is set.
            SaveSettings("alice@example.com", "correct horse", false, form => message = form.Text);
            Assert.Equal(Resources.cguTitle, message);
            Assert.False(Settings.Default.CGU);
            Assert.False(Settings.Default.AccountSet);
            Assert.Equal("alice@example.com", Settings.Default.UserName);
            // The user name is stored as typed, but the stored password does not contain the typed
            // text.
            Assert.DoesNotContain("correct horse", Settings.Default.Password);

            // a wrong password: the form stays open with the error, and the account is not set
            var wrong = SaveSettings("alice@example.com", "wrong", true, form => { });
            Assert.Equal(Resources.credentialsMessage, wrong.error);
            // The form showed the password from the previous save.
            Assert.Equal("correct horse", wrong.shownPassword);
            Assert.True(wrong.keptOpen);
            Assert.False(wrong.accountSet);
            Assert.True(Settings.Default.CGU);
            Assert.False(Settings.Default.AccountSet);

            var right = SaveSettings("alice@example.com", "correct horse", true, form => { });
            // A correct save clears the error, closes the form and sets the account.
            Assert.Equal("", right.error);
            Assert.Equal("wrong", right.shownPassword);
            Assert.False(right.keptOpen);
            Assert.True(Settings.Default.AccountSet);
        }

        [Fact]
        public void ReminderSlider_MovedUpFromNever_KeepsTheChosenFrequency()
        {
            int frequency = -1;
            bool reminder = false, closed = false;
            Ui.Run(() => { ClickRibbon("Settings"); closed = true; }, form =>
            {
                var slider = Ui.Get<TrackBar>(form, "ReminderFrequencyTrackBar");
                Ui.Get<CheckBox>(form, "ReminderCheckBox").Checked = false;
                // Moving the slider with reminders off turns them on and keeps the chosen value.
                slider.Value = 10;
                frequency = slider.Value;
                reminder = Ui.Get<CheckBox>(form, "ReminderCheckBox").Checked;
                form.Close();
            }, () => closed);
            Assert.Equal(10, frequency);
            Assert.True(reminder);
        }

        [Fact]
        public void ProtectionCheckbox_StopsAndStartsTheSync()
        {
            bool stopped = false;
            bool closed = false;
            Ui.Run(() => { ClickRibbon("Settings"); closed = true; }, form =>
            {
                var protection = Ui.Get<CheckBox>(form, "enableStopPhishing");
                protection.Checked = false;
                // Unchecking must both save the setting and drop the socket at once.
                stopped = !Settings.Default.stopPhishing && TestState.Field<object>("socket") == null;
                protection.Checked = true;
                // closing saves the settings too: wait until the sync has saved its own
                var wait = new Timer { Interval = 100 };
                // A Windows Forms timer ticks on the UI thread, so it can close the form; it polls
                // every 100 ms until resynced.
                wait.Tick += (s, e) => { if (Synced()) { wait.Dispose(); form.Close(); } };
                wait.Start();
            }, () => closed);

            Assert.True(stopped);
            Assert.True(Settings.Default.stopPhishing);
            // Rechecking restarted the sync, and the setting stayed on after the close saved it.
            Assert.True(Synced());
        }
    }
}
