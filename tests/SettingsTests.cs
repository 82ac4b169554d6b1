/*
 * Tests the settings loader, and tests VoltageOverheadVM's reads against the simulated
 * controllers.
 */
using RaldeRia;
using System;
using System.IO;
using Xunit;

namespace DCS_100_Control.Tests {
    // Both tests read GUI_Config.xml beside the test assembly, so they share a class and never run at once.
    public class SettingsTests {
        [Fact]
        public void LoadConfigurationReadsTheSettingsFile() {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GUI_Config.xml");
            // The shipped file is kept and written back in finally, so the other test still sees
            // its RemotePort.
            string shipped = File.ReadAllText(path);
            try {
                File.WriteAllText(path, "<GUI_Config><Port>5001</Port><RemotePort>5002</RemotePort><Timeout>250</Timeout></GUI_Config>");
                GUI_Config cfg = ConfigurationLoader.LoadConfiguration();
                Assert.Equal(5001, cfg.Port);
                Assert.Equal(5002, cfg.RemotePort);
                Assert.Equal(250, cfg.Timeout);
            } finally {
                File.WriteAllText(path, shipped);
            }
        }

        [Fact]
        public void GetValuesReadsEachChannelsOverhead() {
            // Current set through this link stays in the shared simulated controller, where the
            // view model's own link reads it; that link connects only if the shipped RemotePort is
            // 7777.
            DCS_100 light = new DCS_100("127.0.0.1", 7777);
            light.Connect();
            light.SetCurrent(DCS_100.Channel.Channel1, 500);
            light.SetCurrent(DCS_100.Channel.Channel3, 2000);
            light.Disconnect();

            VoltageOverheadVM vm = new VoltageOverheadVM("127.0.0.1");
            vm.GetValues();
            // 24 − (3 + 500/1000) = 20.5; channel 2 is untouched and keeps its 100 mA, giving
            // 20.9; 2000 mA on channel 3 gives 19.0.
            Assert.Equal(20.5, vm.Channel1_Overhead, 6);
            Assert.Equal(20.9, vm.Channel2_Overhead, 6);
            Assert.Equal(19.0, vm.Channel3_Overhead, 6);

            Assert.Throws<IOException>(() => new VoltageOverheadVM("127.0.0.3").GetValues());
        }
    }
}
