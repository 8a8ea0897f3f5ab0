/*
 * Shows the update-service apps flagged for the toolbar as rows in two card groups: installed apps
 * in one group and not-installed apps in the other. Each row is kept in a dictionary by app ID.
 * Installation messages from the IPC coordinator are routed to the row with the matching app ID.
 * The constructor registers the message handlers, subscribes to list changes and builds the first
 * set of rows. The Disposed handler undoes those subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using lordetra.transport.coordinator;
using lordetra.updates.shared.updates;
using lordetra.point.ui.updates;
using lordetra.transport;
using lordetra.transport.messages;
using lordetra.ui;

namespace lordetra.point.ui.controls
{
    public partial class ToolsMainList: DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>
        /// Maps an app ID to its row. A row is created once and then reused on every refresh,
        /// moving between groups as needed, so later packets for that ID still reach the same row.
        /// </summary>
        private Dictionary<string, DetailRow> _items = new Dictionary<string, DetailRow>();
        public ToolsMainList()
        {
            InitializeComponent();
            Wire();
            UpdateServices.ListChanged += Apps_ListChanged;
            // Unhooks the coordinator handlers and the list-change handler once the control is
            // disposed, so the shared sources stop calling into it.
            this.Disposed += ToolsMainList_Disposed;
            DumpApps();
        }
        /// <summary>
        /// Registers one handler for each of the eight installation message types. UnWire removes
        /// the same eight methods, so the two lists must be changed together.
        /// </summary>
        private void Wire()
        {
            IPC.Coordinator.Add(typeof(UpdateInstallationBegin), OnUpdateInstallationBegin);
            IPC.Coordinator.Add(typeof(UpdateInstallationComplete), OnUpdateInstallationComplete);
            IPC.Coordinator.Add(typeof(UpdateInstallationCancelable), OnUpdateInstallationCancelable);
            IPC.Coordinator.Add(typeof(UpdateInstallationError), OnUpdateInstallationError);
            IPC.Coordinator.Add(typeof(UpdateInstallationMarquee), OnUpdateInstallationMarquee);
            IPC.Coordinator.Add(typeof(UpdateInstallationProgress), OnUpdateInstallationProgress);
            IPC.Coordinator.Add(typeof(UpdateInstallationTask), OnUpdateInstallationTask);
            IPC.Coordinator.Add(typeof(UpdateInstallationTotalProgress), OnUpdateInstallationTotalProgress);
        }
        
        /// <summary>
        /// Each handler follows this pattern: it deserializes the packet to its own message type
        /// and passes it to the row whose key equals AppID. Packets whose AppID has no row, such as
        /// an app without the Toolbar flag, are dropped without error.
        /// </summary>
        private void OnUpdateInstallationTotalProgress(ITransport source, DataClass packet)
        {
            UpdateInstallationTotalProgress packetInfo = packet.Deserialize<UpdateInstallationTotalProgress>();
            if (_items.ContainsKey(packetInfo.AppID))
                _items[packetInfo.AppID].Do(packetInfo);
        }
        private void OnUpdateInstallationTask(ITransport source, DataClass packet)
        {
            UpdateInstallationTask packetInfo = packet.Deserialize<UpdateInstallationTask>();
            if (_items.ContainsKey(packetInfo.AppID))
                _items[packetInfo.AppID].Do(packetInfo);
        }
        private void OnUpdateInstallationProgress(ITransport source, DataClass packet)
        {
            UpdateInstallationProgress packetInfo = packet.Deserialize<UpdateInstallationProgress>();
            if (_items.ContainsKey(packetInfo.AppID))
                _items[packetInfo.AppID].Do(packetInfo);
        }
        private void OnUpdateInstallationMarquee(ITransport source, DataClass packet)
        {
            UpdateInstallationMarquee packetInfo = packet.Deserialize<UpdateInstallationMarquee>();
            if (_items.ContainsKey(packetInfo.AppID))
                _items[packetInfo.AppID].Do(packetInfo);
        }
        private void OnUpdateInstallationError(ITransport source, DataClass packet)
        {
            UpdateInstallationError packetInfo = packet.Deserialize<UpdateInstallationError>();
            if (_items.ContainsKey(packetInfo.AppID))
                _items[packetInfo.AppID].Do(packetInfo);
        }
        private void OnUpdateInstallationCancelable(ITransport source, DataClass packet)
        {
            UpdateInstallationCancelable packetInfo = packet.Deserialize<UpdateInstallationCancelable>();
            if (_items.ContainsKey(packetInfo.AppID))
                _items[packetInfo.AppID].Do(packetInfo);
        }
        private void OnUpdateInstallationComplete(ITransport source, DataClass packet)
        {
            UpdateInstallationComplete packetInfo = packet.Deserialize<UpdateInstallationComplete>();
            if (_items.ContainsKey(packetInfo.AppID))
                _items[packetInfo.AppID].Do(packetInfo);
        }
        private void OnUpdateInstallationBegin(ITransport source, DataClass packet)
        {
            UpdateInstallationBegin packetInfo = packet.Deserialize<UpdateInstallationBegin>();

            if (_items.ContainsKey(packetInfo.AppID))
                _items[packetInfo.AppID].Do(packetInfo);
        }
        /// <summary>
        /// Removes the handlers by delegate, one for each method added in Wire.
        /// </summary>
        private void UnWire()
        {
            IPC.Coordinator.Remove(OnUpdateInstallationBegin);
            IPC.Coordinator.Remove(OnUpdateInstallationComplete);
            IPC.Coordinator.Remove(OnUpdateInstallationCancelable);
            IPC.Coordinator.Remove(OnUpdateInstallationError);
            IPC.Coordinator.Remove(OnUpdateInstallationMarquee);
            IPC.Coordinator.Remove(OnUpdateInstallationProgress);
            IPC.Coordinator.Remove(OnUpdateInstallationTask);
            IPC.Coordinator.Remove(OnUpdateInstallationTotalProgress);
        }
        /// <summary>
        /// Refreshes the rows and can run repeatedly. Apps without the Toolbar flag are skipped. A
        /// known ID gets its row updated through SetApp and moved if its installed state no longer
        /// matches its group. An unknown ID gets a new row in the group that fits its installed
        /// state.
        /// </summary>
        private void DumpApps()
        {
            foreach (var app in UpdateServices.Items.Values)
            {
                if (app.Toolbar)
                {
                    if (_items.ContainsKey(app.ID))
                    {
                        var row = _items[app.ID];
                        row.SetApp(app);
                        // For example, if an app whose row sits in the available group now has a
                        // non-null Installed, the row is moved to the installed group. The next
                        // check then fails because the row's parent is no longer the available
                        // group.
                        if (app.Installed != null && row.Parent == grpAvailable)
                        {
                            grpAvailable.Controls.Remove(row);
                            grpInstalled.Controls.Add(row);
                            // Rows docked to Top are laid out in reverse z-order. Bringing each
                            // added row to the front therefore places it below the rows already in
                            // the group.
                            row.BringToFront();
                        }
                        if (app.Installed == null && row.Parent == grpInstalled)
                        {
                            grpInstalled.Controls.Remove(row);
                            grpAvailable.Controls.Add(row);
                            row.BringToFront();
                        }
                    }
                    else
                    {
                        var row = new DetailRow() { Dock = DockStyle.Top };
                        row.SetApp(app);
                        _items.Add(app.ID, row);
                        if (app.Installed != null)
                        {
                            grpInstalled.Controls.Add(row);
                            row.BringToFront();
                        }
                        else
                        {
                            grpAvailable.Controls.Add(row);
                            row.BringToFront();
                        }
                    }
                }
            }
            // An empty group is hidden. The placeholder label is shown only when both groups are
            // empty, for example when no app has the Toolbar flag.
            grpInstalled.Visible = grpInstalled.Controls.Count > 0;
            grpAvailable.Visible = grpAvailable.Controls.Count > 0;
            lblNoData.Visible = grpAvailable.Controls.Count == 0 & grpInstalled.Controls.Count == 0;
        }
        private void ToolsMainList_Disposed(object sender, EventArgs e)
        {
            UnWire();
            _items.Clear();
            UpdateServices.ListChanged -= Apps_ListChanged;
            this.Disposed -= ToolsMainList_Disposed;
        }
        private void Apps_ListChanged()
        {
            // DumpApps changes controls, so it is passed to UI.Invoke instead of being called
            // directly from the event.
            UI.Invoke(DumpApps);
        }
    }
}
