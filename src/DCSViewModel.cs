/*
 * Binds a WPF window to one networked light controller held in the light field. Commands and
 * property setters turn user edits into DCS_100 calls, and UpdateConfiguration pulls the device's
 * whole configuration back into the properties. ConnectUDP builds a DCS_100 for the chosen or
 * typed address, subscribes fault, warning, error and disconnection handlers, and then refreshes,
 * while UpdateActiveDevices fills the device list from a network scan. Channel setters contact the
 * device only while DO_NOT_SEND is false, and UpdateConfiguration raises that flag so loaded
 * values are not sent back. Current levels go out through three 100 ms DispatcherTimers, so a
 * slider drag sends once after it settles.
 */
using RaldeRia;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.IO;

namespace DCS_100_Control {
    class DCSViewModel : INotifyPropertyChanged {
        /// <summary>
        /// While true, the channel setters only update their backing fields and raise change
        /// notifications, and the Level setters leave their send timers stopped.
        /// UpdateConfiguration and RenameProfile raise it around bulk updates and lower it
        /// afterwards.
        /// </summary>
        public volatile bool DO_NOT_SEND = false;
        /// <summary>
        /// The device instance. It is null before the first connect, after ShowDeviceManager and
        /// after a failed refresh of an existing connection. Setters and commands that send call it
        /// directly, so sending needs a non-null instance.
        /// </summary>
        private DCS_100 light;
        /// <summary>
        /// Requested output current per channel. The timer tick handlers read these fields when
        /// they fire, so each send uses the newest value rather than the one present when the timer
        /// started.
        /// </summary>
        private volatile ushort chan1Lvl = 0;
        private volatile ushort chan2Lvl = 0;
        private volatile ushort chan3Lvl = 0;
        /// <summary>
        /// Mode indexes that match ModeChoices: 0 Off, 1 Continuous, 2 Pulsed, 3 Gated. A stored
        /// value of -1 locks the matching mode setter.
        /// </summary>
        private int chan1Mode = 0;
        private int chan2Mode = 0;
        private int chan3Mode = 0;
        /// <summary>
        /// Pulse widths in microseconds. The tick handlers scale them by 1.0e-6 when they compute a
        /// frequency bound.
        /// </summary>
        private UInt32 chan1Plswd = 1000;
        private UInt32 chan2Plswd = 1000;
        private UInt32 chan3Plswd = 1000;
        /// <summary>
        /// Pulse delays in microseconds, forwarded to the device unchanged by the PulseDelay
        /// setters.
        /// </summary>
        private UInt32 chan1PlsDelay = 0;
        private UInt32 chan2PlsDelay = 0;
        private UInt32 chan3PlsDelay = 0;
        /// <summary>
        /// Profile index on the device. ActiveProfile ignores 255, and RenameProfile steps it
        /// between neighbouring indexes 0 to 6.
        /// </summary>
        private byte activeProfile = 0;
        /// <summary>
        /// Filled from the configuration file in the constructor. The timeout is applied to each
        /// new device instance after a successful connect.
        /// </summary>
        private ushort localPort;
        private int timeout;
        private string ipString;
        /// <summary>
        /// Backs VoltageOverheadShown. ShowVOCommand sets it to true.
        /// </summary>
        private bool _voshown = false;
        private bool _is103 = false;

        //Window manager backing fields
        ManageDevicesWindow devman;
        /// <summary>
        /// Profile names bound to the profile selector. They are replaced through ProfileNames
        /// after each refresh or rename.
        /// </summary>
        BindingList<string> profiles;

        DateTime lastUpdate = DateTime.Now;
        /// <summary>
        /// Debounce timers, one per channel. The Level setters restart them, and the tick handlers
        /// stop them before sending, so each timer fires at most once per burst of changes.
        /// </summary>
        DispatcherTimer ch1CurrentSender = new DispatcherTimer();
        DispatcherTimer ch2CurrentSender = new DispatcherTimer();
        DispatcherTimer ch3CurrentSender = new DispatcherTimer();

        /// <summary>
        /// Set once a fault dialog has been shown for a channel, so repeated Fault events only
        /// clear the OK flag. ConnectUDP resets all three on each new connection.
        /// </summary>
        bool ch1FaultMsgShown = false;
        bool ch2FaultMsgShown = false;
        bool ch3FaultMsgShown = false;

        //Channel backing fields
        bool chan1OK = true;
        bool chan2OK = true;
        bool chan3OK = true;
        /// <summary>
        /// Trigger inputs are zero-based in the view. The setters add one before casting to
        /// DCS_100.Channel, and UpdateConfiguration subtracts one. By default channel 1 uses index
        /// 0, channel 2 uses 1 (line below) and channel 3 uses 2.
        /// </summary>
        int chan1TrigInput = 0;
        bool chan1RisingTrigger = true;
        bool chan2RisingTrigger = true;
        bool chan3RisingTrigger = true;
        /// <summary>
        /// Minimum current shown for each channel. It is display-only and is replaced by the
        /// device's MinimumCurrent on each refresh.
        /// </summary>
        int chan1Min = 75;
        int chan2Min = 75;
        int chan3Min = 75;
        
        /// <summary>
        /// Device port, replaced from the configuration file in the constructor. Both the device
        /// scan and ConnectUDP use it.
        /// </summary>
        ushort remotePort = 7777;
        /// <summary>
        /// Text describing when the connection was lost, cleared on a successful connect.
        /// </summary>
        string _disconnectionString = "";

        //GUI backing fields
        readonly ObservableCollection<DCS_Information> dcsList = new ObservableCollection<DCS_Information>();
        /// <summary>
        /// Index into dcsList of the chosen device. A value of -1 means the typed IPText is used
        /// instead.
        /// </summary>
        int _selectedIP = -1;
        string connStatus = "Not Connected";
        bool unsaved = false;
        /// <summary>
        /// Per-mode current ceilings. ContMax applies in Continuous and Gated modes and StrobeMax
        /// in Pulsed mode, while the Max fields below hold the ceiling currently bound to each
        /// slider. UpdateConfiguration and the pulse-width setters overwrite these starting values.
        /// </summary>
        ushort chan1ContMax = 1500;
        ushort chan2ContMax = 1500;
        ushort chan3ContMax = 1500;

        ushort chan1StrobeMax = 10000;
        ushort chan2StrobeMax = 10000;
        ushort chan3StrobeMax = 10000;

        ushort chan1Max = 1500;
        ushort chan2Max = 1500;
        ushort chan3Max = 1500;
        
        /// <summary>
        /// Trigger frequency bounds. They are replaced by device configuration, by pulse-width
        /// limits or by the tick handlers' formula.
        /// </summary>
        double chan1MaxFreq = 2000.0;
        double chan2MaxFreq = 2000.0;
        double chan3MaxFreq = 2000.0;

        /// <summary>
        /// Switched to "Output" when the connected device reports DeviceType.PDS102, and back to
        /// "Channel" otherwise.
        /// </summary>
        string channelBaseLabel = "Channel";
        int chan2TrigInput = 1;
        int chan3TrigInput = 2;
        /// <summary>
        /// Text shown with the unsaved marker. ActiveProfile changes it to "(not loaded)", and
        /// loads and saves restore this default.
        /// </summary>
        string unsavedMessage = "(unsaved)";

