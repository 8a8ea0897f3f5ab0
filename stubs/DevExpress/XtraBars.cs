// Stand-in for DevExpress.XtraBars (commercial, not served): popup menus built on a
// ContextMenuStrip, bar items with captions and clicks, and a TabPane over a TabControl.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraBars
{
    public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarItem : Component
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public string Hint { get; set; }
        public int Id { get; set; }
        public bool Enabled { get; set; } = true;
        public BarItemVisibility Visibility { get; set; }
        public DefaultBoolean AllowHtmlText { get; set; }

        public event ItemClickEventHandler ItemClick;

        public void PerformClick() => ItemClick?.Invoke(this, new ItemClickEventArgs(this));
    }

    public class BarButtonItem : BarItem
    {
    }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) : this(item, false) { }
        public LinkPersistInfo(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; }
        public BarItem Item { get; }
        public bool BeginGroup { get; }
    }

    public class BarItems : List<BarItem>
    {
    }

    public class BarManager : Component, ISupportInitialize
    {
        public BarManager() { }
        public BarManager(IContainer container) { container.Add(this); }
        public List<BarDockControl> DockControls { get; } = new List<BarDockControl>();
        public BarItems Items { get; } = new BarItems();
        public Control Form { get; set; }
        public int MaxItemId { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class BarDockControl : Control
    {
        public BarDockControl() { Size = Size.Empty; }
        public BarManager Manager { get; set; }
    }

    /// <summary>
    /// A popup menu: BeforePopup, then a ContextMenuStrip built from LinksPersistInfo
    /// </summary>
    public class PopupMenu : Component, ISupportInitialize
    {
        public PopupMenu() { }
        public PopupMenu(IContainer container) { container.Add(this); }

        public string Name { get; set; }
        public List<LinkPersistInfo> LinksPersistInfo { get; } = new List<LinkPersistInfo>();
        public BarManager Manager { get; set; }

        /// <summary>
        /// The menu last shown
        /// </summary>
        public ContextMenuStrip Strip { get; private set; }

        public event CancelEventHandler BeforePopup;

        public void ShowPopup(Point point, Control control)
        {
            var args = new CancelEventArgs();
            BeforePopup?.Invoke(this, args);
            if (args.Cancel) return;

            Strip?.Dispose();
            Strip = new ContextMenuStrip();
            foreach (var link in LinksPersistInfo)
            {
                // Only Never hides an item here, so OnlyInCustomizing items still appear at
                // runtime, while DevExpress shows them only in customization mode.
                if (link.Item.Visibility == BarItemVisibility.Never) continue;
                if (link.BeginGroup && Strip.Items.Count > 0) Strip.Items.Add(new ToolStripSeparator());
                var item = link.Item;
                var menuItem = new ToolStripMenuItem(Html.Strip(item.Caption ?? "")) { Enabled = item.Enabled, ToolTipText = item.Hint };
                menuItem.Click += (s, e) => item.PerformClick();
                Strip.Items.Add(menuItem);
            }
            Strip.Show(point);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.XtraBars.Navigation
{
    public class NavigationPageBase : TabPage
    {
        public string Caption { get => Text; set => Text = value; }
    }

    public class TabNavigationPage : NavigationPageBase
    {
    }

    public class TabPanePages
    {
        readonly TabPane _owner;
        internal TabPanePages(TabPane owner) { _owner = owner; }
        public void AddRange(NavigationPageBase[] pages)
        {
            foreach (var page in pages)
                if (!_owner.TabPages.Contains(page)) _owner.TabPages.Add(page);
        }
    }

    public class TabPanePageProperties
    {
        /// <summary>
        /// This appearance has no owner control, so colours and fonts set on it change nothing
        /// here, unlike DevExpress, where they style the page tab captions.
        /// </summary>
        public AppearanceObject AppearanceCaption { get; } = new AppearanceObject(null);
    }

    /// <summary>
    /// Pages with their captions as tabs
    /// </summary>
    public class TabPane : TabControl, ISupportInitialize
    {
        public TabPane() { Pages = new TabPanePages(this); }
        public TabPanePages Pages { get; }
        public TabPanePageProperties PageProperties { get; } = new TabPanePageProperties();
        public Size RegularSize { get; set; }
        public NavigationPageBase SelectedPage { get => SelectedTab as NavigationPageBase; set => SelectedTab = value; }
        public void BeginInit() { }
        public void EndInit() { }
    }
}
