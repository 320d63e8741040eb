/*
 * One queued alert of the main window: the window dequeues it, shows Caption under Title with
 * ButtonOptions, and hands the pressed button to CallBack when one is set.
 */
using System;
using System.Windows;

namespace Audit
{
    public class AlertInfo
    {
        public string Title { get; set; }
        public string Caption { get; set; }
        public MessageBoxButton ButtonOptions { get; set; }
        public Action<MessageBoxResult> CallBack { get; set; }
    }
}
