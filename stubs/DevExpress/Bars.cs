// Stand-in for DevExpress WPF bars and ribbon (DevExpress.Xpf.Bars, DevExpress.Xpf.Ribbon): bar items are WPF
// buttons that raise ItemClick when clicked, the ribbon is a tab control of pages holding groups of items.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Bars
{
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : RoutedEventArgs
    {
        public ItemClickEventArgs(BarItem item)
        {
            Item = item;
        }

        public BarItem Item { get; private set; }
    }

    /// <summary>
    /// A clickable bar command. Only BarCheckItem keeps the toggled state of the underlying toggle button.
    /// </summary>
    public abstract class BarItem : ToggleButton
    {
        public event ItemClickEventHandler ItemClick;

        public new bool IsVisible
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        protected override void OnToggle()
        {
        }

        protected override void OnClick()
        {
            base.OnClick();
            ItemClick?.Invoke(this, new ItemClickEventArgs(this));
        }
    }

    public class BarButtonItem : BarItem
    {
    }

    public class BarCheckItem : BarItem
    {
        protected override void OnToggle()
        {
            IsChecked = !IsChecked.GetValueOrDefault(false);
        }
    }

    /// <summary>
    /// A submenu: a click opens a menu holding its items, and a click on one of them closes it again.
    /// </summary>
    public class BarSubItem : BarItem
    {
        private readonly ContextMenu menu = new ContextMenu();

        public BarSubItem()
        {
            menu.PlacementTarget = this;
            menu.Placement = PlacementMode.Bottom;
            menu.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) => menu.IsOpen = false));
            ContextMenu = menu;
        }

        public ItemCollection Items
        {
            get { return menu.Items; }
        }

        protected override void OnClick()
        {
            base.OnClick();
            menu.IsOpen = true;
        }
    }
}

namespace DevExpress.Xpf.Ribbon
{
    public class DXRibbonWindow : Window
    {
    }

    /// <summary>
    /// The ribbon: one tab per RibbonPage.
    /// </summary>
    public class RibbonControl : TabControl
    {
        public bool AllowMinimizeRibbon { get; set; }
    }

    /// <summary>
    /// A ribbon tab showing its groups side by side.
    /// </summary>
    public class RibbonPage : TabItem
    {
        private readonly ItemsControl groups = new ItemsControl();

        public RibbonPage()
        {
            groups.ItemsPanel = RowPanel();
            Content = groups;
        }

        public ItemCollection Groups
        {
            get { return groups.Items; }
        }

        internal static ItemsPanelTemplate RowPanel()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            return new ItemsPanelTemplate(panel);
        }
    }

    /// <summary>
    /// A captioned group of bar items laid out in a row.
    /// </summary>
    public class RibbonPageGroup : GroupBox
    {
        private readonly ItemsControl items = new ItemsControl();

        public RibbonPageGroup()
        {
            items.ItemsPanel = RibbonPage.RowPanel();
            Content = items;
        }

        public ItemCollection Items
        {
            get { return items.Items; }
        }
    }
}
