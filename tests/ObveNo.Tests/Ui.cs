using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace ObveNo.Tests
{
    /// <summary>
    /// Runs a test's steps on a UI thread with a message loop, the way the mail client runs the
    /// add-in. A Windows Forms timer hands each newly opened window (modal ones too) to the test.
    /// </summary>
    internal static class Ui
    {
        // Mono's Windows Forms serve one UI thread: every run, and every touch of a window, is
        // done on this one.
        private static readonly System.Collections.Concurrent.BlockingCollection<Action> jobs = new System.Collections.Concurrent.BlockingCollection<Action>();

        static Ui()
        {
            var thread = new System.Threading.Thread(() => { foreach (Action job in jobs.GetConsumingEnumerable()) job(); });
            thread.IsBackground = true;
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
        }

        internal static void Invoke(Action action, int seconds = 30)
        {
            Exception failure = null;
            var finished = new System.Threading.ManualResetEventSlim();
            jobs.Add(() =>
            {
                try { action(); }
                catch (Exception e) { failure = e; }
                finally { finished.Set(); }
            });
            Xunit.Assert.True(finished.Wait(TimeSpan.FromSeconds(seconds + 15)), "the UI thread hangs");
            if (failure != null) throw new Exception("on the UI thread", failure);
        }

        internal static void Run(Action start, Action<Form> onForm, Func<bool> done, int seconds = 30)
        {
            Invoke(() => Loop(start, onForm, done, seconds), seconds);
        }

        private static void Loop(Action start, Action<Form> onForm, Func<bool> done, int seconds)
        {
            var seen = new HashSet<Form>();
            var context = new ApplicationContext();
            var end = DateTime.UtcNow.AddSeconds(seconds);
            // A timer does not tick again until its handler returns, and a step may open a modal
            // window: the start runs in a timer of its own, each window's step is posted.
            var kick = new Timer { Interval = 10 };
            kick.Tick += (s, e) =>
            {
                kick.Stop();
                start();
            };
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var ui = System.Threading.SynchronizationContext.Current;
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    if (seen.Add(form)) ui.Post(_ => onForm(form), null);
                if (done() || DateTime.UtcNow > end)
                {
                    timer.Stop();
                    context.ExitThread();
                }
            };
            kick.Start();
            timer.Start();
            Application.Run(context);
            timer.Dispose();
            kick.Dispose();
        }

        internal static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }
    }
}
