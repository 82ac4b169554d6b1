// Stand-in for the controllers' device library and for the controllers themselves, not the maker's
// library: the data that a DCS_100 hands to its caller.
using System;

namespace RaldeRia {
    /// <summary>
    /// The settings of one channel, and the limits that follow from them.
    /// </summary>
    public class DCS100_ChannelConfiguration {
        public ushort OutputCurrent { get; internal set; } = 100;
        public uint PulseDelayMicros { get; internal set; } = 0;
        public uint PulseWidthMicros { get; internal set; } = 1000;
        public DCS_100.Mode OperatingMode { get; internal set; } = DCS_100.Mode.Off;
        public DCS_100.Trigger TriggerEdge { get; internal set; } = DCS_100.Trigger.Rising;
        public DCS_100.Channel TriggerInput { get; internal set; }
        public ushort MinimumCurrent => 75;
        public ushort ContinuousMaximum => 1500;

        /// <summary>
        /// 10000 mA up to a 1000 us pulse, then falling with the width, but not below the continuous
        /// maximum.
        /// </summary>
        public ushort StrobeMaximum => (ushort)(PulseWidthMicros <= 1000 ? 10000 : Math.Max(ContinuousMaximum, 10000u * 1000u / PulseWidthMicros));

        /// <summary>
        /// Above the continuous maximum, a pulse needs nine times its width off.
        /// </summary>
        internal uint MinOffTime => OutputCurrent > ContinuousMaximum ? 9 * PulseWidthMicros : 0;
        public double MaxStrobeFrequency => 1.0e6 / ((double)PulseWidthMicros + MinOffTime);

        internal ChannelLimits Limits => new ChannelLimits { MaxCurrent = StrobeMaximum, MinOffTime = MinOffTime, MaxTriggerFrequency = MaxStrobeFrequency };

        internal DCS100_ChannelConfiguration Copy() {
            return (DCS100_ChannelConfiguration)MemberwiseClone();
        }
    }

    public class DCS100_DeviceConfiguration {
        public byte ProfileNumber { get; internal set; }
        public DCS100_ChannelConfiguration Channel1 { get; internal set; }
        public DCS100_ChannelConfiguration Channel2 { get; internal set; }
        public DCS100_ChannelConfiguration Channel3 { get; internal set; }
    }

    public struct ChannelLimits {
        public ushort MaxCurrent;
        public uint MinOffTime;
        public double MaxTriggerFrequency;
    }

    public class DCS_Information {
        public string IP_Address { get; internal set; }
    }

    public class FaultEventArgs : EventArgs {
        public DCS_100.Channel FaultedChannel { get; internal set; }
    }

    public class WarningEventArgs : EventArgs {
        public string Message { get; internal set; }
    }

    public class ErrorEventArgs : EventArgs {
        public string Message { get; internal set; }
    }

    public class DisconnectEventArgs : EventArgs {
        public DateTime IncidentTime { get; internal set; }
    }
}
