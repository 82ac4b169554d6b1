// Stand-in for the controllers' device library and for the controllers themselves, not the maker's
// library: a DCS_100 talks to the controllers simulated in SimulatedController, in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace RaldeRia {
    public enum DeviceType { DCS100, PDS102 }

    public class DCS_100 {
        public enum Channel { Channel1 = 1, Channel2 = 2, Channel3 = 3 }
        public enum Mode { Off = 0, Continuous = 1, Pulse = 2, Strobe = 3 }
        public enum Trigger { Rising, Falling }

        private readonly string address;
        private readonly ushort port;

        public DCS_100(string ip, ushort port) {
            IPAddress parsed;
            if (ip == null || !IPAddress.TryParse(ip, out parsed) || parsed.AddressFamily != AddressFamily.InterNetwork) {
                throw new ArgumentException("The IP is not a valid IPv4 address.");
            }
            if (port == 0) {
                throw new ArgumentException("The remote port must not be 0.");
            }
            TargetIP = ip;
            address = parsed.ToString();
            this.port = port;
        }

        public string TargetIP { get; }
        public string Name => $"{DeviceType} at {TargetIP}";
        public bool IsConnected { get; private set; }
        public int Timeout { get; set; }
        public DeviceType DeviceType { get; private set; }

#pragma warning disable CS0067 // The simulated controllers have no faults and keep their link.
        public event EventHandler<FaultEventArgs> Fault;
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<DisconnectEventArgs> Disconnection;
#pragma warning restore CS0067
        public event EventHandler<WarningEventArgs> Warning;

        public void Connect() {
            SimulatedController controller = SimulatedController.Find(address, port);
            if (controller == null) {
                throw new IOException($"The device at {TargetIP}:{port} did not respond.");
            }
            DeviceType = controller.Type;
            IsConnected = true;
        }

        public void Disconnect() {
            IsConnected = false;
        }

        /// <summary>
        /// The controller behind a connected link.
        /// </summary>
        private SimulatedController Controller {
            get {
                if (!IsConnected) {
                    throw new IOException($"Not connected to {TargetIP}.");
                }
                return SimulatedController.Find(address, port);
            }
        }

        public ChannelLimits SetCurrent(Channel channel, ushort current) {
            DCS100_ChannelConfiguration settings = Controller[channel];
            settings.OutputCurrent = current;
            ChannelLimits limits = settings.Limits;
            limits.MaxTriggerFrequency = 0;
            return limits;
        }

        public ChannelLimits SetMode(Channel channel, Mode mode) {
            DCS100_ChannelConfiguration settings = Controller[channel];
            settings.OperatingMode = mode;
            return settings.Limits;
        }

        public ChannelLimits SetPulseWidth(Channel channel, uint micros) {
            DCS100_ChannelConfiguration settings = Controller[channel];
            settings.PulseWidthMicros = micros;
            return settings.Limits;
        }

        public void SetPulseDelay(Channel channel, uint micros) {
            Controller[channel].PulseDelayMicros = micros;
        }

        public void SetTriggerEdge(Channel channel, Trigger edge) {
            Controller[channel].TriggerEdge = edge;
        }

        public void SetTriggerInput(Channel channel, Channel input) {
            Controller[channel].TriggerInput = input;
        }

        public void PulseChannel(Channel channel) {
            if (Controller[channel].OperatingMode != Mode.Pulse) {
                Warning?.Invoke(this, new WarningEventArgs { Message = $"Channel {(int)channel} is not in pulse mode, so it cannot be pulsed." });
            }
        }

        public DCS100_DeviceConfiguration GetConfiguration() {
            SimulatedController controller = Controller;
            return new DCS100_DeviceConfiguration {
                ProfileNumber = controller.ActiveProfile,
                Channel1 = controller[Channel.Channel1].Copy(),
                Channel2 = controller[Channel.Channel2].Copy(),
                Channel3 = controller[Channel.Channel3].Copy()
            };
        }

        public List<string> GetProfileNames() {
            return new List<string>(Controller.ProfileNames);
        }

        public byte GetProfileNumber() {
            return Controller.ActiveProfile;
        }

        public void SaveProfile(byte profile) {
            SimulatedController controller = Controller;
            controller.Profiles[profile] = controller.Channels.Select(c => c.Copy()).ToArray();
            controller.ActiveProfile = profile;
        }

        public void LoadProfile(byte profile) {
            SimulatedController controller = Controller;
            controller.Channels = controller.Profiles[profile].Select(c => c.Copy()).ToArray();
            controller.ActiveProfile = profile;
        }

        public void SetProfileName(string name) {
            SimulatedController controller = Controller;
            controller.ProfileNames[controller.ActiveProfile] = name;
        }

        /// <summary>
        /// The 24 V supply less the simulated load: 3 V plus 1 mV per mA of output current.
        /// </summary>
        public double GetVoltageOverhead(Channel channel) {
            return 24.0 - (3.0 + Controller[channel].OutputCurrent / 1000.0);
        }

        public static List<DCS_Information> GetActiveDevices(bool ignoreLocal, ushort port) {
            return SimulatedController.All.Keys
                .Where(ip => SimulatedController.Find(ip, port) != null)
                .Select(ip => new DCS_Information { IP_Address = ip })
                .ToList();
        }
    }
}
