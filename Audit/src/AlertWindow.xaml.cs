/*
 * Shows stacking pop-up alerts that slide up from the bottom-right of the primary screen, then
 * fade out and close themselves. The static count sets each alert's height slot, and activeWindows
 * tracks open alerts so CloseAll can reach them. The constructor increments count and adds the
 * window, Closing decrements count and Closed removes the window. Show is the entry point from any
 * thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Core;
using WF = System.Windows.Forms;

namespace Audit
{
    /// <summary>
    /// Interaction logic for AlertWindow.xaml
    /// </summary>
    public partial class AlertWindow : DXWindow
    {
        private readonly Storyboard fadeAnimation;
        private double targetY;
        /// <summary>
        /// Number of alerts not yet closing; it is read at activation to pick the stacking slot.
        /// </summary>
        private static int count;
        private static List<AlertWindow> activeWindows = new List<AlertWindow>();

        public AlertWindow()
        {
            var theme = new Theme("Audit", "DevExpress.Xpf.Themes.Audit.v14.2");
            theme.AssemblyName = "DevExpress.Xpf.Themes.Audit.v14.2";
            ThemeManager.SetTheme(this, theme);
        }

        public AlertWindow(string title, string message)
        {
            InitializeComponent();

            var theme = new Theme("Audit", "DevExpress.Xpf.Themes.Audit.v14.2");
            theme.AssemblyName = "DevExpress.Xpf.Themes.Audit.v14.2";
            ThemeManager.SetTheme(this, theme);

            Title.Text = title;
            Message.Text = message;
            count++;

            // When the fade storyboard completes it closes the window, which ends each alert's
            // slide, fade and close sequence.
            fadeAnimation = FindResource("FadeAnimation") as Storyboard;
            fadeAnimation.Completed += FadeAnimation_Completed;
            activeWindows.Add(this);
        }

        void FadeAnimation_Completed(object sender, EventArgs e)
        {
            Close();
        }

        private void DXWindow_Closing(object sender, CancelEventArgs e)
        {
            count--;
        }

        /// <summary>
        /// Places the window off-screen at the right edge and slides it up over 3 seconds. Example:
        /// screen height 1080 and working area 1040 give an offset of 40, so with Height 100 and
        /// count 2, targetY is 1080 - 200 - 40 = 840. Runs on the first activation only, so
        /// clicking the alert later does not restart the slide and fade.
        /// </summary>
        private void DXWindow_Activated(object sender, EventArgs e)
        {
            Activated -= DXWindow_Activated;
            var screen = WF.Screen.PrimaryScreen.Bounds;
            var taskbarOffset = screen.Height - WF.Screen.PrimaryScreen.WorkingArea.Height;

            targetY = screen.Height - count * Height - taskbarOffset;
            Left = screen.Width - Width;
            Top = screen.Height;


            var animation = new DoubleAnimation(screen.Height, targetY,
                new Duration(new TimeSpan(0, 0, 3)));
            animation.Completed += animation_Completed;
            BeginAnimation(TopProperty, animation);
        }

        void animation_Completed(object sender, EventArgs e)
        {
            fadeAnimation.Begin(this);
        }

        private void Alert_Closed(object sender, EventArgs e)
        {
            activeWindows.Remove(this);
        }

        /// <summary>
        /// Iterates over a copy because each Close removes the window from activeWindows through
        /// Alert_Closed.
        /// </summary>
        public static void CloseAll()
        {
            foreach (var window in activeWindows.ToList())
            {
                window.Close();
            }
        }

        /// <summary>
        /// Runs on the UI dispatcher so alerts can be raised from background threads, then gives
        /// focus back to the main window.
        /// </summary>
        public static void Show(string title, string message)
        {
            Application.Current.Dispatcher.Invoke(
                  new Action(
                      () =>
                      {


                          var alert = new AlertWindow(title, message);


                          alert.Show();
                          Application.Current.MainWindow.Focus();
                      }));
        }
    }
}
