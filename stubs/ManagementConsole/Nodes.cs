// Stand-in for the management console's nodes, views, actions and status objects: only what the
// snap-in calls, plus the internal calls through which ConsoleWindow drives them.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    public class ScopeNode
    {
        public ScopeNode()
        {
            ViewDescriptions = new List<FormViewDescription>();
        }

        public string DisplayName { get; set; }
        public List<FormViewDescription> ViewDescriptions { get; private set; }

        protected virtual void OnExpand(AsyncStatus status)
        {
        }

        /// <summary>
        /// Nothing in this stub calls a scope node's OnAction, unlike MMC, which calls it when one
        /// of the node's actions is picked.
        /// </summary>
        protected virtual void OnAction(Action action, AsyncStatus status)
        {
        }

        internal void Expand(AsyncStatus status)
        {
            OnExpand(status);
        }
    }

    public class FormViewDescription
    {
        public string DisplayName { get; set; }
        public Type ViewType { get; set; }
        public Type ControlType { get; set; }
    }

    public class FormView
    {
        public FormView()
        {
            ActionsPaneItems = new List<Action>();
        }

        public Control Control { get; internal set; }
        public List<Action> ActionsPaneItems { get; private set; }

        protected virtual void OnInitialize(AsyncStatus status)
        {
        }

        protected virtual void OnAction(Action action, AsyncStatus status)
        {
        }

        protected virtual void OnShutdown(SyncStatus status)
        {
        }

        internal void Initialize(AsyncStatus status)
        {
            OnInitialize(status);
        }

        internal void DoAction(Action action, AsyncStatus status)
        {
            OnAction(action, status);
        }

        internal void Shutdown(SyncStatus status)
        {
            OnShutdown(status);
        }
    }

    public class Action
    {
        /// <summary>
        /// This stub ignores imageIndex, whereas the MMC Action keeps it as its ImageIndex.
        /// </summary>
        public Action(string displayName, string description, int imageIndex, object tag)
        {
            DisplayName = displayName;
            Description = description;
            Tag = tag;
        }

        public string DisplayName { get; set; }
        public string Description { get; set; }
        public object Tag { get; set; }
    }

    /// <summary>
    /// The status of a pending operation, shown in the console's status line.
    /// </summary>
    public class AsyncStatus
    {
        internal event EventHandler Changed;

        public string Text { get; private set; }
        public bool IsCompleted { get; private set; }

        /// <summary>Keeps the operation pending after its call returns; here that is always so.</summary>
        public void EnableManualCompletion()
        {
        }

        public void ReportProgress(int workProcessed, int totalWork, string statusText)
        {
            Text = totalWork > 0 ? statusText + " (" + workProcessed + "/" + totalWork + ")" : statusText;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void Complete(string statusText, bool succeeded)
        {
            Text = statusText;
            IsCompleted = true;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class SyncStatus
    {
    }
}
