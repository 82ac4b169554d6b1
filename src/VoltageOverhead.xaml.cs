/*
 * Window whose content is bound to a VoltageOverheadVM for the given address.
 */
using System.Windows;

namespace DCS_100_Control {
    public partial class VoltageOverhead : Window {
        public VoltageOverhead(string ip) {
            InitializeComponent();
            DataContext = new VoltageOverheadVM(ip);
        }
    }
}
