/*
 * Holds the three channel overheads for one address and notifies bindings when they change. The
 * constructor only stores the address, so every value reads 0 until GetValues runs. GetValues
 * reloads GUI_Config.xml for the remote port and opens its own DCS_100 link. It reads channels 1
 * to 3 in order through the property setters, so each change raises PropertyChanged, and then
 * disconnects.
 */
using RaldeRia;
using System.ComponentModel;

namespace DCS_100_Control {
    /// <summary>
    /// The voltage overhead of each channel of the controller at one address, in volts.
    /// </summary>
    class VoltageOverheadVM : INotifyPropertyChanged {
        private readonly string ip;
        private double chan1Overhead = 0;
        private double chan2Overhead = 0;
        private double chan3Overhead = 0;

        public VoltageOverheadVM(string ip) {
            this.ip = ip;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public double Channel1_Overhead {
            get { return chan1Overhead; }
            set {
                // The comparison is exact, so a reading equal to the stored value raises no
                // PropertyChanged; the other two setters follow the same rule.
                if (chan1Overhead == value) { return; }
                chan1Overhead = value;
                RaisePropertyChanged("Channel1_Overhead");
            }
        }
        public double Channel2_Overhead {
            get { return chan2Overhead; }
            set {
                if (chan2Overhead == value) { return; }
                chan2Overhead = value;
                RaisePropertyChanged("Channel2_Overhead");
            }
        }
        public double Channel3_Overhead {
            get { return chan3Overhead; }
            set {
                if (chan3Overhead == value) { return; }
                chan3Overhead = value;
                RaisePropertyChanged("Channel3_Overhead");
            }
        }

        /// <summary>
        /// Reads the three overheads over a link of its own, which it closes again. Failures go on
        /// to the application-wide handler.
        /// </summary>
        public void GetValues() {
            // The settings are read on each call, so a changed RemotePort takes effect at the next
            // refresh; a missing or unreadable file throws before any link opens.
            DCS_100 light = new DCS_100(ip, ConfigurationLoader.LoadConfiguration().RemotePort);
            light.Connect();
            // Each value is stored as soon as it is read, so if a later channel throws, the
            // earlier channels keep their new values.
            Channel1_Overhead = light.GetVoltageOverhead(DCS_100.Channel.Channel1);
            Channel2_Overhead = light.GetVoltageOverhead(DCS_100.Channel.Channel2);
            Channel3_Overhead = light.GetVoltageOverhead(DCS_100.Channel.Channel3);
            light.Disconnect();
        }
    }
}