        /// <summary>
        /// Each item's Value matches the integer the ChannelN_Mode setters switch on, so a
        /// selection box can bind its selected value straight to those properties.
        /// </summary>
        private static ChannelModeItem[] _cm_list = {
            new ChannelModeItem { Name="Off",Hint="Light is off",Value=0 },
            new ChannelModeItem{Name="Continuous",Hint="Constant current, always on",Value=1},
            new ChannelModeItem{Name="Pulsed",Hint="Configurable width pulse, only on when triggered",Value=2 },
            new ChannelModeItem{Name="Gated", Hint="Constant current, only on when trigger signal is high",Value=3}
        };

        /// <summary>
        /// A command to establish a UDP connection.
        /// </summary>
        public RelayCommand TestConnectionCommand { get; private set; }
        public RelayCommand GetDevicesCommand { get; private set; }
        public RelayCommand SaveProfileCommand { get; private set; }
        public RelayCommand LoadProfileCommand { get; private set; }
        public RelayCommand ShowDeviceManagerCommand { get; private set; }
        public RelayCommand RenameProfileCommand { get; private set; }
        public RelayCommand TriggerChannel1 { get; private set; }
        public RelayCommand TriggerChannel2 { get; private set; }
        public RelayCommand TriggerChannel3 { get; private set; }
        public RelayCommand OpenVoltageWindow { get; private set; }
        public RelayCommand ShowVOCommand { get; private set; }
        /// <summary>
        /// Wires the debounce timers, builds the commands, reads ports and timeout from the
        /// configuration file, starts a device scan and subscribes the unsaved tracker.
        /// </summary>
        public DCSViewModel() {
            // Every unhandled exception on the UI dispatcher goes to the logging handler below,
            // which marks it handled so the application keeps running.
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            // A level must stay unchanged for 100 ms before its tick handler sends it.
            ch1CurrentSender.Interval = TimeSpan.FromMilliseconds(100);
            ch1CurrentSender.Tick += setCurrentCH1;
            ch2CurrentSender.Interval = TimeSpan.FromMilliseconds(100);
            ch2CurrentSender.Tick += setCurrentCH2;
            ch3CurrentSender.Interval = TimeSpan.FromMilliseconds(100);
            ch3CurrentSender.Tick += setCurrentCH3;
            GetDevicesCommand = new RelayCommand(x => UpdateActiveDevices());
            SaveProfileCommand = new RelayCommand(x => SaveProfile());
            LoadProfileCommand = new RelayCommand(x => LoadProfile());
            TestConnectionCommand = new RelayCommand(x => ConnectUDP());
            ShowDeviceManagerCommand = new RelayCommand(x => ShowDeviceManager());
            RenameProfileCommand = new RelayCommand(x => RenameProfile());
            TriggerChannel1 = new RelayCommand(x => Pulse_Channel1());
            TriggerChannel2 = new RelayCommand(x => Pulse_Channel2());
            TriggerChannel3 = new RelayCommand(x => Pulse_Channel3());
            ShowVOCommand = new RelayCommand(x => VoltageOverheadShown = true);
            // Configuration is read before the first scan, so UpdateActiveDevices already uses the
            // configured remote port.
            GUI_Config cfg = ConfigurationLoader.LoadConfiguration();
            localPort = cfg.Port;
            remotePort = cfg.RemotePort;
            timeout = cfg.Timeout;
            // UpdateActiveDevices is async void, so the constructor returns before the scan
            // finishes and the device list fills in later.
            UpdateActiveDevices();
            // Listening to its own event lets DCSViewModel_PropertyChanged flag Unsaved on channel
            // property changes. Changes made during UpdateConfiguration set it too, but that
            // method clears Unsaved at its end.
            PropertyChanged += DCSViewModel_PropertyChanged;
            OpenVoltageWindow = new RelayCommand(_ => {
                // Uses the selected device's address when one is chosen and otherwise the typed
                // text, the same rule ConnectUDP applies.
                string ipStr = SelectedIP >= 0 ? ActiveDeviceList[SelectedIP].IP_Address : IPText;
                VoltageOverhead vo = new VoltageOverhead(ipStr)
                {
                    Owner = Application.Current.MainWindow
                };
                (vo.DataContext as VoltageOverheadVM)?.GetValues();
                vo.ShowDialog();
            });
        }
        //Global application error handler
        void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e )
        {
            // Marked handled before logging, so the exception cannot end the application even if
            // writing the log fails.
            e.Handled = true;
            try {
                // Appends to a single log file in the user's temp folder, keeping earlier entries.
                // Each entry starts with a round-trip ("O") timestamp and ends with a blank line.
                string folder = Path.GetTempPath();
                string fileName = "ai_dcs_log.txt";
                StreamWriter logger = File.AppendText(Path.Combine(folder, fileName));
                string log = $"[{DateTime.Now:O}]: {e.Exception.Message}\nStack Trace:\n{e.Exception.StackTrace}\n\n";
                logger.Write(log);
                logger.Flush();
                logger.Close();
                MessageBox.Show($"Error {e.Exception.Message} in application, log saved", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            } catch (Exception) {
                // Reached when the log file cannot be opened or written. The dialog still shows
                // the exception text.
                MessageBox.Show($"Error {e.Exception.Message} in application, could not save log", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Marks the profile as modified when any property whose name contains "Channel" changes.
        /// The "Unsaved" test stops the handler reacting to its own notification.
        /// </summary>
        private void DCSViewModel_PropertyChanged(object sender,PropertyChangedEventArgs e )
        {
            if (e.PropertyName == "Unsaved" || !e.PropertyName.Contains("Channel")) {
                return;
            }
            Unsaved = true;
        }
            
        /// <summary>
        /// Tick handler of the 100 ms debounce timer. It stops the timer and sends the latest level
        /// once, so a slider drag produces one SetCurrent after input settles rather than one per
        /// step, and a send that throws is not repeated. The limits the device returns then set the
        /// frequency bound.
        /// </summary>
        private void setCurrentCH1(object origin, EventArgs e) {
            ch1CurrentSender.Stop();
            // Reads the volatile field at tick time, so the newest slider position is sent even if
            // it changed several times during the interval.
            ChannelLimits limits = light.SetCurrent(DCS_100.Channel.Channel1, chan1Lvl);
            // The frequency bound is chosen three ways. A nonzero device frequency is used as is,
            // a zero off-time falls back to 500, and otherwise one period is the off-time plus the
            // pulse width, both in microseconds. Example: MinOffTime 400 and pulse width 100 give
            // 1 / (0.0004 + 0.0001) = 2000.
            if(limits.MaxTriggerFrequency != 0.0) {
                Channel1_MaxFrequency = limits.MaxTriggerFrequency;
            } else if (limits.MinOffTime == 0) {
                Channel1_MaxFrequency = 500;
            } else {
                Channel1_MaxFrequency = 1.0 / ((limits.MinOffTime * 1.0e-6) + (Channel1_PulseWidth * 1.0e-6));
            }
        }
        /// <summary>
        /// Same debounced send and frequency rule as setCurrentCH1, applied to channel 2 with its
        /// own timer, level and pulse width.
        /// </summary>
        private void setCurrentCH2(object origin, EventArgs e) {
            ch2CurrentSender.Stop();
            ChannelLimits limits = light.SetCurrent(DCS_100.Channel.Channel2, chan2Lvl);
            if (limits.MaxTriggerFrequency != 0.0) {
                Channel2_MaxFrequency = limits.MaxTriggerFrequency;
            } else if (limits.MinOffTime == 0) {
                Channel2_MaxFrequency = 500;
            } else {
                Channel2_MaxFrequency = 1.0 / ((limits.MinOffTime * 1.0e-6) + (Channel2_PulseWidth * 1.0e-6));
            }
        }
        /// <summary>
        /// Same debounced send and frequency rule as setCurrentCH1, applied to channel 3 with its
        /// own timer, level and pulse width.
        /// </summary>
        private void setCurrentCH3(object origin, EventArgs e) {
            ch3CurrentSender.Stop();
            ChannelLimits limits = light.SetCurrent(DCS_100.Channel.Channel3, chan3Lvl);
            if (limits.MaxTriggerFrequency != 0.0) {
                Channel3_MaxFrequency = limits.MaxTriggerFrequency;
            } else if (limits.MinOffTime == 0) {
                Channel3_MaxFrequency = 500;
            } else {
                Channel3_MaxFrequency = 1.0 / ((limits.MinOffTime * 1.0e-6) + (Channel3_PulseWidth * 1.0e-6));
            }
            
        }
        protected void RaisePropertyChanged(string propertyName) {
            // Copies the delegate to a local first, so a handler removed between the null check
            // and the call cannot produce a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Shared setter helper. It returns false and raises nothing when the new value equals the
        /// stored one, and otherwise stores the value, notifies and returns true. Because it calls
        /// Equals on the stored value, a reference-typed backing field must not be null.
        /// </summary>
        private bool Set<T>(string propName, ref T backingStore, T value) {
            if (backingStore.Equals(value))
                return false;
            backingStore = value;
            RaisePropertyChanged(propName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Controls access to advanced controls such as trigger re-ordering.
        /// Visibility must be bound to a bool to bind to this property.
        /// </summary>
        public bool Is103 {
            get { return _is103; }
            set { Set("Is103", ref _is103, value); }
        }

        //Used by IP entry, where we have a selected box in a dropdown box or a custom one entered.
        //If we have a selected name it's fine, otherwise connect to whatever is in the text box.
        public async void ConnectUDP() {

            // Takes the address from the selected list entry when SelectedIP is not -1, and
            // otherwise from IPText. An empty text shows a prompt and returns without touching the
            // current connection.
            string ipStr;
            //if one is not selected check for an IP string
            if (SelectedIP == -1) {
                //If no string, inform user and return
                if (String.IsNullOrEmpty(IPText)) {
                    MessageBox.Show("You must enter an IP address.", "No IP entered", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                ipStr = IPText;
            }else {
                ipStr = dcsList[SelectedIP].IP_Address;
            }
            
            //if not connected previously, connect
            if( light == null || ipStr != light.TargetIP || !light.IsConnected) {
                try {
                    // The old instance is disconnected only after the new one is constructed. If
                    // the constructor rejects the address, the previous connection stays in place,
                    // which is why the error branches report it as still connected.
                    DCS_100 previous = light;
                    light = new DCS_100(ipStr,remotePort);
                    previous?.Disconnect();
                } catch (ArgumentException ae) {
                    // The kind of ArgumentException is identified by its message text: "IP" first,
                    // then "port", then anything else.
                    if (ae.Message.Contains("IP"))
                    {
                        MessageBox.Show("Invalid IP address entered.", "Invalid IP", MessageBoxButton.OK, MessageBoxImage.Error);
                        if (light != null) ConnectionStatus = $"Still connected to {light.Name}";
                        return;
                    } else if (ae.Message.Contains("port"))
                    {
                        MessageBox.Show("Invalid remote port assigned in settings file.", "Invalid remote port", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    } else
                    {
                        MessageBox.Show($"Error binding to remote IP.\n Exception: {ae.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        if (light != null) ConnectionStatus = $"Still connected to {light.Name}";
                        return;
                    }
                }
                try {
                    // IOExceptions from Connect are handled below according to their message text.
                    light.Connect(); //Throws I/O exception if can't bind
                    if (light.IsConnected) {
                        //Connect to events to notify user when things happen
                        ch1FaultMsgShown = false;
                        ch2FaultMsgShown = false;
                        ch3FaultMsgShown = false;
                        Channel1_OK = true;
                        Channel2_OK = true;
                        Channel3_OK = true;
                        // Handlers are attached to this new instance on every fresh connection.
                        light.Fault += FaultMessage;
                        light.Warning += WarningMessage;
                        light.Error += ErrorMessage;
                        // A failed refresh is tried once more. If the retry throws as well, its
                        // exception reaches the catch clauses of the surrounding try.
                        try {
                            await UpdateConfiguration();
                        }
                        catch ( Exception) {
                            await UpdateConfiguration();
                        }
                        
                        // IsConnected is read again after the refresh, because UpdateConfiguration
                        // sets it false when reading the configuration fails.
                        RaisePropertyChanged("IsConnected");
                        if (IsConnected) {
                            ConnectionStatus = "Success";
                            DisconnectionString = "";
                            // Subscribed per connection. It disconnects through the IsConnected
                            // setter and records the time the device reported.
                            light.Disconnection += (object sender, DisconnectEventArgs e) => {
                                IsConnected = false;
                                ConnectionStatus = "Disconnected";
                                DisconnectionString = $"Lost connection at {e.IncidentTime}";
                            };
                            // PDS102 devices get "Output" labels and turn on the advanced controls
                            // gated by Is103.
                            if (light.DeviceType == DeviceType.PDS102) {
                                ChannelBaseLabel = "Output";
                                Is103 = true;
                            } else {
                                ChannelBaseLabel = "Channel";
                                Is103 = false;
                            }
                        } else {
                            ConnectionStatus = "Could not connect";
                        }
                        // Applied after the refresh, on both the success and the "Could not
                        // connect" paths.
                        light.Timeout = timeout;
                    } else {
                        ConnectionStatus = "Connection failure";
                    }
                } catch (IOException ex) {
                    // IOException kinds are told apart by message text. For a library conflict,
                    // the dialog shows the message from index 25 onward as the other instance's
                    // address.
                    if (ex.Message.Contains("did not respond")) {
                        ConnectionStatus = "Could not connect";
                    } else if (ex.Message.Contains("Library conflict")) {
                        ConnectionStatus = ex.Message;
                        MessageBox.Show($"There is a conflict with another library instance at IP address {ex.Message.Substring(25)}.\nPlease close that instance before connecting to this DCS-100.", "Library conflict", MessageBoxButton.OK, MessageBoxImage.Error);
                    } else {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                } catch (Exception ex) {
                    // Any other exception disconnects the new instance and shows its text.
                    ConnectionStatus = "Unkown error connecting";
                    light.Disconnect();
                    MessageBox.Show($"Could not connect to target\nException: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            } else {
                //If we are connected and try to connect again, just refresh the data.
                //This catches button usage or re-connecting after a disconnect event.
                try {
                    // Already connected to the same address, so only the values are read again.
                    // UpdateConfiguration catches its own read failures, so this catch sees only
                    // exceptions raised later in that method. It then drops the instance so the
                    // next connect builds a new one.
                    await UpdateConfiguration();
                } catch (Exception) {
                    MessageBox.Show("Could not connect to target.", "Could not connect", MessageBoxButton.OK, MessageBoxImage.Warning);
                    light = null;
                    RaisePropertyChanged("IsConnected");
                    ConnectionStatus = "Error reconnecting";
                }

            }
        }
        /// <summary>
        /// Replaces the device instance for the given address on port 7777 without connecting. If
        /// the constructor rejects the address, light keeps its previous value.
        /// </summary>
        public void SetTarget(string ip) {
            try {
                light = new DCS_100(ip, 7777);
            }catch (ArgumentException) {
                MessageBox.Show($"The string '{ip}' is not a valid IP address.", "Invalid IP address", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        public void ConnectTCP() {
            
        }

        /// <summary>
        /// Handles the device's Error event according to its text. "timed out" triggers a full
        /// refresh while the status reads "Success", "inactivity" marks the link down without a
        /// dialog, and anything else marks it down and shows the message.
        /// </summary>
        private async void ErrorMessage(object sender, RaldeRia.ErrorEventArgs e) {
            if (e.Message.Contains("timed out")) {
                //Ignore timeout messages, they appear at random
                try {
                    //For some reason if this is called later in the connection it doesn't click boxes that dont need
                    //to be clicked again, looks like an ordering problem. I don't understand.
                    if(ConnectionStatus == "Success") {
                        //We need to check all values here in case a timed out message dropped
                        //Otherwise we get a desync. 
                        await UpdateConfiguration();
                    }
                }catch(Exception) {
                    // If the refresh throws, the link is marked down and the original error text
                    // is shown.
                    IsConnected = false;
                    MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                
            }else if (e.Message.Contains("inactivity")) {
                IsConnected = false;
                ConnectionStatus = "Connection timed out.";
                return;
            } else {
                IsConnected = false;
                MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Reads the profile index from the device and writes the field directly. Going around the
        /// ActiveProfile setter means no "(not loaded)" marker, no Unsaved flag and no filtering of
        /// 255.
        /// </summary>
        public void UpdateProfileNumber() {
            byte newProf = light.GetProfileNumber();
            if (newProf != activeProfile) {
                activeProfile = newProf;
                RaisePropertyChanged("ActiveProfile");
            }
            
        }

        /// <summary>
        /// Provides list of items in comboboxes for operating modes
        /// </summary>
        public static ChannelModeItem[] ModeChoices {
            get { return _cm_list; }
            }

        public string IPText {
            get { return ipString; }
            set {
                if (ipString == value) { return; }
                ipString = value;
                RaisePropertyChanged("IPText");
            }
        }

        public bool VoltageOverheadShown {
            get { return _voshown; }
            set {
                if (_voshown == value) { return; }
                _voshown = value;
                RaisePropertyChanged("VoltageOverheadShown");
            }
        }

        /// <summary>
        /// Reads straight from the device instance and returns false while none exists. Setting
        /// false disconnects a live device and reports "Disconnected". Setting true only changes
        /// the status text and does not connect. Both setters do nothing while light is null.
        /// </summary>
        public bool IsConnected {
            get {
                if( light == null ) { return false; }
                else {
                    return light.IsConnected;
                }
            }
            set {
                if (light == null) { return; }
                if( !value ) {
                    if (light.IsConnected) {
                        light.Disconnect();
                        
                    }
                    ConnectionStatus = "Disconnected";
                } else {
                    ConnectionStatus = "Success";
                }
                // Raised even when nothing changed, so bindings read the device state again.
                RaisePropertyChanged("IsConnected");
                
            }
        }
        public string DisconnectionString {
            get { return _disconnectionString; }
            set {
                if (_disconnectionString == value) { return; }
                _disconnectionString = value;
                RaisePropertyChanged("DisconnectionString");
            }
        }
        #region Channel Properties
        /// <summary>
        /// Stores the level and restarts the debounce timer instead of sending at once. With
        /// DO_NOT_SEND set the timer stays stopped, so a refresh never sends levels back.
        /// </summary>
        public ushort Channel1_Level {
            get { return chan1Lvl; }
            set {
                if (chan1Lvl == value) { return; }
                chan1Lvl = value;
                // Stopping before starting resets the 100 ms interval, so each new value pushes
                // the send later. Example: changes 40 ms apart produce a single send 100 ms after
                // the last one.
                ch1CurrentSender.Stop();
                if (!DO_NOT_SEND)
                    ch1CurrentSender.Start();
                RaisePropertyChanged("Channel1_Level");
            }
        }
        /// <summary>
        /// Same debounced pattern as Channel1_Level, using channel 2's timer.
        /// </summary>
        public ushort Channel2_Level {
            get { return chan2Lvl; }
            set {
                if (chan2Lvl == value) { return; }
                chan2Lvl = value;
                ch2CurrentSender.Stop();
                if (!DO_NOT_SEND)
                    ch2CurrentSender.Start();
                RaisePropertyChanged("Channel2_Level");
            }
        }
        /// <summary>
        /// Same debounced pattern as Channel1_Level, using channel 3's timer.
        /// </summary>
        public ushort Channel3_Level {
            get { return chan3Lvl; }
            set {
                if (chan3Lvl == value) { return; }
                chan3Lvl = value;
                ch3CurrentSender.Stop();
                if (!DO_NOT_SEND)
                    ch3CurrentSender.Start();
                RaisePropertyChanged("Channel3_Level");
            }
        }
        /// <summary>
        /// Applies a mode index to the device and sets the slider ceiling that suits it. Values
        /// outside 0 to 3 throw.
        /// </summary>
        public int Channel1_Mode {
            get { return chan1Mode; }
            set {
                if (chan1Mode == value) { return; }

                // A stored mode of -1 locks this setter, so no later value is accepted.
                if (chan1Mode == -1) { return; }
                chan1Mode = value;
                if (!DO_NOT_SEND) {
                    switch (value) {
                        case 0:
                            light.SetMode(DCS_100.Channel.Channel1, DCS_100.Mode.Off);
                            break;
                        case 1:
                            // Continuous: a level at or above the continuous ceiling is clamped
                            // and also sent directly before the mode change, because the clamping
                            // Level set only starts the 100 ms timer. Example: level 1800 with
                            // ceiling 1500 becomes 1500 on the device before Continuous is set.
                            if (chan1Lvl >= chan1ContMax) {
                                Channel1_Level = chan1ContMax;
                                light.SetCurrent(DCS_100.Channel.Channel1, chan1ContMax);
                            }
                            Channel1_Maximum = chan1ContMax;
                            // Blocks the UI thread for 5 ms between the ceiling update and the
                            // mode command.
                            Thread.Sleep(5);
                            light.SetMode(DCS_100.Channel.Channel1, DCS_100.Mode.Continuous);
                            break;
                        case 2:
                            // Pulsed: the limits returned by the mode change give the ceiling. A
                            // zero MaxCurrent falls back to the stored strobe maximum.
                            ChannelLimits limits = light.SetMode(DCS_100.Channel.Channel1, DCS_100.Mode.Pulse);
                            if (limits.MaxCurrent > 0) {
                                Channel1_Maximum = limits.MaxCurrent;
                            } else {
                                Channel1_Maximum = chan1StrobeMax;
                            }
                            
                            break;
                        case 3:
                            // Gated is sent as DCS_100.Mode.Strobe and also uses the continuous
                            // ceiling. Unlike Continuous, the clamped level reaches the device
                            // only through the debounce timer, after the mode command.
                            if (chan1Lvl >= chan1ContMax) {
                                Channel1_Level = chan1ContMax;
                            }
                            Channel1_Maximum = chan1ContMax;
                            Thread.Sleep(5);
                            light.SetMode(DCS_100.Channel.Channel1, DCS_100.Mode.Strobe);
                            break;
                        default:
                            throw new Exception($"Attempted to set Channel 1 to invalid mode {value}");
                    }
                }

                RaisePropertyChanged("Channel1_Mode");
            }
        }
        /// <summary>
        /// Same mode handling as Channel1_Mode, applied to channel 2.
        /// </summary>
        public int Channel2_Mode {
            get { return chan2Mode; }
            set {
                if (chan2Mode == value) { return; }

                if (chan2Mode == -1) { return; }
                chan2Mode = value;
                if (!DO_NOT_SEND) {
                    switch (value) {
                        case 0:
                            light.SetMode(DCS_100.Channel.Channel2, DCS_100.Mode.Off);
                            break;
                        case 1:
                            if (chan2Lvl >= chan2ContMax) {
                                Channel2_Level = chan2ContMax;
                                light.SetCurrent(DCS_100.Channel.Channel2, chan2ContMax);
                            }
                            Channel2_Maximum = chan2ContMax;
                            Thread.Sleep(5);
                            light.SetMode(DCS_100.Channel.Channel2, DCS_100.Mode.Continuous);
                            break;
                        case 2:
                            ChannelLimits limits = light.SetMode(DCS_100.Channel.Channel2, DCS_100.Mode.Pulse);
                            if (limits.MaxCurrent > 0) {
                                Channel2_Maximum = limits.MaxCurrent;
                            } else {
                                Channel2_Maximum = chan2StrobeMax;
                            }
                            
                            break;
                        case 3:
                            if (chan2Lvl >= chan2ContMax) {
                                Channel2_Level = chan2ContMax;
                            }
                            Channel2_Maximum = chan2ContMax;
                            Thread.Sleep(5);
                            light.SetMode(DCS_100.Channel.Channel2, DCS_100.Mode.Strobe);
                            break;
                        default:
                            throw new Exception($"Attempted to set Channel 2 to invalid mode {value}");
                    }
                }
                RaisePropertyChanged("Channel2_Mode");
            }
        }
        /// <summary>
        /// Same mode handling as Channel1_Mode, applied to channel 3.
        /// </summary>
        public int Channel3_Mode {
            get { return chan3Mode; }
            set {
                if (chan3Mode == value) { return; }

                if (chan3Mode == -1) { return; }
                chan3Mode = value;
                if (!DO_NOT_SEND) {
                    switch (value) {
                        case 0:
                            light.SetMode(DCS_100.Channel.Channel3, DCS_100.Mode.Off);
                            break;
                        case 1:
                            if (chan3Lvl >= chan3ContMax) {
                                Channel3_Level = chan3ContMax;
                                light.SetCurrent(DCS_100.Channel.Channel3, chan3ContMax);
                            }
                            Channel3_Maximum = chan3ContMax;
                            Thread.Sleep(5);
                            light.SetMode(DCS_100.Channel.Channel3, DCS_100.Mode.Continuous);
                            break;
                        case 2:
                            ChannelLimits limits = light.SetMode(DCS_100.Channel.Channel3, DCS_100.Mode.Pulse);
                            if (limits.MaxCurrent > 0) {
                                Channel3_Maximum = limits.MaxCurrent;
                            } else {
                                Channel3_Maximum = chan3StrobeMax;
                            }
                            
                            break;
                        case 3:
                            if (chan3Lvl >= chan3ContMax) {
                                Channel3_Level = chan3ContMax;
                            }
                            Channel3_Maximum = chan3ContMax;
                            Thread.Sleep(5);
                            light.SetMode(DCS_100.Channel.Channel3, DCS_100.Mode.Strobe);
                            break;
                        default:
                            throw new Exception($"Attempted to set Channel 3 to invalid mode {value}");
                    }
                }

                RaisePropertyChanged("Channel3_Mode");
            }
        }
        /// <summary>
        /// Set false by a Fault event, or when the device reports a zero maximum for the current
        /// mode. Only a new connection sets it back to true.
        /// </summary>
        public bool Channel1_OK {
            get { return chan1OK; }
            set {
                if (chan1OK == value) { return; }
                chan1OK = value;
                RaisePropertyChanged("Channel1_OK");
            }
        }
        public bool Channel2_OK {
            get { return chan2OK; }
            set {
                if (chan2OK == value) { return; }
                chan2OK = value;
                RaisePropertyChanged("Channel2_OK");
            }
        }
        public bool Channel3_OK {
            get { return chan3OK; }
            set {
                if (chan3OK == value) { return; }
                chan3OK = value;
                RaisePropertyChanged("Channel3_OK");
            }
        }
        /// <summary>
        /// Sending a width returns new limits. The level is clamped to MaxCurrent, the slider
        /// ceiling and strobe maximum take that value, and the frequency bound is replaced.
        /// Example: if a wider pulse lowers MaxCurrent to 4000 while the level is 6000, the level
        /// becomes 4000 and the debounce timer sends it.
        /// </summary>
        public UInt32 Channel1_PulseWidth {
            get { return chan1Plswd; }
            set {
                if (chan1Plswd == value) { return; }
                chan1Plswd = value;
                if (!DO_NOT_SEND) {
                    ChannelLimits limits = light.SetPulseWidth(DCS_100.Channel.Channel1, chan1Plswd);
                    if (Channel1_Level >= limits.MaxCurrent) {
                        Channel1_Level = limits.MaxCurrent;
                    }
                    Channel1_Maximum = limits.MaxCurrent;
                    chan1StrobeMax = limits.MaxCurrent;

                    // Taken exactly as returned, unlike the tick handlers, which substitute a
                    // value when the device reports 0.
                    Channel1_MaxFrequency = limits.MaxTriggerFrequency;
                    
                }
                RaisePropertyChanged("Channel1_PulseWidth");
            }
        }
        /// <summary>
        /// Same width handling and clamping as Channel1_PulseWidth, applied to channel 2.
        /// </summary>
        public UInt32 Channel2_PulseWidth {
            get { return chan2Plswd; }
            set {
                if (chan2Plswd == value) { return; }
                chan2Plswd = value;
                if (!DO_NOT_SEND) {
                    ChannelLimits limits = light.SetPulseWidth(DCS_100.Channel.Channel2, chan2Plswd);
                    if (Channel2_Level >= limits.MaxCurrent) {
                        Channel2_Level = limits.MaxCurrent;
                    }
                    Channel2_Maximum = limits.MaxCurrent;
                    chan2StrobeMax = limits.MaxCurrent;
                    Channel2_MaxFrequency = limits.MaxTriggerFrequency;
                }
                RaisePropertyChanged("Channel2_PulseWidth");
            }
        }
        /// <summary>
        /// Same width handling and clamping as Channel1_PulseWidth, applied to channel 3.
        /// </summary>
        public UInt32 Channel3_PulseWidth {
            get { return chan3Plswd; }
            set {
                if (chan3Plswd == value) { return; }
                chan3Plswd = value;
                if (!DO_NOT_SEND) {
                    ChannelLimits limits = light.SetPulseWidth(DCS_100.Channel.Channel3, chan3Plswd);
                    if (Channel3_Level >= limits.MaxCurrent) {
                        Channel3_Level = limits.MaxCurrent;
                    }
                    Channel3_Maximum = limits.MaxCurrent;
                    chan3StrobeMax = limits.MaxCurrent;
                    Channel3_MaxFrequency = limits.MaxTriggerFrequency;
                }
                RaisePropertyChanged("Channel3_PulseWidth");
            }
        }

        /// <summary>
        /// Delay in microseconds, forwarded to the device with no limit check or clamping.
        /// </summary>
        public UInt32 Channel1_PulseDelay {
            get { return chan1PlsDelay; }
            set {
                if (chan1PlsDelay == value) { return; }
                chan1PlsDelay = value;
                if (!DO_NOT_SEND) {
                    light.SetPulseDelay(DCS_100.Channel.Channel1, chan1PlsDelay);
                }
                RaisePropertyChanged("Channel1_PulseDelay");
            }
        }
        public UInt32 Channel2_PulseDelay {
            get { return chan2PlsDelay; }
            set {
                if (chan2PlsDelay == value) { return; }
                chan2PlsDelay = value;
                if (!DO_NOT_SEND) {
                    light.SetPulseDelay(DCS_100.Channel.Channel2, chan2PlsDelay);
                }
                RaisePropertyChanged("Channel2_PulseDelay");
            }
        }
        public UInt32 Channel3_PulseDelay {
            get { return chan3PlsDelay; }
            set {
                if (chan3PlsDelay == value) { return; }
                chan3PlsDelay = value;
                if (!DO_NOT_SEND) {
                    light.SetPulseDelay(DCS_100.Channel.Channel3, chan3PlsDelay);
                }
                RaisePropertyChanged("Channel3_PulseDelay");
            }
        }

        /// <summary>
        /// true sends Trigger.Rising and false sends Trigger.Falling. UpdateConfiguration maps the
        /// device value back the same way.
        /// </summary>
        public bool Channel1_RisingEdge {
            get { return chan1RisingTrigger; }
            set {
                if (chan1RisingTrigger == value) { return; }
                chan1RisingTrigger = value;
                if (!DO_NOT_SEND) {
                    light.SetTriggerEdge(DCS_100.Channel.Channel1, value? DCS_100.Trigger.Rising : DCS_100.Trigger.Falling);
                }
                RaisePropertyChanged("Channel1_RisingEdge");
            }
        }
        public bool Channel2_RisingEdge {
            get { return chan2RisingTrigger; }
            set {
                if (chan2RisingTrigger == value) { return; }
                chan2RisingTrigger = value;
                if (!DO_NOT_SEND) {
                    light.SetTriggerEdge(DCS_100.Channel.Channel2, value ? DCS_100.Trigger.Rising : DCS_100.Trigger.Falling);
                }
                RaisePropertyChanged("Channel2_RisingEdge");
            }
        }
        public bool Channel3_RisingEdge {
            get { return chan3RisingTrigger; }
            set {
                if (chan3RisingTrigger == value) { return; }
                chan3RisingTrigger = value;
                if (!DO_NOT_SEND) {
                    light.SetTriggerEdge(DCS_100.Channel.Channel3, value ? DCS_100.Trigger.Rising : DCS_100.Trigger.Falling);
                }
                RaisePropertyChanged("Channel3_RisingEdge");
            }
        }

        #endregion

        #region Mutable GUI Elements
        /// <summary>
        /// Raised by channel changes through DCSViewModel_PropertyChanged and by profile selection,
        /// and cleared by saves, loads and refreshes.
        /// </summary>
        public bool Unsaved {
            get { return unsaved; }
            set {
                if (unsaved == value) { return; }
                unsaved = value;
                RaisePropertyChanged("Unsaved");
            }
        }
        public string UnsavedMessage {
            get { return unsavedMessage; }
            set { Set("UnsavedMessage", ref unsavedMessage, value); }
        }
        /// <summary>
        /// Choosing another profile only marks it as not yet loaded. Nothing reaches the device
        /// until LoadProfile or SaveProfile uses the index, and 255 is ignored.
        /// </summary>
        public byte ActiveProfile {
            get { return activeProfile; }
            set {
                if (value == activeProfile) { return; }
                if (value == 255) { return; }
                activeProfile = value;

                RaisePropertyChanged("ActiveProfile");
                UnsavedMessage = "(not loaded)";
                Unsaved = true;
            }
        }
        /// <summary>
        /// Maximum current for channel 1; y-axis bounds
        /// </summary>
        public ushort Channel1_Maximum {
            get { return chan1Max; }
            set {
                if (value == chan1Max) { return; }
                chan1Max = value;
                RaisePropertyChanged("Channel1_Maximum");
            }
        }
        public ushort Channel2_Maximum {
            get { return chan2Max; }
            set {
                if (value == chan2Max) { return; }
                chan2Max = value;
                RaisePropertyChanged("Channel2_Maximum");
            }
        }
        public ushort Channel3_Maximum {
            get { return chan3Max; }
            set {
                if (value == chan3Max) { return; }
                chan3Max = value;
                RaisePropertyChanged("Channel3_Maximum");
            }
        }
        /// <summary>
        /// Bound as the upper limit of the trigger frequency control. Assignments come from
        /// configuration, pulse-width limits and the tick handlers.
        /// </summary>
        public double Channel1_MaxFrequency {
            get { return chan1MaxFreq; }
            set {
                if (value == chan1MaxFreq) { return; }
                chan1MaxFreq = value;
                RaisePropertyChanged("Channel1_MaxFrequency");
            }
        }
        public double Channel2_MaxFrequency {
            get { return chan2MaxFreq; }
            set {
                if(value == chan2MaxFreq) { return; }
                chan2MaxFreq = value;
                RaisePropertyChanged("Channel2_MaxFrequency");
            }
        }
        public double Channel3_MaxFrequency {
            get { return chan3MaxFreq;  }
            set {
                if (value == chan3MaxFreq) { return; }
                chan3MaxFreq = value;
                RaisePropertyChanged("Channel3_MaxFrequency");
            }
        }

        /// <summary>
        /// Zero-based input index. value + 1 is cast to DCS_100.Channel, the inverse of the "- 1"
        /// applied in UpdateConfiguration.
        /// </summary>
        public int Channel1_TriggerInput {
            get { return chan1TrigInput; }
            set {
                if (chan1TrigInput == value) { return; }
                chan1TrigInput = value;
                if (!DO_NOT_SEND) {
                    light.SetTriggerInput(DCS_100.Channel.Channel1,(DCS_100.Channel)(value + 1));
                }
                RaisePropertyChanged("Channel1_TriggerInput");
            }
        }
        public int Channel2_TriggerInput {
            get { return chan2TrigInput; }
            set {
                if (chan2TrigInput == value) { return; }
                chan2TrigInput = value;
                if (!DO_NOT_SEND) {
                    light.SetTriggerInput(DCS_100.Channel.Channel2, (DCS_100.Channel)(value + 1));
                }
                RaisePropertyChanged("Channel2_TriggerInput");
            }
        }
        public int Channel3_TriggerInput {
            get { return chan3TrigInput; }
            set {
                if (chan3TrigInput == value) { return; }
                chan3TrigInput = value;
                if (!DO_NOT_SEND) {
                    light.SetTriggerInput(DCS_100.Channel.Channel3, (DCS_100.Channel)(value + 1));
                }
                RaisePropertyChanged("Channel3_TriggerInput");
            }
        }
        /// <summary>
        /// Display-only lower bound for the slider. No setter sends it to the device.
        /// </summary>
        public int Channel1_Minimum {
            get { return chan1Min; }
            set {
                if (chan1Min == value) { return; }
                chan1Min = value;
                RaisePropertyChanged("Channel1_Minimum");
            }
        }
        public int Channel2_Minimum {
            get { return chan2Min; }
            set {
                if (chan2Min == value) { return; }
                chan2Min = value;
                RaisePropertyChanged("Channel2_Minimum");
            }
        }
        public int Channel3_Minimum {
            get { return chan3Min; }
            set {
                if (chan3Min == value) { return; }
                chan3Min = value;
                RaisePropertyChanged("Channel3_Minimum");
            }
        }
        #endregion
        /// <summary>
        /// Bound to the device selector. SelectedIP indexes into this same collection.
        /// </summary>
        public ObservableCollection<DCS_Information> ActiveDeviceList { get { return dcsList; } }
        public int SelectedIP {
            get { return _selectedIP; }
            set {
                if (_selectedIP == value) { return; }
                _selectedIP = value;
                RaisePropertyChanged("SelectedIP");
            }
        }
        public string ConnectionStatus {
            get { return connStatus; }
            set {
                if (value == connStatus) { return; }
                connStatus = value;
                RaisePropertyChanged("ConnectionStatus");
            }
        }
        /// <summary>
        /// Stores a new BindingList built from the assigned list, so the getter returns a different
        /// instance from the one assigned. Assigning the same reference does nothing.
        /// </summary>
        public BindingList<string> ProfileNames {
            get { return profiles; }
            set {
                if (profiles == value) { return; }
                profiles = new BindingList<string>(value);
                RaisePropertyChanged("ProfileNames");
            }
        }

        /// <summary>
        /// Version of the running assembly, read on each access.
        /// </summary>
        public string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// The base text of the monitor channel labels.
        /// </summary>
        public string ChannelBaseLabel {
            get { return channelBaseLabel; }
            set {
                if (channelBaseLabel == value) { return; }
                channelBaseLabel = value;
                RaisePropertyChanged("ChannelBaseLabel");
            }
        }
        /// <summary>
        /// Scans for devices on a worker thread, skipping local ones, then rebuilds the selector
        /// list on the UI thread. Afterwards it restores the previous selection if that index still
        /// fits the new list.
        /// </summary>
        public async void UpdateActiveDevices() {

            List<DCS_Information> devices = await Task.Run(() => DCS_100.GetActiveDevices(ignoreLocal: true, port: remotePort));


            int prevSelect = SelectedIP; //save previous selection
            // Clear and each Add are marshalled to the dispatcher one call at a time.
            Application.Current.Dispatcher.Invoke(() => dcsList.Clear());//update list to show latest status
            foreach ( DCS_Information dev in devices) {
                Application.Current.Dispatcher.Invoke(() => dcsList.Add(dev));
            }
            // -1 also passes this check, which keeps the typed-address mode.
            if( prevSelect < devices.Count) {
                SelectedIP = prevSelect;
            }

        }

        /// <summary>
        /// Updates all configuration values in the object.
        /// Call this to make sure the light and software have the same values.
        /// </summary>
        public async Task UpdateConfiguration() {
            // Raised for the whole refresh so the setters below only store values. It is lowered
            // again on the read-failure return and at the end.
            DO_NOT_SEND = true;
            DCS100_DeviceConfiguration conf;
            try {
                // The configuration read runs off the UI thread. Any failure marks the link down,
                // stamps the status with the time and returns before any channel property changes.
                conf = await Task.Run(() => light.GetConfiguration());
            }catch(Exception) {
                IsConnected = false;
                ConnectionStatus = $"Timed out at {DateTime.Now}";
                DO_NOT_SEND = false;
                return;
            }
#region Channel 1
            Channel1_Level = (ushort)conf.Channel1.OutputCurrent;
            Channel1_PulseDelay = conf.Channel1.PulseDelayMicros;
            Channel1_PulseWidth = conf.Channel1.PulseWidthMicros;
            Channel1_Mode = (int)conf.Channel1.OperatingMode;
            // The slider ceiling comes from the strobe maximum in Pulse mode and from the
            // continuous maximum otherwise. A zero value marks the channel not OK and leaves the
            // previous ceiling in place.
            if (conf.Channel1.OperatingMode == DCS_100.Mode.Pulse) {
                if (conf.Channel1.StrobeMaximum == 0) {
                    Channel1_OK = false;
                } else {
                    Channel1_Maximum = (ushort)conf.Channel1.StrobeMaximum;
                }
                

            } else {
                if(conf.Channel1.ContinuousMaximum == 0) {
                    Channel1_OK = false;
                } else {
                    Channel1_Maximum = (ushort)conf.Channel1.ContinuousMaximum;
                }
            }
            // Both ceilings are stored whatever the mode, ready for later mode changes.
            chan1ContMax = (ushort)conf.Channel1.ContinuousMaximum;
            chan1StrobeMax = (ushort)conf.Channel1.StrobeMaximum;
            Channel1_RisingEdge = conf.Channel1.TriggerEdge == DCS_100.Trigger.Rising;
            Channel1_MaxFrequency = conf.Channel1.MaxStrobeFrequency;
            // The device numbers trigger inputs from one and the view from zero.
            Channel1_TriggerInput = (int)conf.Channel1.TriggerInput - 1;
            Channel1_Minimum = conf.Channel1.MinimumCurrent;
            #endregion
            #region Channel 2
            // Channel 2 follows the same assignment order and ceiling rules as channel 1.
            Channel2_Level = (ushort)conf.Channel2.OutputCurrent;
            Channel2_PulseDelay = conf.Channel2.PulseDelayMicros;
            Channel2_PulseWidth = conf.Channel2.PulseWidthMicros;
            Channel2_Mode = (int)conf.Channel2.OperatingMode;
            if (conf.Channel2.OperatingMode == DCS_100.Mode.Pulse) {
                if (conf.Channel2.StrobeMaximum == 0) {
                    Channel2_OK = false;
                } else {
                    Channel2_Maximum = (ushort)conf.Channel2.StrobeMaximum;
                }

            } else {
                if (conf.Channel2.ContinuousMaximum == 0) {
                    Channel2_OK = false;
                } else {
                    Channel2_Maximum = (ushort)conf.Channel2.ContinuousMaximum;
                }
            }
            chan2ContMax = (ushort)conf.Channel2.ContinuousMaximum;
            chan2StrobeMax = (ushort)conf.Channel2.StrobeMaximum;
            Channel2_RisingEdge = conf.Channel2.TriggerEdge == DCS_100.Trigger.Rising;
            Channel2_MaxFrequency = conf.Channel2.MaxStrobeFrequency;
            Channel2_TriggerInput = (int)conf.Channel2.TriggerInput - 1;
            Channel2_Minimum = conf.Channel2.MinimumCurrent;
#endregion
#region Channel 3
            // Channel 3 follows the same assignment order and ceiling rules as channel 1.
            Channel3_Level = (ushort)conf.Channel3.OutputCurrent;
            Channel3_PulseDelay = conf.Channel3.PulseDelayMicros;
            Channel3_PulseWidth = conf.Channel3.PulseWidthMicros;
            Channel3_Mode = (int)conf.Channel3.OperatingMode;
            if (conf.Channel3.OperatingMode == DCS_100.Mode.Pulse) {
                if (conf.Channel3.StrobeMaximum == 0) {
                    Channel3_OK = false;
                } else {
                    Channel3_Maximum = (ushort)conf.Channel3.StrobeMaximum;
                }

            } else {
                if (conf.Channel3.ContinuousMaximum == 0) {
                    Channel3_OK = false;
                } else {
                    Channel3_Maximum = (ushort)conf.Channel3.ContinuousMaximum;
                }
            }
            chan3ContMax = (ushort)conf.Channel3.ContinuousMaximum;
            chan3StrobeMax = (ushort)conf.Channel3.StrobeMaximum;
            Channel3_RisingEdge = conf.Channel3.TriggerEdge == DCS_100.Trigger.Rising;
            Channel3_MaxFrequency = conf.Channel3.MaxStrobeFrequency;
            Channel3_TriggerInput = (int)conf.Channel3.TriggerInput - 1;
            Channel3_Minimum = conf.Channel3.MinimumCurrent;
#endregion
            // Profile names are read synchronously on the calling thread, unlike the configuration
            // above.
            ProfileNames = new BindingList<string>(light.GetProfileNames());
            // The ActiveProfile setter sets Unsaved and "(not loaded)". The next two lines undo
            // that, because these values came from the device.
            ActiveProfile = (byte)conf.ProfileNumber;
            Unsaved = false;
            UnsavedMessage = "(unsaved)";
            DO_NOT_SEND = false;
        }

        /// <summary>
        /// Clears the faulted channel's OK flag on every Fault event, but shows the dialog only the
        /// first time per channel per connection. A channel value matching none of the cases still
        /// shows the dialog.
        /// </summary>
        public void FaultMessage(object sender, FaultEventArgs fe) {
            // The dialog names the channel by the numeric value of the enum.
            string msg = $"Channel {(int)fe.FaultedChannel} has a fault.\n" +
                "This can mean any of these conditions are present:\n" +
                "- Controller over voltage\n" +
                "- Controller is over temperature\n" +
                "- Channel is disconnected\n" +
                "- Channel is over current";

            bool showMessage = true;
            switch (fe.FaultedChannel) {
                case DCS_100.Channel.Channel1:
                Channel1_OK = false;
                if (!ch1FaultMsgShown) {
                    ch1FaultMsgShown = true;
                } else {
                    showMessage = false;
                }
                break;
                case DCS_100.Channel.Channel2:
                Channel2_OK = false;
                if (!ch2FaultMsgShown) {
                    ch2FaultMsgShown = true;
                } else {
                    showMessage = false;
                }
                break;
                case DCS_100.Channel.Channel3:
                Channel3_OK = false;
                if (!ch3FaultMsgShown) {
                    ch3FaultMsgShown = true;
                } else {
                    showMessage = false;
                }
                break;
            }
            if (showMessage) {
                MessageBox.Show(msg, "Fault on channel", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            
        }
        /// <summary>
        /// Every device warning opens its own modal dialog, with no per-channel suppression.
        /// </summary>
        public void WarningMessage( object sender, WarningEventArgs we ) {
            MessageBox.Show(we.Message, "Warning from DCS-100", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Converts a time number from microseconds into a best string representation for the light.
        /// </summary>
        /// <param name="micros">Micros input, must be 0 to 4294967295</param>
        /// <returns></returns>
        public static string MicrosToShortString( uint micros ) {
            // Whole seconds print with three decimals, whole milliseconds with two, and anything
            // else as integer microseconds. Examples: 2000000 gives "2.000 s", 25000 gives "25.00
            // ms" and 1500 gives "1500 us". Zero divides evenly by a million, so it gives "0.000
            // s".
            if (micros % 1000000 == 0) {
                return $"{micros / 1000000.0:F3} s";
            } else if( micros % 1000 == 0) {
                //ms needed
                return $"{micros / 1000.0:F2} ms";
            } else {
                return $"{micros} us";
            }
        }
        /// <summary>
        /// Saves to the profile index currently shown, then clears the unsaved marker and restores
        /// its default text.
        /// </summary>
        public void SaveProfile() {
            light.SaveProfile(ActiveProfile);
            Unsaved = false;
            UnsavedMessage = "(unsaved)";
        }
        public async void LoadProfile() {
            // Loads the chosen profile on the device, then reads every value back so the view
            // matches it.
            light.LoadProfile(ActiveProfile);
            // The next line runs once the refreshed values have arrived.
            await UpdateConfiguration();
            // UpdateConfiguration clears Unsaved only when its read succeeds. This line clears it
            // in the failure case too.
            Unsaved = false;
        }
        /// <summary>
        /// Disconnects and drops any live connection before opening the device manager. If a window
        /// titled "Manage Devices" is already open it is activated instead. SingleOrDefault throws
        /// if two windows share that title.
        /// </summary>
        public void ShowDeviceManager() {
            if( light != null && light.IsConnected ) {
                //Disconnect to avoid multiple instances telling CISCO switch that we're multicasting
                light.Disconnect();
                light = null;
                ConnectionStatus = "Disconnected";
                RaisePropertyChanged("IsConnected");
            }
            Window existing = Application.Current.Windows.Cast<Window>().SingleOrDefault(w => w.Title == "Manage Devices");
            if (existing != null) {
                existing.Activate();
            } else {
                devman = new ManageDevicesWindow();
                devman.Owner = Application.Current.MainWindow;
                devman.Show();
            }
        }

        public void RenameProfile() {
            // The dialog starts with the active profile's current name. ElementAt throws if
            // ActiveProfile is past the end of the list.
            RenameProfileDialog dialog = new RenameProfileDialog(ProfileNames.ElementAt(ActiveProfile));
            dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();
            if( dialog.DialogResult == true) {
                // Only a confirmed dialog sends the new name, after which the names are read back
                // from the device.
                light.SetProfileName(dialog.NewName);
                ProfileNames = new BindingList<string>(light.GetProfileNames());
                ProfileNames.ResetItem(ActiveProfile);// This should update profile names in the combobox
                // With DO_NOT_SEND raised, ActiveProfile is moved to a neighbouring index and
                // back, which raises its change notification twice. The step goes 0 to 1, 6 to 0,
                // and otherwise up by one. Each set also leaves Unsaved true with the "(not
                // loaded)" message.
                DO_NOT_SEND = true;
                byte profile = ActiveProfile;
                if (profile == 0) {
                    ActiveProfile = 1;
                }else if (profile == 6) {
                    ActiveProfile = 0;
                }else {
                    ActiveProfile = (byte)(profile + 1);
                }
                ActiveProfile = profile;
                // Blocks the UI thread for 5 ms before sends are allowed again.
                Thread.Sleep(5);
                DO_NOT_SEND = false;
            }
        }

        /// <summary>
        /// Asks the device to pulse channel 1. TriggerChannel1 invokes this.
        /// </summary>
        public void Pulse_Channel1() {
            light.PulseChannel(DCS_100.Channel.Channel1);
        }
        /// <summary>
        /// Asks the device to pulse channel 2. TriggerChannel2 invokes this.
        /// </summary>
        public void Pulse_Channel2() {
            light.PulseChannel(DCS_100.Channel.Channel2);
        }
        /// <summary>
        /// Asks the device to pulse channel 3. TriggerChannel3 invokes this.
        /// </summary>
        public void Pulse_Channel3() {
            light.PulseChannel(DCS_100.Channel.Channel3);
        }
    }
    /// <summary>
    /// One entry of a mode selection box: display name, hint text and the integer mode index the
    /// ChannelN_Mode setters accept.
    /// </summary>
    public struct ChannelModeItem {
        public string Name { get; set; }
        public string Hint { get; set; }
        public int Value { get; set; }
    }
}
