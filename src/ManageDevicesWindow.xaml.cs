using RaldeRia;
using System.Windows;

namespace DCS_100_Control {
    /// <summary>
    /// Lists the controllers that answer on the remote port of the settings file.
    /// </summary>
    public partial class ManageDevicesWindow : Window {
        public ManageDevicesWindow() {
            InitializeComponent();
            Refresh_Click(this, null);
        }

        private void Refresh_Click(object sender, RoutedEventArgs e) {
            DeviceList.ItemsSource = DCS_100.GetActiveDevices(ignoreLocal: true, port: ConfigurationLoader.LoadConfiguration().RemotePort);
        }
    }
}
