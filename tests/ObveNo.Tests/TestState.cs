using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ObveNo.Properties;
using StopPhishing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObveNo.Tests
{
    /// <summary>
    /// Reaches the private state of stopPhishing, and puts it, the settings and the files back
    /// as a fresh start has them.
    /// </summary>
    internal static class TestState
    {
        internal static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(stopPhishing).Assembly.CodeBase).LocalPath);
        internal static readonly string UrlDb = Path.Combine(Bin, "urldb.bin");

        internal static T Field<T>(string name)
        {
            return (T)typeof(stopPhishing).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        internal static object Call(string name, params object[] args)
        {
            return typeof(stopPhishing).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        static TestState()
        {
            // each run starts from the settings' defaults
            string settings = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            foreach (string company in Directory.GetDirectories(settings))
                foreach (string folder in Directory.GetDirectories(company, "xunit.console*"))
                    Directory.Delete(folder, true);
        }

        internal static Dictionary<uint, uint[]> HashLinkArray { get { return Field<Dictionary<uint, uint[]>>("hashLinkArray"); } }
        internal static Dictionary<uint, uint> HashLinkById { get { return Field<Dictionary<uint, uint>>("hashLinkById"); } }

        /// <summary>
        /// Waits until the database queue has run the jobs queued so far.
        /// </summary>
        internal static void Drain()
        {
            using (var done = new System.Threading.ManualResetEventSlim())
            {
                userReportsDB.BlockingCollectionQueueForDB.Enqueue(done.Set);
                Assert.True(done.Wait(30000));
            }
        }

        internal static void Reset()
        {
            stopPhishing.Stop();
            // The disconnect that Stop waits for runs its handler once Stop lets go of the socket's
            // lock: that handler must still see shutdown set, or it queues a reconnect.
            BackendFixture.Eventually(() => !Field<bool>("socketConnected"), 5);
            Drain();
            HashLinkArray.Clear();
            HashLinkById.Clear();
            Field<HashSet<uint>>("hashLinkFalsePositive").Clear();
            Field<HashSet<string>>("lastPhishingUris").Clear();
            Field<HashSet<uint>>("lastPhishingHash").Clear();
            Field<Dictionary<uint, Newtonsoft.Json.Linq.JObject>>("checkHostHashCache").Clear();
            typeof(stopPhishing).GetField("shutdown", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // on the queue's thread, where the sync saves the settings too
            userReportsDB.BlockingCollectionQueueForDB.Enqueue(() =>
            {
                foreach (System.Configuration.SettingsProperty p in Settings.Default.Properties)
                    Settings.Default[p.Name] = System.ComponentModel.TypeDescriptor.GetConverter(p.PropertyType).ConvertFromInvariantString((string)p.DefaultValue);
                Settings.Default.Save();
            });
            Drain();
            File.Delete(UrlDb);
        }
    }
}
