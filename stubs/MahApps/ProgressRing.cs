// Stand-in for MahApps.Metro.Controls.ProgressRing (MahApps.Metro): an indeterminate WPF progress bar.
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class ProgressRing : ProgressBar
    {
        public ProgressRing()
        {
            IsIndeterminate = true;
        }
    }
}
