using DevExpress.Xpf.Core;

namespace CalvoMex.UI.Windows
{
    // Structure for Feature (for UI binding)
    public class Feature
    {
        public DRM.Product Product;
        public string FeatureName;
        public override string ToString()
        {
            return " - " + FeatureName;
        }
    }

    // Structure for AppWorkState (for UI binding)
    public class AppWorkState
    {
        public long WorkingApp;
        public long WaitingLineApp;

        public override string ToString()
        {
            return "Working: " + WorkingApp + " - " + "Waiting: " + WaitingLineApp;
        }
    }

    // Structure for ConnectedDeviceState (for UI binding)
    public class ConnectedDeviceState
    {
        public long ConnectedDevice;
        public long WaitingLineDevice;
    }

 
}
