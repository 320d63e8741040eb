// Stand-in for DevExpress WPF docking (DevExpress.Xpf.Docking, .Docking.Base, .Layout.Core): panels laid out side by
// side or stacked in layout groups, closed and re-docked through the DockController; the layout file holds which
// named panels are closed.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Layout.Core;

namespace DevExpress.Xpf.Layout.Core
{
    public enum DockType
    {
        None,
        Left,
        Top,
        Right,
        Bottom,
        Fill
    }
}

namespace DevExpress.Xpf.Docking.Base
{
    public delegate void DockItemClosedEventHandler(object sender, DockItemClosedEventArgs e);

    public class DockItemClosedEventArgs : RoutedEventArgs
    {
    }
}

namespace DevExpress.Xpf.Docking
{
    /// <summary>
    /// A captioned dock panel.
    /// </summary>
    public class LayoutPanel : GroupBox
    {
        public bool IsClosed { get; internal set; }
    }

    /// <summary>
    /// Lays its items out in equal parts, side by side or (Orientation Vertical) stacked; closed panels take no room.
    /// </summary>
    public class LayoutGroup : ItemsControl
    {
        private Orientation orientation = Orientation.Horizontal;

        public LayoutGroup()
        {
            ApplyOrientation();
        }

        public Orientation Orientation
        {
            get { return orientation; }
            set
            {
                orientation = value;
                ApplyOrientation();
            }
        }

        private void ApplyOrientation()
        {
            var panel = new FrameworkElementFactory(typeof(UniformGrid));
            panel.SetValue(orientation == Orientation.Horizontal ? UniformGrid.RowsProperty : UniformGrid.ColumnsProperty, 1);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }
    }

    public class DockLayoutManager : ContentControl
    {
        public DockLayoutManager()
        {
            LayoutRoot = new LayoutGroup();
            Content = LayoutRoot;
            DockController = new DockController(this);
        }

        public event DockItemClosedEventHandler DockItemClosed;

        public LayoutGroup LayoutRoot { get; private set; }

        public DockController DockController { get; private set; }

        internal void OnItemClosed()
        {
            DockItemClosed?.Invoke(this, new DockItemClosedEventArgs());
        }

        /// <summary>
        /// Writes the closed state of every named panel.
        /// </summary>
        public void SaveLayoutToXml(string path)
        {
            var root = new XElement("DockLayout",
                Panels(LayoutRoot).Where(p => !string.IsNullOrEmpty(p.Name))
                    .Select(p => new XElement("Panel", new XAttribute("Name", p.Name), new XAttribute("IsClosed", p.IsClosed))));
            root.Save(path);
        }

        /// <summary>
        /// Closes or re-docks the named panels as the layout file says.
        /// </summary>
        public void RestoreLayoutFromXml(string path)
        {
            var states = XElement.Load(path).Elements("Panel")
                .ToDictionary(e => (string)e.Attribute("Name"), e => (bool)e.Attribute("IsClosed"));
            foreach (var panel in Panels(LayoutRoot).ToList())
            {
                bool closed;
                if (panel.Name != null && states.TryGetValue(panel.Name, out closed))
                {
                    if (closed)
                    {
                        DockController.Close(panel);
                    }
                    else
                    {
                        DockController.Dock(panel);
                    }
                }
            }
        }

        internal static System.Collections.Generic.IEnumerable<LayoutPanel> Panels(LayoutGroup group)
        {
            foreach (var item in group.Items)
            {
                if (item is LayoutPanel)
                {
                    yield return (LayoutPanel)item;
                }
                else if (item is LayoutGroup)
                {
                    foreach (var panel in Panels((LayoutGroup)item))
                    {
                        yield return panel;
                    }
                }
            }
        }
    }

    public class DockController
    {
        private readonly DockLayoutManager manager;

        public DockController(DockLayoutManager manager)
        {
            this.manager = manager;
        }

        public void Close(LayoutPanel item)
        {
            bool wasOpen = !item.IsClosed;
            item.IsClosed = true;
            item.Visibility = Visibility.Collapsed;
            if (wasOpen)
            {
                manager.OnItemClosed();
            }
        }

        /// <summary>
        /// Shows the panel again, adding it to the layout root if it has no place yet.
        /// </summary>
        public void Dock(LayoutPanel item)
        {
            if (item.Parent == null)
            {
                manager.LayoutRoot.Items.Add(item);
            }
            item.IsClosed = false;
            item.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Places the panel on the given side of the target: beside it in the target's group when that group runs the
        /// same way, else in a new group that takes the target's place.
        /// </summary>
        public void Dock(LayoutPanel item, LayoutPanel target, DockType type)
        {
            Remove(item);
            var group = FindGroup(manager.LayoutRoot, target);
            if (group == null)
            {
                Dock(target);
                group = manager.LayoutRoot;
            }
            var orientation = type == DockType.Top || type == DockType.Bottom ? Orientation.Vertical : Orientation.Horizontal;
            bool before = type == DockType.Top || type == DockType.Left;
            int index = group.Items.IndexOf(target);
            if (group.Orientation == orientation || group.Items.Count == 1)
            {
                group.Orientation = orientation;
                group.Items.Insert(before ? index : index + 1, item);
            }
            else
            {
                group.Items.RemoveAt(index);
                var inner = new LayoutGroup { Orientation = orientation };
                inner.Items.Add(before ? item : target);
                inner.Items.Add(before ? target : item);
                group.Items.Insert(index, inner);
            }
            item.IsClosed = false;
            item.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Takes the item out of its group, and a group left empty out of its own.
        /// </summary>
        private void Remove(FrameworkElement item)
        {
            var group = FindGroup(manager.LayoutRoot, item);
            if (group == null)
            {
                return;
            }
            group.Items.Remove(item);
            if (group.Items.Count == 0 && group != manager.LayoutRoot)
            {
                Remove(group);
            }
        }

        private static LayoutGroup FindGroup(LayoutGroup group, FrameworkElement item)
        {
            if (group.Items.Contains(item))
            {
                return group;
            }
            return group.Items.OfType<LayoutGroup>().Select(g => FindGroup(g, item)).FirstOrDefault(g => g != null);
        }
    }
}
