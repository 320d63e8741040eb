// Stand-in for DevExpress WPF core (DevExpress.Xpf.Core): DXWindow, DXMessageBox, DXTabControl/DXTabItem and the
// theme helpers, as plain WPF windows, tab controls and the WPF message box. Themes only hold their names.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    public class DXWindow : Window
    {
    }

    public static class DXMessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return MessageBox.Show(messageBoxText);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            return MessageBox.Show(messageBoxText, caption);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return MessageBox.Show(messageBoxText, caption, button);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return owner == null ? MessageBox.Show(messageBoxText, caption, button, icon) : MessageBox.Show(owner, messageBoxText, caption, button, icon);
        }
    }

    public class DXTabControl : TabControl
    {
    }

    public class DXTabItem : TabItem
    {
    }

    /// <summary>
    /// A named theme; the stand-in draws nothing with it.
    /// </summary>
    public class Theme
    {
        public Theme(string name, string fullName)
        {
            Name = name;
            FullName = fullName;
        }

        public string Name { get; private set; }
        public string FullName { get; private set; }
        public string AssemblyName { get; set; }
    }

    /// <summary>
    /// Holds the theme name of an element as an inherited attached property.
    /// </summary>
    public static class ThemeManager
    {
        public static readonly DependencyProperty ThemeNameProperty = DependencyProperty.RegisterAttached(
            "ThemeName", typeof(string), typeof(ThemeManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static void SetThemeName(DependencyObject d, string value)
        {
            d.SetValue(ThemeNameProperty, value);
        }

        public static string GetThemeName(DependencyObject d)
        {
            return (string)d.GetValue(ThemeNameProperty);
        }

        public static void SetTheme(DependencyObject d, Theme theme)
        {
            SetThemeName(d, theme == null ? null : theme.Name);
        }
    }

    public static class ApplicationThemeHelper
    {
        public static string ApplicationThemeName { get; set; }

        /// <summary>
        /// Gives the application's theme name to every open window.
        /// </summary>
        public static void UpdateApplicationThemeName()
        {
            if (ApplicationThemeName == null || Application.Current == null)
            {
                return;
            }
            foreach (Window window in Application.Current.Windows)
            {
                ThemeManager.SetThemeName(window, ApplicationThemeName);
            }
        }
    }
}
