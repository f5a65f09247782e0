// Stand-in for the VSTO runtime (Microsoft.Office.Tools): the add-in base class and its custom task panes.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Office.Tools
{
    public class AddInBase
    {
        protected object HostApplication;

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        public CustomTaskPaneCollection CustomTaskPanes { get; } = new CustomTaskPaneCollection();

        protected virtual void Initialize()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected T GetHostItem<T>()
        {
            return (T)HostApplication;
        }

        public void OnStartup(object application)
        {
            HostApplication = application;
            Initialize();
            FinishInitialization();
            Startup?.Invoke(this, EventArgs.Empty);
        }

        public void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }
    }

    public class CustomTaskPaneCollection : List<TaskPane>
    {
        public TaskPane Add(UserControl control, string title)
        {
            var pane = new TaskPane { Control = control, Title = title };
            Add(pane);
            return pane;
        }
    }

    public class TaskPane
    {
        public UserControl Control { get; set; }
        public string Title { get; set; }
        public bool Visible { get; set; }
        public int Width { get; set; }
    }

    /// <summary>
    /// SmartTagCollection has no members in this stub, unlike the VSTO class, which can add, remove
    /// and list smart tags.
    /// </summary>
    public class SmartTagCollection
    {
    }
}
