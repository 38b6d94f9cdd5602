// Plays the mail client: loads the add-in module, raises its startup, shows a list of example
// mails (mails/*.html) and a button per ribbon button, raises the selection of a mail, and raises
// the shutdown when its window closes.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            var window = new Form { Text = "Mail client (host example)", Width = 640, Height = 400 };
            var mails = new ListBox { Dock = DockStyle.Fill };
            var ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 36 };
            window.Controls.Add(mails);
            window.Controls.Add(ribbon);

            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mails");
            foreach (string file in Directory.GetFiles(folder, "*.html").OrderBy(f => f))
                mails.Items.Add(Path.GetFileNameWithoutExtension(file));

            ADXAddinModule module = null;
            window.Load += (s, e) =>
            {
                // The mail client loads the add-in by its type name.
                module = (ADXAddinModule)Activator.CreateInstance(Type.GetType("ObveNo.AddinModule, ObveNo"));
                foreach (ADXRibbonButton button in module.FindComponents<ADXRibbonButton>())
                {
                    var control = new Button { Text = button.Caption, AutoSize = true };
                    // Under Mono a dialog that is disposed instead of closed (Settings' Save) leaves the
                    // windows that it disabled disabled; the mail client takes its window back.
                    control.Click += (_, __) => { button.Click(); window.Enabled = true; };
                    ribbon.Controls.Add(control);
                }
                module.RaiseStartupComplete();
            };
            mails.SelectedIndexChanged += (s, e) =>
            {
                string name = (string)mails.SelectedItem;
                var mail = new Outlook.MailItem { EntryID = name, Subject = name, HTMLBody = File.ReadAllText(Path.Combine(folder, name + ".html")) };
                foreach (ADXOutlookAppEvents events in module.FindComponents<ADXOutlookAppEvents>())
                    events.RaiseExplorerSelectionChange(new Outlook.Explorer(mail));
            };
            window.FormClosing += (s, e) => module.RaiseBeginShutdown();
            // An exception in one of the add-in's windows does not end the mail client.
            Application.ThreadException += (s, e) => MessageBox.Show(e.Exception.Message, window.Text);
            Application.Run(window);
        }
    }
}
