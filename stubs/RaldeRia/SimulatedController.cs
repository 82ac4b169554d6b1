// Stand-in for the controllers' device library and for the controllers themselves, not the maker's
// library: the two simulated controllers on this machine, whose state every DCS_100 in the process
// that targets the same address shares.
using System.Collections.Generic;
using System.Linq;

namespace RaldeRia {
    internal class SimulatedController {
        public const ushort Port = 7777;
        public const int ProfileCount = 7;

        public static readonly Dictionary<string, SimulatedController> All = new Dictionary<string, SimulatedController> {
            { "127.0.0.1", new SimulatedController(DeviceType.DCS100) },
            { "127.0.0.2", new SimulatedController(DeviceType.PDS102) }
        };

        /// <summary>
        /// The controller that answers at this address and port, or null.
        /// </summary>
        public static SimulatedController Find(string address, ushort port) {
            SimulatedController controller;
            return port == Port && All.TryGetValue(address, out controller) ? controller : null;
        }

        public readonly DeviceType Type;
        public DCS100_ChannelConfiguration[] Channels = StartingChannels();
        public readonly DCS100_ChannelConfiguration[][] Profiles = new DCS100_ChannelConfiguration[ProfileCount][];
        public readonly List<string> ProfileNames = Enumerable.Range(1, ProfileCount).Select(n => $"Profile {n}").ToList();
        public byte ActiveProfile = 0;

        private SimulatedController(DeviceType type) {
            Type = type;
            for (int i = 0; i < ProfileCount; i++) {
                Profiles[i] = StartingChannels();
            }
        }

        public DCS100_ChannelConfiguration this[DCS_100.Channel channel] => Channels[(int)channel - 1];

        /// <summary>
        /// Each channel starts with the default settings, triggered by its own input.
        /// </summary>
        private static DCS100_ChannelConfiguration[] StartingChannels() {
            return new[] {
                new DCS100_ChannelConfiguration { TriggerInput = DCS_100.Channel.Channel1 },
                new DCS100_ChannelConfiguration { TriggerInput = DCS_100.Channel.Channel2 },
                new DCS100_ChannelConfiguration { TriggerInput = DCS_100.Channel.Channel3 }
            };
        }
    }
}
