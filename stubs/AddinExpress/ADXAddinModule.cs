// Stand-in for the Add-in Express framework (AddinExpress.MSO): the mail client loads an add-in
// module through it. Only the members that AddinModule and the host example call are here; the
// Raise/Click/Find members are the host's side, used by whatever plays the mail client.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace AddinExpress.MSO
{
    public class ADXAddinModule : Component
    {
        public ADXAddinModule()
        {
            CurrentInstance = this;
        }

        public static ADXAddinModule CurrentInstance { get; private set; }

        public string AddinName { get; set; }

        public event EventHandler AddinStartupComplete;
        public event EventHandler AddinBeginShutdown;

        public void RaiseStartupComplete()
        {
            AddinStartupComplete?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseBeginShutdown()
        {
            AddinBeginShutdown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The components (ribbon buttons, application events) that the module holds in its fields.
        /// </summary>
        public IEnumerable<T> FindComponents<T>() where T : Component
        {
            return GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => typeof(T).IsAssignableFrom(f.FieldType))
                .Select(f => (T)f.GetValue(this))
                .Where(c => c != null);
        }
    }

    public class ADXRibbonButton : Component
    {
        public ADXRibbonButton(IContainer container)
        {
            container?.Add(this);
        }

        public string Caption { get; set; }

        public event EventHandler OnClick;

        public void Click()
        {
            OnClick?.Invoke(this, EventArgs.Empty);
        }
    }

    public delegate void ADXOlExplorer_EventHandler(object sender, object explorer);

    public class ADXOutlookAppEvents : Component
    {
        public ADXOutlookAppEvents(IContainer container)
        {
            container?.Add(this);
        }

        public event ADXOlExplorer_EventHandler ExplorerSelectionChange;

        public void RaiseExplorerSelectionChange(Microsoft.Office.Interop.Outlook.Explorer explorer)
        {
            ExplorerSelectionChange?.Invoke(this, explorer);
        }
    }
}
