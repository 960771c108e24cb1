/*
 * Provides an MMC scope node that keeps the AsyncStatus of its latest expand or action call and
 * exposes itself through a static accessor, letting other code reach that status.
 */
using System;
using Microsoft.ManagementConsole;

namespace RalteNor {
    public class DataOntapDSMStatusNode : ScopeNode {
        /// <summary>
        /// Each constructor call sets this, so it refers to the newest node; it is null before any
        /// node is built.
        /// </summary>
        private static DataOntapDSMStatusNode instance = null;
        private AsyncStatus myStatus;
        public DataOntapDSMStatusNode() {
            base.DisplayName = "Status and Progress Sample";
            instance = this;
        }

        protected override void OnExpand(AsyncStatus status) {
            myStatus = status;
            // Keeps the expand operation open after OnExpand returns, until other code completes
            // it.
            status.EnableManualCompletion();
            status.ReportProgress(0, 0, "Initializing...");
        }

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status) {
            myStatus = status;
            base.OnAction(action, status);
        }

        public static DataOntapDSMStatusNode getInstance() {
            return instance;
        }

        /// <summary>
        /// Null until OnExpand or OnAction has run.
        /// </summary>
        public AsyncStatus getMyStatus() {
            return myStatus;
        }
    }
}
