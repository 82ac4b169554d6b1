namespace DCS_100_Control {
    /// <summary>
    /// The settings file GUI_Config.xml, which lies beside the program.
    /// </summary>
    public class GUI_Config {
        /// <summary>
        /// Local port.
        /// </summary>
        public ushort Port { get; set; }
        public ushort RemotePort { get; set; }
        /// <summary>
        /// Device timeout in milliseconds.
        /// </summary>
        public int Timeout { get; set; }
    }
}
